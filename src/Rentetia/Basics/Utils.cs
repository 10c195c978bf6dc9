using System;

namespace Rentetia.Basics
{
    public static class Utils
    {
        /// <summary>
        /// Elapsed time as h:mm:ss, for the progress line.
        /// </summary>
        public static string TimeDiff(DateTime start, DateTime now)
        {
            TimeSpan span = now - start;
            return string.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
        }

        /// <summary>
        /// "1-2,1-3" gives the experiment-run pairs {"1-2", "1-3"}; null leaves settings as they are.
        /// </summary>
        public static void ParseWeightSettings(string value, ref string[] settings)
        {
            if (value != null)
                settings = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// "start:mid:end", 0-based record numbers: training takes start..mid, testing mid+1..end;
        /// a mid of -1 gives both the whole range. Null keeps the defaults.
        /// </summary>
        public static void ParseInterval(string value, ref int start, ref int mid, ref int end)
        {
            if (value == null) return;
            string[] parts = value.Split(':');
            start = int.Parse(parts[0]);
            mid = int.Parse(parts[1]);
            end = int.Parse(parts[2]);
        }
    }
}
