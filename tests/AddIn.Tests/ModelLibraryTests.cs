/*
 * Builds a private home with a preferences file that maps the install root (CsPaths.CsRoot) to a
 * temporary models folder, and points XDG_DATA_HOME inside it. Each model written there is a zip
 * .mph holding a model.xml whose entityComments and entityName the library shows. The control is
 * loaded into a shown form. The test checks the top-level folder order, that selecting a model
 * shows its comment, and that Open reports the file. The finally block undoes the environment
 * change and deletes the home even when an assert fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.AddIn.UserControls;
using Xunit;

namespace AddIn.Tests
{
    /// <summary>
    /// The model library is made here and set as the install root's library in the simulation program's
    /// preferences, in a home of the test's own (XDG_DATA_HOME/../..); the shipped library (bin/models) is left as it is.
    /// </summary>
    public class ModelLibraryTests
    {
        /// <summary>
        /// One name per run, for example "home-3f2a9c1b" from the first 8 hex digits of a GUID.
        /// </summary>
        private static readonly string Home = Path.Combine(Path.GetTempPath(), "home-" + System.Guid.NewGuid().ToString("N").Substring(0, 8));

        /// <summary>
        /// Writes Home/models/&lt;folder&gt;/&lt;name&gt;.mph and returns its full path, which the
        /// test compares with the file Open reports.
        /// </summary>
        private static string Model(string folder, string name, string comments)
        {
            string dir = Path.Combine(Home, "models", folder);
            Directory.CreateDirectory(dir);
            string mph = Path.Combine(dir, name + ".mph");
            TestZip.Write(mph, ("model.xml", "<model entityComments=\"" + comments + "\" entityName=\"" + name + "\"/>", false));
            return mph;
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Depth-first list of every descendant, each control before its children; the parent
            // itself is not included.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void LibraryFoldersAreListedInTheCodesOrderAndOpenGivesTheModelFile()
        {
            string models = Path.Combine(Home, "models");
            Directory.CreateDirectory(Path.Combine(Home, ".rennetor/v42a"));
            // The keys and values lists pair up, mapping the install root to the models folder.
            File.WriteAllText(Path.Combine(Home, ".rennetor/v42a/rennetor.prefs"), "general.custom.modlibroot.values=" + models + "\ngeneral.custom.modlibroot.keys=" + CsPaths.CsRoot + "\n");
            // Home/.local/share two levels up is Home, where the prefs file was just written.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local/share"));
            Model("LiveLink_for_SolidWorks", "bracket", "LiveLink_for_SolidWorks/bracket");
            Model("LiveLink_for_MATLAB", "script", "LiveLink_for_MATLAB/script");
            // The comment uses "Heat_transfer", unlike the folder name, so the later label check
            // sees the comment text and not a folder name.
            string busbar = Model("Heat_Transfer", "busbar", "Heat_transfer/busbar");
            Model("RENNETOR_Multiphysics", "intro", "RENNETOR_Multiphysics/intro");
            // A folder with no models; it is absent from the expected list.
            Directory.CreateDirectory(Path.Combine(models, "Empty"));
            try
            {
                ResourceTests.Resources.GetImageList();
                // The dictionary gives the text for the "Open[file]" key, which is how the test
                // later finds the button by the text "Open".
                var library = new ModelLibraryControl(new Dictionary<string, string> { { "Open[file]", "Open" } });
                FileInfo opened = null;
                library.OpenModelCalled += file => opened = file;
                library.AddModelsContent(ModelFilterContent.AllModelsContent);
                var form = new Form();
                form.Controls.Add(library);
                // Shown so the button is visible; PerformClick does nothing for a button that
                // cannot be selected.
                form.Show();

                TreeView tree = All(library).OfType<TreeView>().Single();
                // Underscores in folder names appear as spaces, and the order is not the order the
                // folders were created.
                Assert.Equal(new[] { "RENNETOR Multiphysics", "Heat Transfer", "LiveLink for MATLAB", "LiveLink for SolidWorks" },
                    tree.Nodes.Cast<TreeNode>().Select(n => n.Text));

                // Nodes[1] is "Heat Transfer", whose only child is the busbar model.
                TreeNode node = tree.Nodes[1].Nodes.Cast<TreeNode>().Single();
                tree.SelectedNode = node;
                Assert.Contains(All(library).OfType<Label>(), l => l.Text == "Heat_transfer/busbar");
                All(library).OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                Assert.Equal(busbar, opened.FullName);
                form.Close();
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
                Directory.Delete(Home, true);
            }
        }
    }
}
