/*
 * Entry point. With command-line arguments it builds an SmtModel from them and runs the named
 * mode: MERT weight training, training followed by test-set decoding, or decoding with fixed
 * weights. Without arguments it loads the web-service model from the configured files and
 * translates one sample sentence. WebTranslation is the path for hosted use, rebuilding the model
 * from the given table texts before decoding the input.
 */
using System;
using System.IO;
using System.Text;
namespace PhraZ
{
    class Program
    {
        #region 以下为原来运行程序样式
        static SmtModel smtModel;

        private static void ModeMERT()
        {
            smtModel.CreateModel(Stage.Training);

            MertTrainer mert = new MertTrainer();
            mert.DisplaySetting();
            // Runs nMERT rounds, each receiving its index, and then FinishedMERT.
            for (int i = 0; i < SmtModel.nMERT; i++)
            {
                mert.Run(i);
            }
            mert.FinishedMERT();
        }

        private static void ModeAll()
        {
            smtModel.CreateModel(Stage.Training);

            MertTrainer mert = new MertTrainer();
            mert.DisplaySetting();
            for (int i = 0; i < SmtModel.nMERT; i++)
            {
                mert.Run(i);
            }
            mert.FinishedMERT();

            // After training, the model switches to the testing stage before decoding.
            smtModel.EnterIntoStage(Stage.Testing);
            Decoder decoder = new Decoder();
            decoder.DecodeFile();
        }

        private static void ModeDecode()
        {
            smtModel.CreateModel(Stage.Decoding);
            Decoder decoder = new Decoder();
            decoder.DecodeFile(SmtModel.weightGroup);
        }
        #endregion

        /// <summary>
        /// 主要是web调用的翻译函数 返回字符串:最优翻译结果.
        /// </summary>
        /// <param name="wsSmtModel">模型</param>
        /// <param name="input">原句子</param>
        /// <param name="tTable">tTable: localized translation table</param>
        /// <param name="rTable">rTable: localized reordering model</param>
        /// <returns></returns>
        public static string WebTranslation(WebServiceSmtModel wsSmtModel, string input, string tTable, string rTable,
            SLM slm, WordDictionary wordDictionary = null)
        {
            //建立SMT提供接口
            wsSmtModel.CreateModel(slm, tTable, rTable, wordDictionary);
            return Decoder.DecodeAsWebService(input);
        }

        /// <summary>
        /// 主函数，加载模型并翻译一个示例句子
        /// </summary>
        static void Main(string[] args)
        {
            // With arguments the program runs the mode they name: mert, all or decode.
            if (args.Length > 0)
            {
                smtModel = new SmtModel(args);
                // An unknown mode name runs nothing and the program exits.
                if (SmtModel.mode == "mert") ModeMERT();
                else if (SmtModel.mode == "all") ModeAll();
                else if (SmtModel.mode == "decode") ModeDecode();
                return;
            }
            // 加载生成web模型
            WebServiceSmtModel wsSmtModel = new WebServiceSmtModel();
            SLM slm = new SLM(SmtModel.lmFile);

            WordDictionary wd = new WordDictionary(SmtModel.eVocFile,
                new UTF8Encoding());
            
            string tt, rt;
            // Both model files are read whole into memory, because CreateModel takes the table
            // texts rather than file names.
            using (StreamReader TM = new StreamReader(SmtModel.decodeTranslationModel))
            using (StreamReader RM = new StreamReader(SmtModel.decodeReorderingModel))
            {
                tt = TM.ReadToEnd();
                rt = RM.ReadToEnd();
            }
            
            Console.WriteLine(WebTranslation(wsSmtModel, "我们 的 飞机", tt, rt, slm, wd));
            Console.ReadKey();
        }
    }
}
