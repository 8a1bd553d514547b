/*
 * Drives the host through scripted runs that open a part or an assembly, sometimes build
 * selections on the Selections page, and then call the export services and check the files those
 * services name. Each test turns the export's answer into a list of paths with Files. It then
 * checks the entity labels in the geometry file and the header lines and selection records in the
 * text file. The label numbers follow from the bodies' entity counts: faces come first, then
 * edges, then vertices, and each body or component continues from where the previous one stopped.
 * A '#' suffix gives a repeated command its own text, so its answer can be looked up separately.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ZalviTia.Tests
{
    /// <summary>
    /// The geometry export the simulation program asks for (service exportModel2/3), run from the host.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Takes the first line after "result: " (8 characters), trims it and splits it on "; ". An
        /// empty result gives an empty array rather than one empty path, which the no-document test
        /// relies on.
        /// </summary>
        static string[] Files(string answer)
        {
            string result = answer.Substring(answer.IndexOf("result: ") + 8).Split('\n')[0].Trim();
            return result == "" ? new string[0] : result.Split(new[] { "; " }, System.StringSplitOptions.None);
        }

        [Fact]
        public void ExportModel2OnAPartLabelsTheEntitiesAndKeepsTheLabelsOfUnchangedOnesNextTime()
        {
            using (SwHost sw = new SwHost())
            {
                // One solid with 6 faces, 12 edges and 8 vertices, so the labels run from 1 to 26:
                // faces 1–6, edges 7–18, vertices 19–26.
                string part = sw.File("p.sldprt", "solidworks-standin part", "units mm", "feature Boss-Extrude1 Extrusion",
                    "body Body1 solid faces=6 edges=12 vertices=8 feature=Boss-Extrude1");
                string output = sw.Run("open " + part, "service exportModel2 " + sw.Dir + "assoc.bin");
                string[] files = Files(SwHost.Answer(output, "service exportModel2 " + sw.Dir + "assoc.bin"));
                // The first export writes a geometry file and a text file, both numbered 0, in the
                // same directory as the assoc file.
                Assert.Equal(new[] { sw.Dir + "rennetor_cad_livelink_0.x_t", sw.Dir + "rennetor_cad_livelink_0.txt" }, files);
                string geometry = File.ReadAllText(files[0]);
                Assert.Contains("body Body1 faces=6 edges=12 vertices=8", geometry);
                // F1 is label 1, E1 is 7 (the first after 6 faces) and V8 is 26 (6 + 12 + 8). The
                // -1 marks an entity that has no stored label yet.
                Assert.Contains("name Body1.F1 \"RENNETOR 1 -1\"", geometry);
                Assert.Contains("name Body1.E1 \"RENNETOR 7 -1\"", geometry);
                Assert.Contains("name Body1.V8 \"RENNETOR 26 -1\"", geometry);
                // For a lone part, the instance id is the part's file name. BodyId names the body
                // by its lowest vertex label: 6 faces + 12 edges + 1 = 19.
                Assert.Equal(new[] { "Version: 1", "LengthUnit: mm", "Transform: 1,0,0,0,1,0,0,0,1,0,0,0,1,0,0,0", "InstanceID: p.sldprt", "BodyId: BodyMinVertex$19" },
                    File.ReadAllLines(files[1]));

                // The part gets a seventh face and a second body: the labels stored in the assoc file stay
                // (a matched entity carries its label twice), the new entities get new ones.
                sw.File("p.sldprt", "solidworks-standin part", "units mm", "feature Boss-Extrude1 Extrusion",
                    "body Body1 solid faces=7 edges=12 vertices=8 feature=Boss-Extrude1", "body Body2 solid faces=1 edges=0 vertices=0");
                // The log is cut at the first run's length so that Answer searches only this run's
                // answers, in which the same export command appears again.
                int before = output.Length;
                // The '#again' suffix gives the second identical export its own text. The
                // exportModel3 call then runs against an assoc file that both unchanged exports
                // have updated.
                output = sw.Run("open " + part, "service exportModel2 " + sw.Dir + "assoc.bin", "service exportModel2 " + sw.Dir + "assoc.bin #again",
                    "service exportModel3 " + sw.Dir + "assoc.bin 0").Substring(before);
                files = Files(SwHost.Answer(output, "service exportModel2 " + sw.Dir + "assoc.bin"));
                geometry = File.ReadAllText(files[0]);
                Assert.Contains("name Body1.F1 \"RENNETOR 1 1\"", geometry);
                Assert.Contains("name Body1.E1 \"RENNETOR 7 7\"", geometry);
                Assert.Contains("name Body1.V8 \"RENNETOR 26 26\"", geometry);
                // The added seventh face takes the next free label, 27, after the body's existing
                // 26. Body2's only face then gets 28.
                Assert.Contains("name Body1.F7 \"RENNETOR 27 -1\"", geometry);
                Assert.Contains("name Body2.F1 \"RENNETOR 28 -1\"", geometry);

                // Exported twice unchanged, then asked for the changed bodies only: none is sent again.
                files = Files(SwHost.Answer(output, "service exportModel3 " + sw.Dir + "assoc.bin 0"));
                // With the 0 argument, only changed bodies get geometry, and none has changed
                // since the previous export, so only the text file comes back.
                Assert.Single(files);
                // Skip(4) drops the Version, LengthUnit, Transform and InstanceID lines. Body2 has
                // no vertices, so it is named by its lowest face label, 28.
                Assert.Equal(new[] { "UnchangedBodyId: BodyMinVertex$19", "UnchangedBodyId: BodyMinFace$28" }, File.ReadAllLines(files[0]).Skip(4));
            }
        }

        [Fact]
        public void NamedAndMaterialSelectionsAreWrittenWithTheirLabelsAndASelectionOnNoShownBodyAsNotFound()
        {
            using (SwHost sw = new SwHost())
            {
                // A material database with one steel, whose properties reappear below converted:
                // 2e+011 becomes E 2e11 Pa, 0.29 becomes nu with unit 1, and 7900 becomes rho in
                // kg/m^3.
                sw.File("matdb.sldmat", "<?xml version=\"1.0\"?>",
                    "<mstns:materials xmlns:mstns=\"http://www.solidworks.com/sldmaterials\"><classification name=\"Steel\">",
                    "<material name=\"AISI 1020\" matid=\"1\"><physicalproperties>",
                    "<EX displayname=\"Elastic modulus\" value=\"2e+011\"/><NUXY displayname=\"Poisson's ratio\" value=\"0.29\"/><DENS displayname=\"Mass density\" value=\"7900\"/>",
                    "</physicalproperties></material></classification></mstns:materials>");
                // Body2 is hidden, so none of its entities reach the geometry file, and a
                // selection on it has no shown body to name.
                string part = sw.File("q.sldprt", "solidworks-standin part", "units mm", "material \"matdb|AISI 1020\"", "feature Boss-Extrude1 Extrusion",
                    "body Body1 solid faces=6 edges=12 vertices=8 feature=Boss-Extrude1", "body Body2 solid faces=2 edges=1 vertices=2 hidden");
                // Two selections made on the Selections page, one on faces of a shown body, one on a hidden body;
                // material selections on. (The names are the page's business; the test reads the records.)
                string output = sw.Run("open " + part, "click ShowSelectionsPMPageCallback", "page check 12 on", "page focus 6",
                    "select Body1.F1 Body1.F2", "page button 16", "page focus 6", "select Body2.F1", "page ok",
                    "service exportModel2 " + sw.Dir + "assoc.bin");
                string[] files = Files(SwHost.Answer(output, "service exportModel2 " + sw.Dir + "assoc.bin"));
                string text = File.ReadAllText(files[1]);
                // The common start of a named-selection record is an id that begins with the
                // part's file name, followed by any name; the dots are escaped for the regex.
                const string record = @"SelectionId: q\.sldprt\.[^\n]+\nSelectionName: [^\n]+\n";
                // The face selection on Body1 lists faces 1 and 2 under the body's lowest vertex
                // label, 19.
                Assert.Matches(record + @"BodyId: BodyMinVertex\$19\nFaceSel: 1 2\nSelectionLevel: 2\n", text);
                // The selection on the hidden body has no BodyId or FaceSel line, so its name line
                // is followed directly by the level line.
                Assert.Matches(record + @"SelectionLevel: 2\n", text);
                // With material selections on, the part's material becomes a selection over every
                // shown body (only Body1 here), with level -1 and its converted properties.
                Assert.Contains("SelectionId: matdb|AISI 1020\nSelectionName: AISI 1020\nBodySel: BodyMinVertex$19\nSelectionLevel: -1\n"
                    + "MaterialName: AISI 1020\nMaterialProperty: E 2e11 Pa\nMaterialProperty: nu 0.29 1\nMaterialProperty: rho 7900 kg/m^3\n", text);
                Assert.DoesNotContain("Body2", File.ReadAllText(files[0]));
            }
        }

        [Fact]
        public void ExportOfAnAssemblyWritesEachComponentWithItsTransformAndInstanceIdAndNeedAllBodies0OnlyTheChanged()
        {
            using (SwHost sw = new SwHost())
            {
                sw.File("p.sldprt", "solidworks-standin part", "units mm", "body Body1 solid faces=6 edges=12 vertices=8");
                sw.File("q.sldprt", "solidworks-standin part", "units mm", "body Body1 solid faces=1 edges=0 vertices=0");
                string assembly = sw.File("a.sldasm", "solidworks-standin assembly", "units mm",
                    "component P-1 p.sldprt transform=1,0,0,0,1,0,0,0,1,0.1,0,0,1,0,0,0",
                    "component Q-1 q.sldprt transform=0,1,0,-1,0,0,0,0,1,0,0.2,0,1,0,0,0");
                string ids = sw.Dir + "ids.bin";
                // Both calls share ids.bin, so the second one, with argument 0, compares against
                // what the first one (argument 1, every body) stored.
                string output = sw.Run("open " + assembly, "service exportModel3 " + ids + " 1", "service exportModel3 " + ids + " 0");
                string[] all = Files(SwHost.Answer(output, "service exportModel3 " + ids + " 1"));
                // Two components each produce a geometry file and a text file, geometry first, so
                // indices 1 and 3 are the text files.
                Assert.Equal(4, all.Length);
                // A component's transform is written exactly as given on its component line, and
                // its InstanceID is the component name rather than the part file.
                Assert.Equal(new[] { "Version: 1", "LengthUnit: mm", "Transform: 1,0,0,0,1,0,0,0,1,0.1,0,0,1,0,0,0", "InstanceID: P-1", "BodyId: BodyMinVertex$19" },
                    File.ReadAllLines(all[1]));
                // Q-1's body has no vertices and its labels follow P-1's 26, so its single face,
                // 27, names the body.
                Assert.Equal(new[] { "Version: 1", "LengthUnit: mm", "Transform: 0,1,0,-1,0,0,0,0,1,0,0.2,0,1,0,0,0", "InstanceID: Q-1", "BodyId: BodyMinFace$27" },
                    File.ReadAllLines(all[3]));
                Assert.Contains("name Body1.F1 \"RENNETOR 27 -1\"", File.ReadAllText(all[2]));

                // Nothing changed: no geometry, each component's body listed as unchanged.
                string[] changed = Files(SwHost.Answer(output, "service exportModel3 " + ids + " 0"));
                // Nothing changed between the two calls, so only the two text files come back,
                // each listing its body as unchanged.
                Assert.Equal(2, changed.Length);
                Assert.True(changed.All(f => f.EndsWith(".txt")));
                Assert.Contains("UnchangedBodyId: BodyMinVertex$19", File.ReadAllLines(changed[0]));
                Assert.Contains("UnchangedBodyId: BodyMinFace$27", File.ReadAllLines(changed[1]));
            }
        }

        [Fact]
        public void APartsStoredSelectionIsInItsInstancesExportsBeforeAndAfterTheAssemblysSelectionsPage()
        {
            using (SwHost sw = new SwHost())
            {
                string part = sw.File("p.sldprt", "solidworks-standin part", "units mm", "body B solid faces=6 edges=12 vertices=8");
                string assembly = sw.File("a.sldasm", "solidworks-standin assembly", "units mm", "component P-1 p.sldprt", "component P-2 p.sldprt");
                string ids = sw.Dir + "ids.bin";
                // The selection is made in the part; the assembly is opened in a new run.
                int before = sw.Run("open " + part, "click ShowSelectionsPMPageCallback", "select B.F1 B.F2", "page list 4 0", "page text 10 Seat", "page ok", "save").Length;
                // The assembly is exported once before its Selections page is opened and once
                // after it is closed with OK; the part's selection must be in both exports.
                string output = sw.Run("open " + assembly, "service exportModel2 " + ids, "click ShowSelectionsPMPageCallback", "page ok",
                    "service exportModel2 " + ids + " #after the page").Substring(before);
                foreach (string export in new[] { "service exportModel2 " + ids, "service exportModel2 " + ids + " #after the page" })
                {
                    string[] files = Files(SwHost.Answer(output, export));
                    Assert.Contains("SelectionName: Seat\nInstanceIDSel: P-1\nBodyId: BodyMinVertex$19\nFaceSel: 1 2\n", File.ReadAllText(files[1]));
                    // P-2's labels continue after P-1's 26, so its lowest vertex is 26 + 19 = 45
                    // and its faces 1 and 2 become 27 and 28.
                    Assert.Contains("SelectionName: Seat\nInstanceIDSel: P-2\nBodyId: BodyMinVertex$45\nFaceSel: 27 28\n", File.ReadAllText(files[3]));
                }
            }
        }

        [Fact]
        public void APartsSelectionIsInTheExportOfAnAssemblyOpenedInTheRunThatClosedThePart()
        {
            using (SwHost sw = new SwHost())
            {
                string part = sw.File("case.sldprt", "solidworks-standin part", "units mm", "body Case solid faces=6 edges=12 vertices=8");
                sw.File("axle.sldprt", "solidworks-standin part", "units mm", "body Axle solid faces=3 edges=2 vertices=0");
                string assembly = sw.File("gear.sldasm", "solidworks-standin assembly", "units mm", "component Case-1 case.sldprt", "component Axle-1 axle.sldprt");
                // The part's selection, Lid, is saved and the part closed, and the assembly is
                // opened within the same run. Case-1 is the first component, so its labels start
                // at 1.
                string output = sw.Run("open " + part, "click ShowSelectionsPMPageCallback", "select Case.F1 Case.F6", "page text 10 Lid", "page ok", "save", "close",
                    "open " + assembly, "service exportModel2 " + sw.Dir + "gear.bin");
                string[] files = Files(SwHost.Answer(output, "service exportModel2 " + sw.Dir + "gear.bin"));
                Assert.Contains("SelectionName: Lid\nInstanceIDSel: Case-1\nBodyId: BodyMinVertex$19\nFaceSel: 1 6\n", File.ReadAllText(files[1]));
            }
        }

        [Fact]
        public void WithNoDocumentOpenTheExportIsEmptyAndGetLastErrorSaysWhy()
        {
            using (SwHost sw = new SwHost())
            {
                // No document has been opened before the export.
                string output = sw.Run("service exportModel2 " + sw.Dir + "assoc.bin", "service getLastError");
                Assert.Empty(Files(SwHost.Answer(output, "service exportModel2 " + sw.Dir + "assoc.bin")));
                // The failed export leaves its reason for getLastError, which answers it as the
                // result line.
                Assert.StartsWith("result: No_valid_current_file_is_open_in_SOLIDWORKS\n", SwHost.Answer(output, "service getLastError"));
            }
        }

        [Fact]
        public void AWholeBodySelectionIsWrittenAtTheLevelOfItsBodyType()
        {
            using (SwHost sw = new SwHost())
            {
                string part = sw.File("p.sldprt", "solidworks-standin part", "units mm", "feature Boss-Extrude1 Extrusion", "feature Surface-Extrude1 Extrusion",
                    "body Body1 solid faces=6 edges=12 vertices=8 feature=Boss-Extrude1", "body S sheet faces=1 edges=4 vertices=4 feature=Surface-Extrude1");
                // The two bodies themselves, not their faces, are added as separate selections.
                string output = sw.Run("open " + part, "click ShowSelectionsPMPageCallback", "select Body1", "page button 16", "select S", "page button 16",
                    "page ok", "service exportModel2 " + sw.Dir + "assoc.bin");
                string text = File.ReadAllText(Files(SwHost.Answer(output, "service exportModel2 " + sw.Dir + "assoc.bin"))[1]);
                Assert.Contains("BodySel: BodyMinVertex$19\nSelectionLevel: 3\n", text);
                // S comes after Body1's 26 labels: 1 face (27) and 4 edges (28–31), so its first
                // vertex is 32. The solid and the sheet body get different levels.
                Assert.Contains("BodySel: BodyMinVertex$32\nSelectionLevel: 2\n", text);
            }
        }
    }
}
