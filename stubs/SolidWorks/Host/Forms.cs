// Stand-in for the user at the SolidWorks screen working the add-in's own windows (forms it shows beside
// SolidWorks): lists them with their controls, clicks a button, selects a tree node, chooses the folder for
// the next folder dialog, closes the windows. Modal dialogs are answered as Program.AnswerDialog says.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SolidWorksHost
{
	public static class Forms
	{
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
						if (c != null) ((Button)c).PerformClick(); else t.PerformClick();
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
						tree.SelectedNode = node;
						Console.WriteLine("selected " + node.FullPath);
						break;
					}
				case "folder":
				case "file": Program._answers.Enqueue(new List<string> { "OK", verb + "=" + arg }); Console.WriteLine("the next " + verb + " dialog gets " + arg); break;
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
	}
}
