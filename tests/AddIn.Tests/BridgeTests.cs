/*
 * The tests drive the add-in's bridge through JavaBridge. CallDotNet plays a desktop command (an
 * id plus string arguments) into the add-in's registered handler and returns its reply or an
 * "ERROR: ..." string. Received records the calls the add-in makes outward, and Replies fixes the
 * answers to them. One activated add-in is shared by every test, and the handler delegates on
 * SwAddinBridgeCommands are static. Settings a test changes therefore carry into later tests, and
 * the tests run one at a time.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.Bridge;
using Rennetor.ComAddIn.Csaddinimplementation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddIn.Tests
{
    /// <summary>
    /// The add-in is created and activated once for the run, as the CAD program does at load.
    /// </summary>
    public static class ActivatedAddin
    {
        /// <summary>
        /// Null until the first Ensure; held for the whole run so later tests reuse one activation.
        /// </summary>
        public static SwAddinImplementation Addin;

        public static void Ensure()
        {
            if (Addin == null)
            {
                JavaBridge.Log = null;
                Addin = new SwAddinImplementation();
                // Activation is what makes JavaBridge.IsRunning true, as the first test checks.
                Addin.Activate();
            }
        }
    }

    public class BridgeTests
    {
        public BridgeTests()
        {
            ActivatedAddin.Ensure();
            // xUnit builds a new instance per test, so Received is emptied before each test. The
            // clear runs after Ensure, so the calls from the first activation never reach a test's
            // Contains checks.
            JavaBridge.Received.Clear();
        }

        [Fact]
        public void DesktopCommandReachesItsHandlerAndTheReplyComesBack()
        {
            Assert.True(JavaBridge.IsRunning);
            Assert.Equal("llsw", JavaBridge.ProductName);
            SwAddinBridgeCommands.SetRenderModeDel = args => "mode " + args[0];
            // The arguments after the id reach the handler as args, so "2" becomes args[0] and the
            // reply is "mode 2".
            Assert.Equal("mode 2", JavaBridge.CallDotNet("SETRENDERMODE", "2"));
        }

        [Fact]
        public void UnknownIdsAndFailingHandlersComeBackAsErrorStrings()
        {
            // The error text is "ERROR: CallDotNet('<id>', ...): " followed by "Unknown command"
            // for an unregistered id, or by the message of the handler's exception.
            Assert.Equal("ERROR: CallDotNet('NOSUCHCOMMAND', ...): Unknown command", JavaBridge.CallDotNet("NOSUCHCOMMAND"));
            SwAddinBridgeCommands.RedrawActiveViewDel = args => throw new InvalidOperationException("no view");
            Assert.Equal("ERROR: CallDotNet('REDRAWACTIVEVIEW', ...): no view", JavaBridge.CallDotNet("REDRAWACTIVEVIEW"));
            // ADDMENU is registered and does nothing.
            Assert.Equal("", JavaBridge.CallDotNet("ADDMENU", "menu"));
        }

        [Fact]
        public void SelectFileAndSelectColorRejectBadArguments()
        {
            // SELECTFILE takes four arguments, the third being an operation code; "7" is not one
            // the command knows.
            Assert.Equal("ERROR: CallDotNet('SELECTFILE', ...): SelectFileCmd received unknown operation parameter = 7",
                JavaBridge.CallDotNet("SELECTFILE", "Open", "", "7", ""));
            Assert.Equal("ERROR: CallDotNet('SELECTFILE', ...): Wrong number of arguments to 'SelectFileCmd'",
                JavaBridge.CallDotNet("SELECTFILE", "Open"));
            Assert.Equal("ERROR: CallDotNet('SELECTCOLOR', ...): Wrong number of arguments to 'SelectColorCmd'",
                JavaBridge.CallDotNet("SELECTCOLOR", "1", "2"));
        }

        [Fact]
        public void DialogViewIsSizedByTheDesktopAndClosedByIt()
        {
            // The desktop's answer "420,310" is read as client width then height of the dialog.
            JavaBridge.Replies["GETPREFSIZE"] = "420,310";
            // With a fifth argument "notmodal" the call returns "" at once and leaves the form
            // open. The four-argument call in the next test blocks instead.
            Assert.Equal("", JavaBridge.CallDotNet("CREATEDIALOGVIEW", "desktop1", "prefs", "Preferences", "", "notmodal"));
            // Single fails if an earlier test left a dialog open, so each dialog test must close
            // its own.
            MphDialog dialog = Application.OpenForms.OfType<MphDialog>().Single();
            Assert.Equal("Preferences", dialog.Text);
            Assert.Equal(420, dialog.ClientSize.Width);
            Assert.Equal(310, dialog.ClientSize.Height);
            Assert.Contains(JavaBridge.Received, c => c[0] == "GETPREFSIZE" && c[1] == "desktop1" && c[2] == "prefs");

            // CLOSEMODALDIALOG also closes this non-modal dialog, and the add-in then reports the
            // close to the desktop as CLOSEPREFWINDOW with "cancel".
            Assert.Equal("", JavaBridge.CallDotNet("CLOSEMODALDIALOG", "desktop1", "prefs"));
            Assert.Empty(Application.OpenForms.OfType<MphDialog>());
            Assert.Contains(JavaBridge.Received, c => string.Join(" ", c) == "CLOSEPREFWINDOW desktop1 prefs cancel");
            // Put back to false so the next test starts with it off.
            BridgeCommands.SWTEvents = false;
        }

        [Fact]
        public void ModalDialogViewReturnsCancelWhenTheDesktopClosesIt()
        {
            JavaBridge.Replies["GETPREFSIZE"] = "300,200";
            // A Windows Forms timer ticks on the UI thread, so it fires inside the message loop of
            // the blocking modal dialog about 200 ms after it opens.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Stopped first so the close is sent once.
                timer.Stop();
                JavaBridge.CallDotNet("CLOSEMODALDIALOG", "desktop1", "units");
            };
            timer.Start();
            Assert.Equal("Cancel", JavaBridge.CallDotNet("CREATEDIALOGVIEW", "desktop1", "units", "Units", ""));
            BridgeCommands.SWTEvents = false;
        }

        [Fact]
        public void DeactivateShutsTheDesktopDownAndActivateStartsItAgain()
        {
            // Deactivation sends SHUTDOWNSERVER for desktop1 and stops the bridge, after which any
            // CallDotNet throws InvalidOperationException.
            ActivatedAddin.Addin.DeActivate();
            Assert.Contains(JavaBridge.Received, c => string.Join(" ", c) == "SHUTDOWNSERVER desktop1");
            Assert.False(JavaBridge.IsRunning);
            Assert.Throws<InvalidOperationException>(() => JavaBridge.CallDotNet("ADDMENU"));

            // Must reactivate here: Ensure will not, since Addin is no longer null, and the tests
            // that follow need a running bridge.
            ActivatedAddin.Addin.Activate();
            Assert.True(JavaBridge.IsRunning);
            Assert.Equal("", JavaBridge.CallDotNet("ADDMENU", "menu"));
        }
    }
}
