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
  enable <callback>         the state the item's enable method gives (as SolidWorks asks before showing it)
  command open|close <id>   a SolidWorks command starts or ends (CommandOpenPreNotify / CommandCloseNotify)
  filter <type> on|off      switch the selection filter for a swSelectType_e value (e.g. 2 faces, 76 solid bodies)
  menus                     list the add-in's menus, toolbar items and File-dialog entries
  page                      show the open property manager page
  page button <id> | page check <id> on|off | page text <id> <text> | page list <id> <index>... | page focus <id>
  page control <id> [select <row>... | double-click <row> | menu <item> | key <key>]   the list in a page's ActiveX control
  page rmb <id> [<item>]    right-click a page's list box and click an item of the menu the add-in shows
  page ok | page cancel     close the page
  state                     the active document's dimensions, equations, entity names, attributes, storage
  tabs                      model-view tabs, FeatureManager tabs, task panes
  repaint                   redraw the active view (view events)
  rebuild                   rebuild the active document (equations applied, regen event)
  rename <feature> <name>   rename a feature (rename event)
  service <operation> <args...>   a simulation program's service call: setEquations n1=v1 ..., exportModel2 <file>,
                            exportModel3 <file> <all>, getGeomUnit <type>, getLastError, openModel <file>, saveModel <file>, close, quit
  desktop <command-id> <args...>  a command of the simulation program's desktop (JavaBridge.CallDotNet)
  onewindow <member> [<args...>]  a call of the One-Window add-in (simulation program) on the add-in's interface
  answer <button> [text=<t>] [row=<n>]  the answer to the next modal dialog (unanswered dialogs are cancelled)
  form [list] | form click <text> | form select <node>/<node>... | form folder <path> | form file <path> | form close
                            work the add-in's own windows: list them, click a button, select a tree node, answer the
                            next folder (file) dialog with a folder (file), close them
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
			Timer dialogs = new Timer { Interval = 50 };
			dialogs.Tick += (s, e) => { try { AnswerDialog(); } catch (Exception x) { Console.WriteLine("error answering the dialog: " + x.Message); } };
			dialogs.Start();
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
				if (_app.Exiting) break;
			}
			dialogs.Dispose();
			_app.UnloadAddIn(_addinPath);
			Console.WriteLine("disconnected");
			// SolidWorks disconnects the other add-ins (the One-Window add-in) as it ends.
			foreach (Application.AddIn other in _app.AddIns.Where(x => x.Path != null).ToList()) _app.UnloadAddIn(other.Path);
			// What the add-in left in SolidWorks' menus, File dialogs and command tabs.
			foreach (Application.MenuEntry m in _app.Menus) Console.WriteLine("  left " + m.Kind + " doc" + m.DocType + " \"" + m.Name + "\" callback=" + m.Callback);
			foreach (CommandTabObject t in _app.CommandManagers.Values.SelectMany(c => c.Tabs)) Console.WriteLine("  left tab doc" + t.DocType + " \"" + t.Name + "\"");
			// The program ends here without Mono's shutdown, which aborts the thread that its net.pipe
			// listener leaves waiting and at times crashes doing so. Mono keeps the emulated registry's
			// changes in memory until then; they are saved first, as Windows would have stored them.
			Type keyHandler = typeof(Microsoft.Win32.Registry).Assembly.GetType("Microsoft.Win32.KeyHandler");
			foreach (object handler in ((System.Collections.Hashtable)keyHandler.GetField("dir_to_handler", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Values)
				keyHandler.GetMethod("Flush", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(handler, null);
			Console.Out.Flush();
			_exit(0);
			return 0;
		}

		[System.Runtime.InteropServices.DllImport("libc")]
		static extern void _exit(int status);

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
			if (line.Contains(" #")) line = line.Substring(0, line.IndexOf(" #")).Trim();	// " #" starts a comment
			List<string> a = Split(line);
			int errors = 0, warnings = 0;
			switch (a[0])
			{
				case "help": Console.WriteLine(Help); break;
				case "answer": _answers.Enqueue(a.Skip(1).ToList()); break;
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
				case "enable": Console.WriteLine("result: " + (_app.EnableState(a[1]) ?? "null")); break;
				case "command":
					if (a[1] == "open") _app.Fire(_app.CommandOpenPreNotifyHandlers, int.Parse(a[2]), 0);
					else _app.Fire(_app.CommandCloseNotifyHandlers, int.Parse(a[2]), 0);
					Console.WriteLine("command " + a[2] + " " + a[1]);
					break;
				case "filter": _app.SetSelectionFilter(int.Parse(a[1]), a[2] == "on"); Console.WriteLine("filter " + a[1] + " " + a[2]); break;
				case "onewindow":
					{
						object ow = _app.AddIns.Select(x => x.Instance).FirstOrDefault(x => x?.GetType().GetMethod("Send") != null) ?? throw new InvalidOperationException("The One-Window add-in is not loaded.");
						Console.WriteLine("result: " + (ow.GetType().GetMethod("Send").Invoke(ow, new object[] { a[1], a.Skip(2).ToArray() }) ?? "null"));
						break;
					}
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

		internal static readonly Queue<List<string>> _answers = new Queue<List<string>>();

		/// <summary>The user answering a modal dialog (a message box or a form) that the add-in shows: the dialog
		/// and its texts are printed, then the next queued "answer" is given (its button clicked, after text= goes
		/// into its first text or combo box and row= selects a row of its list); with none queued the dialog is cancelled.</summary>
		static void AnswerDialog()
		{
			Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
			if (form == null || _clicking != null) return;
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			object owner = form.GetType().GetField("owner", flags)?.GetValue(form);
			// Mono's file dialog makes thumbnails of the folder's images on a thread that holds a lock while it waits for
			// this (UI) thread, and closing the dialog takes that lock (a close then hangs): it is answered while the lock is free.
			object view = owner is FileDialog ? typeof(FileDialog).GetField("mwfFileView", flags).GetValue(owner) : null;
			object thumbs = view?.GetType().GetField("thumbCreator", flags).GetValue(view);
			object busy = thumbs?.GetType().GetField("lockobject", flags).GetValue(thumbs) ?? form;
			if (!System.Threading.Monitor.TryEnter(busy)) return;
			try
			{
				// The thread may have passed its stop check and wait for the lock; its one more call would reach the closed
				// dialog's view: it is stopped, and that call goes to a window that stays and does nothing.
				if (thumbs != null)
				{
					if (_stays == null) { _stays = new ListView(); _ = _stays.Handle; }
					thumbs.GetType().GetMethod("Stop").Invoke(thumbs, null);
					thumbs.GetType().GetField("control", flags).SetValue(thumbs, _stays);
					FieldInfo draw = thumbs.GetType().GetField("thumbnailDelegate", flags);
					draw.SetValue(thumbs, Delegate.CreateDelegate(draw.FieldType, typeof(Program).GetMethod(nameof(NoThumbnail), BindingFlags.NonPublic | BindingFlags.Static)));
				}
				Answer(form, owner, busy);
			}
			finally { System.Threading.Monitor.Exit(busy); }
		}

		static ListView _stays;

		static void NoThumbnail(object item) { }

		static void Answer(Form form, object owner, object busy)
		{
			List<Control> controls = All(form).ToList();
			string message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string;
			Console.WriteLine("dialog " + form.GetType().Name + " \"" + form.Text + "\"" + (message != null ? ": " + message : "")
				+ string.Concat(controls.OfType<Label>().Select(l => " [" + l.Text + "]"))
				+ string.Concat(controls.OfType<CheckBox>().Select(c => " [" + (c.Checked ? "x" : " ") + "] " + c.Text))
				+ string.Concat(controls.OfType<ListView>().SelectMany(v => v.Items.Cast<ListViewItem>()).Select(i => " row \"" + string.Join(";", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text)) + "\"")));
			List<string> answer = _answers.Count > 0 ? _answers.Dequeue() : new List<string> { "Cancel" };
			if (owner is FolderBrowserDialog || owner is FileDialog)
			{
				// A folder (file) dialog takes the folder= (file=) of its answer as the chosen path, or is cancelled.
				string key = owner is FileDialog ? "file=" : "folder=";
				string path = answer.FirstOrDefault(p => p.StartsWith(key))?.Substring(key.Length);
				Console.WriteLine("answered " + (path != null ? path : "Cancel"));
				if (owner is FolderBrowserDialog folder)
				{
					if (path != null) folder.SelectedPath = path;
					form.DialogResult = path != null ? DialogResult.OK : DialogResult.Cancel;
					return;
				}
				// Mono's file dialog ends as cancelled unless its Open (Save) button took the name typed into its file name box.
				// The button is clicked after this timer tick (again while the lock is free), so that a prompt it raises
				// (overwrite, missing file) is answered by the next tick as any other dialog.
				((Control)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner)).Text = path;
				Click((Button)(path != null ? form.AcceptButton : form.CancelButton), busy);
				return;
			}
			foreach (string part in answer.Skip(1))
			{
				Control box = controls.FirstOrDefault(c => c is TextBox || c is ComboBox);
				if (part.StartsWith("text=") && box != null) box.Text = part.Substring(5);
				if (part.StartsWith("row="))
				{
					ListView list = controls.OfType<ListView>().First();
					foreach (ListViewItem i in list.Items) i.Selected = i.Index == int.Parse(part.Substring(4));
				}
			}
			Button button = controls.OfType<Button>().FirstOrDefault(b => string.Equals(b.Text.Trim(), answer[0], StringComparison.OrdinalIgnoreCase));
			Console.WriteLine("answered " + answer[0]);
			if (button != null) button.PerformClick();
			else form.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), answer[0], true);
		}

		static Button _clicking;

		/// <summary>Clicks a file dialog's button once this tick is over and the lock is free; till then the
		/// dialog is not answered again.</summary>
		static void Click(Button button, object busy)
		{
			_clicking = button;
			button.BeginInvoke((Action)(() =>
			{
				if (!System.Threading.Monitor.TryEnter(busy)) { Click(button, busy); return; }
				_clicking = null;
				try { button.PerformClick(); }
				finally { System.Threading.Monitor.Exit(busy); }
			}));
		}

		static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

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
				int type = o is Selectable e ? e.GetType() : 0;
				string text = id;
				if (box != null && !page.Handler.OnSubmitSelection(box.Id, o, type, ref text)) { Console.WriteLine("page refused " + id); continue; }
				// The selection manager puts the object into the page's selection box too.
				doc.SelectionMgr.Select(o, append, 0, id.Contains("/") ? doc.Components.FirstOrDefault(c => c.Name2 == id.Substring(0, id.IndexOf('/'))) : null, true);
				if (box != null && box.Selections.Contains(o)) box.Items[box.Selections.IndexOf(o)] = text;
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
				case "button":
					{
						// A checkable (toggle) button changes its state when clicked.
						PmControl b = page.Control(id);
						if (b.ControlType == (int)SolidWorks.Interop.swconst.swPropertyManagerPageControlType_e.swControlType_CheckableBitmapButton) b.Checked = !b.Checked;
						page.Handler.OnButtonPress(id);
						break;
					}
				case "check": page.Control(id).Checked = a[3] == "on"; page.Handler.OnCheckboxCheck(id, a[3] == "on"); break;
				case "text": page.Handler.OnGainedFocus(id); page.Control(id).Text = string.Join(" ", a.Skip(3)); page.Handler.OnTextboxChanged(id, page.Control(id).Text); page.Handler.OnLostFocus(id); break;
				case "list":
					{
						// Several items: the first is clicked, the others are added with Ctrl-click.
						PmControl c = page.Control(id);
						c.Selected.Clear();
						foreach (short item in a.Skip(3).Select(short.Parse))
						{
							c.Selected.Add(item);
							page.Handler.OnListboxSelectionChanged(id, item);
						}
						break;
					}
				case "focus": page.Focus = id; page.Handler.OnSelectionboxFocusChanged(id); break;
				case "control": Grid(page.Control(id), a.Skip(3).ToList()); break;
				case "rmb":
					{
						// A right click in a list box: the page shows its menu; the named item is clicked.
						page.Handler.OnListboxRMBUp(id, 0, 0);
						ToolStripDropDown menu = OpenMenu() ?? throw new InvalidOperationException("No menu is open.");
						Console.WriteLine("menu: " + string.Join(", ", menu.Items.Cast<ToolStripItem>().Select(x => x.Text + (x.Enabled ? "" : " (disabled)"))));
						ToolStripItem item = a.Count > 3 ? menu.Items.Cast<ToolStripItem>().FirstOrDefault(x => x.Text == string.Join(" ", a.Skip(3))) : null;
						if (item != null && item.Enabled)
							typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(item) });
						menu.Close();
						break;
					}
				case "ok": page.Close(true); Console.WriteLine("page closed (OK)"); break;
				case "cancel": page.Close(false); Console.WriteLine("page closed (Cancel)"); break;
				default: Console.WriteLine("unknown page command"); break;
			}
		}

		/// <summary>Works the list (DataGridView) that the add-in placed in a page's ActiveX control, as a user
		/// would: no verb lists its rows; "select i..." selects rows, "double-click i" double-clicks a row,
		/// "menu <text>" opens the control's context menu and clicks that item, "key <Keys name>" presses a key.</summary>
		static void Grid(PmControl c, List<string> a)
		{
			Control host = c.ActiveX as Control ?? throw new InvalidOperationException("The control " + c.Id + " holds no ActiveX control.");
			List<Control> all = new List<Control>();
			Action<Control> walk = null;
			walk = x => { all.Add(x); foreach (Control y in x.Controls) walk(y); };
			walk(host);
			DataGridView grid = all.OfType<DataGridView>().FirstOrDefault() ?? throw new InvalidOperationException("The control " + c.Id + " holds no list.");
			BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			string verb = a.Count > 0 ? a[0] : "";
			switch (verb)
			{
				case "":
					foreach (DataGridViewRow r in grid.Rows)
					{
						bool grey = r.DefaultCellStyle.ForeColor == System.Drawing.Color.DarkGray || r.Cells[0].Style.ForeColor == System.Drawing.Color.DarkGray;
						Console.WriteLine("  " + r.Index + " " + string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Select(x => x.Value)) + (grey ? " (added)" : "") + (r.Selected ? " selected" : ""));
					}
					Console.WriteLine("  " + grid.Rows.Count + " row(s)");
					break;
				case "select":
					grid.ClearSelection();
					foreach (string i in a.Skip(1)) grid.Rows[int.Parse(i)].Selected = true;
					break;
				case "double-click":
					typeof(DataGridView).GetMethod("OnCellContentDoubleClick", f).Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, int.Parse(a[1])) });
					break;
				case "menu":
					{
						Control owner = all.FirstOrDefault(x => x.ContextMenu != null) ?? throw new InvalidOperationException("The list has no context menu.");
						typeof(ContextMenu).GetMethod("OnPopup", f).Invoke(owner.ContextMenu, new object[] { EventArgs.Empty });
						MenuItem item = owner.ContextMenu.MenuItems.Cast<MenuItem>().FirstOrDefault(m => m.Text == string.Join(" ", a.Skip(1)))
							?? throw new ArgumentException("The context menu has " + string.Join(", ", owner.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text)));
						item.PerformClick();
						break;
					}
				case "key":
					typeof(DataGridView).GetMethod("OnKeyDown", f).Invoke(grid, new object[] { new KeyEventArgs((Keys)Enum.Parse(typeof(Keys), a[1], true)) });
					break;
				default: Console.WriteLine("unknown control command"); break;
			}
		}

		/// <summary>The context menu that is open, from WinForms' own list of tool strips (Mono keeps it in
		/// ToolStripManager.toolstrips).</summary>
		static ToolStripDropDown OpenMenu()
		{
			FieldInfo f = typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic);
			System.Collections.IEnumerable strips = f?.GetValue(null) as System.Collections.IEnumerable;
			return strips?.Cast<WeakReference>().Select(w => w.Target).OfType<ToolStripDropDown>().LastOrDefault(d => d.Visible);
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
