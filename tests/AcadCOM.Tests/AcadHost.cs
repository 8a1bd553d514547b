using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AcadCOM.Tests
{
    /// <summary>
    /// Runs the AutoCAD stand-in host as the README says, in a folder of its own that is also its
    /// temp folder (TMPDIR), so the export files and the pipe's socket land there.
    /// </summary>
    public sealed class AcadHost : IDisposable
    {
        // Short, because the pipe's socket path in it (this path + 55 characters) may not exceed 106 characters.
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "acad-" + Guid.NewGuid().ToString("N").Substring(0, 8)) + "/";
        private Process _process;
        private readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();

        public AcadHost() { Directory.CreateDirectory(Dir); }

        public string Drawing(string name, params string[] lines)
        {
            File.WriteAllLines(Dir + name, lines);
            return Dir + name;
        }

        public void Start(string drawing)
        {
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "AutoCADHost", "AutoCADHost.exe");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + host + "\" \"" + drawing + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Dir
            };
            psi.EnvironmentVariables["TMPDIR"] = Dir;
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
            Assert.True(_process.WaitForExit(60000), "the host did not end:\n" + Output);
            _process.WaitForExit();
            Assert.Equal(0, _process.ExitCode);
            return Output;
        }

        /// <summary>Starts the host on the drawing, types the lines and gives the output.</summary>
        public string Run(string drawing, params string[] lines)
        {
            Start(drawing);
            return Finish(lines);
        }

        public string Temp(string name) { return File.ReadAllText(Dir + name); }

        /// <summary>
        /// Mono's net.pipe listener is a Unix socket in the temp folder while the service is open; it
        /// appears a moment after Open. Waits up to ten seconds for the given state.
        /// </summary>
        public bool ServiceListening(bool expected)
        {
            Stopwatch sw = Stopwatch.StartNew();
            bool listening;
            while ((listening = Directory.GetFileSystemEntries(Dir, "CoreFxPipe_com.rennetor.bidirectional.llacad.42a*").Length == 1) != expected && sw.Elapsed.TotalSeconds < 10)
                System.Threading.Thread.Sleep(50);
            return listening;
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
                _process.Kill();
            Directory.Delete(Dir, true);
        }
    }
}
