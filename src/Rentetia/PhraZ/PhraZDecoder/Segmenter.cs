/*
 * Provides three IForceSegmenter implementations: one returns its input unchanged, one splits it
 * into characters through CharacterSegmenter, and one passes gb2312 bytes to a native segmentation
 * library and decodes what comes back. The native one extends PATH with the library's directory
 * and initializes the library in its static constructor, once per process, before the first
 * Segment call.
 */
using System;

using Rentetia.ZLEX.CharSeg;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class DefaultSegmenter : IForceSegmenter
    {
        public string Segment(String input)
        {
            return input;
        }
    }

    public class CharSegmenter : IForceSegmenter
    {
        public string Segment(String input)
        {            
            return CharacterSegmenter.SplitChar(input);            
        }

        public static int GetCharNumber(string input)
        {
            return CharacterSegmenter.GetCharNumber(input);
        }
    }

    public class ICTCLASSegmenter : IForceSegmenter
    {
        [System.Runtime.InteropServices.DllImport("ICTCLAS_CPP_DLL.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr SegmentSentence(byte[] input, byte[] output, int isPosTag);

        [System.Runtime.InteropServices.DllImport("ICTCLAS_CPP_DLL.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr SegmentFile(byte[] input, byte[] output, byte[] path, int isPosTag, byte[] dict);

        [System.Runtime.InteropServices.DllImport("ICTCLAS_CPP_DLL.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr Init(byte[] path, byte[] dict);

        [System.Runtime.InteropServices.DllImport("ICTCLAS_CPP_DLL.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr Exit();

        /// <summary>
        /// This field initializer runs before the static constructor body, which also uses it to
        /// encode the library path.
        /// </summary>
        static System.Text.Encoding enc = System.Text.Encoding.GetEncoding("gb2312");

        static ICTCLASSegmenter()
        {
            string path = @"E:\rentetia\Code\bin\ICTCLAS";
            string envPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            envPath = envPath + ";" + path;
            // PATH changes only for this process, and Windows searches it when loading the
            // imported DLL on its first call.
            Environment.SetEnvironmentVariable("PATH", envPath);
            byte[] strPath = enc.GetBytes(path);
            Init(strPath, null);
        }

        public string Segment(String input)
        {

            // The native routine reads up to a terminating zero byte.
            byte[] str = enc.GetBytes(input + "\0");
            // Output has room for a space after every input byte; unused trailing zero bytes are
            // trimmed after decoding.
            byte[] bytes = new byte[1000 + 2 * str.Length];

            // Passes 0 as isPosTag and ignores the returned pointer, reading the result from bytes
            // instead; four Chinese characters encode to 8 gb2312 bytes plus the terminator, so
            // the buffer gets 1018 bytes.
            SegmentSentence(str, bytes, 0);
            return enc.GetString(bytes).TrimEnd(new char[] { '\0' });
        }
    }
}
