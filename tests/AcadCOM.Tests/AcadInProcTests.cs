/*
 * Drives the AutoCAD plug-in through AcadHost. Each test writes a drawing as text lines into the
 * host's folder with File, then runs it in one of two ways. One is a live session with Start,
 * WaitFor and Finish. The other is a single Run call with a list of commands. The test then checks
 * the returned transcript, where each command appears as "Command: name" followed by "-> result",
 * and reads back the files written into Dir through Temp. Export writes a .sat and a .txt file for
 * each exported entity, numbered from 0 in drawing order.
 */
using System.IO;
using Xunit;

namespace AcadCOM.Tests
{
    /// <summary>Each job is run through the AutoCAD stand-in host, which loads and starts the plug-in.</summary>
    public class AcadInProcTests
    {
        /// <summary>
        /// One exportable entity of each kind gives four exports, numbered 0 to 3, so eight files.
        /// The solid 2A has three faces and two edges, so its .txt lists FaceId 1 to 3 and EdgeId 1
        /// to 2. The surface 2D has two faces and one edge.
        /// </summary>
        private static readonly string[] Parts =
        {
            "measurement metric",
            "solid 2A", "face 7", "face 7", "face 7", "edge 7", "edge 7",
            "region 2B", "face 3",
            "body 2C",
            "surface 2D", "face 4", "face 4", "edge 4",
        };

        /// <summary>
        /// Block definitions run from "block id name" to "end" and are not exported by themselves.
        /// An insert line gives its id, the block name and a 4x4 matrix written row by row, so
        /// 1,0,0,10,... moves x by 10. Insert 41 rotates and lifts z by 2, and inner insert 33
        /// moves x by 5. Composed, the rotation turns (5,0,0) into (0,5,0), and adding (0,0,2)
        /// gives 0,-1,0,0,1,0,0,5,0,0,1,2,...
        /// </summary>
        private static readonly string[] Blocks =
        {
            "measurement metric",
            "block 30 Bolt", "solid 31", "face 7", "edge 7", "end",
            "block 32 Pair", "insert 33 Bolt 1,0,0,5,0,1,0,0,0,0,1,0,0,0,0,1", "end",
            "insert 40 Bolt 1,0,0,10,0,1,0,0,0,0,1,0,0,0,0,1",
            "insert 41 Pair 0,-1,0,0,1,0,0,0,0,0,1,2,0,0,0,1",
        };

        /// <summary>
        /// Each variable line gives id, name, value, "=" and expression. The height expression
        /// refers to width, so changing width shows whether later expressions are evaluated against
        /// the new value.
        /// </summary>
        private static readonly string[] Variables =
        {
            "measurement metric",
            "solid 2A", "face 7",
            "variable 50 width 10 = 10",
            "variable 51 height 20 = width*2",
        };

        [Fact]
        public void Load_StartsTheServiceWithoutBlocking_AndTheQuitAtTheEndClosesIt()
        {
            // Disposing the host at the end of the block ends the session even when an assertion
            // fails.
            using (AcadHost acad = new AcadHost())
            {
                // Start returns at once. WaitFor then blocks until the load line appears, so the
                // listening check cannot run before the plug-in has started its service.
                acad.Start(acad.File("d.txt", Parts));
                acad.WaitFor("Loaded AcadCOM.AcadInProc");
                Assert.True(acad.ServiceListening());

                // Finish with no commands ends the session, and the last transcript line must be
                // the service closing.
                Assert.EndsWith("Service: Closed\n", acad.Finish());
            }
        }

        [Fact]
        public void Testacisout_WritesASatAndATxtFileForEachSolidRegionBodyAndSurface()
        {
            using (AcadHost acad = new AcadHost())
            {
                // Run starts the session, sends each command in order and returns the whole
                // transcript once AutoCAD has ended.
                string output = acad.Run(acad.File("d.txt", Parts), "TESTACISOUT");

                Assert.DoesNotContain("error", output);
                // LengthUnit is empty here, while the exportModel2 test calls "getGeomUnit 1"
                // first and gets mm. The solid uses the truecolor attribute, and each FaceId and
                // EdgeId line gives the index twice and then a colour value.
                Assert.Equal(
                    "Version: 1\nLengthUnit: \nColorAttribName: truecolor\nTransform: 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1\nInstanceID: 2A\n" +
                    "FaceId: 1, 1, -1157627903\nFaceId: 2, 2, -1157627902\nFaceId: 3, 3, -1157627901\n" +
                    "EdgeId: 1, 1, -1157627903\nEdgeId: 2, 2, -1157627902\n",
                    acad.Temp("rennetor_autocad_0.txt"));
                Assert.Contains("solid 2A faces 3 edges 2", acad.Temp("rennetor_autocad_0.sat"));
                // Regions and bodies get the header lines only.
                Assert.EndsWith("InstanceID: 2B\n", acad.Temp("rennetor_autocad_1.txt"));
                Assert.Contains("region 2B", acad.Temp("rennetor_autocad_1.sat"));
                Assert.EndsWith("InstanceID: 2C\n", acad.Temp("rennetor_autocad_2.txt"));
                Assert.Contains("body 2C", acad.Temp("rennetor_autocad_2.sat"));
                // Surfaces take colour indices, edges counting from 1 again.
                Assert.EndsWith("ColorAttribName: color\nTransform: 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1\nInstanceID: 2D\n" +
                    "FaceId: 1, 1, 1\nFaceId: 2, 2, 2\nEdgeId: 1, 1, 1\n",
                    acad.Temp("rennetor_autocad_3.txt"));
                Assert.Contains("surface 2D", acad.Temp("rennetor_autocad_3.sat"));
                // No fifth file exists, so exactly the four entities were exported.
                Assert.False(File.Exists(acad.Dir + "rennetor_autocad_4.txt"));
            }
        }

        [Fact]
        public void ExportModel2_ListsTheFilesOfBodiesInsideBlockReferences_WithTheirTransformsAndInstanceIds()
        {
            using (AcadHost acad = new AcadHost())
            {
                // "getGeomUnit 1" comes before the export so that the LengthUnit line reads mm.
                string output = acad.Run(acad.File("d.txt", Blocks), "getGeomUnit 1", "exportModel2");

                string d = acad.Dir;
                // Each returned path sits on its own line, indented by three spaces. The .sat file
                // comes before the .txt file for each export. The two top-level inserts give two
                // exports, because the block definitions add none of their own.
                Assert.Contains("-> 4 item(s)\n   " + d + "rennetor_autocad_0.sat\n   " + d + "rennetor_autocad_0.txt\n   " +
                    d + "rennetor_autocad_1.sat\n   " + d + "rennetor_autocad_1.txt\n", output);
                // The instance id joins the insert id and the solid id with an underscore, and the
                // transform is that of insert 40 alone.
                Assert.Equal(
                    "Version: 1\nLengthUnit: mm\nColorAttribName: truecolor\nTransform: 1,0,0,10,0,1,0,0,0,0,1,0,0,0,0,1\nInstanceID: 40_31\n" +
                    "FaceId: 1, 1, -1157627903\nEdgeId: 1, 1, -1157627903\n",
                    acad.Temp("rennetor_autocad_0.txt"));
                // A nested reference composes the outer transform with the inner one.
                Assert.Contains("Transform: 0,-1,0,0,1,0,0,5,0,0,1,2,0,0,0,1\nInstanceID: 41_33_31\n", acad.Temp("rennetor_autocad_1.txt"));
            }
        }

        [Fact]
        public void ExportModel3_GivesTheFilesOfExportModel2()
        {
            using (AcadHost acad = new AcadHost())
            {
                // The id file name and the 1 are passed along. Only the first and last of the
                // eight paths are checked.
                string output = acad.Run(acad.File("d.txt", Parts), "exportModel3 ids.txt 1");

                Assert.Contains("-> 8 item(s)\n   " + acad.Dir + "rennetor_autocad_0.sat\n", output);
                Assert.Contains("   " + acad.Dir + "rennetor_autocad_3.txt\n", output);
            }
        }

        [Fact]
        public void Export_OfAnEmptyDrawing_GivesNoFilesAndTheErrorText()
        {
            using (AcadHost acad = new AcadHost())
            {
                // The drawing holds only a variable and no geometry, so there is nothing to
                // export.
                string output = acad.Run(acad.File("d.txt", "measurement metric", "variable 50 width 10 = 10"), "exportModel2", "getLastError");

                // The export reports zero items, and the error text is only read back by the later
                // getLastError command.
                Assert.Contains("Command: exportModel2\n-> 0 item(s)\nCommand: getLastError\n-> \"No_valid_current_file_is_open_in_AutoCAD\"", output);
                // Nothing is written either, so a failed export leaves no partial files.
                Assert.Empty(Directory.GetFiles(acad.Dir, "rennetor_autocad_*"));
            }
        }

        [Fact]
        public void SetEquations_GivesNamedVariablesTheirNewExpressionsAndValues_AndCreatesNoOthers()
        {
            using (AcadHost acad = new AcadHost())
            {
                // Assignments run in order. By the time "height=width+5" is evaluated, width is
                // already 30, which gives 35. saveModel writes the drawing out so the test can
                // read the result.
                string output = acad.Run(acad.File("d.txt", Variables),
                    "setEquations width=30 height=width+5 depth=4", "saveModel " + acad.Dir + "saved.txt");

                Assert.Contains("Command: setEquations width=30 height=width+5 depth=4\n-> 1\n", output);
                string saved = acad.Temp("saved.txt");
                Assert.Contains("variable 50 width 30 = 30\nvariable 51 height 35 = width+5\n", saved);
                // depth names no variable in the drawing and is not added.
                Assert.DoesNotContain("depth", saved);
            }
        }

        [Fact]
        public void SetEquations_WhoseExpressionCannotBeEvaluated_FailsWithTheErrorText()
        {
            using (AcadHost acad = new AcadHost())
            {
                // bogus names no variable, so the expression cannot be evaluated.
                string output = acad.Run(acad.File("d.txt", Variables),
                    "setEquations width=bogus*2", "getLastError", "saveModel " + acad.Dir + "saved.txt");

                Assert.Contains("-> 0\nCommand: getLastError\n-> \"Updating_parameters_failed\"", output);
                // width still reads 10 = 10, so the failed call left the variable unchanged.
                Assert.Contains("variable 50 width 10 = 10\n", acad.Temp("saved.txt"));
            }
        }

        [Fact]
        public void GetGeomUnit_GivesMillimetresOrInchesByTheMeasurement_AndNothingForOtherTypes()
        {
            using (AcadHost acad = new AcadHost())
            {
                // A second drawing with english measurement, opened midway to switch the active
                // drawing.
                string english = acad.File("english.txt", "measurement english", "solid 2A");
                string output = acad.Run(acad.File("d.txt", Parts), "getGeomUnit 1", "getGeomUnit 2", "openModel " + english, "getGeomUnit 1");

                // Type 1 gives mm for the metric drawing, and type 2 gives an empty string.
                Assert.Contains("getGeomUnit 1\n-> \"mm\"\nCommand: getGeomUnit 2\n-> \"\"\n", output);
                Assert.Contains("english.txt\n-> 1\nCommand: getGeomUnit 1\n-> \"in\"\n", output);
            }
        }

        [Fact]
        public void OpenModel_MakesTheDrawingActive_OrFailsWithTheErrorText()
        {
            using (AcadHost acad = new AcadHost())
            {
                string other = acad.File("other.txt", "measurement metric", "surface 5A", "face 1");
                // The missing file is never created, so its openModel must fail.
                string output = acad.Run(acad.File("d.txt", Parts), "openModel " + other, "exportModel2", "openModel " + acad.Dir + "missing.txt", "getLastError");

                Assert.Contains("Command: openModel " + other + "\n-> 1\n", output);
                // Two items are one .sat and one .txt file for surface 5A, so the export used the
                // newly opened drawing and not d.txt.
                Assert.Contains("-> 2 item(s)", output);
                Assert.Contains("InstanceID: 5A", acad.Temp("rennetor_autocad_0.txt"));
                Assert.Contains("missing.txt\n-> 0\nCommand: getLastError\n-> \"Open_model_failed\"", output);
            }
        }

        [Fact]
        public void SaveModel_WritesTheActiveDrawingToThePath_OrFailsOnAnEmptyName()
        {
            using (AcadHost acad = new AcadHost())
            {
                string output = acad.Run(acad.File("d.txt", Blocks), "saveModel " + acad.Dir + "saved.txt", "saveModel", "getLastError");

                // saveModel with no path answers 0 and sets the error text.
                Assert.Contains("saved.txt\n-> 1\nCommand: saveModel\n-> 0\nCommand: getLastError\n-> \"Save_model_failed\"", output);
                // Block definitions and their nested inserts are written back as they were read.
                Assert.Contains("block 32 Pair\ninsert 33 Bolt 1,0,0,5,0,1,0,0,0,0,1,0,0,0,0,1\nend\n", acad.Temp("saved.txt"));
            }
        }

        [Fact]
        public void Close_ClosesAllDrawingsWithoutSaving()
        {
            using (AcadHost acad = new AcadHost())
            {
                string first = acad.File("d.txt", Variables);
                string second = acad.File("e.txt", Variables);
                // Both files start with the same text. The change to width is made in e.txt, which
                // is active after openModel, and close then runs before anything is saved.
                string output = acad.Run(first, "openModel " + second, "setEquations width=30", "close", "saveModel " + acad.Dir + "saved.txt");

                Assert.Contains("Command: close\n-> 1\n", output);
                // No drawing is left to save, and the changed one was not written.
                Assert.Contains("saved.txt\n-> 0\n", output);
                // e.txt still equals the unchanged d.txt, so closing dropped the edit.
                Assert.Equal(File.ReadAllText(first), acad.Temp("e.txt"));
            }
        }

        [Fact]
        public void Quit_QuitsAutoCAD_WhichClosesTheServiceHost()
        {
            using (AcadHost acad = new AcadHost())
            {
                acad.Start(acad.File("d.txt", Parts));
                acad.WaitFor("Loaded AcadCOM.AcadInProc");
                // getLastError is sent after quit only to show that it is never read.
                string output = acad.Finish("quit", "getLastError");

                Assert.Contains("Command: quit\n-> (void)\n", output);
                // Input after quit is not read.
                Assert.DoesNotContain("getLastError", output);
                Assert.EndsWith("Service: Closed\n", output);
            }
        }
    }
}
