using System;
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace ZalviTia.Tests
{
    /// <summary>
    /// The simulation program's desktop in SolidWorks: its lines come from its stand-in through the host's
    /// "desktop" command, as the add-in started it.
    /// </summary>
    public class DesktopViewTests
    {
        /// <summary>The RENNETOR model document: one imported body whose entities carry the ids of the
        /// simulation side in their names ("face body", "edge E", "vertex V").</summary>
        private static string Part(SwHost sw)
        {
            return sw.File("model.sldprt", "solidworks-standin part", "units mm", "feature Import1 BaseBody",
                "body Body1 solid faces=3 edges=2 vertices=2 feature=Import1",
                "name Body1.F1 \"1 1\"", "name Body1.F2 \"2 1\"", "name Body1.F3 \"3 1\"",
                "name Body1.E1 \"1 E\"", "name Body1.E2 \"2 E\"", "name Body1.V1 \"1 V\"", "name Body1.V2 \"2 V\"");
        }

        /// <summary>The output of the n-th (from 1) typing of a command.</summary>
        private static string Nth(string output, string command, int n)
        {
            string[] parts = output.Split(new[] { "> " + command + "\n" }, StringSplitOptions.None);
            int end = parts[n].IndexOf("\n> ", StringComparison.Ordinal);
            return end < 0 ? parts[n] : parts[n].Substring(0, end + 1);
        }

        [Fact]
        public void ViewsArePlacedInSolidWorksWithTitleAndIconSizedFromTheFrameAndRemovedOnClose()
        {
            using (SwHost sw = new SwHost())
            {
                string icon = sw.Dir + "canvas.png";
                using (Bitmap b = new Bitmap(16, 16)) b.Save(icon, ImageFormat.Png);
                string output = sw.Run("open " + Part(sw), "desktop view CanvasView \"Model Builder\" " + icon,
                    "desktop view MessagesView", "desktop size", "tabs", "desktop close", "tabs");
                Assert.Contains("java: view CanvasView in Panel < TabPage \"Model Builder\" icon \"CanvasView\" < ModelBuilderControl < SplitterPanel < ModelBuilderAndSettingsControl < FeatureTabForm",
                    SwHost.Answer(output, "desktop view CanvasView \"Model Builder\" " + icon));
                Assert.Contains("java: view MessagesView in ActiveXCtrl", output);
                Assert.Contains("java: desktop size 1400x900 at 0,0", output);
                Assert.Contains("feature tab \"RENNETOR Model Builder\" zalvitia.Forms.FeatureTabForm", Nth(output, "tabs", 1));
                Assert.Contains("view tab \"RENNETOR Messages\" Rennetor.ComAddIn.ActiveX.ActiveXCtrl active", Nth(output, "tabs", 1));
                Assert.DoesNotContain("FeatureTabForm", Nth(output, "tabs", 2));
                Assert.DoesNotContain("view tab", Nth(output, "tabs", 2));
            }
        }

        [Fact]
        public void ProgressStartsOnTheFirstUpdateEndsAt100CancelReachesTheButtonAndTheSplashComesAndGoes()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw),
                    "desktop PROGRESSCHANGE 0", "desktop PROGRESSCHANGE 40", "desktop PROGRESSCHANGE 70", "desktop PROGRESSCHANGE 100",
                    "desktop cancel true true", "desktop view ProgressView", "desktop cancel true false", "tabs", "desktop hideprogress false", "tabs",
                    "desktop splash up Loading 2", "wait 1500", "form", "desktop splash down", "wait 1500", "form");
                // 0 does not start the bar: the handler counts a bar object as started. The first update
                // is refused by SolidWorks, which makes the code start the bar (that value is not sent again).
                Assert.DoesNotContain("progress", SwHost.Answer(output, "desktop PROGRESSCHANGE 0").Replace("PROGRESSCHANGE", ""));
                Assert.Contains("progress 40 refused: not started\nprogress start: \n", SwHost.Answer(output, "desktop PROGRESSCHANGE 40"));
                Assert.StartsWith("progress 70\n", SwHost.Answer(output, "desktop PROGRESSCHANGE 70"));
                Assert.StartsWith("progress end\n", SwHost.Answer(output, "desktop PROGRESSCHANGE 100"));
                // Before the progress view exists the cancel state has nowhere to go; afterwards its button follows it.
                Assert.Equal("result: \n", SwHost.Answer(output, "desktop cancel true true"));
                Assert.Contains("view tab \"RENNETOR Progress\" Rennetor.ComAddIn.ActiveX.ActiveXCtrl active\n    button shown disabled\n", Nth(output, "tabs", 1));
                Assert.Contains("button hidden disabled", Nth(output, "tabs", 2));
                Assert.StartsWith("window \"\" ProgressWindow\n  label \"Loading\"\n", Nth(output, "form", 1));
                Assert.StartsWith("no windows\n", Nth(output, "form", 2));
            }
        }

        [Fact]
        public void TheRenderModeReachesTheViewAndARedrawAsksTheDesktopToRender()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw), "desktop SETRENDERMODE 1", "desktop REDRAWACTIVEVIEW", "state");
                Assert.StartsWith("java: world scale 0.001\n", SwHost.Answer(output, "desktop SETRENDERMODE 1"));
                // Mixed: the scene is drawn with SolidWorks' geometry, and the view's style is passed on as the mesh view state.
                Assert.Contains("java: mesh view state SHEETSLINES\njava: render scene desktop1\n", SwHost.Answer(output, "desktop REDRAWACTIVEVIEW"));
                Assert.Contains("view display mode swViewDisplayMode_ShadedWithEdges", SwHost.Answer(output, "state"));
            }
        }

        [Fact]
        public void RenderModesZeroOneTwoAndTheBlockedDesktopSuspendingRedraws()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw),
                    "desktop SETRENDERMODE 2", "state", "repaint",
                    "desktop SETRENDERMODE 0", "repaint",
                    "desktop blocked true", "desktop REDRAWACTIVEVIEW", "desktop blocked false");
                // 2 (no host geometry): wireframe, no world scale, the scene and decorations replace SolidWorks' drawing.
                Assert.DoesNotContain("world scale", SwHost.Answer(output, "desktop SETRENDERMODE 2"));
                Assert.Contains("view display mode swViewDisplayMode_Wireframe", SwHost.Answer(output, "state"));
                Assert.Equal("java: repaint desktop1\njava: render scene desktop1\njava: render decorations desktop1\njava: repaint desktop1\n", SwHost.Answer(output, "repaint"));
                // 0 (no simulation geometry): the world scale again; a redraw only notifies, nothing is rendered.
                string mode0 = SwHost.Answer(output, "desktop SETRENDERMODE 0");
                Assert.StartsWith("java: world scale 0.001\n", mode0);
                Assert.DoesNotContain("render scene", mode0);
                // A blocked desktop suspends redraws; unblocking redraws the view.
                Assert.Equal("java -> REDRAWACTIVEVIEW: \nresult: \n", SwHost.Answer(output, "desktop REDRAWACTIVEVIEW"));
                Assert.StartsWith("java: repaint desktop1\n", SwHost.Answer(output, "desktop blocked false"));
            }
        }

        [Fact]
        public void HighlightsSelectInSolidWorksPicksGoToTheDesktopAndTheFilterFollowsTheDimension()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw), "desktop HIGHLIGHTSELECTED 0 \"0 1\" true 2", "state",
                    "select Body1.F3 append", "desktop CHANGESELECTIONFILTER 1", "state");
                Assert.Contains("  selected Body1.F1 mark 1\n  selected Body1.F2 mark 1\n", Nth(output, "state", 1));
                // The pick is sent with everything selected in SolidWorks, the highlighted faces too.
                Assert.Contains("java: picked in CAD: vertices [] edges [] faces [1 2 3 ] solids [] -> select", SwHost.Answer(output, "select Body1.F3 append"));
                Assert.Contains("selection filter swSelEDGES\n", Nth(output, "state", 2));
            }
        }

        [Fact]
        public void HighlightMarksRemovalBodiesClearAllAndThePickTogglesWithTheirErrors()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw),
                    "desktop HIGHLIGHTSELECTED 2 \"0 1\" true 2", "desktop HIGHLIGHTSELECTED 2 \"1\" false 2", "state",
                    "desktop HIGHLIGHTSELECTED 0 \"0\" true 3", "desktop HIGHLIGHTSELECTED 0 \"\" false 0 true", "state",
                    "desktop HIGHLIGHTSELECTED 0 \"7\" true 2",
                    "select Body1.E2", "select Body1.E2", "desktop CHANGESELECTIONFILTER 4");
                // A pair mark (2) is SolidWorks mark 3; removing id 1 deselects Body1.F2 only.
                Assert.Contains("  selected Body1.F1 mark 3\n  view", Nth(output, "state", 1));
                Assert.DoesNotContain("selected Body1.F2", Nth(output, "state", 1));
                // clearAll empties the selection, the body highlight (dimension 3) included.
                Assert.DoesNotContain("selected", Nth(output, "state", 2));
                // The desktop's answer to a second pick of the same edge is "deselect".
                Assert.Contains("edges [2 ] faces [] solids [] -> select", SwHost.Answer(output, "select Body1.E2").Split('\n')[0]);
                Assert.Contains("edges [2 ] faces [] solids [] -> deselect", output);
                // Ids the map does not know, and dimensions past 3, come back as errors.
                Assert.Contains("result: ERROR: CallDotNet('HIGHLIGHTSELECTED', ...)", SwHost.Answer(output, "desktop HIGHLIGHTSELECTED 0 \"7\" true 2"));
                Assert.Contains("result: ERROR: CallDotNet('CHANGESELECTIONFILTER', ...): Index was outside the bounds of the array.", output);
            }
        }

        [Fact]
        public void FileDialogsAnswerTheFileGivenOrEmptyWhenCancelledAndTheApplicationButtonLoadsItsFile()
        {
            using (SwHost sw = new SwHost())
            {
                // The folder (the host's home) holds the add-in's images, of which Mono's file dialogs make thumbnails.
                string mph = sw.File("app.mph");
                string output = sw.Run("open " + Part(sw), "form file " + mph, "desktop SELECTFILE Open " + sw.Dir + " 0 \"\"",
                    "form file " + sw.Dir + "new.mph", "desktop SELECTFILE Save " + sw.Dir + " 1 \"\"",
                    "desktop SELECTFILE Cancelled " + sw.Dir + " 0 \"\"", "form file " + mph, "click Run_application");
                Assert.EndsWith("result: " + mph + "\n", SwHost.Answer(output, "desktop SELECTFILE Open " + sw.Dir + " 0 \"\""));
                Assert.EndsWith("result: " + sw.Dir + "new.mph\n", SwHost.Answer(output, "desktop SELECTFILE Save " + sw.Dir + " 1 \"\""));
                Assert.EndsWith("answered Cancel\njava -> SELECTFILE: \nresult: \n", SwHost.Answer(output, "desktop SELECTFILE Cancelled " + sw.Dir + " 0 \"\""));
                Assert.Contains("java <- LOADMODEL desktop1 " + mph + "\n", SwHost.Answer(output, "click Run_application"));
            }
        }

        [Fact]
        public void PromptsOfTheFileDialogsAreAnsweredAndACancelledPromptLeavesTheDialogToBeCancelled()
        {
            using (SwHost sw = new SwHost())
            {
                // Mono's save dialog asks before it overwrites a file, and its open dialog warns of a missing file.
                string mph = sw.File("app.mph");
                string overwrite = "desktop SELECTFILE Overwrite " + sw.Dir + " 1 \"\"", keep = "desktop SELECTFILE Keep " + sw.Dir + " 1 \"\"";
                string missing = "desktop SELECTFILE Missing " + sw.Dir + " 0 \"\"";
                string output = sw.Run("form file " + mph, "answer Yes", overwrite, "form file " + mph, keep, "form file " + sw.Dir + "missing.mph", missing, "form");
                Assert.Contains("already exists. Do you want to overwrite it?\nanswered Yes\njava -> SELECTFILE: " + mph + "\nresult: " + mph + "\n", SwHost.Answer(output, overwrite));
                Assert.Contains("already exists. Do you want to overwrite it?\nanswered Cancel\n", SwHost.Answer(output, keep));
                Assert.Contains("does not exist. Please verify that you have entered the correct file name.\nanswered Cancel\n", SwHost.Answer(output, missing));
                foreach (string command in new[] { keep, missing })
                    Assert.EndsWith("answered Cancel\njava -> SELECTFILE: \nresult: \n", SwHost.Answer(output, command));
                Assert.StartsWith("no windows\n", SwHost.Answer(output, "form"));
            }
        }

        [Fact]
        public void ThePreferencesWindowOpensSizedByTheDesktopAndTheDesktopClosesIt()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("desktop CREATEDIALOGVIEW desktop1 PreferencesView Preferences \"\" NOTMODAL", "form",
                    "desktop CLOSEMODALDIALOG desktop1 PreferencesView", "form");
                Assert.EndsWith("java -> CREATEDIALOGVIEW: \nresult: \n", SwHost.Answer(output, "desktop CREATEDIALOGVIEW desktop1 PreferencesView Preferences \"\" NOTMODAL"));
                Assert.StartsWith("window \"Preferences\" MphDialog\n", Nth(output, "form", 1));
                Assert.StartsWith("no windows\n", Nth(output, "form", 2));
            }
        }

        [Fact]
        public void DesktopCommandsReachTheirHandlersAndTheRepliesComeBack()
        {
            using (SwHost sw = new SwHost())
            {
                string output = sw.Run("open " + Part(sw), "desktop SETTOGGLESTATE line_dir true", "desktop SETTOGGLESTATE no_such_toggle true",
                    "desktop PREFERENCECHANGED save.optionsdialog.showwhensave off", "desktop PROMPTFORSTORAGE " + sw.Dir + "m.mph",
                    "desktop NOSUCHCOMMAND");
                Assert.Equal("java -> SETTOGGLESTATE: \nresult: \n", SwHost.Answer(output, "desktop SETTOGGLESTATE line_dir true"));
                Assert.Contains("result: ERROR: CallDotNet('SETTOGGLESTATE', ...): Requested value 'no_such_toggle' was not found.", output);
                // With the save options dialog switched off, the prompt answers at once ("" = go on).
                Assert.Equal("java -> PROMPTFORSTORAGE: \nresult: \n", SwHost.Answer(output, "desktop PROMPTFORSTORAGE " + sw.Dir + "m.mph"));
                Assert.Contains("Unknown command", SwHost.Answer(output, "desktop NOSUCHCOMMAND"));
            }
        }
    }
}
