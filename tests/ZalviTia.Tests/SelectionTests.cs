using System.IO;
using System.Linq;
using Xunit;

namespace ZalviTia.Tests
{
    /// <summary>
    /// Named-selection transfer: the Selections page, material selections and the
    /// selections kept in a part and read back in the part and in an assembly, run from the host.
    /// </summary>
    public class SelectionTests
    {
        /// <summary>
        /// Two bodies with different materials, so material selections have two names, Copper and
        /// Brass, that a selection name may collide with.
        /// </summary>
        static string Part(SwHost sw)
        {
            return sw.File("f.sldprt", "solidworks-standin part", "units mm", "feature Boss-Extrude1 Extrusion",
                "body Body1 solid faces=6 edges=12 vertices=8 feature=Boss-Extrude1 \"material=SOLIDWORKS Materials|Copper\"",
                "body Body2 solid faces=6 edges=12 vertices=8 feature=Boss-Extrude1 \"material=SOLIDWORKS Materials|Brass\"");
        }

        [Fact]
        public void SelectionsPageCreatesShowsRenamesAndDeletesSelections()
        {
            using (SwHost sw = new SwHost())
            {
                // The "#..." commands only print the page, each under a distinct text.
                string output = sw.Run("open " + Part(sw), "click ShowSelectionsPMPageCallback", "page #new",
                    "select Body1.F1 Body1.F2", "page button 16", "select Body1.E1", "page button 16", "page #created",
                    "page list 4 0", "state", "page text 10 Inlet", "page #renamed",
                    "page list 4 2", "page list 6 0", "page button 19", "page #entity deleted",
                    "page button 17", "page #deleted", "page button 18", "page #cleared", "page ok");
                string fresh = SwHost.Answer(output, "page #new");
                // A fresh page already offers "Selection 1" in the list and in the name box.
                Assert.Contains("Listbox \"\" items=[Selection 1]", fresh);
                Assert.Contains("text=\"Selection 1\"", fresh);
                // Each press of button 16 fills the current selection with the picks and starts a
                // new one. Two presses give three rows: F1+F2, E1, and an empty one.
                Assert.Contains("items=[Selection 1, Selection 2, Selection 3]", SwHost.Answer(output, "page #created"));
                string state = SwHost.Answer(output, "state");
                // Choosing row 0 selects its entities in SolidWorks.
                Assert.Contains("selected Body1.F1", state);
                Assert.Contains("selected Body1.F2", state);
                // The renamed row moves to the end of the list rather than keeping its place or
                // sorting by name ("Inlet" would sort first).
                Assert.Contains("items=[Selection 2, Selection 3, Inlet]", SwHost.Answer(output, "page #renamed"));
                // Choosing entity 0 (F1) in list 6 and pressing 19 removes it from Inlet only.
                Assert.Contains("Selectionbox \"\" items=[Body1.F2]", SwHost.Answer(output, "page #entity deleted"));
                Assert.Contains("items=[Selection 2, Selection 3]", SwHost.Answer(output, "page #deleted"));
                // After Clear, list 4 prints with no items at all.
                Assert.Contains("4 Listbox \"\"\n", SwHost.Answer(output, "page #cleared"));
            }
        }

        [Fact]
        public void OnlySelectionsOfOneEntityTypeMergeAndFiltersShowOneKind()
        {
            using (SwHost sw = new SwHost())
            {
                // Four presses give Selection 1 (F1), 2 (F2), 3 (E1), 4 (V1) and an empty 5. Rows
                // 0 and 2 mix a face with an edge; rows 0 and 1 are both faces.
                string output = sw.Run("open " + Part(sw), "click ShowSelectionsPMPageCallback",
                    "select Body1.F1", "page button 16", "select Body1.F2", "page button 16", "select Body1.E1", "page button 16", "select Body1.V1", "page button 16",
                    "page list 4 0 2", "page button 21", "page #mixed", "page list 4 0 1", "page button 21", "page #faces",
                    "page button 24", "page #edges", "page button 24", "page button 25", "page #vertices", "page ok");
                // A mixed merge is refused without adding a row.
                Assert.DoesNotContain(".Merged", SwHost.Answer(output, "page #mixed"));
                string merged = SwHost.Answer(output, "page #faces");
                // The merged row is added after the originals, which stay, and here takes the
                // second merged row's name with ".Merged".
                Assert.Contains("items=[Selection 1, Selection 2, Selection 3, Selection 4, Selection 5, Selection 2.Merged]", merged);
                Assert.Contains("Selectionbox \"\" items=[Body1.F1, Body1.F2]", merged);
                // Button 24 leaves only the edge selection. Pressing it again turns that filter
                // off before 25 shows only the vertex selection.
                Assert.Contains("Listbox \"\" items=[Selection 3]", SwHost.Answer(output, "page #edges"));
                Assert.Contains("Listbox \"\" items=[Selection 4]", SwHost.Answer(output, "page #vertices"));
            }
        }

        [Fact]
        public void RightClickMenuOfTheListAddsMergesAndDeletesSelections()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw), "click ShowSelectionsPMPageCallback",
                    "select Body1.F1", "page rmb 4 Add", "select Body1.F2", "page rmb 4 Add", "page #added",
                    "page list 4 0 1", "page rmb 4 Merge", "page #merged", "page list 4 0", "page rmb 4 Delete", "page #deleted", "page ok");
                // The list's right-click menu offers these four items, and they act like the page
                // buttons.
                Assert.Contains("menu: Add, Delete, Clear, Merge", SwHost.Answer(output, "page rmb 4 Add"));
                Assert.Contains("items=[Selection 1, Selection 2, Selection 3]", SwHost.Answer(output, "page #added"));
                Assert.Contains("items=[Selection 1, Selection 2, Selection 3, Selection 2.Merged]", SwHost.Answer(output, "page #merged"));
                // Deleting row 0 removes Selection 1 and keeps the merged row built from it.
                Assert.Contains("items=[Selection 2, Selection 3, Selection 2.Merged]", SwHost.Answer(output, "page #deleted"));
            }
        }

        [Fact]
        public void NamesThatAreTakenOrAreMaterialNamesShowTheNameError()
        {
            using (SwHost sw = new SwHost())
            {
                // Material selections are on when the page opens, so check 12 is switched off
                // before Brass is typed and then on again.
                string output = sw.Run("open " + Part(sw), "click ShowSelectionsPMPageCallback",
                    "select Body1.F1", "page button 16", "select Body1.F2", "page button 16", "page list 4 0",
                    "page text 10 Selection 2", "page text 10 Copper", "page check 12 off", "page text 10 Brass",
                    "page check 12 on", "page #after check", "page ok");
                // A name already used by another row is refused with the name dialog.
                Assert.Contains("dialog NameErrorDialog \"RENNETOR\" [The_name_already_exists_or_is_invalid: Selection 2]", SwHost.Answer(output, "page text 10 Selection 2"));
                // With material selections on, each material of the bodies is a selection name.
                Assert.Contains("The_name_already_exists_or_is_invalid: Copper]", SwHost.Answer(output, "page text 10 Copper"));
                // With material selections off, a material's name is accepted.
                Assert.DoesNotContain("dialog", SwHost.Answer(output, "page text 10 Brass"));
                // Switching material selections on while a selection has a material's name is refused.
                Assert.Contains("The_name_already_exists_or_is_invalid: Brass]", SwHost.Answer(output, "page check 12 on"));
                // The refused switch leaves the box unchecked.
                Assert.Contains("Checkbox \"Auto-generate_selections_from_materials\" checked=False", SwHost.Answer(output, "page #after check"));
            }
        }

        [Fact]
        public void SelectionsAndMaterialStatusAreStoredAndReadBackInThePartAndAnAssembly()
        {
            using (SwHost sw = new SwHost())
            {
                string part = Part(sw);
                sw.File("a.sldasm", "solidworks-standin assembly", "units mm", "component f-1 f.sldprt");
                // The first session saves Inlet. The later additions are cancelled, and then a
                // fresh open checks the stored list, revert, and the assembly that holds the part.
                string output = sw.Run("open " + part, "click ShowSelectionsPMPageCallback",
                    "select Body1.F1 Body1.F2", "page button 16", "page list 4 0", "page text 10 Inlet", "page ok", "save",
                    "click ShowSelectionsPMPageCallback", "select Body1.E1", "page button 16", "page cancel",
                    "click ShowSelectionsPMPageCallback", "page #after cancel", "page cancel", "close",
                    "open " + part, "click ShowSelectionsPMPageCallback", "page #reopened", "page button 18", "page button 15", "page #reverted", "page cancel", "close",
                    "open " + sw.Dir + "a.sldasm", "click ShowSelectionsPMPageCallback", "page #assembly", "page list 4 0", "state", "page ok");
                string file = File.ReadAllText(part);
                Assert.Contains("storage RENNETORDocSelectionList SelectionFileStream ", file);
                // The material flag is stored next to the list as the Base64 of "true".
                Assert.Contains("storage RENNETORDocMaterial MaterialFileStream " + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("true")), file);
                // A cancelled page drops the picks added in it; Inlet stays chosen.
                Assert.Contains("Listbox \"\" items=[Inlet] selected=[0]", SwHost.Answer(output, "page #after cancel"));
                Assert.Contains("Listbox \"\" items=[Inlet]", SwHost.Answer(output, "page #reopened"));
                // Clear then revert (button 15) restores both the row and its entities from the
                // stored list.
                string reverted = SwHost.Answer(output, "page #reverted");
                Assert.Contains("Listbox \"\" items=[Inlet]", reverted);
                Assert.Contains("Selectionbox \"\" items=[Body1.F1, Body1.F2]", reverted);
                Assert.Contains("Listbox \"\" items=[Inlet]", SwHost.Answer(output, "page #assembly"));
                string state = SwHost.Answer(output, "state");
                // In the assembly, the part's stored faces are selected under the component's path
                // f-1.
                Assert.Contains("selected f-1/Body1.F1", state);
                Assert.Contains("selected f-1/Body1.F2", state);
            }
        }

        [Fact]
        public void RenamingRenamesTheRowBeingEditedAndRevertToSavedWorksAfterTheFirstSave()
        {
            using (SwHost sw = new SwHost())
            {
                // F3 is only picked and not added, and row 1 (Selection 2) is chosen before the
                // name is typed.
                string output = sw.Run("open " + Part(sw), "click ShowSelectionsPMPageCallback",
                    "select Body1.F1", "page button 16", "select Body1.F2", "page button 16", "select Body1.F3",
                    "page list 4 1", "page text 10 Renamed", "page #renamed", "page ok", "save",
                    "click ShowSelectionsPMPageCallback", "page button 18", "page button 15", "page #reverted", "page cancel");
                // The edit box gets the focus before the text is typed, so the row chosen is the one renamed.
                Assert.Contains("items=[Selection 1, Selection 3, Renamed]", SwHost.Answer(output, "page #renamed"));
                // Reverting after the first save returns the saved names, so the rename was the
                // one stored.
                Assert.Contains("items=[Selection 1, Selection 3, Renamed]", SwHost.Answer(output, "page #reverted"));
            }
        }

        [Fact]
        public void SolidAndSurfaceBodyPicksAreStoredAndReadBack()
        {
            using (SwHost sw = new SwHost())
            {
                // A solid and a sheet body, so that both body kinds are picked.
                string part = sw.File("b.sldprt", "solidworks-standin part", "units mm", "feature Boss-Extrude1 Extrusion", "feature Surface-Extrude1 Extrusion",
                    "body Body1 solid faces=6 edges=12 vertices=8 feature=Boss-Extrude1", "body S sheet faces=1 edges=4 vertices=4 feature=Surface-Extrude1");
                // A body is no entity: the object filter (button 22) records the picked body from the selection manager.
                string output = sw.Run("open " + part, "click ShowSelectionsPMPageCallback",
                    "select Body1", "page button 16", "select S", "page button 16", "page list 4 0", "page button 22", "page ok", "save", "close",
                    "open " + part, "click ShowSelectionsPMPageCallback", "page list 4 0", "page #solid", "page list 4 1", "page #surface", "page cancel");
                Assert.DoesNotContain("Exception", output);
                // Each body comes back as the entity of its own selection after reopening.
                Assert.Contains("Selectionbox \"\" items=[Body1]", SwHost.Answer(output, "page #solid"));
                Assert.Contains("Selectionbox \"\" items=[S]", SwHost.Answer(output, "page #surface"));
            }
        }

        [Fact]
        public void SelectionsOnComponentsAreStoredInTheAssemblyAndReadBackPerInstance()
        {
            using (SwHost sw = new SwHost())
            {
                sw.File("p.sldprt", "solidworks-standin part", "units mm", "body B solid faces=6 edges=12 vertices=8");
                sw.File("q.sldprt", "solidworks-standin part", "units mm", "body C solid faces=6 edges=12 vertices=8");
                string assembly = sw.File("a.sldasm", "solidworks-standin assembly", "units mm", "component P-1 p.sldprt", "component P-2 p.sldprt", "component Q-1 q.sldprt");
                // The Q-1 edges are picked but never added with button 16, yet pressing OK still
                // stores them as Selection 2. exportModel2 then writes text files into the folder.
                string output = sw.Run("open " + assembly, "click ShowSelectionsPMPageCallback",
                    "select P-2/B.F1", "page button 16", "select Q-1/C.E1 Q-1/C.E2", "page ok", "save", "close",
                    "open " + assembly, "click ShowSelectionsPMPageCallback", "page #reopened", "page list 4 0", "state", "page cancel",
                    "service exportModel2 " + sw.Dir + "assoc.bin");
                Assert.Contains("Listbox \"\" items=[Selection 1, Selection 2]", SwHost.Answer(output, "page #reopened"));
                // The face of the second instance of p is that instance's, not the first one's.
                Assert.Contains("selected P-2/B.F1", SwHost.Answer(output, "state"));
                // Files are ordered by name so the checks below see the same order on each run.
                string[] texts = Directory.GetFiles(sw.Dir, "*.txt").OrderBy(f => f).Select(File.ReadAllText).ToArray();
                Assert.DoesNotContain("SelectionName", texts[0]);
                // Records are per instance: P-2's face is written with P-2, not with the P-1 that
                // shares the same file.
                Assert.Contains("SelectionName: Selection 1\nInstanceIDSel: P-2\nBodyId: BodyMinVertex$45\nFaceSel: 27\n", texts[1]);
                Assert.Contains("SelectionName: Selection 2\nInstanceIDSel: Q-1\nBodyId: BodyMinVertex$71\nEdgeSel: 59 60\n", texts[2]);
            }
        }

        [Fact]
        public void TickingTheMaterialBoxInAnAssemblyOfAPartWithoutMaterial()
        {
            using (SwHost sw = new SwHost())
            {
                sw.File("p.sldprt", "solidworks-standin part", "units mm", "body B solid faces=6 edges=12 vertices=8");
                string assembly = sw.File("a.sldasm", "solidworks-standin assembly", "units mm", "component P-1 p.sldprt");
                // Turning the box off and on in an assembly whose part has no material must not
                // print an error.
                string output = sw.Run("open " + assembly, "click ShowSelectionsPMPageCallback", "page check 12 off", "page check 12 on", "page ok");
                Assert.DoesNotContain("error:", output);
            }
        }

        [Fact]
        public void PicksAfterTheNameBoxIsLeftUnchangedAreStored()
        {
            using (SwHost sw = new SwHost())
            {
                sw.Run("open " + Part(sw), "click ShowSelectionsPMPageCallback", "page text 10 Selection 1", "select Body1.F1", "page ok", "save");
                // The stored stream is the Base64 of the selection name, body name and entity name
                // written one after another with no separator.
                Assert.Contains("SelectionFileStream " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("Selection 1Body1Body1.F1")), File.ReadAllText(sw.Dir + "f.sldprt"));
            }
        }

        [Fact]
        public void ASubassemblyHoldingAPartWithoutBodiesIsPickedAndShown()
        {
            using (SwHost sw = new SwHost())
            {
                sw.File("p.sldprt", "solidworks-standin part", "units mm", "body B solid faces=6 edges=12 vertices=8");
                sw.File("e.sldprt", "solidworks-standin part", "units mm");
                sw.File("s.sldasm", "solidworks-standin assembly", "units mm", "component P-1 p.sldprt", "component E-1 e.sldprt");
                string assembly = sw.File("a.sldasm", "solidworks-standin assembly", "units mm", "component S-1 s.sldasm");
                // Picking the subassembly S-1 gives one entry named after it, although E-1 inside
                // it has no bodies.
                string output = sw.Run("open " + assembly, "click ShowSelectionsPMPageCallback", "select S-1", "page list 4 0", "page #picked", "page ok");
                Assert.DoesNotContain("error:", output);
                Assert.Contains("Selectionbox \"\" items=[S-1]", SwHost.Answer(output, "page #picked"));
            }
        }

        [Fact]
        public void DeletingSeveralEntitiesOfASelectionDeletesTheHighlightedOnes()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw), "click ShowSelectionsPMPageCallback", "select Body1.F1 Body1.F2 Body1.F3", "page button 16",
                    "page list 4 0", "page list 6 0 1", "page button 19", "page #deleted", "page ok");
                // Entities 0 and 1 are highlighted together, and button 19 removes both, leaving
                // F3.
                Assert.Contains("Selectionbox \"\" items=[Body1.F3]", SwHost.Answer(output, "page #deleted"));
            }
        }

        [Fact]
        public void ASelectionWhoseFaceIsGoneDoesNotKeepTheOthersOfTheAssemblyFromLoading()
        {
            using (SwHost sw = new SwHost())
            {
                sw.File("p.sldprt", "solidworks-standin part", "units mm", "body B solid faces=6 edges=12 vertices=8");
                string assembly = sw.File("a.sldasm", "solidworks-standin assembly", "units mm", "component P-1 p.sldprt");
                sw.Run("open " + assembly, "click ShowSelectionsPMPageCallback", "select P-1/B.F6", "page button 16", "select P-1/B.F1", "page button 16",
                    "page ok", "save", "close");
                // The part is rewritten with five faces, so the stored F6 of Selection 1 no longer
                // exists.
                sw.File("p.sldprt", "solidworks-standin part", "units mm", "body B solid faces=5 edges=12 vertices=8");
                string output = sw.Run("open " + assembly, "click ShowSelectionsPMPageCallback", "page #reopened", "page cancel");
                string reopened = SwHost.Answer(output, "page #reopened");
                // Selection 1 is dropped while Selection 2, whose F1 still exists, loads with its
                // entity.
                Assert.Contains("Listbox \"\" items=[Selection 2]", reopened);
                Assert.Contains("Selectionbox \"\" items=[B.F1]", reopened);
            }
        }
    }
}
