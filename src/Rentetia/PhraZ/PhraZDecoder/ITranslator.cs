/*
 * WCF service contract exposing one operation that maps an input string to an output string.
 */
using System.ServiceModel;

namespace Rentetia.PhraZ.PhraZDecoder
{
    [ServiceContract(Namespace = "http://Rentetia.PhraZ.PhraZDecoder")]
    public interface ITranslator
    {
        [OperationContract()]
        string Translate(string input);
    }
}
