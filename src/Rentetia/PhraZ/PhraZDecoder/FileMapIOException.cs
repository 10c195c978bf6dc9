/*
 * Defines an IOException that can carry a Win32 error code, and appends that code in parentheses
 * to the message whenever it is nonzero.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
    public class FileMapIOException : System.IO.IOException
    {
        private int m_win32Error = 0;

        public int Win32ErrorCode
        {
            get { return m_win32Error; }
        }

        public override string Message
        {
            get
            {
                if (Win32ErrorCode != 0)
                    return base.Message + " (" + Win32ErrorCode + ")";
                else
                    return base.Message;
            }
        }
        
        /// <summary>
        /// Only the code is set here, so Message is the base class's default text followed by the
        /// code, for example " (5)".
        /// </summary>
        public FileMapIOException(int error)
        {
            m_win32Error = error;
        }

        /// <summary>
        /// The string constructors leave the code at 0, so Message returns the given text
        /// unchanged.
        /// </summary>
        public FileMapIOException(string message)
            : base(message)
        {

        }

        public FileMapIOException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
