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

        /// <summary>
        /// Must run before Model is touched, since Model reads para in its static initialisers.
        /// </summary>
        public static void SetParameterReader(string strOption)
        {
            para = new ParameterReader(strOption ?? "");
        }
    }
}
