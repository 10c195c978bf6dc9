/*
 * Declares the enums, the reordering configuration struct and the delegate signatures shared
 * across the PhraZ namespace.
 */
using System;

namespace PhraZ
{
    public enum ModelType
    {
        MONO,
        MSD,
        MSLR,
        LR
    }

    public enum DirectionType
    {
        FORWARD,
        BACKWARD,
        BIDIRECTIONAL
    }
    /// <summary>
    /// The explicit values 0 to 3 fix each orientation's integer when it is cast to or from int.
    /// </summary>
    public enum OrientationType
    {
        MONO = 0,
        SWAP = 1,
        DLEFT = 2,
        DRIGHT = 3
    }

    public enum SideType
    {
        F,
        FE
    }

    public enum Stage
    {
        /// <summary>
        /// Decoding's value 0x03 equals the bitwise OR of Training and Testing.
        /// </summary>
        Training = 0x01,
        Testing = 0x02,
        Decoding = 0x03
    }
    public enum InputType
    {
        SENT,
        LATTICE,
        CN
    }

    public enum ConnectType
    {
        WORD,
        PHRASE,
        HIERO
    }

    public enum EvalMetric
    {
        NIST,
        IBM,
        SBP,
        TER
    }

    /// <summary>
    /// Groups one value from each of four enums: side, model, connection and direction.
    /// </summary>
    public struct ReorderingConfig
    {
        public SideType sT;
        public ModelType mT;
        public ConnectType cT;
        public DirectionType dT;
    }


    public delegate string DelegateGetKey(string c, string e);
    public delegate int DelegateGetReordering(Hypothesis h,Span s);
    public delegate float GetLMProbDelegate(int beg, int end, int[] wid);
}
