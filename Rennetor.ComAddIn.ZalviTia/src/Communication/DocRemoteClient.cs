using System.Diagnostics;
using System.IO;
using Rennetor.ComAddIn.AddIn;

namespace Communication.Communication.DocClient
{
    /// <summary>
    /// Opens the simulation program's documentation installed under &lt;CsRoot&gt;/doc.
    /// </summary>
    public static class DocRemoteClient
    {
        /// <summary>
        /// Opens the help page of a topic, &lt;CsRoot&gt;/doc/help/&lt;topic&gt;.html. Returns false when it is not installed.
        /// </summary>
        public static bool ShowHelp(string topic)
        {
            return Open(Path.Combine(CsPaths.CsRoot, "doc", "help", topic + ".html"));
        }

        /// <summary>
        /// Opens the start page of the documentation, &lt;CsRoot&gt;/doc/help/index.html. Returns false when it is not installed.
        /// </summary>
        public static bool ShowHelpDesk()
        {
            return Open(Path.Combine(CsPaths.CsRoot, "doc", "help", "index.html"));
        }

        private static bool Open(string page)
        {
            if (!File.Exists(page))
            {
                DebugMsgOut.writeToFile("Help page not installed: " + page, LogLevel.Warning);
                return false;
            }
            Process.Start(page);
            return true;
        }
    }
}
