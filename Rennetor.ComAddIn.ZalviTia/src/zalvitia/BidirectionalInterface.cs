/*
 * Exposes the add-in through IBidirectionalInterface by forwarding each call to one of four
 * places: the SwAddin or CallbackHandler given at construction, the static UnitsHandler,
 * Associativity or BidirectionalHandler helpers. The SolidWorks document is stored on the SwAddin
 * rather than here. RennetorModelDoc is static, so every instance shares it. Menu and toolbar
 * calls create the SwAddin's menu handler on first use. DisconnectOneWindow resets the shared
 * document, the active flag and the callback handler's window handling together.
 */
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using Rennetor.LiveLink.Core;
using Communication;
using Rennetor.Bidirectional.Base;
using Rennetor.ComAddIn.ZalviTia;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SWDocumentType = SolidWorks.Interop.swconst.swDocumentTypes_e;
using SWUserPreferenceOptionValue = SolidWorks.Interop.swconst.swUserPreferenceOptionValue_e;
using SWUserPreferenceStringValue_e = SolidWorks.Interop.swconst.swUserPreferenceStringValue_e;
using SWInsertOptions = SolidWorks.Interop.swconst.swInsertOptions_e;
using swc = SolidWorks.Interop.swconst;
using swu = SolidWorks.Interop.swconst;

namespace zalvitia
{
	/// <summary>
	/// Class partly implementing the IBidirectionalInterface interface.
	/// </summary>
    public class BidirectionalInterface : IBidirectionalInterface
	{
        /// <summary>
        /// Receives the toggle, blocking, geometry-check and enable-flag calls, and supplies the
        /// OneWindowHandling used when disconnecting.
        /// </summary>
        readonly CallbackHandler _CallbackHandler;
        readonly SwAddin _SwAddin;
        /// <summary>
        /// Static, so a document set through SetRennetorModelDoc on one instance is visible to all,
        /// and DisconnectOneWindow clears it for all.
        /// </summary>
        internal static ModelDoc2 RennetorModelDoc { get; set; }
        /// <summary>
        /// Has no backing field: reads cast the object stored on the SwAddin to ModelDoc2, and
        /// writes store straight into it.
        /// </summary>
        public ModelDoc2 SolidWorksDoc
        {
            get { return (ModelDoc2)_SwAddin.BidirectionalSolidWorksDoc; }
            set { _SwAddin.BidirectionalSolidWorksDoc = value; }
        }

        public BidirectionalInterface(CallbackHandler callbackHandler, SwAddin swAddin)
        {
            _SwAddin = swAddin;
            _CallbackHandler = callbackHandler;
        }

        public string ConvertSwLengthUnitToRennetorLengthUnit(int lengthUnit)
        {
            return UnitsHandler.ConvertSwLengthUnitToRennetorLengthUnit(lengthUnit);
        }
        public void DisconnectOneWindow(bool unload)
        {
            // Unloading goes through the CallbackHandler's OneWindowHandling, so it has to run
            // before RemoveOneWindowHandling at the end of this method.
            if (unload == true)
            {
                _CallbackHandler.OneWindowHandling.UnloadOneWindowAddin(SwAddin.SwApp);
            }
            // These resets run whether or not the add-in was unloaded.
            RennetorModelDoc = null;
            _SwAddin.SetOneWindowActive(false);
            _CallbackHandler.RemoveOneWindowHandling();

            
        }
        public void SetRennetorModelDoc(ModelDoc2 rennetorModelDoc)
        {
            RennetorModelDoc = rennetorModelDoc;
        }
        /// <summary>
        /// Write-only; the active state is kept by the SwAddin, and DisconnectOneWindow clears it
        /// through the same SetOneWindowActive call.
        /// </summary>
        public bool OneWindowIsActive
        {
            set { _SwAddin.SetOneWindowActive(value); }
        }
        public void SetLengthUnit(string lengthUnit, ModelDoc2 modelDoc2)
        {
            UnitsHandler.SetLengthUnit(lengthUnit, modelDoc2);
        }
        
        public void UpdateToolbar(string toolbar)		    
        {
            // The menu handler is created lazily, so this toolbar update may be what builds it;
            // AddRennetorMenu makes the same check.
            if (_SwAddin.MenuHandler == null)
            {
                _SwAddin.SetupMenuHandling();
            }
            _SwAddin.MenuHandler.UpdateToolbar(toolbar);

        }
        public void AttachStartupEvents()
        {
            _SwAddin.AttachStartupEvents();
        }
        public void DetachStartupEvents()
        {
            _SwAddin.DetachStartupEvents();
        }

        public void DetachUnitsChangedEvent(ModelDoc2 solidWorksDoc)
        {
        }

        public void AttachUnitsChangedEvent(ModelDoc2 solidWorksDoc)
        {
        }

        public void AddRennetorMenu()
        {
            if (_SwAddin.MenuHandler == null)
            {
                _SwAddin.SetupMenuHandling();
            }
            _SwAddin.MenuHandler.AddRennetorMenu();
        }
        public void EndProgress()
        {
        }

        public bool CheckForNoGeometry()
        {
            return _CallbackHandler.CheckForNoGeometry();
        }

        public void SetToggleState(string toggleActionSelected, bool toggleState)
        {
            _CallbackHandler.SetToggleState(toggleActionSelected, toggleState);
        }
        /// <summary>
        /// Both enable flags live on the CallbackHandler; this property and EnableFlagAnalyze only
        /// pass reads and writes through.
        /// </summary>
        public int EnableFlagNativeRennetor
        {
            get { return _CallbackHandler.EnableFlagNativeRennetor; }
            set { _CallbackHandler.EnableFlagNativeRennetor = value; }
        }
        public void AttachSWCommandEvents()
        {
            _SwAddin.AttachSWCommandEvents();
        }

        public int EnableFlagAnalyze
        {
            get { return _CallbackHandler.EnableFlagAnalyze; }
            set { _CallbackHandler.EnableFlagAnalyze = value; }
        }

        public void SetBlocked(bool blocked)
        {
            _CallbackHandler.SetBlocked(blocked);
        }

		public int ConvertCsLengthUnitToSwLengthUnit(string lengthUnit)
		{
			return UnitsHandler.ConvertCsLengthUnitToSwLengthUnit(lengthUnit);
		}

        public bool CheckGeometryForCurveFeatures(Feature f)
        {
            return Associativity.WireframeAssociativity.CheckGeometryForCurveFeatures(f);
        }
        /// <summary>
        /// Reflects a static flag on BidirectionalHandler, so its value is global state rather than
        /// anything held by this instance.
        /// </summary>
        public bool SkipOWDocumentChangeHandling
        {
            get { return BidirectionalHandler.SkipOWDocumentChangeHandling; }	
        }
    }
}
