using System;

namespace PhraZ
{
    /// <summary>
    /// Source Side Sentence/Word Lattice
    /// </summary>
    public abstract class SrcSent
    {
        /// <summary>
        /// Raw source text as given; size is never set here.
        /// </summary>
        public string input;
        public int size;
        public SrcSent(String i)
        {
            input = i;
        }
    }

    /// <summary>
    /// Store sentence after text tokenization
    /// </summary>
    public class Sentence : SrcSent
    {
        /// <summary>
        /// Stores the text unchanged; the tokenization has to happen before this call.
        /// </summary>
        public Sentence(String sentence) : base(sentence) { }
    }
}
