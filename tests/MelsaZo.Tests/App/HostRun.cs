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

        /// <summary>Picks ASTronic_01 from the device list and registers it as a T-Max: the app then connects.</summary>
        public static readonly string[] RegisterAndConnect =
        {
            "until ASTronic_01 20000", "tap ASTronic_01", "until imgBtnTmax", "tap imgBtnTmax", "until 是", "tap 是"
        };

        // the controller's factory memory, normal mode: front extend 40, compress 41, rear extend 42, compress 43
        // (home shows 95 minus each; rear compress 43 -> 52 is the last value UIModel writes); the progress dialog
        // closes once the state machine has read the memory, shortly after the first values
        public static readonly string[] HomeReady = { "until #tvCompressValue \"52\" 20000", "wait 3000" };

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

        /// <summary>The memory file of the simulated controller ASTronic_01 in the data folder.</summary>
        public string Controller
        {
            get { return Path.Combine(Data, "controller_001122334401.txt"); }
        }

        /// <summary>What the host printed for the last run of a command (up to the next command).</summary>
        public static string After(string output, string command)
        {
            string rest = output.Substring(output.LastIndexOf("> " + command + "\n") + command.Length + 3);
            int next = rest.IndexOf("\n> ");
            return next < 0 ? rest : rest.Substring(0, next + 1);
        }

        public void Dispose()
        {
            try { Directory.Delete(Path.GetDirectoryName(Data), true); } catch (IOException) { }
        }
    }
}
