using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AcadCOM.Tests
{
    /// <summary>
    /// The AutoCAD stand-in host with the plug-in it loads, started on a drawing in its folder.
    /// </summary>
    public sealed class AcadHost : StandInHosts.HostProcess
    {
        public AcadHost() : base("acad-") { }

        public void Start(string drawing)
        {
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "AutoCADHost", "AutoCADHost.exe");
            Start("\"" + host + "\" \"" + drawing + "\"", Dir, false);
        }

        /// <summary>Starts the host on the drawing, types the lines and gives the output.</summary>
        public string Run(string drawing, params string[] lines)
        {
            Start(drawing);
            return Finish(lines);
        }

        public string Temp(string name) { return System.IO.File.ReadAllText(Dir + name); }

        /// <summary>
        /// Mono's net.pipe listener is a Unix socket in the temp folder while the service is open; it
        /// appears a moment after Open. Waits up to ten seconds for it.
        /// </summary>
        public bool ServiceListening()
        {
            Stopwatch sw = Stopwatch.StartNew();
            bool listening;
            while (!(listening = Directory.GetFileSystemEntries(Dir, "CoreFxPipe_com.rennetor.bidirectional.llacad.42a*").Length == 1) && sw.Elapsed.TotalSeconds < 10)
                System.Threading.Thread.Sleep(50);
            return listening;
        }
    }
}
