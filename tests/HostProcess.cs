using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace StandInHosts
{
    /// <summary>
    /// Runs a stand-in host program as the README says, in a folder of its own that is also its temp
    /// folder (TMPDIR), where export files and the service's socket land; types its input and keeps
    /// its output.
    /// </summary>
    public abstract class HostProcess : IDisposable
    {
        // Short, because the service's socket path in it may not exceed 106 characters.
        public readonly string Dir;
        private Process _process;
        private readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();

        protected HostProcess(string prefix)
        {
            Dir = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N").Substring(0, 8)) + "/";
            Directory.CreateDirectory(Dir);
        }

        /// <summary>Writes an input file (a document, a drawing) in the folder; gives its path.</summary>
        public string File(string name, params string[] lines)
        {
            System.IO.File.WriteAllLines(Dir + name, lines);
            return Dir + name;
        }

        /// <summary>Starts mono with the arguments; with ownHome the folder is the program's home too.</summary>
        protected void Start(string arguments, string workingDirectory, bool ownHome)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory
            };
            psi.EnvironmentVariables["TMPDIR"] = Dir;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (ownHome)
                psi.EnvironmentVariables["HOME"] = Dir;
            _process = Process.Start(psi);
            // Mono's named-pipe listener writes trace lines of its own at any time; they are left out.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null && !e.Data.StartsWith("NamedPipeChannelListener.")) lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        /// <summary>Waits until the output holds the text (the host answers each line in turn).</summary>
        public void WaitFor(string text)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                Assert.True(sw.Elapsed.TotalSeconds < 60 && !_process.HasExited, "no \"" + text + "\" in:\n" + Output);
                System.Threading.Thread.Sleep(50);
            }
        }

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

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
                _process.Kill();
            Directory.Delete(Dir, true);
        }
    }
}
