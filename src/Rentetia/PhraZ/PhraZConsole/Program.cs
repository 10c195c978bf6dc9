using Rentetia.Basics;
using Rentetia.PhraZ.PhraZDecoder;

namespace Rentetia.PhraZ
{
    class Program
    {
        static void Main(string[] args)
        {
            // The reader must be set before Model or RunPhraZ is touched.
            ParameterReader.SetParameterReader(args);
            RunPhraZ.Run();
        }
    }
}
