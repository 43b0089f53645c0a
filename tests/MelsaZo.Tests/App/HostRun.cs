using System;
using System.Diagnostics;
using System.IO;

namespace MelsaZo.Tests.App
{
    /// <summary>Runs the host program (stubs/Host) in a process of its own, feeds it commands, returns what it printed.</summary>
    public sealed class HostRun : IDisposable
    {
        /// <summary>The repository: tests/MelsaZo.Tests/bin/&lt;Configuration&gt;/net10.0/ is five folders below it.</summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));

        public string Data { get; }
        public string Sdcard { get; }

        public HostRun()
        {
            string root = Path.Combine(Path.GetTempPath(), "melsazo-test-" + Guid.NewGuid().ToString("N"));
            Data = Path.Combine(root, "data");
            Sdcard = Path.Combine(root, "sdcard");
            Directory.CreateDirectory(Data);
            Directory.CreateDirectory(Sdcard);
        }

        /// <summary>Starts the app with these options, sends the commands (quit is added) and returns standard output.</summary>
        public string Run(string options, params string[] commands)
        {
            string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            string host = Path.Combine(Root, "stubs", "Host", "bin", configuration, "net10.0", "MelsaZo.Host.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{host}\" --data \"{Data}\" --sdcard \"{Sdcard}\" {options}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            using (Process process = Process.Start(start))
            {
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                var stdout = process.StandardOutput.ReadToEndAsync();
                foreach (string command in commands)
                {
                    process.StandardInput.WriteLine(command);
                }
                process.StandardInput.WriteLine("quit");
                process.StandardInput.Close();
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                }
                return stdout.Result;
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Path.GetDirectoryName(Data), true); } catch (IOException) { }
        }
    }
}
