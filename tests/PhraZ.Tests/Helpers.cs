using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace PhraZTests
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

        /// <summary>A fresh folder holding a copy of samples/ (or of the folder given, under its own name).</summary>
        public static string Scratch(string folder = "samples")
        {
            string dir = Path.Combine(Path.GetTempPath(), "phraz-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Root, folder), Path.Combine(dir, Path.GetFileName(folder)));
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
                RedirectStandardInput = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Close();
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output + err.Result);
            }
        }
    

        /// <summary>Starts a service exe of the build under mono-service in dir; returns its lock file.</summary>
        public static string StartService(string exe, string dir)
        {
            string lockFile = Path.Combine(Path.GetTempPath(), "phraz-" + Guid.NewGuid().ToString("N") + ".lock");
            var psi = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + dir + " \"" + Path.Combine(OutDir, exe) + "\"")
            {
                UseShellExecute = false,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process.Start(psi).WaitForExit();
            return lockFile;
        }

        public static void StopService(string lockFile)
        {
            if (File.Exists(lockFile))
                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
        }

        /// <summary>Posts a SOAP 1.1 call, retrying while the service starts; returns the reply.</summary>
        public static string Soap(string url, string action, string body)
        {
            string envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + body + "</s:Body></s:Envelope>";
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                        client.Headers["SOAPAction"] = "\"" + action + "\"";
                        return client.UploadString(url, envelope);
                    }
                }
                catch (WebException) when (attempt < 120)
                {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
