// Stand-in for the simulation program's Java desktop and the in-process bridge to it. The real
// bridge starts a JVM from the install root and passes string commands both ways; this one keeps
// what the add-in sends, answers it, and lets a typed command or a test call into .NET as the
// desktop would.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.Bridge
{
    /// <summary>
    /// Java-to-.NET call: a command id and its string arguments, answered with a string.
    /// </summary>
    public delegate string CallDotNetDelegate(string commandId, params string[] arguments);

    public static partial class JavaBridge
    {
        /// <summary>
        /// Raised for every call the desktop makes into .NET.
        /// </summary>
        public static event CallDotNetDelegate CallDotNetFunc;

        /// <summary>
        /// Each call the add-in made into Java, as the id followed by its arguments.
        /// </summary>
        public static readonly List<string[]> Received = new List<string[]>();

        /// <summary>
        /// Replies the desktop gives by command id; an id that is not listed is answered "".
        /// </summary>
        public static readonly Dictionary<string, string> Replies = new Dictionary<string, string>();

        /// <summary>
        /// Where the desktop says what it got; null keeps it quiet.
        /// </summary>
        public static TextWriter Log = Console.Out;

        public static bool IsRunning { get; private set; }
        public static string CsRoot { get; private set; }
        public static string ProductName { get; private set; }

        public static void Initialize(string csRoot, string assyRoot, string productName, bool debug)
        {
            CsRoot = csRoot;
            ProductName = productName;
            IsRunning = true;
            Log?.WriteLine("java: desktop started for " + productName + " from " + csRoot);
            // The simulation program makes its preferences file at start when it is missing.
            string prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rennetor/v42a/rennetor.prefs");
            if (!File.Exists(prefs))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(prefs));
                File.WriteAllText(prefs, "");
            }
            FillCadCommands();
        }

        public static void Destroy()
        {
            IsRunning = false;
            CallDotNetFunc = null;
            Log?.WriteLine("java: desktop stopped");
        }

        public static string CallJava(string commandId, string[] args)
        {
            args = args ?? new string[0];
            List<string> call = new List<string> { commandId };
            call.AddRange(args);
            Received.Add(call.ToArray());
            Log?.WriteLine("java <- " + string.Join(" ", call));
            string reply;
            if (Replies.TryGetValue(commandId, out reply))
            {
                return reply;
            }
            switch (commandId)
            {
                case "ADDSAVEDATA":
                    SaveData[args[1]] = new List<string>(args.Skip(2));
                    return "success";
                case "RESETSAVEDATA":
                    SaveData.Remove(args[1]);
                    return "success";
                case "SAVEMPHCMD":
                    return SaveModel(args.Length > 2 && args[1] == "save" ? args[2] : ModelPath);
                case "GETPREFSIZE":
                    // The preference view fills the window whose handle it is given (desktop, view, handle).
                    Control view = Control.FromHandle(new IntPtr(long.Parse(args[2])));
                    return view.ClientSize.Width + "," + view.ClientSize.Height;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The save data files the add-in handed over, by the folder they are stored under in the
        /// .mph.
        /// </summary>
        public static readonly Dictionary<string, List<string>> SaveData = new Dictionary<string, List<string>>();

        /// <summary>
        /// Where the model was last saved; null before the first save.
        /// </summary>
        public static string ModelPath { get; set; }

        /// <summary>
        /// Writes the model as a plain .mph: a zip with a model.xml and the save data files.
        /// </summary>
        private static string SaveModel(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "cancel";
            }
            File.Delete(path);
            using (ZipArchive mph = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (StreamWriter model = new StreamWriter(mph.CreateEntry("model.xml").Open()))
                {
                    model.Write("<model/>");
                }
                foreach (KeyValuePair<string, List<string>> folder in SaveData)
                {
                    foreach (string file in folder.Value)
                    {
                        mph.CreateEntryFromFile(file, folder.Key + "/" + Path.GetFileName(file));
                    }
                }
            }
            ModelPath = path;
            return "success";
        }

        /// <summary>
        /// A call from the desktop into .NET, as the bridge raises it.
        /// </summary>
        public static string CallDotNet(string commandId, params string[] args)
        {
            if (DesktopCalls.ContainsKey(commandId))
            {
                return DesktopCalls[commandId](args);
            }
            if (CallDotNetFunc == null)
            {
                throw new InvalidOperationException("The bridge is not connected");
            }
            string reply = CallDotNetFunc(commandId, args);
            Log?.WriteLine("java -> " + commandId + ": " + reply);
            return reply;
        }
    }
}
