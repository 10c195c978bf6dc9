using System;
using System.Diagnostics;
using System.IO;

namespace PhraZ.Tests
{
    /// <summary>
    /// Runs the program's exes in processes of their own, in a scratch copy of samples/.
    /// </summary>
    public static class Helpers
    {
        public static string OutDir => System.AppDomain.CurrentDomain.BaseDirectory;

        public static string Root
        {
            get
            {
                string dir = OutDir;
                while (!Directory.Exists(Path.Combine(dir, "samples"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>A fresh folder holding a copy of samples/.</summary>
        public static string Scratch()
        {
            string dir = Path.Combine(Path.GetTempPath(), "phraz-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Root, "samples"), Path.Combine(dir, "samples"));
            return dir;
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>Runs an exe of the build under mono in dir; returns its exit code and output.</summary>
        public static (int code, string output) Run(string exe, string dir, string args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(OutDir, exe) + "\" " + args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output + err.Result);
            }
        }
    }
}
