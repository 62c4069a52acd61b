using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs a built program under Mono in a new temporary folder, with the stand-ins of stubs/
    /// set up as the README says.
    /// </summary>
    class MonoRun : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly ProcessStartInfo StartInfo = new ProcessStartInfo("mono") { UseShellExecute = false, RedirectStandardOutput = true };

        public MonoRun()
        {
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
                stubs = Path.GetDirectoryName(stubs);
            stubs = Path.Combine(stubs, "stubs");
            string native = Path.Combine(stubs, "bin", "native");
            Directory.CreateDirectory(Folder);
            StartInfo.WorkingDirectory = Folder;
            StartInfo.EnvironmentVariables["PATH"] = Path.Combine(stubs, "path") + ":" + Path.Combine(Folder, "handlers") + ":" + Environment.GetEnvironmentVariable("PATH");
            StartInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = native;
            StartInfo.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(native, "kernel32.dll");
        }

        public string PathOf(string relative)
        {
            return Path.Combine(Folder, relative);
        }

        /// <summary>Writes a file, making its folder; executable files get a shell script's mode.</summary>
        public string Write(string relative, string text, bool executable = false)
        {
            string path = PathOf(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            if (executable)
                Process.Start("chmod", "+x '" + path + "'").WaitForExit();
            return path;
        }

        public string Run(string exe, string arguments = "")
        {
            StartInfo.Arguments = "'" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "' " + arguments;
            using (Process process = Process.Start(StartInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                // A program that hangs is ended after two minutes, so the test fails instead.
                if (!process.WaitForExit(120000))
                    process.Kill();
                return output.Result;
            }
        }

        /// <summary>Waits, at most ten seconds, for what a program started but did not wait for; the caller asserts after.</summary>
        public static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
