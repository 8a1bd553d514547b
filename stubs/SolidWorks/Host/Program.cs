// Stand-in for the SolidWorks program: loads the add-in assembly, creates its ISwAddin class, calls ConnectToSW,
// then takes the commands a user (or the simulation program) would give, one per line from stdin, and calls
// DisconnectFromSW at the end. The commands are listed in Help below and in the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Rennetor.Bidirectional.Base;
using SolidWorks.Interop.sldworks;

namespace SolidWorksHost
{
	public static class Program
	{
		const string Help = @"commands:
  open <file>               open a document (a file with an add-in's File-open extension goes to the add-in)
  new part|assembly         new document
  activate <title>          make an open document the active one
  close [<title>]           close the active (or the named) document
  save                      save the active document
  save-as <file>            save-as (.sldprt/.sldasm), an add-in's save-as extension, or an export format
  select <id>... [append]   select entities of the active document by id (Body1.F2, Body1.E1, D1@Sketch1, Comp-1/Body1.F1 ...)
  clear-selection           clear the selection
  click <callback> [<arg>]  click the menu, popup or toolbar item with that callback name
  menus                     list the add-in's menus, toolbar items and File-dialog entries
  page                      show the open property manager page
  page button <id> | page check <id> on|off | page text <id> <text> | page list <id> <index> | page focus <id>
  page ok | page cancel     close the page
  state                     the active document's dimensions, equations, entity names, attributes, storage
  tabs                      model-view tabs, FeatureManager tabs, task panes
  repaint                   redraw the active view (view events)
  rebuild                   rebuild the active document (equations applied, regen event)
  rename <feature> <name>   rename a feature (rename event)
  service <operation> <args...>   a simulation program's service call: setEquations n1=v1 ..., exportModel2 <file>,
                            exportModel3 <file> <all>, getGeomUnit <type>, getLastError, openModel <file>, saveModel <file>, close, quit
  desktop <command-id> <args...>  a command of the simulation program's desktop (JavaBridge.CallDotNet)
  form [list] | form click <text> | form select <node>/<node>... | form folder <path> | form close
                            work the add-in's own windows: list them, click a button, select a tree node, answer the
                            next folder dialog, close them (message boxes are answered OK and printed)
  wait <ms>                 let time pass (windows keep working)
  quit                      disconnect the add-in and end";

		static Application _app;
		static string _addinPath;

		[STAThread]
		public static int Main(string[] args)
		{
			string exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			_addinPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(exeDir, "..", "Rennetor.ComAddIn.ZalviTia", "Rennetor.ComAddIn.ZalviTia.dll"));
			_app = new Application();
			ActiveXFactory.SearchFolders.Add(Path.GetDirectoryName(_addinPath));
			int rc = _app.LoadAddIn(_addinPath);
			Console.WriteLine(rc == 0 ? "connected" : "ConnectToSW returned false");
			Rennetor.ComAddIn.Bridge.JavaBridge.CadHost = _app.AddIns.FirstOrDefault()?.Instance;
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line == "" || line.StartsWith("#")) continue;
				Console.WriteLine("> " + line);
				if (line == "quit") break;
				try { Run(line); }
				catch (Exception e) { Console.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e)); }
				System.Windows.Forms.Application.DoEvents();
			}
			_app.UnloadAddIn(_addinPath);
			Console.WriteLine("disconnected");
			return 0;
		}

		static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));

		static List<string> Split(string line)
		{
			List<string> t = new List<string>();
			string cur = null;
			bool q = false;
			foreach (char c in line)
			{
				if (c == '"') { q = !q; cur = cur ?? ""; continue; }
				if (c == ' ' && !q) { if (cur != null) t.Add(cur); cur = null; continue; }
				cur = (cur ?? "") + c;
			}
			if (cur != null) t.Add(cur);
			return t;
		}

		static Document Active => (Document)_app.ActiveDoc ?? throw new InvalidOperationException("No document is open.");

		static void Run(string line)
		{
			List<string> a = Split(line);
			int errors = 0, warnings = 0;
			switch (a[0])
			{
				case "help": Console.WriteLine(Help); break;
				case "open":
					{
						Application.MenuEntry e = _app.FileEntry("file-open", a[1]);
						if (e != null) Console.WriteLine("add-in File-open " + e.Callback + ": " + _app.Click(e.Callback, Path.GetFullPath(a[1])));
						else Console.WriteLine(_app.OpenDoc6(a[1], 0, 0, "", ref errors, ref warnings) != null ? "opened " + Active.Title : "cannot open " + a[1]);
						break;
					}
				case "new": Console.WriteLine("new " + ((Document)_app.NewDocument(a.Count > 1 ? a[1] : "part", 0, 0, 0)).Title); break;
				case "activate": Console.WriteLine(_app.ActivateDoc(a[1]) != null ? "active " + a[1] : "not open: " + a[1]); break;
				case "close": _app.CloseDoc(a.Count > 1 ? a[1] : Active.Title); Console.WriteLine("closed"); break;
				case "save": Active.Save(); Console.WriteLine("saved " + Active.Path); break;
				case "save-as":
					{
						Application.MenuEntry e = _app.FileEntry("file-save-as", a[1]);
						if (e != null) Console.WriteLine("add-in save-as " + e.Callback + ": " + _app.Click(e.Callback, Path.GetFullPath(a[1])));
						else Console.WriteLine(Active.Extension.SaveAs(Path.GetFullPath(a[1]), 0, 0, null, ref errors, ref warnings) ? "saved as " + a[1] : "cannot save as " + a[1]);
						break;
					}
				case "select": Select(a.Skip(1).Where(x => x != "append").ToList(), a.Contains("append")); break;
				case "clear-selection": Active.ClearSelection2(true); break;
				case "click": Console.WriteLine("result: " + _app.Click(a[1], a.Skip(2).ToArray<object>())); break;
				case "menus":
					foreach (Application.MenuEntry m in _app.Menus)
						Console.WriteLine("  " + m.Kind + " doc" + m.DocType + " \"" + m.Name + "\" callback=" + m.Callback + " enable=" + m.Enable + (m.Extension != null ? " ext=" + m.Extension : ""));
					foreach (CommandManagerObject cm in _app.CommandManagers.Values)
					{
						foreach (CommandGroupObject g in cm.Groups)
							foreach (CommandManagerObject.Item i in g.Items)
								Console.WriteLine("  toolbar \"" + g.Title + "\" \"" + i.Name + "\" id=" + i.Id + " callback=" + i.Callback + " enable=" + i.Enable);
						foreach (CommandTabObject t in cm.Tabs)
							Console.WriteLine("  tab doc" + t.DocType + " \"" + t.Name + "\" boxes=" + string.Join(" | ", t.Boxes.Select(b => string.Join(",", b.Ids))));
					}
					break;
				case "page": Page(a); break;
				case "state":
					foreach (string s in Active.State()) Console.WriteLine(s);
					foreach (SelectionManager.Selected i in Active.SelectionMgr.Items) Console.WriteLine("  selected " + (i.Comp != null ? i.Comp.Name2 + "/" : "") + i.Object + " mark " + i.Mark);
					Console.WriteLine("  view display mode " + (SolidWorks.Interop.swconst.swViewDisplayMode_e)Active.View.DisplayMode + ", selection filter " + string.Join(",", _app.SelectionFilters.Where(f => f.Value).Select(f => (SolidWorks.Interop.swconst.swSelectType_e)f.Key)));
					break;
				case "tabs":
					foreach (Document d in _app.Documents)
					{
						foreach (KeyValuePair<string, Control> t in d.Views.ControlTabs)
						{
							Console.WriteLine("  " + d.Title + " view tab \"" + t.Key + "\" " + t.Value.GetType().FullName + (d.Views.ActiveTab == t.Key ? " active" : ""));
							foreach (Button b in Descendants(t.Value).OfType<Button>()) Console.WriteLine("    button" + (b.Visible ? " shown" : " hidden") + (b.Enabled ? " enabled" : " disabled"));
						}
						foreach (FeatMgrViewObject f in d.Views.FeatureTabs) Console.WriteLine("  " + d.Title + " feature tab \"" + f.ToolTip + "\" " + f.Control?.GetType().FullName + (f.Active ? " active" : ""));
					}
					foreach (TaskpaneViewObject t in _app.TaskPanes) Console.WriteLine("  task pane \"" + t.ToolTip + "\" " + t.Control?.GetType().FullName + " buttons=" + string.Join(",", t.Buttons));
					break;
				case "repaint": Active.View.Repaint(); break;
				case "rebuild": Active.ForceRebuild3(false); Console.WriteLine("rebuilt"); break;
				case "rename":
					{
						Feature f = Active.AllFeatures().FirstOrDefault(x => x.Name == a[1]) ?? throw new ArgumentException("No feature " + a[1]);
						f.Name = f.Id = a[2];
						Active.Raise("RenameItemNotify", (int)SolidWorks.Interop.swconst.swSelectType_e.swSelBODYFEATURES, a[1], a[2]);
						Console.WriteLine("renamed " + a[1] + " to " + a[2]);
						break;
					}
				case "service": Console.WriteLine("result: " + Service(a)); break;
				case "form": Forms.Run(a); break;
				case "wait":
					for (DateTime end = DateTime.Now.AddMilliseconds(int.Parse(a[1])); DateTime.Now < end; System.Threading.Thread.Sleep(20)) System.Windows.Forms.Application.DoEvents();
					break;
				case "desktop": Console.WriteLine("result: " + Rennetor.ComAddIn.Bridge.JavaBridge.CallDotNet(a[1], a.Skip(2).ToArray())); break;
				default: Console.WriteLine("unknown command; type help"); break;
			}
		}

		/// <summary>Selects in the document; with a page open whose selection box has the focus, the page's
		/// handler is asked first (OnSubmitSelection) and the box gets the item.</summary>
		static void Select(List<string> ids, bool append)
		{
			Document doc = Active;
			PropertyManagerPage page = _app.OpenPage;
			PmControl box = page?.Controls.FirstOrDefault(c => c.Id == page.Focus && c.ControlType == (int)SolidWorks.Interop.swconst.swPropertyManagerPageControlType_e.swControlType_Selectionbox)
				?? page?.Controls.FirstOrDefault(c => c.ControlType == (int)SolidWorks.Interop.swconst.swPropertyManagerPageControlType_e.swControlType_Selectionbox);
			foreach (string id in ids)
			{
				object o = doc.Find(id) ?? throw new ArgumentException("No entity " + id + " in " + doc.Title);
				int type = o is Entity e ? e.GetType() : 0;
				if (box != null)
				{
					string text = id;
					if (!page.Handler.OnSubmitSelection(box.Id, o, type, ref text)) { Console.WriteLine("page refused " + id); continue; }
					box.Selections.Add(o);
					box.Items.Add(text);
				}
				doc.SelectionMgr.Select(o, append, 0, id.Contains("/") ? doc.Components.FirstOrDefault(c => c.Name2 == id.Substring(0, id.IndexOf('/'))) : null);
				append = true;
				if (box != null) page.Handler.OnSelectionboxListChanged(box.Id, box.Selections.Count);
				Console.WriteLine("selected " + id);
			}
		}

		static void Page(List<string> a)
		{
			PropertyManagerPage page = _app.OpenPage ?? throw new InvalidOperationException("No property manager page is open.");
			string verb = a.Count > 1 ? a[1] : "";
			int id = a.Count > 2 ? int.Parse(a[2]) : 0;
			switch (verb)
			{
				case "": foreach (string s in page.State()) Console.WriteLine(s); break;
				case "button": page.Control(id); page.Handler.OnButtonPress(id); break;
				case "check": page.Control(id).Checked = a[3] == "on"; page.Handler.OnCheckboxCheck(id, a[3] == "on"); break;
				case "text": page.Control(id).Text = a.Count > 3 ? a[3] : ""; page.Handler.OnTextboxChanged(id, page.Control(id).Text); page.Handler.OnLostFocus(id); break;
				case "list":
					{
						PmControl c = page.Control(id);
						short item = short.Parse(a[3]);
						c.Selected.Clear();
						c.Selected.Add(item);
						page.Handler.OnListboxSelectionChanged(id, item);
						break;
					}
				case "focus": page.Focus = id; page.Handler.OnSelectionboxFocusChanged(id); break;
				case "ok": page.Close(true); Console.WriteLine("page closed (OK)"); break;
				case "cancel": page.Close(false); Console.WriteLine("page closed (Cancel)"); break;
				default: Console.WriteLine("unknown page command"); break;
			}
		}

		/// <summary>The service object the add-in created for the simulation program: the add-in class's
		/// property or field of type IBidirectionalService.</summary>
		static IBidirectionalService FindService()
		{
			object addin = _app.AddIns.FirstOrDefault()?.Instance;
			BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
			IEnumerable<object> values = addin.GetType().GetProperties(f).Where(p => typeof(IBidirectionalService).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0).Select(p => p.GetValue(addin))
				.Concat(addin.GetType().GetFields(f).Where(x => typeof(IBidirectionalService).IsAssignableFrom(x.FieldType)).Select(x => x.GetValue(addin)));
			return values.OfType<IBidirectionalService>().FirstOrDefault() ?? throw new InvalidOperationException("The add-in has no IBidirectionalService object.");
		}

		static object Service(List<string> a)
		{
			IBidirectionalService s = FindService();
			switch (a[1])
			{
				case "setEquations":
					{
						string[][] nv = a.Skip(2).Select(x => x.Split(new[] { '=' }, 2)).ToArray();
						return s.setEquations(nv.Length, nv.Select(x => x[0]).ToArray(), nv.Select(x => x[1]).ToArray());
					}
				case "exportModel2": return string.Join("; ", s.exportModel2(a[2]));
				case "exportModel3": return string.Join("; ", s.exportModel3(a[2], int.Parse(a[3])));
				case "getGeomUnit": return s.getGeomUnit(int.Parse(a[2]));
				case "getLastError": return s.getLastError();
				case "openModel": return s.openModel(a[2]);
				case "saveModel": return s.saveModel(a[2]);
				case "close": return s.close();
				case "quit": s.quit(); return "quit";
				default: return "unknown operation " + a[1];
			}
		}
	}
}
