// Stand-in for the simulation program's desktop as it lives inside a CAD program: what it calls on the CAD
// add-in's embedded-desktop object (views, size, progress cancel, blocking, closing, the splash window), and the
// table of render and selection calls (CsCommands) that the desktop fills for the add-in when it starts. It prints
// what it gets; its answers come from its inputs (its own selection) or from Replies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.Bridge
{
    public static partial class JavaBridge
    {
        /// <summary>
        /// The CAD add-in object the desktop runs in; the desktop finds its embedded-desktop object
        /// (ICadEmbeddedDesktop) there. Set by the CAD host.
        /// </summary>
        public static object CadHost { get; set; }

        /// <summary>
        /// The desktop's own selection, by dimension (0 vertices, 1 edges, 2 faces, 3 solids).
        /// </summary>
        public static readonly HashSet<string>[] Selection = { new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>() };

        /// <summary>
        /// Calls the desktop makes on its CAD host, by the name a typed desktop line gives them.
        /// </summary>
        private static readonly Dictionary<string, Func<string[], string>> DesktopCalls = new Dictionary<string, Func<string[], string>>
        {
            // view <viewId> [title] [icon]: place the view, title it, give it an icon, show it
            { "view", a =>
                {
                    object host = Desktop("GetHostForView", a[0]);
                    if (a.Length > 1) Desktop("SetTitle", a[0], a[1]);
                    if (a.Length > 2) Desktop("SetIcon", a[0], a[2]);
                    Desktop("ShowView", a[0]);
                    string place = host == null ? "no host" : Chain((Control)host);
                    Log?.WriteLine("java: view " + a[0] + " in " + place);
                    return place;
                } },
            { "size", a =>
                {
                    int[] at = (int[])Desktop("GetDesktopLocation");
                    string size = Desktop("GetWidth") + "x" + Desktop("GetHeight") + " at " + at[0] + "," + at[1];
                    Log?.WriteLine("java: desktop size " + size);
                    return size;
                } },
            // cancel <visible> <enabled>: the cancel button of the progress view
            { "cancel", a => { Desktop("SetCancel", bool.Parse(a[0]), bool.Parse(a[1]), a.Length > 2 ? a[2] : "", "Cancel", "Progress"); return ""; } },
            { "hideprogress", a => { Desktop("HideProgress", bool.Parse(a[0])); return ""; } },
            { "blocked", a => { Desktop("MainWindowBlocked", bool.Parse(a[0])); return ""; } },
            { "close", a => { Desktop("CloseRennetorDesktop"); return ""; } },
            // splash up <label> <tasks>: the add-in's splash (progress) window while the desktop works; splash down
            { "splash", a => { Splash(a[0] == "up" ? "SplashUp" : "SplashDown", a[0] == "up" ? new object[] { a[1], null, int.Parse(a[2]), true } : new object[0]); return ""; } },
        };

        private static void Splash(string method, object[] args)
        {
            Type status = CadHost.GetType().Assembly.GetTypes().First(t => t.Name == "StatusHandler");
            status.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        private static object Desktop(string method, params object[] args)
        {
            BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            object host = CadHost ?? throw new InvalidOperationException("The desktop runs in no CAD host");
            object desktop = host.GetType().GetFields(all).Select(f => f.GetValue(f.IsStatic ? null : host))
                .FirstOrDefault(v => v != null && v.GetType().GetInterface("ICadEmbeddedDesktop") != null)
                ?? throw new InvalidOperationException("The CAD host has no embedded desktop");
            try
            {
                return desktop.GetType().GetInterface("ICadEmbeddedDesktop").GetMethod(method).Invoke(desktop, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// A control and its parents, with their texts: where a view sits in the CAD window.
        /// </summary>
        private static string Chain(Control c)
        {
            List<string> parts = new List<string>();
            for (; c != null; c = c.Parent)
            {
                string text = c is TabPage page && page.ImageKey != "" ? c.Text + "\" icon \"" + page.ImageKey : c.Text;
                parts.Add(c.GetType().Name + (string.IsNullOrEmpty(text) ? "" : " \"" + text + "\""));
            }
            return string.Join(" < ", parts);
        }

        /// <summary>
        /// Fills the add-in's table of render and selection calls (Rennetor.ComAddIn.AddIn.CsCommands)
        /// when the add-in that has it starts the desktop.
        /// </summary>
        private static void FillCadCommands()
        {
            Type table = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Rennetor.ComAddIn.AddIn.CsCommands")).FirstOrDefault(t => t != null);
            if (table == null)
            {
                return;
            }
            Set(table, "SetWorldScale", (Action<float>)(scale => Log?.WriteLine("java: world scale " + scale.ToString(CultureInfo.InvariantCulture))));
            Set(table, "SetReservedArea", (Action<string, int, int, int, int>)((tag, left, top, right, bottom) => Log?.WriteLine("java: reserved area " + left + " " + top + " " + right + " " + bottom)));
            Set(table, "RenderScene", (Func<string, bool>)(tag => { Log?.WriteLine("java: render scene " + tag); return true; }));
            Set(table, "RenderDecorations", (Action<string>)(tag => Log?.WriteLine("java: render decorations " + tag)));
            Set(table, "RepaintNotify", (Action<string>)(tag => Log?.WriteLine("java: repaint " + tag)));
            Set(table, "DestroyNotify", (Action<string>)(tag => Log?.WriteLine("java: view destroyed " + tag)));
            Set(table, "ChangeMeshViewState", (Action<string>)(state => Log?.WriteLine("java: mesh view state " + state)));
            Set(table, "ClearSelection", (Action)(() =>
            {
                foreach (HashSet<string> dim in Selection) dim.Clear();
                Log?.WriteLine("java: selection cleared");
            }));
            Set(table, "SwSetSelection", (Func<string, string, string, string, string>)PickedInCad);
        }

        private static void Set(Type table, string name, Delegate value)
        {
            table.GetProperty(name, BindingFlags.Public | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// A pick in the CAD view, as id lists per dimension. Picks add to the desktop's selection
        /// ("select"); a pick of ids that are all selected already takes them away ("deselect").
        /// A reply set for "SwSetSelection" is given instead.
        /// </summary>
        private static string PickedInCad(string vertices, string edges, string faces, string solids)
        {
            string[][] ids = new[] { vertices, edges, faces, solids }.Select(l => (l ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            bool all = ids.Any(d => d.Length > 0) && Enumerable.Range(0, 4).All(d => ids[d].All(Selection[d].Contains));
            for (int d = 0; d < 4; d++)
                foreach (string id in ids[d])
                    if (all) Selection[d].Remove(id); else Selection[d].Add(id);
            string reply;
            if (!Replies.TryGetValue("SwSetSelection", out reply))
            {
                reply = all ? "deselect" : "select";
            }
            Log?.WriteLine("java: picked in CAD: vertices [" + vertices + "] edges [" + edges + "] faces [" + faces + "] solids [" + solids + "] -> " + reply);
            return reply;
        }
    }
}
