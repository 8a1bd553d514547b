/*
 * Tests the Model Library panel the add-in opens from its openmodlibButton, checking both what the
 * panel shows and what it writes to the preferences file. Each test builds zipped .mph models in
 * its own temporary library with Model, and Part points the preferences at that library. The test
 * then drives the host with typed commands through Run, and checks the whole output, or the slice
 * SwHost.Answer cuts for one command, along with the preferences file. Dispose stops the host and
 * removes the library.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace ZalviTia.Tests
{
    /// <summary>
    /// The Model Library panel the add-in shows from its Application libraries button before One-Window runs.
    /// The library is made here and set as the install root's library in the simulation program's preferences
    /// file (HOME/.rennetor/v42a/rennetor.prefs); the library shipped in the install root (bin/models) is left as it is.
    /// </summary>
    public sealed class ModelLibraryAddinTests : IDisposable
    {
        /// <summary>
        /// The parent of the test binaries' folder; for a base directory of C:\x\bin\tests\ it is
        /// C:\x\bin. It is written as the preferences key and must come back unchanged after the
        /// panel writes.
        /// </summary>
        private readonly string _root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        /// <summary>
        /// A GUID in "N" format is 32 hex digits, and the first 8 name the folder. xUnit makes a
        /// new instance for each test, so each test gets its own library.
        /// </summary>
        private readonly string _models = Path.Combine(Path.GetTempPath(), "models-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly SwHost _sw = new SwHost();

        public void Dispose()
        {
            // The host is disposed before the library folder is deleted, and the delete is
            // recursive.
            _sw.Dispose();
            if (Directory.Exists(_models)) Directory.Delete(_models, true);
        }

        /// <summary>An .mph: model.xml with the description, and a 32x24 preview image.</summary>
        private string Model(string root, string folder, string name, string description)
        {
            // Files are staged under the host's folder, named after the model, and zipped from
            // there.
            string content = Path.Combine(_sw.Dir, "mph-" + name);
            Directory.CreateDirectory(content);
            // entityComments holds the description the panel shows as its label, as the second
            // test checks.
            File.WriteAllText(Path.Combine(content, "model.xml"), "<model entityComments=\"" + description + "\" entityName=\"" + name + "\"/>");
            // The 32x24 size is what the panel's "picture 32x24" line is expected to report.
            using (Bitmap b = new Bitmap(32, 24)) b.Save(Path.Combine(content, "modelimage.png"), ImageFormat.Png);
            Directory.CreateDirectory(Path.Combine(root, folder));
            string mph = Path.Combine(root, folder, name + ".mph");
            // CreateFromDirectory zips the folder's contents, not the folder itself. The target
            // folder must already exist, which is why the CreateDirectory on the line above is
            // needed.
            System.IO.Compression.ZipFile.CreateFromDirectory(content, mph);
            Directory.Delete(content, true);
            return mph;
        }

        private string Part()
        {
            // Dir is joined by plain concatenation, so it must end with a separator.
            Directory.CreateDirectory(_sw.Dir + ".rennetor/v42a");
            // Two lines: values holds the library, and keys holds the install root it belongs to.
            File.WriteAllText(_sw.Dir + ".rennetor/v42a/rennetor.prefs", "general.custom.modlibroot.values=" + _models + "\ngeneral.custom.modlibroot.keys=" + _root + "\n");
            return _sw.File("p.sldprt", "solidworks-standin part", "units mm", "body Body1 solid faces=1 edges=1 vertices=1");
        }

        [Fact]
        public void TheLibraryTreeListsTheFoldersInTheCodesOrderWithTheOneWindowFilter()
        {
            // Six models go into five folders. The index file names only four folders, with one
            // model each.
            Model(_models, "LiveLink_for_SolidWorks", "bracket", "Bracket");
            Model(_models, "LiveLink_for_SolidWorks", "housing", "Housing");
            Model(_models, "LiveLink_for_MATLAB", "script", "Script");
            Model(_models, "Heat_Transfer", "busbar", "Busbar");
            Model(_models, "Acoustics", "muffler", "Muffler");
            Model(_models, "RENNETOR_Multiphysics", "intro", "Intro");
            // The tree is expected in this file's order, not alphabetical order. Underscores
            // become spaces, and Acoustics and housing are absent.
            File.WriteAllText(Path.Combine(_models, "LiveLink_for_SolidWorks", ".onewindowmodels.xml"),
                "<modellibrary><folder name=\"RENNETOR_Multiphysics\" producttag=\"rennetor\"><model name=\"intro\"/></folder>"
                + "<folder name=\"Heat_Transfer\" producttag=\"heat\"><model name=\"busbar\"/></folder>"
                + "<folder name=\"LiveLink_for_MATLAB\" producttag=\"matlab\"><model name=\"script\"/></folder>"
                + "<folder name=\"LiveLink_for_SolidWorks\" producttag=\"solidworks\"><model name=\"bracket\"/></folder></modellibrary>");
            string output = _sw.Run("open " + Part(), "click openmodlibButton", "form");
            Assert.Contains("window \"Application Libraries\" Form\n", SwHost.Answer(output, "form"));
            // The trailing "\naddin" requires the tree to end after bracket, with nothing
            // following it.
            Assert.Contains("    node \"RENNETOR Multiphysics\" modlib_rennetor.png\n      node \"intro\" general_leaf.png\n"
                + "    node \"Heat Transfer\" modlibfolder.png\n      node \"busbar\" general_leaf.png\n"
                + "    node \"LiveLink for MATLAB\" modlib_matlab.png\n      node \"script\" general_leaf.png\n"
                + "    node \"LiveLink for SolidWorks\" modlib_solidworks.png\n      node \"bracket\" general_leaf.png\naddin", output);
        }

        [Fact]
        public void ASelectedModelShowsItsPreviewAndDescriptionAndOpenHandsItToOneWindowAlsoOnTheNextStart()
        {
            string busbar = Model(_models, "Heat_Transfer", "busbar", "Busbar heated by current");
            string part = Part();
            // A first start leaves the add-in's image cache behind; the panel's icons must still be there on the next.
            _sw.Run("open " + part);
            string output = _sw.Run("open " + part, "click openmodlibButton", "form select Heat Transfer/busbar", "form",
                "form click Open", "form", "desktop OPENLIBRARYMODEL " + busbar);
            string shown = SwHost.Answer(output, "form");
            Assert.Contains("  label \"Busbar heated by current\"\n", shown);
            Assert.Contains("  picture 32x24\n", shown);
            Assert.Contains("  button \"Open\"\n", shown);
            // Open closes the panel and opens the model in One-Window (its companion add-in is loaded for it);
            // the simulation desktop's OPENLIBRARYMODEL takes the same way.
            Assert.Contains("OneWindow", SwHost.Answer(output, "form click Open"));
            // "> form\n" is 7 characters, so the text starts right after the last form echo, which
            // follows Open.
            Assert.StartsWith("no windows\n", output.Substring(output.LastIndexOf("> form\n") + 7));
            Assert.Contains("OneWindow", SwHost.Answer(output, "desktop OPENLIBRARYMODEL " + busbar));
        }

        [Fact]
        public void ToolbarRefreshRootAndUserLibrariesAreKeptInThePreferences()
        {
            Model(_models, "Heat_Transfer", "busbar", "Busbar");
            // The root and user folders live under the host's home, so Dispose never deletes them.
            string root = _sw.Dir + "root";
            Model(root, "RENNETOR_Multiphysics", "intro", "Intro");
            string user = _sw.Dir + "mine";
            Model(user, "Optics", "lens", "Lens");
            // Adding the same user library twice is what raises the duplicate dialog checked
            // below.
            string output = _sw.Run("open " + Part(), "click openmodlibButton",
                "form select Heat Transfer/busbar", "form click Refresh", "form",
                "form folder " + root, "form click Set Model Library Root",
                "form folder " + user, "form click Add User Model Library",
                "form folder " + user, "form click Add User Model Library",
                "form close", "click openmodlibButton", "form",
                "form select mine", "form click Remove Selected", "form");
            // Read after Run returns, so the file holds the final state.
            string prefs = File.ReadAllText(_sw.Dir + ".rennetor/v42a/rennetor.prefs");
            // Refresh rebuilds the tree and clears the description.
            Assert.DoesNotContain("label \"Busbar\"", output.Substring(output.IndexOf("> form click Refresh")));
            // The root and the user library are written to the preferences and read back when the panel opens again.
            Assert.Contains("general.custom.modlibroot.values=" + root + "\n", prefs);
            Assert.Contains("general.custom.modlibroot.keys=" + _root + "\n", prefs);
            Assert.Contains("dialog MessageBoxForm \"Duplicate_model_libraries\"", output);
            // Starts at the first reopen after "form close", so only the re-read state is checked.
            string reopened = output.Substring(output.IndexOf("> click openmodlibButton", output.IndexOf("> form close")));
            Assert.Contains("    node \"RENNETOR Multiphysics\" modlib_rennetor.png\n      node \"intro\" general_leaf.png\n"
                + "    node \"mine\" modlibfolder.png\n      node \"Optics\" modlibfolder.png\n        node \"lens\" general_leaf.png\n", reopened);
            // Heat Transfer lived in the old root, which was replaced.
            Assert.DoesNotContain("Heat Transfer", reopened);
            // Remove takes the user library out of the tree and the preferences.
            Assert.Contains("general.custom.usermodellibraries=\n", prefs);
            Assert.DoesNotContain("node \"mine\"", reopened.Substring(reopened.IndexOf("> form click Remove Selected")));
        }

        [Fact]
        public void OnAFreshHomeThePanelShowsTheShippedModelAndSetsTheRootInThePreferencesTheDesktopMade()
        {
            // Part is not called here, so the test starts without a preferences file.
            Directory.CreateDirectory(_sw.Dir + "mine");
            string output = _sw.Run("new part", "click openmodlibButton", "form select Heat Transfer/busbar", "form",
                "form folder " + _sw.Dir + "mine", "form click Set Model Library Root");
            // This label comes from the library shipped in the install root.
            Assert.Contains("  label \"Busbar heated by an electric current\"\n", SwHost.Answer(output, "form"));
            // Equal demands that the file contains exactly these two lines and nothing else.
            Assert.Equal("general.custom.modlibroot.values=" + _sw.Dir + "mine\ngeneral.custom.modlibroot.keys=" + _root + "\n",
                File.ReadAllText(_sw.Dir + ".rennetor/v42a/rennetor.prefs"));
        }
    }
}
