/*
 * Checks the add-in's resource helpers: install and settings paths, language tables, images
 * extracted to the settings folder, and unit symbols. It also makes one round trip to the desktop
 * through JavaBridge, whose Replies table supplies scripted answers and whose Received list
 * records each call sent with its arguments.
 */
using System.IO;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.Bridge;
using Xunit;

namespace AddIn.Tests
{
    /// <summary>
    /// The install root is the build's bin folder, where the simulation program's stand-in puts
    /// its plugins (stubs/Simulation/root).
    /// </summary>
    public class ResourceTests
    {
        /// <summary>
        /// One instance for the run, as the add-in makes one.
        /// </summary>
        internal static readonly CsResources Resources = new CsResources("llsw_test");

        [Fact]
        public void PathsFindTheInstallRootAndTheSettingsFolder()
        {
            // The expected root is the parent of the folder holding the add-in assembly, resolved
            // to a full path. The plugin folder and package file are built from it with forward
            // slashes.
            string bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Addin).Assembly.Location), ".."));
            Assert.Equal(bin, CsPaths.CsRoot);
            Assert.Equal(bin + "/plugins", CsPaths.CsPluginFolder);
            Assert.Equal(bin + "/plugins/com.rennetor.util_1.0.0.jar", CsPaths.GetCsPath(CsPaths.CsPath.RennetorUtilPackageFile));
            Assert.EndsWith("/.rennetor/v42a", CsPaths.CsSettingsFolder);
        }

        [Fact]
        public void LanguageTablesComeFromTheExternalJarThenTheGeneralOne()
        {
            var strings = CsResources.GetLanguageResource(CsResources.GetLanguageResourceName("en_US", "resource"));
            Assert.Equal("Parameters", strings["Parameters"]);
            // Lines whose key starts with # are left out of the table.
            Assert.DoesNotContain(strings.Keys, k => k.StartsWith("#"));
            var library = CsResources.GetLanguageResource(CsResources.GetLanguageResourceName("en_US", "library"));
            Assert.Equal("Model Library", library["Model_Library"]);
            // de_DE maps to ErrorDeDe whatever table type is asked for.
            Assert.Equal(CsResources.LanguageResource.ErrorDeDe, CsResources.GetLanguageResourceName("de_DE", "anything"));
            // A locale with no table throws instead of falling back.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => CsResources.GetLanguageResourceName("pt_BR", "resource"));
        }

        [Fact]
        public void IconsAndSplashAreExtractedToTheSettingsFolder()
        {
            Assert.NotNull(Resources.GetResourceImage("rennetor_small.png"));
            // An unknown image name gives null rather than an exception.
            Assert.Null(Resources.GetResourceImage("missing.png"));
            Assert.True(Resources.ExtractSplashImageResource().Exists);
        }

        [Fact]
        public void UnitSymbolsAndTheDesktopsUnits()
        {
            Assert.Equal("mm", CsUnits.GetCsLengthSymbol(CsLengthUnit.millimeter));
            Assert.Equal("mil", CsUnits.GetCsLengthSymbol(CsLengthUnit.milliinch));
            Assert.Equal("µm", CsUnits.GetCsLengthSymbol(CsLengthUnit.micrometer));
            JavaBridge.Log = null;
            // The scripted reply makes GetCsUnits return mm without a live simulation program.
            JavaBridge.Replies["GETUNITSINCOMSOL"] = "mm";
            Assert.Equal("mm", CsUnits.GetCsUnits("desktop1"));
            // The last call sent is the command name followed by the desktop name as its argument.
            Assert.Equal(new[] { "GETUNITSINCOMSOL", "desktop1" }, JavaBridge.Received[JavaBridge.Received.Count - 1]);
        }
    }
}
