// Stand-in for the user at the SolidWorks screen working the add-in's own windows (forms it shows beside
// SolidWorks): lists them with their controls, clicks a button, selects a tree node, answers the next folder
// dialog, answers message boxes with OK (printing them), closes the windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SolidWorksHost
{
	public static class Forms
	{
		static string _folderAnswer;

		static IEnumerable<Form> Open => System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();

		static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

		public static void Run(List<string> a)
		{
			string verb = a.Count > 1 ? a[1] : "list";
			string arg = string.Join(" ", a.Skip(2));
			switch (verb)
			{
				case "list":
					foreach (Form f in Open) List(f);
					if (!Open.Any()) Console.WriteLine("no windows");
					break;
				case "click":
					{
						Control c = Open.SelectMany(All).FirstOrDefault(x => x is Button && x.Text == arg && x.Visible);
						ToolStripItem t = Open.SelectMany(All).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).FirstOrDefault(x => x.Text == arg);
						if (c == null && t == null) throw new ArgumentException("No button \"" + arg + "\"");
						if (c != null ? !c.Enabled : !t.Enabled) { Console.WriteLine("\"" + arg + "\" is disabled"); break; }
						WhileModal(() => { if (c != null) ((Button)c).PerformClick(); else t.PerformClick(); });
						Console.WriteLine("clicked " + arg);
						break;
					}
				case "select":
					{
						TreeView tree = Open.SelectMany(All).OfType<TreeView>().FirstOrDefault() ?? throw new InvalidOperationException("No tree");
						TreeNodeCollection nodes = tree.Nodes;
						TreeNode node = null;
						foreach (string part in arg.Split('/'))
						{
							node = nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == part) ?? throw new ArgumentException("No node \"" + part + "\"");
							nodes = node.Nodes;
						}
						WhileModal(() => tree.SelectedNode = node);
						Console.WriteLine("selected " + node.FullPath);
						break;
					}
				case "folder": _folderAnswer = arg; Console.WriteLine("the next folder dialog gets " + arg); break;
				case "close": foreach (Form f in Open) f.Close(); Console.WriteLine("closed"); break;
				default: Console.WriteLine("unknown form command"); break;
			}
		}

		static void List(Form f)
		{
			Console.WriteLine("window \"" + f.Text + "\" " + f.GetType().Name);
			foreach (Control c in All(f).Where(x => x.Visible))
			{
				switch (c)
				{
					case TreeView t: Nodes(t.Nodes, "    "); break;
					case ToolStrip s: foreach (ToolStripItem i in s.Items) if (i.Text != "") Console.WriteLine("  tool \"" + i.Text + "\"" + (i.Enabled ? "" : " disabled") + (i.Image != null || i.ImageKey != "" ? " image " + i.ImageKey : "")); break;
					case Button b: Console.WriteLine("  button \"" + b.Text + "\"" + (b.Enabled ? "" : " disabled")); break;
					case Label l: if (l.Text != "") Console.WriteLine("  label \"" + l.Text + "\""); break;
					case PictureBox p: Console.WriteLine("  picture " + (p.Image == null ? "none" : p.Image.Width + "x" + p.Image.Height)); break;
				}
			}
		}

		static void Nodes(TreeNodeCollection nodes, string indent)
		{
			foreach (TreeNode n in nodes)
			{
				Console.WriteLine(indent + "node \"" + n.Text + "\" " + n.ImageKey);
				Nodes(n.Nodes, indent + "  ");
			}
		}

		/// <summary>Runs the action; a folder dialog or message box it opens is answered while it waits.</summary>
		static void WhileModal(Action action)
		{
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) => Answer();
			timer.Start();
			try { action(); }
			finally { timer.Stop(); timer.Dispose(); }
		}

		static void Answer()
		{
			foreach (Form f in Open.Where(x => x.Modal))
			{
				FieldInfo owner = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance);
				if (owner != null && owner.GetValue(f) is FolderBrowserDialog folder)
				{
					Console.WriteLine("folder dialog \"" + folder.Description + "\": " + (_folderAnswer ?? "cancel"));
					if (_folderAnswer != null) folder.SelectedPath = _folderAnswer;
					f.DialogResult = _folderAnswer != null ? DialogResult.OK : DialogResult.Cancel;
					_folderAnswer = null;
				}
				else if (f.GetType().Name == "MessageBoxForm")
				{
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					Console.WriteLine("message box \"" + f.Text + "\": " + text?.GetValue(f));
					f.DialogResult = DialogResult.OK;
				}
			}
		}
	}
}
