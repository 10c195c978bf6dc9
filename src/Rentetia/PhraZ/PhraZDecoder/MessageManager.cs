/*
 * Holds a fixed table of user-facing messages keyed by short IDs, plus the two handlers that other
 * managers attach to their message events. The static constructor builds a single instance, so
 * GetMessage works on first access without setup. Regular messages print to standard output. Fatal
 * ones throw an Exception carrying the text, so raising a fatal event stops the caller unless it
 * is caught.
 */
using System;
using System.Collections.Generic;

namespace Rentetia.PhraZ.PhraZDecoder
{
    /// <summary>
    /// Event payload carrying one message string; the parameterless form uses an empty string.
    /// </summary>
    public class MessageArgs : EventArgs
    {
        public string message;

        public MessageArgs() { message = ""; }

        public MessageArgs(string message) { this.message = message; }
    }

    public class MessageManager
    {
        public IDictionary<string, MessageArgs> messageDict;
        /// <summary>
        /// Shared instance behind GetMessage, created once by the static constructor.
        /// </summary>
        static MessageManager mm;

        static MessageManager()
        {
            mm = new MessageManager();
        }

        public MessageManager()
        {
            // IDs are grouped by prefix: PARAMETER, LMM, TMM, LRMM, LM, TM and RM. Each ID maps to
            // a single MessageArgs object that GetMessage returns on every lookup, so changing its
            // message affects later callers.
            messageDict = new Dictionary<string, MessageArgs>();
            //parameter
            messageDict["PARAMETER_CS-1"] = new MessageArgs("[single translation/reordering model, single language model]");
            messageDict["PARAMETER_CS-2"] = new MessageArgs("[multiple translation/reordering models, single language model]");
            messageDict["PARAMETER_CS-3"] = new MessageArgs("[single translation/reordering model, multiple language models]");
            messageDict["PARAMETER_CS-4"] = new MessageArgs("[multiple translation/reordering model, multiple language models]");
            messageDict["PARAMETER_CS-5"] = new MessageArgs("Warning : CharacterCount feature is not suggested if the taget language is English");
            //Terminating message
            messageDict["PARAMETER_CS-6"] = new MessageArgs("#multiple translation/reordering model should equal to #multiple language models");

            //language model manager
            messageDict["LMM_CS-1"] = new MessageArgs("Conflict configuration of #LM segmenters and #Language Models, #LM = 1 or #LM = #LM segmenters");
            messageDict["LMM_CS-2"] = new MessageArgs("Loaging language model(s)");

            //translation model manager
            messageDict["TMM_CS-1"] = new MessageArgs("Loading translation model(s)");
            //lexical reordering model mananger
            messageDict["LRMM_CS-1"] = new MessageArgs("Loading lexical reordering model(s)");

            //Language Model
            messageDict["LM_CS-1"] = new MessageArgs("Only \"ICTCLAS\", \"Char\", and \"Default\" can be used as force segmenters!");

            //translation model
            messageDict["TM-7"] = new MessageArgs("TM: Step  8: Computing scores in E2C direction");
            messageDict["TM-8"] = new MessageArgs("TM: Step  9: Sorting the inverse file \t\t");
            messageDict["TM-9"] = new MessageArgs("TM: Step 10: Combining files of two directions \t");

            //reordering model
            messageDict["RM-1"] = new MessageArgs("RM: Step  1. Sorting Orientation File \t");
            messageDict["RM-2"] = new MessageArgs("RM: Step  2. Computing Smoothing Factor");
            messageDict["RM-3"] = new MessageArgs("RM: Step  3. Lexical Reordering Scoring");

        }

        /// <summary>
        /// An unknown ID throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public static MessageArgs GetMessage(string eventID)
        {
            return mm.messageDict[eventID];
        }

        /// <summary>
        /// sender is ignored; with appendNewLine false the text is written without a newline, so
        /// the next output continues on the same line.
        /// </summary>
        public static void ShowRegularMessage(object sender, MessageArgs e, bool appendNewLine = true)
        {
            if (appendNewLine)
                Console.WriteLine(e.message);
            else
                Console.Write(e.message);
        }

        /// <summary>
        /// Never returns normally: the message becomes an Exception, and sender and appendNewLine
        /// are ignored.
        /// </summary>
        public static void ShowFatalErrorMessage(object sender, MessageArgs e, bool appendNewLine = true)
        {
            throw new Exception(e.message);
        }
    }
}
