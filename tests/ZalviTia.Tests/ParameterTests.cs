using System.IO;
using Xunit;

namespace ZalviTia.Tests
{
    /// <summary>
    /// Parameter transfer: the Parameters page and its two lists, the transfer list in the
    /// document, and the simulation program's setEquations and getGeomUnit, run from the host.
    /// </summary>
    public class ParameterTests
    {
        /// <summary>
        /// Builds the same sketch-and-extrusion part in whatever units are given. Each equation
        /// value carries the unit as a suffix: "cm" makes "12cm", and the value checks depend on
        /// it.
        /// </summary>
        static string Part(SwHost sw, string name, string units)
        {
            // The spline's point coordinates are written in metres, so its second point lies 10 mm
            // along X and 20 mm along Y whatever the document units are. D3@Sketch1 is marked
            // driven so that it can be listed but not set.
            return sw.File(name, "solidworks-standin part", "units " + units,
                "feature Boss-Extrude1 Extrusion", "feature Sketch1 ProfileFeature in=Boss-Extrude1",
                "dimension D1@Sketch1 50 length", "dimension D2@Sketch1 30 angle", "dimension D3@Sketch1 20 length driven",
                "dimension D1@Boss-Extrude1 10 length", "segment Sketch1 Spline1 spline points=0,0,0;0.01,0.02,0",
                "equation \"D1@Boss-Extrude1\" = 12" + units, "equation \"len\" = 7" + units,
                "body Body1 solid faces=6 edges=12 vertices=8 feature=Boss-Extrude1");
        }

        [Fact]
        public void ParametersPageListsTheSelectionAndEditsTheTransferList()
        {
            using (SwHost sw = new SwHost())
            {
                // The "#..." suffixes make repeated commands distinct, so each answer can be
                // looked up on its own. The script works on the page, cancels it, reopens it,
                // saves with D1@Sketch1 listed, and then clears that list and reverts it.
                string output = sw.Run("open " + Part(sw, "p.sldprt", "mm"), "select Sketch1 Equations", "click ShowParametersPMPageCallback",
                    "page control 3", "page control 3 select 2", "page button 5", "page control 0 #added",
                    "page control 3 menu Add All", "page control 0 select 0", "page control 0 key Delete", "page control 0 #after delete",
                    "page control 0 menu Clear", "page control 0 #cleared", "page cancel",
                    "click ShowParametersPMPageCallback", "page control 0 #after cancel", "page control 3 #reopened", "page control 3 select 2", "page button 5", "page ok",
                    "save", "click ShowParametersPMPageCallback", "page control 0 menu Clear", "page button 9", "page control 0 #reverted", "page ok");
                string upper = SwHost.Answer(output, "page control 3");
                Assert.Contains("len | 7 mm", upper);
                Assert.Contains("D1@Sketch1 | 50 mm", upper);
                Assert.Contains("D2@Sketch1 | 30 deg", upper);
                // Spline handles are listed under the names of the spline, its sketch and the
                // feature, so P2_Y gives the second point's Y of 0.02 m as 20 in millimetres.
                Assert.Contains("P2_Y@Spline1@Sketch1@Boss-Extrude1 | 20", upper);
                Assert.Contains("9 row(s)", upper);
                // Row 2 of the upper list is D1@Sketch1, and button 5 copies the chosen row into
                // the transfer list.
                Assert.Contains("0 D1@Sketch1 | 50 mm\n  1 row(s)", SwHost.Answer(output, "page control 0 #added"));
                string afterDelete = SwHost.Answer(output, "page control 0 #after delete");
                // "Add All" does not repeat a row that is already listed. The one row plus the
                // nine listed rows gives 9, not 10, and deleting one leaves 8.
                Assert.Contains("8 row(s)", afterDelete);
                Assert.Contains("0 row(s)", SwHost.Answer(output, "page control 0 #cleared"));
                // Nothing had been stored before the page opened, so cancelling discards the Clear
                // and all earlier edits, and the reopened list is empty.
                Assert.Contains("0 row(s)", SwHost.Answer(output, "page control 0 #after cancel"));
                // Listing the spline leaves its handles' tangent-driving state as it was.
                Assert.Contains("9 row(s)", SwHost.Answer(output, "page control 3 #reopened"));
                // The saved document keeps the transfer list as the Base64 of the UTF-8 names,
                // here only D1@Sketch1, which was added after the cancel.
                Assert.Contains("storage SolidWorksDocParameterList OriginalSolidWorksFileStream " + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("D1@Sketch1")), File.ReadAllText(sw.Dir + "p.sldprt"));
                // After the list is cleared on the page, button 9 brings back the stored list.
                Assert.Contains("0 D1@Sketch1", SwHost.Answer(output, "page control 0 #reverted"));
            }
        }

        [Fact]
        public void ASplineOfAComponentListsOnlyItsHandles()
        {
            using (SwHost sw = new SwHost())
            {
                Part(sw, "p.sldprt", "mm");
                string assembly = sw.File("a.sldasm", "solidworks-standin assembly", "units mm", "component P-1 p.sldprt");
                // Inside an assembly the spline is picked through its component path, and its
                // names carry the part file as the last segment.
                string output = sw.Run("open " + assembly, "select P-1/Spline1@Sketch1", "click ShowParametersPMPageCallback", "page control 3", "page cancel");
                string listed = SwHost.Answer(output, "page control 3");
                Assert.Contains("0 P1_X@Spline1@Sketch1@Boss-Extrude1@p.sldprt | 0", listed);
                // Four rows for a two-point spline: only its handle coordinates are listed, with
                // no dimensions and no equations.
                Assert.Contains("4 row(s)", listed);
            }
        }

        [Fact]
        public void PopupItemAddsAndRemovesTheSelectedDimension()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw, "p.sldprt", "mm"), "select D2@Sketch1", "click SW_ENABLE_AddDimensionToTransferList",
                    "click AddDimensionsToTransferListCallback", "page control 0", "page ok",
                    "select D2@Sketch1", "click SW_ENABLE_AddDimensionToTransferList #listed", "click AddDimensionsToTransferListCallback #remove", "page control 0 #removed", "page ok");
                // The enable query answers 1 while D2@Sketch1 is not in the transfer list and 3
                // once it is.
                Assert.Contains("result: 1", SwHost.Answer(output, "click SW_ENABLE_AddDimensionToTransferList"));
                Assert.Contains("0 D2@Sketch1 | 30 deg\n  1 row(s)", SwHost.Answer(output, "page control 0"));
                // With the dimension already listed, the same callback then takes it out again,
                // which leaves 0 rows.
                Assert.Contains("result: 3", SwHost.Answer(output, "click SW_ENABLE_AddDimensionToTransferList #listed"));
                Assert.Contains("0 row(s)", SwHost.Answer(output, "page control 0 #removed"));
            }
        }

        [Fact]
        public void TransferListIsStoredInTheDocumentAndReadBackAfterOpenAndSaveAs()
        {
            using (SwHost sw = new SwHost())
            {
                // The list is written by "save". It must survive closing, reopening, and a save-as
                // into another file.
                string output = sw.Run("open " + Part(sw, "p.sldprt", "mm"), "select D1@Sketch1", "click AddDimensionsToTransferListCallback", "page ok",
                    "save", "close", "open " + sw.Dir + "p.sldprt", "select D1@Sketch1", "click SW_ENABLE_AddDimensionToTransferList #reopened",
                    "save-as " + sw.Dir + "q.sldprt", "close", "open " + sw.Dir + "q.sldprt", "select D1@Sketch1", "click SW_ENABLE_AddDimensionToTransferList #saved as");
                string stored = "storage SolidWorksDocParameterList OriginalSolidWorksFileStream " + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("D1@Sketch1"));
                Assert.Contains(stored, File.ReadAllText(sw.Dir + "p.sldprt"));
                Assert.Contains("result: 3", SwHost.Answer(output, "click SW_ENABLE_AddDimensionToTransferList #reopened"));
                // Save-as carries the stored list into the new file unchanged.
                Assert.Contains(stored, File.ReadAllText(sw.Dir + "q.sldprt"));
                Assert.Contains("result: 3", SwHost.Answer(output, "click SW_ENABLE_AddDimensionToTransferList #saved as"));
            }
        }

        [Fact]
        public void SetEquationsSetsDimensionsEquationsAndSplineHandles()
        {
            using (SwHost sw = new SwHost())
            {
                // The values are in document units: in this mm part, P2_X=5 moves the spline's
                // second point from 0.01 m to 0.005 m.
                string output = sw.Run("open " + Part(sw, "p.sldprt", "mm"), "service setEquations D1@Sketch1=14 len=9 P2_X@Spline1@Sketch1@Boss-Extrude1=5", "state");
                Assert.Contains("result: 1", SwHost.Answer(output, "service setEquations D1@Sketch1=14 len=9 P2_X@Spline1@Sketch1@Boss-Extrude1=5"));
                string state = SwHost.Answer(output, "state");
                Assert.Contains("dimension D1@Sketch1 = 14 mm", state);
                // An equation is rewritten with the document's unit suffix and no space after "=".
                Assert.Contains("equation \"len\" =9mm", state);
                Assert.Contains("spline Spline1@Sketch1 points=0,0,0;0.005,0.02,0", state);
            }
        }

        [Fact]
        public void GeomUnitsAndSetValuesFollowTheDocumentUnits()
        {
            using (SwHost sw = new SwHost())
            {
                // Same part in cm. getGeomUnit answers cm for argument 1 and deg for argument 2,
                // so lengths follow the document while angles stay in degrees.
                string output = sw.Run("open " + Part(sw, "p.sldprt", "cm"), "service getGeomUnit 1", "service getGeomUnit 2",
                    "service setEquations D1@Sketch1=3 P2_X@Spline1@Sketch1@Boss-Extrude1=5", "state");
                Assert.Contains("result: cm", SwHost.Answer(output, "service getGeomUnit 1"));
                Assert.Contains("result: deg", SwHost.Answer(output, "service getGeomUnit 2"));
                string state = SwHost.Answer(output, "state");
                Assert.Contains("dimension D1@Sketch1 = 3 cm", state);
                // 5 in a cm document is 0.05 m, so the spline point moves from 0.01 to 0.05 while
                // its Y stays 0.02.
                Assert.Contains("spline Spline1@Sketch1 points=0,0,0;0.05,0.02,0", state);
            }
        }

        [Fact]
        public void SetEquationsReportsUnknownDrivenAndRepeatedNames()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw, "p.sldprt", "mm"),
                    "service setEquations Foo=3 D1@Sketch1=14", "service getLastError #unknown",
                    "service setEquations D3@Sketch1=5", "service getLastError #driven",
                    "service setEquations D2@Sketch1=40 D2@Sketch1=45", "service getLastError #repeated", "state");
                // An unknown name fails the whole call (result 0), and getLastError names the
                // culprit.
                Assert.Contains("result: 0", SwHost.Answer(output, "service setEquations Foo=3 D1@Sketch1=14"));
                Assert.Contains("The following parameter was not found: Foo", SwHost.Answer(output, "service getLastError #unknown"));
                // A driven dimension does not fail the call (result 1), but it is reported and
                // left at its value.
                Assert.Contains("result: 1", SwHost.Answer(output, "service setEquations D3@Sketch1=5"));
                Assert.Contains("The following parameters are driven and cannot be set: D3@Sketch1", SwHost.Answer(output, "service getLastError #driven"));
                // A name given twice fails the call, and neither value is applied.
                Assert.Contains("result: 0", SwHost.Answer(output, "service setEquations D2@Sketch1=40 D2@Sketch1=45"));
                Assert.Contains("The following parameter names occur more than once: D2@Sketch1", SwHost.Answer(output, "service getLastError #repeated"));
                // Nothing is set when a name is unknown or repeated; a driven dimension keeps its value.
                string state = SwHost.Answer(output, "state");
                Assert.Contains("dimension D1@Sketch1 = 50 mm", state);
                Assert.Contains("dimension D2@Sketch1 = 30 deg", state);
                Assert.Contains("dimension D3@Sketch1 = 20 mm", state);
            }
        }

        [Fact]
        public void AfterSetEquationsTheOneWindowAddinHandlesDocumentChangesAgain()
        {
            using (SwHost sw = new SwHost())
            {
                // Creates a model in the one-window mode and sets equations while that document is
                // active; the flag must be cleared again afterwards.
                string output = sw.Run("open " + Part(sw, "p.sldprt", "mm"), "click \"New RENNETOR Model\"", "activate p.sldprt",
                    "service setEquations D1@Sketch1=14", "onewindow SkipOWDocumentChangeHandling");
                Assert.Contains("result: False", SwHost.Answer(output, "onewindow SkipOWDocumentChangeHandling"));
            }
        }
    }
}
