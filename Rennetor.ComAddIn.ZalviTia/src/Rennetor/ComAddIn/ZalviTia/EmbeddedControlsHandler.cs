using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using zalvitia.Forms;

using Rennetor.ComAddIn.ActiveX;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.AddIn.UserControls;

using SolidWorksTools;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using sldWorks = SolidWorks.Interop.sldworks.ISldWorks;
using swFileSaveAsVersion_e = SolidWorks.Interop.swconst.swFileSaveAsVersion_e;

using SolidWorksTools.File;

using modeler_ids = Rennetor.ComAddIn.AddIn.modeler;

using zalvitia.UserControls;
using Rennetor.ComAddIn.ZalviTia.Common;

namespace Rennetor.ComAddIn.ZalviTia {
    public class EmbeddedControlsHandler : Base {
        //ActiveX block names used in SolidWorks
        private const string _ctrlName = "{CAD0FDE6-8E7D-4952-88D7-86509C8FC7E4}";
        private const string _ctrlLicKey = "";

        private FeatureTabHandler _rennetorDocFeatureTab;
        private FeatureTabHandler _originalDocFeatureTab;
        private MessageTabHandler _messageAreaView;
        private ResultTabHandler _resultsAreaView;
        private ExternalProcessTabHandler _externalProcessAreaView;

        private static LogTabHandler _logAreaView;

        private static ProgressTabHandler _progressAreaView;

        private TestRunnerTabHandler _testRunnerAreaView;

        private FeatMgrView _topPaneRennetorDocFeatMgrView;
        private ActiveXCtrl _topPaneRennetorDocActrl;
        private FeatMgrView _topPaneOriginalDocFeatMgrView;
        private ActiveXCtrl _topPaneOriginalDocActrl;

        private CallbackHandler _callbackHandler;

        internal static bool RennetorIsSetup = false;
        internal static Form PreRennetorDesktopModelLibrary;

        public Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase Utils { get; set; }

        public static ModelBuilderControl ModelBuilderControl { get; private set; }

        public static SettingsWindowsControl SettingsWindowsControl {
            get;
            set;
        }

        public static ModelBuilderAndSettingsControl ModelBuilderAndSettingsControl { get; set; }
        internal ResourceHandler ResourceHandler { get; set; }

        private ISldWorks SwApp { get { return SwAddin.SwApp; } }

        internal EmbeddedControlsHandler(CallbackHandler callbackHandler, ResourceHandler resourceHandler) {
            ResourceHandler = resourceHandler;

            _callbackHandler = callbackHandler;

            ModelBuilderAndSettingsControl = new ModelBuilderAndSettingsControl {Dock = DockStyle.Fill};

            ModelBuilderControl = ModelBuilderAndSettingsControl.ModelBuilderControl;
            SettingsWindowsControl = ModelBuilderAndSettingsControl.SettingsWindowsControl;
            ModelBuilderAndSettingsControl.ClientSizeChanged += ModelBuilderAndSettingsControl_ClientSizeChanged;
        }

        void ModelBuilderAndSettingsControl_ClientSizeChanged(object sender, EventArgs e) {
            ModelBuilderAndSettingsControl.SplitterDistance += 2;
            ModelBuilderAndSettingsControl.SplitterDistance -= 2;
        }

        public void RemoveOriginalDocFeatureTab() {
            try {
                if (_originalDocFeatureTab != null) {
                    _originalDocFeatureTab.FeatMgrView.DeleteView();
                    _originalDocFeatureTab.Dispose();
                    _originalDocFeatureTab = null;
                }
            }
            catch (Exception ex) {
                DebugMsgOut.writeExceptionToFile(ex, LogLevel.Error);
            }
        }

        internal static void AddModelLibraryPreJava(ISldWorks iSwApp, ModelLibraryControl modelLibraryControl, ResourceHandler resourceHandler) {
            PreRennetorDesktopModelLibrary = new Form();
            PreRennetorDesktopModelLibrary.Width = 340;
            PreRennetorDesktopModelLibrary.Height = 740;
            PreRennetorDesktopModelLibrary.Text = LocalizationHelper.LocalizeAndCapitalize("Application_libraries");
            PreRennetorDesktopModelLibrary.Icon = resourceHandler.GetIconFromImage(resourceHandler.GetImagePath("window_model_library.png").FullName);
            PreRennetorDesktopModelLibrary.Controls.Add(modelLibraryControl);
            modelLibraryControl.Dock = DockStyle.Fill;
            PreRennetorDesktopModelLibrary.Show();
            PreRennetorDesktopModelLibrary.Closed += PreRennetorDesktopModelLibrary_Closed;
        }

        static void PreRennetorDesktopModelLibrary_Closed(object sender, EventArgs e) {
            CallbackHandler.PreRennetorDesktopModelLibraryIsClosed = true;
        }

        public void NewRennetorFeatureTab() {
            _rennetorDocFeatureTab = new FeatureTabHandler(SwApp, _callbackHandler, false, ResourceHandler);

            var activeDoc = (ModelDoc2)SwApp.ActiveDoc;
            AddRennetorTopPaneTab(activeDoc, ref _topPaneRennetorDocFeatMgrView);
        }

        void AddRennetorTopPaneTab(ModelDoc2 document, ref FeatMgrView featManagerView) {
            try {
                var swModView = document.ModelViewManager;
                string ctrlIcon = ResourceHandler.GetTabFormattedIcon("rennetor_small.png");
                int docType = 0;

                var panel = new System.Windows.Forms.Panel { BackColor = Color.FromArgb(255, 226, 228, 236), Dock = DockStyle.Fill };
                featManagerView = swModView.CreateFeatureMgrWindowFromHandlex64(ctrlIcon, (long)panel.Handle, LocalizationHelper.LocalizeAndCapitalize("RENNETOR_model_builder"), docType);
                if (featManagerView != null) {
                    featManagerView.ActivateView();
                }
            }
            catch (System.Exception) {
            }
        }

        public FeatMgrView RennetorDocTopPaneFeatureManagerTab {
            get { return _topPaneRennetorDocFeatMgrView; }
        }

        public FeatMgrView RennetorDocBottomPaneFeatureManagerTab {
            get { return _rennetorDocFeatureTab.FeatMgrView; }
        }

        void _topPaneActrl_Resize(object sender, EventArgs e) {
            try {
                if (CsCommands.SetReservedArea != null)
                    CsCommands.SetReservedArea("", ((ModelDoc2)SwApp.ActiveDoc).GetFeatureManagerWidth(), 0, 32, 0);
                ((ActiveXCtrl)sender).Invalidate();
            }
            catch (System.Exception) {
            }
        }

        public void NewOriginalFeatureTab() {
            if (_originalDocFeatureTab != null) {
                if (SwAddin.SwApp.ActiveDoc is ModelDoc2 activeDocument && _originalDocFeatureTab.ParentModelDoc.Equals(activeDocument)) {
                    return;
                }
                _originalDocFeatureTab.FeatMgrView.DeleteView();
            }

            _originalDocFeatureTab = new FeatureTabHandler(SwApp, _callbackHandler, true, ResourceHandler);

            var activeDoc = (ModelDoc2)SwApp.ActiveDoc;
            AddRennetorTopPaneTab(activeDoc, ref _topPaneOriginalDocFeatMgrView);
        }

        public static void NewLogAreaView(ISldWorks iSwApp, LogControl logControl, ModelDoc2 modelDoc2) {
            if (_logAreaView == null)
                _logAreaView = new LogTabHandler(iSwApp, logControl, iSwApp.ActiveDoc as ModelDoc2);
        }

        public static void NewProgressAreaView(ISldWorks iSwApp, ProgressControl progressControl, ModelDoc2 modelDoc2) {
            if (_progressAreaView == null)
                _progressAreaView = new ProgressTabHandler(iSwApp, progressControl, iSwApp.ActiveDoc as ModelDoc2);
        }

        public void SetEnabled(bool enableState) {
            if (_rennetorDocFeatureTab != null)
                _rennetorDocFeatureTab.View.Enabled = enableState;

            if (_messageAreaView != null) {
                _messageAreaView.Actrl.Enabled = enableState;
                _messageAreaView.Actrl.ResizeActivexOnEvent = enableState;
            }

            if (_resultsAreaView != null) {
                _resultsAreaView.Actrl.Enabled = enableState;
                _resultsAreaView.Actrl.ResizeActivexOnEvent = enableState;
            }

            if (_logAreaView != null) {
                _logAreaView.Actrl.Enabled = enableState;
                _logAreaView.Actrl.ResizeActivexOnEvent = enableState;
            }

            // Keep the test runner enabled
            if (_testRunnerAreaView != null)
                _testRunnerAreaView.Actrl.ResizeActivexOnEvent = enableState;
        }

        public void SetFeatureTabState(int docCategory) {
            switch (docCategory) {
                case (int)modeler.DlgDocsVisibilityComboBoxIndex.VIS_RENNETOR:
                    _rennetorDocFeatureTab.FeatMgrView.ActivateView();
                    break;
                case (int)modeler.DlgDocsVisibilityComboBoxIndex.VIS_ORIGINAL:
                    _originalDocFeatureTab.FeatMgrView.DeActivateView();
                    break;
            }
        }

        public void ShowResultsTab() {
            if (_resultsAreaView != null)
                _resultsAreaView.ActivateTab();
        }

        public void ShowExternalProcessTab() {
            if (_externalProcessAreaView != null)
                _externalProcessAreaView.ActivateTab();
        }

        public static void ShowLogTab() {
            if (_logAreaView != null)
                _logAreaView.ActivateTab();
        }

        public static void ShowProgressTab() {
            if (_progressAreaView != null)
                _progressAreaView.ActivateTab();
        }

        public void ShowMessagesTab() {
            if (_messageAreaView != null)
                _messageAreaView.ActivateTab();
        }

        public void ShowTestRunnerTab() {
            if (_testRunnerAreaView != null)
                _testRunnerAreaView.ActivateTab();
        }

        private bool disposed;
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    try {
                        if (_originalDocFeatureTab != null) {
                            if (_originalDocFeatureTab.FeatMgrView != null)
                                _originalDocFeatureTab.FeatMgrView.DeleteView();
                            _originalDocFeatureTab.Dispose();
                        }
                        if (_rennetorDocFeatureTab != null) {
                            if (_rennetorDocFeatureTab.FeatMgrView != null) {
                                // Clear the back ground of the MPH file to release the mph file before we get to that point
                                ModelBuilderAndSettingsControl.Controls.Clear();
                                SettingsWindowsControl.Controls.Clear();

                                _rennetorDocFeatureTab.View.Controls.Clear();

                                _rennetorDocFeatureTab.FeatMgrView.DeleteView();
                            }
                            
                            _rennetorDocFeatureTab.Dispose();
                        }
                    }
                    catch (Exception) {
                        #if DEBUG
                        Debug.WriteLine("_origRennetorDocFeatureTab (comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                        #endif
                    }

                    if (_resultsAreaView != null)
                        _resultsAreaView.Dispose();
                    if (_messageAreaView != null)
                        _messageAreaView.Dispose();
                    if (_logAreaView != null)
                        _logAreaView.Dispose();
                    if (_progressAreaView != null)
                        _progressAreaView.Dispose();
                    if (_testRunnerAreaView != null)
                        _testRunnerAreaView.Dispose();

                    try {
                        if (_topPaneRennetorDocActrl != null)
                            _topPaneRennetorDocActrl.Dispose();
                        _topPaneRennetorDocFeatMgrView = null;

                        if (_topPaneOriginalDocActrl != null)
                            _topPaneOriginalDocActrl.Dispose();
                        _topPaneOriginalDocFeatMgrView = null;
                    }
                    catch (Exception) {
                        #if DEBUG
                        Debug.WriteLine("_topPaneDocActrl.Dispose() (comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                        #endif
                    }
                }
                disposed = true;
            }

            base.Dispose(disposing);
        }

        public Control GetHostForView(string viewId) {
            var view = Utils.GetRennetorView(viewId);
            FileInfo iconFilePath;
            switch (view) {
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.CanvasView:
                    if (_rennetorDocFeatureTab == null)
                        NewRennetorFeatureTab();
                    return ModelBuilderControl.GetControl(viewId);
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RENNETORDocPropertiesView:
                    if (_rennetorDocFeatureTab == null)
                        NewRennetorFeatureTab();
                    return SettingsWindowsControl.GetControl(viewId);
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RENNETORDocSketchView:
                    if (_rennetorDocFeatureTab == null)
                        NewRennetorFeatureTab();
                    return SettingsWindowsControl.GetControl(viewId);
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ComponentSettingsView:
                    if (_rennetorDocFeatureTab == null)
                        NewRennetorFeatureTab();
                    return SettingsWindowsControl.GetControl(viewId);
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RennetorGeomView:
                    if (_rennetorDocFeatureTab == null)
                        NewRennetorFeatureTab();
                    return SettingsWindowsControl.GetControl(viewId);
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.MessagesView:
                    if (_messageAreaView == null)
                        _messageAreaView = new MessageTabHandler(SwApp);
                    return _messageAreaView.Actrl;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ResultsView:
                    if (_resultsAreaView == null) {
                        _resultsAreaView = new ResultTabHandler(SwApp);
                    }
                    return _resultsAreaView.Actrl;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.LogView:
                    if (_logAreaView == null) {
                        _logAreaView = new LogTabHandler(SwApp);
                    }
                    return _logAreaView.Actrl;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ExternalProcessView:
                    if (_externalProcessAreaView == null) {
                        _externalProcessAreaView = new ExternalProcessTabHandler(SwApp);
                    }
                    return _externalProcessAreaView.Actrl;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ProgressView:
                    if (_progressAreaView == null) {
                        _progressAreaView = new ProgressTabHandler(SwApp);
                        _progressAreaView.Actrl.Dock = DockStyle.Fill;

                        ProgressContainer = new ProgressContainer { Dock = DockStyle.Fill };
                        _progressAreaView.Actrl.Controls.Add(ProgressContainer);

                        iconFilePath = ResourceHandler.GetImagePath("cancel.png");
                        if (iconFilePath != null) {
                            ProgressContainer.OperationalCancelButton.Image = Image.FromFile(iconFilePath.FullName);
                        }

                    }
                    return ProgressContainer.ProgressPanel;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ModelSettingsView:
                    if (_rennetorDocFeatureTab == null)
                        NewRennetorFeatureTab();
                    return SettingsWindowsControl.GetControl(viewId);
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.GraphicsView:
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.SelectionListView:
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.TableView:
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ModelLibraryView:
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.AddinLibrariesView:
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.HelpView:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static ProgressContainer ProgressContainer { get; set; }

        public void SetIcon(string viewId, string icon) {
            var view = Utils.GetRennetorView(viewId);
            switch (view) {
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.CanvasView:
                    ModelBuilderControl.SetIcon(viewId, icon);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RENNETORDocPropertiesView:
                    SettingsWindowsControl.SetIcon(viewId, icon);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RENNETORDocSketchView:
                    SettingsWindowsControl.SetIcon(viewId, icon);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ComponentSettingsView:
                    SettingsWindowsControl.SetIcon(viewId, icon);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RennetorGeomView:
                    SettingsWindowsControl.SetIcon(viewId, icon);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ModelSettingsView:
                    SettingsWindowsControl.SetIcon(viewId, icon);
                    break;
            }
        }

        public void SetTitle(string viewId, string title) {
            var view = Utils.GetRennetorView(viewId);
            switch (view) {
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.CanvasView:
                    ModelBuilderControl.SetTitle(viewId, title);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RENNETORDocPropertiesView:
                    SettingsWindowsControl.SetTitle(viewId, title);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RENNETORDocSketchView:
                    SettingsWindowsControl.SetTitle(viewId, title);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ComponentSettingsView:
                    SettingsWindowsControl.SetTitle(viewId, title);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RennetorGeomView:
                    SettingsWindowsControl.SetTitle(viewId, title);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ModelSettingsView:
                    SettingsWindowsControl.SetTitle(viewId, title);
                    break;
            }
        }

        public void ShowView(string viewId) {
            var view = Utils.GetRennetorView(viewId);
            switch (view) {
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.CanvasView:
                    ModelBuilderControl.ShowView(viewId);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RENNETORDocPropertiesView:
                    SettingsWindowsControl.ShowView(viewId);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RENNETORDocSketchView:
                    SettingsWindowsControl.ShowView(viewId);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ComponentSettingsView:
                    SettingsWindowsControl.ShowView(viewId);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.RennetorGeomView:
                    SettingsWindowsControl.ShowView(viewId);
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.MessagesView:
                    ShowMessagesTab();
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ResultsView:
                    ShowResultsTab();
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.LogView:
                    ShowLogTab();
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ExternalProcessView:
                    ShowExternalProcessTab();
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ProgressView:
                    ShowProgressTab();
                    break;
                case Rennetor.ComAddIn.AddIn.DesktopHostHandling.UtilsBase.RennetorView.ModelSettingsView:
                    SettingsWindowsControl.ShowView(viewId);
                    break;
            }
        }

        public class FeatureTabHandler : Base {
            private ModelViewManager _swModView;
            private ModelDoc2 _swModDoc2;
            private ModelDocExtension _modDocExt;
            private FeatMgrView _featMgrView;
            private Form _view;
            private long _featMgrHandle;
            public FeatMgrView FeatMgrView { get { return _featMgrView; } }

            internal ModelDoc2 ParentModelDoc {
                get { return _swModDoc2; }
            }

            public Form View {
                get { return _view; }
            }

            internal ResourceHandler ResourceHandler { get; set; }
            internal FeatureTabHandler(ISldWorks iSwApp, CallbackHandler callbackHandler, bool empty, ResourceHandler resourceHandler) {
                ResourceHandler = resourceHandler;
                _swModDoc2 = iSwApp.ActiveDoc as ModelDoc2;
                _swModView = _swModDoc2.ModelViewManager;

                _modDocExt = _swModDoc2.Extension;
                string ctrlIcon = ResourceHandler.GetTabFormattedIcon("rennetor_small.png");
                string ctrlTabHeader = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_model_builder");
                int docType = (int)swDocumentTypes_e.swDocPART;

                if (empty) {
                    var panel = new FeatureTabForm();
                    panel.ControlBox = false;
                    if (!panel.IsHandleCreated) {
                        panel.CreateControl();
                    }
                    _featMgrView = _swModView.CreateFeatureMgrWindowFromHandlex64(ctrlIcon, (long)panel.Handle, ctrlTabHeader, docType);
                    _featMgrHandle = _featMgrView.GetFeatMgrViewWndx64();
                }
                else {
                    _view = new FeatureTabForm();
                    _featMgrView = _swModView.CreateFeatureMgrWindowFromHandlex64(ctrlIcon, (long)_view.Handle, ctrlTabHeader, docType);

                    _view.Controls.Add(ModelBuilderAndSettingsControl);
                    _swModDoc2.SetFeatureManagerWidth(550);
                }
            }

            private bool disposed;
            protected override void Dispose(bool disposing) {
                if (!disposed) {
                    if (disposing) {
                        try {
                            if (_view != null)
                                _view.Dispose();
                            if (_featMgrView != null && _modDocExt != null) {
                                try {
                                    _modDocExt.DeleteFeatureMgrViewx64(ref _featMgrHandle);
                                }
                                catch (Exception) { } // Sometimes it's already deleted
                            }
                            _featMgrView = null;
                        }
                        catch (Exception) {
                            #if DEBUG
                            Debug.WriteLine("_RennetorDocFeatureTab(comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                            #endif
                        }
                    }
                    disposed = true;
                }

                base.Dispose(disposing);
            }
        }

        class ResultTabHandler : Base {
            private ModelViewManager _swModView;
            private ActiveXCtrl _actrl;
            public ActiveXCtrl Actrl {
                get { return _actrl; }
            }
            private string desktag = "";
            private readonly string _ctrlTabHeader = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_results");

            public ResultTabHandler(ISldWorks iSwApp) {
                var activeDoc = iSwApp.ActiveDoc as ModelDoc2;
                _swModView = activeDoc.ModelViewManager;

                _actrl = _swModView.AddControl3(_ctrlTabHeader, _ctrlName, "", true) as ActiveXCtrl;
                _actrl.ResizeActivexOnEvent = true;
            }

            public void ActivateTab() {
                _swModView.ActivateControlTab(_ctrlTabHeader);
                _actrl.Refresh();
            }

            private bool disposed;
            protected override void Dispose(bool disposing) {
                if (!disposed) {
                    if (disposing) {
                        try {
                            _actrl.Dispose();
                            if (_swModView != null)
                                _swModView.DeleteControlTab(_ctrlTabHeader);
                        }
                        catch (Exception) {
                            #if DEBUG
                            Debug.WriteLine("_ActivexTile2(comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                            #endif
                        }
                    }
                    disposed = true;
                }

                base.Dispose(disposing);
            }
        }

        class ExternalProcessTabHandler : Base {
            private ModelViewManager _swModView;
            private ActiveXCtrl _actrl;
            public ActiveXCtrl Actrl {
                get { return _actrl; }
            }
            private string desktag = "";
            private readonly string _ctrlTabHeader = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_external_process");

            public ExternalProcessTabHandler(ISldWorks iSwApp) {
                var activeDoc = iSwApp.ActiveDoc as ModelDoc2;
                _swModView = activeDoc.ModelViewManager;

                _actrl = _swModView.AddControl3(_ctrlTabHeader, _ctrlName, "", true) as ActiveXCtrl;
                _actrl.ResizeActivexOnEvent = true;
            }

            public void ActivateTab() {
                _swModView.ActivateControlTab(_ctrlTabHeader);
                _actrl.Refresh();
            }

            private bool disposed;
            protected override void Dispose(bool disposing) {
                if (!disposed) {
                    if (disposing) {
                        try {
                            _actrl.Dispose();
                            if (_swModView != null)
                                _swModView.DeleteControlTab(_ctrlTabHeader);
                        }
                        catch (Exception) {
                            #if DEBUG
                            Debug.WriteLine("_ActivexTile3(comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                            #endif
                        }
                    }
                    disposed = true;
                }

                base.Dispose(disposing);
            }
        }

        class MessageTabHandler : Base {
            private ModelViewManager _swModView;
            private ActiveXCtrl _actrl;
            public ActiveXCtrl Actrl {
                get { return _actrl; }
            }
            private string desktag = "";
            private readonly string _ctrlTabHeader = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_messages");

            public MessageTabHandler(ISldWorks iSwApp) {
                var activeDoc = iSwApp.ActiveDoc as ModelDoc2;
                _swModView = activeDoc.ModelViewManager;
                _actrl = _swModView.AddControl3(_ctrlTabHeader, _ctrlName, "", true) as ActiveXCtrl;
                _actrl.ResizeActivexOnEvent = true;
            }

            public void ActivateTab() {
                _swModView.ActivateControlTab(_ctrlTabHeader);
                _actrl.Refresh();
            }

            private bool disposed;
            protected override void Dispose(bool disposing) {
                if (!disposed) {
                    if (disposing) {
                        try {
                            _actrl.Dispose();
                            if (_swModView != null)
                                _swModView.DeleteControlTab(_ctrlTabHeader);
                        }
                        catch (Exception) {
                            #if DEBUG
                            Debug.WriteLine("_ActivexTile7(comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                            #endif
                        }
                    }
                    disposed = true;
                }

                base.Dispose(disposing);
            }
        }

        class LogTabHandler : Base {
            private ModelViewManager _swModView;
            private ActiveXCtrl _actrl;
            public ActiveXCtrl Actrl {
                get { return _actrl; }
            }
            private readonly string _ctrlTabHeader = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_log");

            public LogTabHandler(ISldWorks iSwApp) {
                var activeDoc = iSwApp.ActiveDoc as ModelDoc2;
                _swModView = activeDoc.ModelViewManager;

                _actrl = _swModView.AddControl3(_ctrlTabHeader, _ctrlName, "", true) as ActiveXCtrl;
                _actrl.ResizeActivexOnEvent = true;
            }

            public LogTabHandler(ISldWorks iSwApp, LogControl logControl, ModelDoc2 modelDoc) {
                _swModView = modelDoc.ModelViewManager;

                _actrl = _swModView.AddControl3(_ctrlTabHeader, _ctrlName, "", true) as ActiveXCtrl;
                _actrl.Controls.Add(logControl);

                _actrl.ResizeActivexOnEvent = true;
            }

            public void ActivateTab() {
                _swModView.ActivateControlTab(_ctrlTabHeader);
                _actrl.Refresh();
            }

            private bool disposed;
            protected override void Dispose(bool disposing) {
                if (!disposed) {
                    if (disposing) {
                        try {
                            _actrl.Dispose();
                            if (_swModView != null)
                                _swModView.DeleteControlTab(_ctrlTabHeader);
                        }
                        catch (Exception) {
                            #if DEBUG
                            Debug.WriteLine("_ActivexTile4(comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                            #endif
                        }
                    }
                    disposed = true;
                }

                base.Dispose(disposing);
            }
        }

        class ProgressTabHandler : Base {
            private ModelViewManager _swModView;
            private ActiveXCtrl _actrl;
            public ActiveXCtrl Actrl {
                get { return _actrl; }
            }
            private readonly string _ctrlTabHeader = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_progress");

            public ProgressTabHandler(ISldWorks iSwApp) {
                var activeDoc = iSwApp.ActiveDoc as ModelDoc2;
                _swModView = activeDoc.ModelViewManager;

                _actrl = _swModView.AddControl3(_ctrlTabHeader, _ctrlName, "", true) as ActiveXCtrl;
                _actrl.ResizeActivexOnEvent = true;

                _actrl.SizeChanged += progressControl_sizeChanged;
            }

            void progressControl_sizeChanged(object sender, EventArgs e) {
                if (ProgressContainer != null && ProgressContainer.ProgressPanel.Controls.Count > 0)
                    ProgressContainer.ProgressPanel.Controls[0].Size = ProgressContainer.ProgressPanel.Size;
            }

            public ProgressTabHandler(ISldWorks iSwApp, ProgressControl progressControl, ModelDoc2 modelDoc) {
                _swModView = modelDoc.ModelViewManager;

                _actrl = _swModView.AddControl3(_ctrlTabHeader, _ctrlName, "", true) as ActiveXCtrl;
                _actrl.Controls.Add(progressControl);

                _actrl.ResizeActivexOnEvent = true;

            }

            public void ActivateTab() {
                _swModView.ActivateControlTab(_ctrlTabHeader);
                _actrl.Refresh();
            }

            private bool disposed;
            protected override void Dispose(bool disposing) {
                if (!disposed) {
                    if (disposing) {
                        try {
                            _actrl.Dispose();
                            if (_swModView != null)
                                _swModView.DeleteControlTab(_ctrlTabHeader);
                        }
                        catch (Exception) {
                            #if DEBUG
                            Debug.WriteLine("_ActivexTile5(comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                            #endif
                        }
                    }
                    disposed = true;
                }

                base.Dispose(disposing);
            }
        }

        class TestRunnerTabHandler : Base {
            private const string _ctrlTabHeader = "RENNETOR Test Runner";
            private ModelViewManager _swModView;
            private ActiveXCtrl _actrl;
            public ActiveXCtrl Actrl {
                get { return _actrl; }
            }

            public TestRunnerTabHandler(ISldWorks iSwApp) {
                var activeDoc = iSwApp.ActiveDoc as ModelDoc2;
                _swModView = activeDoc.ModelViewManager;

                _actrl = _swModView.AddControl3(_ctrlTabHeader, _ctrlName, "", true) as ActiveXCtrl;
                _actrl.ResizeActivexOnEvent = true;
            }

            public void ActivateTab() {
                _swModView.ActivateControlTab(_ctrlTabHeader);
                _actrl.Refresh();
            }

            private bool disposed;
            protected override void Dispose(bool disposing) {
                if (!disposed) {
                    if (disposing) {
                        try {
                            _actrl.Dispose();
                            if (_swModView != null)
                                _swModView.DeleteControlTab(_ctrlTabHeader);
                        }
                        catch (Exception) {
                            #if DEBUG
                            Debug.WriteLine("_ActivexTile6(comsoladdin/cs_sw_skin_src/EmbeddedControlsHandler.cs");
                            #endif
                        }
                    }
                    disposed = true;
                }

                base.Dispose(disposing);
            }
        }
    }
}
