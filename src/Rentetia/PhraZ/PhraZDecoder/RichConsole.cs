using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Rentetia.PhraZ.PhraZDecoder
{
	/// <summary>
	/// Console helpers that set the console icon, font, title and size through kernel32.
	/// </summary>
	public static class RichConsole
		{
			/// <summary>
			/// set a icon for running console, in Windows style!
			/// </summary>
			/// <param name="hIcon"></param>
			/// <returns></returns>
			[DllImport("kernel32", EntryPoint = "SetConsoleIcon")]
			public static extern bool SetConsoleIcon(IntPtr hIcon);

			/// <summary>
			/// set a font for running console
			/// </summary>
			/// <param name="hOutput"></param>
			/// <param name="index"></param>
			/// <returns></returns>
			[DllImport("kernel32", EntryPoint = "SetConsoleFont")]
			private static extern bool SetConsoleFont(IntPtr hOutput, uint index);


			[DllImport("kernel32", EntryPoint = "GetStdHandle")]
			private static extern IntPtr GetStdHandle(StdHandle index);

			public static bool SetConsoleIcon(Icon icon)
			{
				return SetConsoleIcon(icon.Handle);
			}

			public static bool SetConsoleFont(uint index)
			{
				return SetConsoleFont(GetStdHandle(StdHandle.OutputHandle), index);
			}

			#region basic definition
			public static void SetMyConsole()
			{
				//chinese font
				SetConsoleFont(28);
				// The stock application icon is used as the console icon.
				SetConsoleIcon(SystemIcons.Application);
				Console.Title = "PhraZ 4.0"; // Windows
                // Window size is set in character columns and rows.
                Console.SetWindowSize(90, 30);
			}
			#endregion

			/// <summary>
			/// -11 is the standard output handle value for GetStdHandle.
			/// </summary>
			private enum StdHandle { OutputHandle = -11 };
		}
}
