// Stands in for the AutoCAD program: opens a drawing (the stand-in's text format), loads the
// plug-in assembly and starts its extension application as AutoCAD does, then takes typed input,
// one line each: a command registered with [CommandMethod], or a service operation of
// IBidirectionalService called on the plug-in's instance as the simulation program would call it.
// At the end of the input (or after "quit") AutoCAD's quit runs: BeginQuit, then Terminate.
//
// As in AutoCAD, the main thread is the UI thread with a message loop: the plug-in is created and
// initialized there and commands run there; service calls come from another thread (the input
// reader), as calls over the pipe do, so the plug-in marshals them itself.
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Rennetor.Bidirectional.Base;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Application;

namespace AutoCADHost
{
    public static class Program
    {
        private static IExtensionApplication _app;
        private static Control _ui;
        private static volatile bool _quit;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: AutoCADHost.exe <drawing.txt> [<plug-in.dll>] < commands");
                return 2;
            }
            string plugin = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "AcadCOM", "AcadCOM.dll");
            try
            {
                AcadApplication.DocumentManager.Open(Path.GetFullPath(args[0]), false);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                Console.Error.WriteLine("cannot open the drawing: " + e.Message);
                return 1;
            }
            AcadApplication.BeginQuit += (s, e) => _quit = true;
            _ui = new Control();
            _ui.CreateControl();

            Assembly assembly = Assembly.LoadFrom(plugin);
            Type type = assembly.GetCustomAttribute<ExtensionApplicationAttribute>()?.Type
                ?? assembly.GetTypes().First(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract);
            _app = (IExtensionApplication)Activator.CreateInstance(type);
            _app.Initialize();
            Console.WriteLine("Loaded {0}; drawing {1}", type.FullName, args[0]);

            new Thread(ReadInput) { IsBackground = true }.Start();
            System.Windows.Forms.Application.Run();
            // What the simulation program would see of the plug-in's service at the end: its host's state.
            Console.WriteLine("Service: " + ((System.ServiceModel.ServiceHost)typeof(BidirectionalBase).GetField("_bidirServiceHost", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_app)).State);
            // The program ends here without Mono's shutdown, which aborts the thread that its net.pipe
            // listener leaves waiting and at times crashes doing so.
            Console.Out.Flush();
            _exit(0);
            return 0;
        }

        [DllImport("libc")]
        private static extern void _exit(int status);

        private static void ReadInput()
        {
            string line;
            while (!_quit && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("Command: " + line);
                try
                {
                    Run(line);
                }
                catch (System.Exception e)
                {
                    while (e is TargetInvocationException && e.InnerException != null)
                        e = e.InnerException;
                    Console.WriteLine("error: {0}: {1}", e.GetType().Name, e.Message);
                }
            }
            _ui.Invoke((Action)(() =>
            {
                if (!_quit)
                    AcadApplication.Quit();
                _app.Terminate();
                System.Windows.Forms.Application.ExitThread();
            }));
        }

        private static void Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string name = words[0];
            string rest = words.Length > 1 ? words[1].Trim() : "";

            MethodInfo command = _app.GetType().Assembly.GetTypes().SelectMany(t => t.GetMethods())
                .FirstOrDefault(m => m.GetCustomAttributes<CommandMethodAttribute>().Any(a => string.Equals(a.GlobalName, name, StringComparison.OrdinalIgnoreCase)));
            if (command != null)
            {
                _ui.Invoke((Action)(() => command.Invoke(command.IsStatic ? null : _app, null)));
                return;
            }

            IBidirectionalService service = (IBidirectionalService)_app;
            string[] args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (name.ToLowerInvariant())
            {
                case "setequations": // setEquations name=expression ...
                    Print(service.setEquations(args.Length, args.Select(a => a.Split('=')[0]).ToArray(), args.Select(a => a.Substring(a.IndexOf('=') + 1)).ToArray()));
                    break;
                case "exportmodel2": // exportModel2 [assocFileName]
                    Print(service.exportModel2(rest));
                    break;
                case "exportmodel3": // exportModel3 <cadIdsFile> <needAllBodies>
                    Print(service.exportModel3(args[0], int.Parse(args[1])));
                    break;
                case "getgeomunit":
                    Print(service.getGeomUnit(int.Parse(rest)));
                    break;
                case "getlasterror":
                    Print(service.getLastError());
                    break;
                case "openmodel":
                    Print(service.openModel(rest));
                    break;
                case "savemodel":
                    Print(service.saveModel(rest));
                    break;
                case "close":
                    Print(service.close());
                    break;
                case "quit":
                    service.quit();
                    Console.WriteLine("-> (void)");
                    break;
                default:
                    Console.WriteLine("Unknown command \"{0}\".", name);
                    break;
            }
        }

        private static void Print(object result)
        {
            if (result is List<string> list)
            {
                Console.WriteLine("-> {0} item(s)", list.Count);
                foreach (string item in list)
                    Console.WriteLine("   " + item);
            }
            else if (result is string)
                Console.WriteLine("-> \"{0}\"", result);
            else
                Console.WriteLine("-> {0}", result);
        }
    }
}
