/*
 * Contract for rewriting one translation string into its postprocessed form.
 */
namespace PhraZ
{
    public interface ITranslationOptionPostprocess
    {
        string Postprocess(string input);
    }
}
