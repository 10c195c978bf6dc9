using PhraZ;

namespace Rentetia.Basics
{
    /// <summary>
    /// The decoder's settings: "-key value" options first, then the exe's appSettings.
    /// </summary>
    public class ParameterReader : AppConfig
    {
        public static ParameterReader para;

        public ParameterReader(string strOption) : base(strOption) { }

        public ParameterReader(string[] args) : base(args) { }

        /// <summary>
        /// Must run before Model is touched, since Model reads para in its static initialisers.
        /// </summary>
        public static void SetParameterReader(string strOption)
        {
            para = new ParameterReader(strOption ?? "");
        }

        /// <summary>
        /// The command line as the shell split it, so a quoted value may hold spaces.
        /// </summary>
        public static void SetParameterReader(string[] args)
        {
            para = new ParameterReader(args);
        }
    }
}
