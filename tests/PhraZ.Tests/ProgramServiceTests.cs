/*
 * Starts the translation service once for the test class and sends SOAP requests carrying the
 * sentence plus phrase and reordering tables, checking that each reply follows the tables sent
 * with that call.
 */
using System;
using System.IO;
using System.Security;
using System.Xml;
using Xunit;

namespace PhraZTests
{
    /// <summary>Tree A's translation service, started under mono-service beside its LM and vocabulary.</summary>
    public class ProgramServiceTests : IClassFixture<ProgramServiceTests.Service>
    {
        public class Service : IDisposable
        {
            /// <summary>
            /// The field initializer starts the service when xUnit builds the shared fixture, and
            /// the returned lock file is what Dispose stops.
            /// </summary>
            readonly string lockFile = Helpers.StartService("LANRILIN-MT-Service.exe", Helpers.OutDir);

            public void Dispose() { Helpers.StopService(lockFile); }
        }

        /// <summary>
        /// Input is inserted unescaped while both tables are escaped, so callers must escape any
        /// markup in the input themselves.
        /// </summary>
        static string Translate(string input, string tTable, string rTable)
        {
            string reply = Helpers.Soap("http://localhost:8734/LANRILIN/MTService", "http://PhraZ/IWCFMTService/RunCtoETranslation",
                "<RunCtoETranslation xmlns=\"http://PhraZ\"><input>" + input + "</input><tTable>" + SecurityElement.Escape(tTable) +
                "</tTable><rTable>" + SecurityElement.Escape(rTable) + "</rTable></RunCtoETranslation>");
            var doc = new XmlDocument();
            doc.LoadXml(reply);
            return doc.GetElementsByTagName("RunCtoETranslationResult")[0].InnerText;
        }

        [Fact]
        public void EachCallTranslatesWithTheTablesItSends()
        {
            string samples = Path.Combine(Helpers.Root, "samples");
            string tTable = File.ReadAllText(Path.Combine(samples, "web", "tm.txt"));
            string rTable = File.ReadAllText(Path.Combine(samples, "tm", "reordering-table.txt"));
            Assert.Equal("our plane", Translate("我们 的 飞机", tTable, rTable));
            // Lowered scores on the plane entry must switch the output to aircraft, which shows
            // that tables are not reused across calls.
            Assert.Equal("our aircraft", Translate("我们 的 飞机", tTable.Replace("plane@@0.6 0.6 0.6 0.6", "plane@@0.01 0.01 0.01 0.01"), rTable));
            Assert.Equal("our plane", Translate(SecurityElement.Escape("((('我们',0,1),),(('的',0,1),('<NULL>',0,1),),(('飞机',0,1),),)"), tTable, rTable));
        }
    }
}
