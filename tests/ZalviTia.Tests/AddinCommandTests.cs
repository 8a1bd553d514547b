/*
 * Runs a SolidWorks session in SwHost from script lines. Each line is echoed as "> line" in the
 * output, and SwHost.Answer picks out the text that follows a given line. The tests check the
 * menus and tabs the add-in adds and the enable state of each command, where 0 is off, 1 is on and
 * 3 is checked. They also check the calls made to the One-Window add-in, logged as "onewindow <-
 * call". Part writes a one-body part file that most tests open first.
 */
using System.IO;
using Xunit;

namespace ZalviTia.Tests
{
    /// <summary>
    /// The add-in's load and unload, its commands (enable states, the One-Window add-in) and the
    /// One-Window version choice.
    /// </summary>
    public class AddinCommandTests
    {
        /// <summary>
        /// The part has units in mm, one sketch feature with a length dimension, and one solid body
        /// with 6 faces, 12 edges and 8 vertices.
        /// </summary>
        private static string Part(SwHost sw)
        {
            return sw.File("p.sldprt", "solidworks-standin part", "units mm", "feature Sketch1 ProfileFeature",
                "dimension D1@Sketch1 50 length", "body Body1 solid faces=6 edges=12 vertices=8");
        }

        [Fact]
        public void LoadAddsTabsPopupsAndMphFileEntriesAndDisconnectRemovesThem()
        {
            using (SwHost sw = new SwHost())
            {
                // close runs before the last two enable lines, so those states are read with no
                // document open.
                string output = sw.Run("open " + Part(sw), "menus", "service getGeomUnit 1", "close", "enable open_log_view", "enable SetOneWindowToUse_4_3");
                string menus = SwHost.Answer(output, "menus");
                // The file-open entry is only added for doc0, while the save-as entry goes to all
                // three document types.
                Assert.Contains("file-open doc0 \"RENNETOR_Multiphysics_model_file (*.mph)\" callback=OpenOneWindowFileCallback", menus);
                foreach (int doc in new[] { 0, 1, 2 })
                    Assert.Contains("file-save-as doc" + doc + " \"RENNETOR_Multiphysics_model_file (*.mph)\" callback=SaveOneWindowFileCallback", menus);
                Assert.Contains("popup doc1 \"RENNETOR_selections...\" callback=ShowSelectionsPMPageCallback", menus);
                // The tab of each document type: fixed buttons, then the XML toolbars with their enable tags.
                Assert.Contains("callback=mesh_freetet enable=SW_ENABLE_MeshingDomains_mesh_freetet", menus);
                Assert.Contains("callback=evaluate3d enable=SW_ENABLE_Toggle_PostProcessing_evaluate3d", menus);
                Assert.Contains("callback=study_compute enable=SW_ENABLE_Study_study_compute", menus);
                // Button ids are numbered from 1000, and a " | " separates one toolbar group from
                // the next.
                Assert.Contains("\" boxes=1000,1001,1002,1003,1004 | 1005,1006 | 1007,1008 | 1009 | 1010,1011,1012 | 1013,1014\n", menus);
                Assert.Contains("tab doc1 ", menus);
                Assert.Contains("tab doc2 ", menus);
                // With no document open only the items added for no document are there.
                Assert.Contains("result: not in the menus of this document type", SwHost.Answer(output, "enable open_log_view"));
                // The version item answers 3 even with no document open, because it is added for
                // that case.
                Assert.Contains("result: 3", SwHost.Answer(output, "enable SetOneWindowToUse_4_3"));
                // The simulation program's service was started and answers.
                Assert.Contains("result: mm", SwHost.Answer(output, "service getGeomUnit 1"));
                // Everything after the disconnect line must mention nothing as left behind, so
                // unloading removed all the entries load added.
                string afterDisconnect = output.Substring(output.IndexOf("disconnected"));
                Assert.DoesNotContain("left ", afterDisconnect);
            }
        }

        [Fact]
        public void CommandsReachTheOneWindowAddinLoadedFromTheAddinFolder()
        {
            using (SwHost sw = new SwHost())
            {
                // The script saves before the One-Window add-in is started and again after the
                // simulation side ends the link. This shows that saving only reaches the add-in
                // while the link is up.
                string output = sw.Run("open " + Part(sw),
                    "save-as " + sw.Dir + "before.mph",
                    "click \"New RENNETOR Model\"",
                    "click show_all_in_sw",
                    "click open_log_view",
                    "save-as " + sw.Dir + "m.mph",
                    "open " + sw.Dir + "m.mph",
                    "onewindow DisconnectOneWindow true",
                    "save-as " + sw.Dir + "after.mph",
                    "click \"Open RENNETOR Model\"",
                    "enable show_all_in_sw");
                // Saving a model file is skipped until the One-Window add-in has been started.
                Assert.DoesNotContain("onewindow", SwHost.Answer(output, "save-as " + sw.Dir + "before.mph"));
                string start = SwHost.Answer(output, "click \"New RENNETOR Model\"");
                // The One-Window add-in is loaded under its own cookie, here 2, and gets
                // ConnectToSW before any call.
                Assert.Contains("OneWindow.OneWindowAddin cookie 2: ConnectToSW", start);
                // Initialize must come before NewRennetorModel, in the same answer.
                Assert.Contains("onewindow <- Initialize BidirectionalInterface ResourceHandler\nonewindow <- NewRennetorModel\n", start);
                Assert.Contains("onewindow <- HideAll False", SwHost.Answer(output, "click show_all_in_sw"));
                Assert.Contains("onewindow <- ShowLogTab", SwHost.Answer(output, "click open_log_view"));
                Assert.Contains("onewindow <- SaveModel " + sw.Dir + "m.mph", SwHost.Answer(output, "save-as " + sw.Dir + "m.mph"));
                Assert.Contains("onewindow <- OpenOneWindowFile " + sw.Dir + "m.mph", SwHost.Answer(output, "open " + sw.Dir + "m.mph"));
                // The simulation side ends the link: the add-in unloads the One-Window add-in, saving is skipped
                // again, and the next model command loads it anew; the link's own commands stay off until the
                // simulation side switches them on.
                Assert.Contains("addin cookie 2: DisconnectFromSW\nonewindow: disconnected", SwHost.Answer(output, "onewindow DisconnectOneWindow true"));
                Assert.DoesNotContain("onewindow", SwHost.Answer(output, "save-as " + sw.Dir + "after.mph"));
                // Loading again gives a new cookie, 3, so the unloaded instance is not reused.
                Assert.Contains("cookie 3: ConnectToSW", SwHost.Answer(output, "click \"Open RENNETOR Model\""));
                Assert.Contains("onewindow <- OpenRennetorModel", SwHost.Answer(output, "click \"Open RENNETOR Model\""));
                Assert.Contains("result: 0", SwHost.Answer(output, "enable show_all_in_sw"));
            }
        }

        [Fact]
        public void EnableStatesFollowStartContextSelectionFilterToggleAndBlocking()
        {
            using (SwHost sw = new SwHost())
            {
                // The script first reads states before the simulation side starts. It then
                // switches to the meshing tab and changes the selection filter, runs a SolidWorks
                // command between "command open" and "command close", and finally toggles
                // post-processing.
                string output = sw.Run("open " + Part(sw),
                    "enable \"New RENNETOR Model\"",
                    "enable mesh_freetet",
                    "click Connect_to_Server",
                    "enable Connect_to_Server",
                    "click \"New RENNETOR Model\"",
                    "onewindow AttachSWCommandEvents",
                    "onewindow UpdateToolbar mesh3d_tab",
                    "enable mesh_freetet",
                    "filter 76 on",
                    "enable mesh_freetet",
                    "enable evaluate3d",
                    "command open 2001",
                    "enable mesh_freetet",
                    "enable \"New RENNETOR Model\"",
                    "command close 2001",
                    "enable Run_application",
                    "click mesh_freetet",
                    "onewindow UpdateToolbar plotgroup3d_tab",
                    "click evaluate3d",
                    "enable evaluate3d",
                    "enable line_first_point",
                    "onewindow EnableFlagNativeRennetor 0",
                    "enable evaluate3d");
                // Before the simulation side runs: the model commands follow the Analyze flag, its own commands are off.
                Assert.Contains("result: 1", SwHost.Answer(output, "enable \"New RENNETOR Model\""));
                Assert.Contains("result: 0", SwHost.Answer(output, "enable mesh_freetet"));
                // After its click, Connect_to_Server reads 3, checked.
                Assert.Contains("result: 3", SwHost.Answer(output, "enable Connect_to_Server"));
                // Meshing context: a mesh command also needs the selection filter of its entity type.
                string[] mesh = output.Split(new[] { "> enable mesh_freetet\n" }, System.StringSplitOptions.None);
                Assert.StartsWith("result: 0", mesh[2]);
                Assert.StartsWith("result: 1", mesh[3]);
                // Answer takes the first evaluate3d query, made on the meshing tab, where
                // post-processing commands are off.
                Assert.Contains("result: 0", SwHost.Answer(output, "enable evaluate3d"));
                // While a SolidWorks command runs, every command is off.
                Assert.StartsWith("result: 0", mesh[4]);
                string[] model = output.Split(new[] { "> enable \"New RENNETOR Model\"\n" }, System.StringSplitOptions.None);
                // Index 2 is the second query, made while the SolidWorks command runs, and the
                // model command is off then too.
                Assert.StartsWith("result: 0", model[2]);
                // Once the command has closed, the states turn on again.
                Assert.Contains("result: 1", SwHost.Answer(output, "enable Run_application"));
                Assert.Contains("onewindow <- RunAction mesh_freetet", SwHost.Answer(output, "click mesh_freetet"));
                // Post-processing toggles: the chosen one shows checked (3).
                Assert.Contains("enable SW_ENABLE_Toggle_PostProcessing_evaluate3d = 1", SwHost.Answer(output, "click evaluate3d"));
                string[] evaluate = output.Split(new[] { "> enable evaluate3d\n" }, System.StringSplitOptions.None);
                // Index 2 is the query after the click, and index 3 comes after
                // EnableFlagNativeRennetor 0.
                Assert.StartsWith("result: 3", evaluate[2]);
                // line_first_point is on without any toggle click.
                Assert.Contains("result: 1", SwHost.Answer(output, "enable line_first_point"));
                // The simulation side switches its own commands off.
                Assert.StartsWith("result: 0", evaluate[3]);
            }
        }

        [Fact]
        public void OneWindowVersionChoiceIsKeptUnderTheUserRegistryAcrossARestart()
        {
            using (SwHost sw = new SwHost())
            {
                // An earlier start chose another One-Window version for this SolidWorks release (HKCU, which Mono
                // keeps in the home folder).
                string key = Path.Combine(sw.Dir, ".mono/registry/CurrentUser/software/rennetor/llsw");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"),
                    "<values>\n<value name=\"VERSION30\"\ntype=\"string\">LiveLink for RENNETOR (4.2)</value>\n</values>\n");
                // The stored choice names 4.2, so before the click the 4.3 item is only enabled
                // (1), and after the click it is checked (3).
                string first = sw.Run("menus", "enable SetOneWindowToUse_4_3", "click SetOneWindowToUse_4_3", "enable SetOneWindowToUse_4_3");
                string menus = SwHost.Answer(first, "menus");
                Assert.Contains("item doc0 \"LiveLink for RENNETOR (4.3)@One-Window Version@RENNETOR\" callback=SetOneWindowToUse_4_3 enable=SW_ENABLE_SetOneWindowToUse_4_3", menus);
                // No file-open entry is added in this session, even though the item list is there.
                Assert.DoesNotContain("file-open", menus);
                string[] states = first.Split(new[] { "> enable SetOneWindowToUse_4_3\n" }, System.StringSplitOptions.None);
                Assert.StartsWith("result: 1", states[1]);
                Assert.StartsWith("result: 3", states[2]);
                // The click writes the new choice into the same registry file.
                Assert.Contains("LiveLink for RENNETOR (4.3)", File.ReadAllText(Path.Combine(key, "values.xml")));

                // Run's output here also holds the first session's text, so cutting at its length
                // leaves only the new session's text.
                string second = sw.Run("enable SetOneWindowToUse_4_3", "menus").Substring(first.Length);
                Assert.Contains("result: 3", SwHost.Answer(second, "enable SetOneWindowToUse_4_3"));
                // After the new start, with 4.3 stored, the file-open entry is present.
                Assert.Contains("file-open doc0 \"RENNETOR_Multiphysics_model_file (*.mph)\"", SwHost.Answer(second, "menus"));
            }
        }
    }
}
