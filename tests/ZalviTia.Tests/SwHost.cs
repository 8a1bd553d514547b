using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalviTia.Tests
{
    /// <summary>
    /// Runs the SolidWorks stand-in host as the README says, with the add-in it loads, in a folder of
    /// its own that is also its home (settings, registry) and temp folder.
    /// </summary>
    public sealed class SwHost : IDisposable
    {
        // Short, because the service's socket path in it may not exceed 106 characters.
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sw-" + Guid.NewGuid().ToString("N").Substring(0, 8)) + "/";
        private Process _process;
        private readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();

        public SwHost() { Directory.CreateDirectory(Dir); }

        /// <summary>Writes a document (or any input file) in the test's folder; gives its path.</summary>
        public string File(string name, params string[] lines)
        {
            System.IO.File.WriteAllLines(Dir + name, lines);
            return Dir + name;
        }

        public void Start()
        {
            string bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "SolidWorksHost");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "SolidWorksHost.exe")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = bin
            };
            psi.EnvironmentVariables["TMPDIR"] = Dir;
            psi.EnvironmentVariables["HOME"] = Dir;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            _process = Process.Start(psi);
            // Mono's named-pipe listener writes trace lines of its own at any time; they are left out.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null && !e.Data.StartsWith("NamedPipeChannelListener.")) lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        /// <summary>Types the lines, ends the input and waits for the host to end; gives its output.</summary>
        public string Finish(params string[] lines)
        {
            foreach (string line in lines)
                _process.StandardInput.WriteLine(line);
            _process.StandardInput.Close();
            Assert.True(_process.WaitForExit(120000), "the host did not end:\n" + Output);
            _process.WaitForExit();
            Assert.True(_process.ExitCode == 0, "exit " + _process.ExitCode + ":\n" + Output);
            return Output;
        }

        /// <summary>Starts the host, types the lines and gives the output.</summary>
        public string Run(params string[] lines)
        {
            Start();
            return Finish(lines);
        }

        /// <summary>The output of one typed command: from its echo to the next command's echo.</summary>
        public static string Answer(string output, string command)
        {
            int start = output.IndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, "no \"" + command + "\" in:\n" + output);
            start += command.Length + 3;
            int end = output.IndexOf("\n> ", start - 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start + 1);
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
                _process.Kill();
            Directory.Delete(Dir, true);
        }
    }
}
