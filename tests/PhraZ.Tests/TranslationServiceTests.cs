/*
 * Starts the decoder service once for the test class in a scratch directory and checks SOAP
 * translations of sample sentences, including input with several sentences.
 */
using System;
using System.Xml;
using Xunit;

namespace PhraZTests
{
    /// <summary>Tree B's translation service, started under mono-service on the sample.</summary>
    public class TranslationServiceTests : IClassFixture<TranslationServiceTests.Service>
    {
        public class Service : IDisposable
        {
            readonly string lockFile = Helpers.StartService("PhraZDecoder.exe", Helpers.Scratch());

            public void Dispose() { Helpers.StopService(lockFile); }
        }

        /// <summary>
        /// Text goes into the envelope unescaped, and the text of the first TranslateResult element
        /// is returned.
        /// </summary>
        static string Translate(string text)
        {
            string reply = Helpers.Soap("http://localhost:8733/PhraZ/Translator", "http://Rentetia.PhraZ.PhraZDecoder/ITranslator/Translate",
                "<Translate xmlns=\"http://Rentetia.PhraZ.PhraZDecoder\"><input>" + text + "</input></Translate>");
            var doc = new XmlDocument();
            doc.LoadXml(reply);
            return doc.GetElementsByTagName("TranslateResult")[0].InnerText;
        }

        [Fact]
        public void TranslatesOverSoap()
        {
            Assert.Equal("our plane is very big", Translate("我们 的 飞机 很 大"));
        }

        [Fact]
        public void TranslatesEachSentenceInOrder()
        {
            // Sentences come back joined in input order with their punctuation, and the expected
            // output keeps the untranslated word as given.
            Assert.Equal("their plane is very big 。 we like 汽车 ！", Translate("他们 的 飞机 很 大 。 我们 喜欢 汽车 ！"));
        }
    }
}
