using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalviTia.Tests
{
    /// <summary>
    /// The SolidWorks stand-in host with the add-in it loads; its folder is also its home (settings,
    /// registry).
    /// </summary>
    public sealed class SwHost : StandInHosts.HostProcess
    {
        public SwHost() : base("sw-") { }

        public void Start()
        {
            Start("SolidWorksHost.exe", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "SolidWorksHost"), true);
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
    }
}
