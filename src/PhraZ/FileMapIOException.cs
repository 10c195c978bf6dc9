/*
 * Defines an IOException that can carry a Win32 error code. When the code is nonzero, Message
 * appends it in parentheses, for example "base message (5)".
 */
using System;
using System.IO;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace PhraZ
{
	public class FileMapIOException : IOException
	{
		int m_win32Error = 0;
		public int Win32ErrorCode
		{
			get{
				return m_win32Error;
			}
		}

		 public override string Message
		{
			get{
				if (Win32ErrorCode != 0)
					return base.Message + " (" + Win32ErrorCode + ")";
				else
					return base.Message;
			}
		}
	
		/// <summary>
		/// Keeps the base class's default message and stores only the code.
		/// </summary>
		public FileMapIOException(int error) : base()
		{
			m_win32Error = error;
		}

		public FileMapIOException(string message)
			:base(message)
		{
		}

		public FileMapIOException(string message, Exception innerException)
			:base(message, innerException)
		{
		}
	}


}
