/*
 * Defines a WCF service contract with two operations, each taking an input string and two table
 * strings and returning a string.
 */
using System.ServiceModel;

namespace PhraZ
{
    [ServiceContract(Namespace = "http://PhraZ")]
    public interface IWCFMTService
    {
        [OperationContract]
        string RunCtoETranslation(string input, string tTable, string rTable);

        [OperationContract]
        string RunEtoCTranslation(string input, string tTable, string rTable);
    }

    
}
