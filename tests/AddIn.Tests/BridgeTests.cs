using System;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.Bridge;
using Rennetor.ComAddIn.Csaddinimplementation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddIn.Tests
{
    /// <summary>
    /// The add-in is activated once for the test run, as the CAD program does at load.
    /// </summary>
    public class ActivatedAddin
    {
        private static SwAddinImplementation _addin;

        public static void Ensure()
        {
            if (_addin == null)
            {
                JavaBridge.Log = null;
                _addin = new SwAddinImplementation();
                _addin.Activate();
            }
        }
    }

    public class BridgeTests
    {
        public BridgeTests()
        {
            ActivatedAddin.Ensure();
        }

        [Fact]
        public void DesktopCommandReachesHandlerAndReplyComesBack()
        {
            SwAddinBridgeCommands.SetRenderModeDel = args => "mode " + args[0];
            Assert.Equal("mode 2", JavaBridge.CallDotNet("SETRENDERMODE", "2"));
        }
    }
}
