/*
 * Connects the add-in to SolidWorks and tears it down again. ConnectToSW stores the application
 * and cookie, sets the UI culture, rejects unsupported SolidWorks revisions and then builds a
 * CallbackHandler that SolidWorks calls back into, the parameter and selection UI, the named-pipe
 * service and the desktop handler, wiring each to the others. Menus need an active document, so
 * startup events retry menu setup on file open, new file and active-document change until a
 * MenuHandler exists. DisconnectFromSW detaches events before removing menus and stopping the
 * service, and always clears the static service and instance. The static directory properties read
 * through the instance, so they only work between connect and disconnect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.AddIn.DesktopHostHandling;
using Rennetor.ComAddIn.Csaddinimplementation;
using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using zalvitia;
using zalvitia.UIinitializer;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// The add-in SolidWorks loads (registered under HKLM\SOFTWARE\SolidWorks\Addins\{guid} with the
    /// title <see cref="Title"/>). ConnectToSW creates and wires the add-in's handlers; the
    /// simulation program's service (<see cref="BidirectionalService"/>) is started there too.
    /// </summary>
    [Guid("b98317ac-5b46-4e3b-a370-5ea1f0c014d3")]
    [ComVisible(true)]
    public partial class SwAddin : ISwAddin
    {
        /// <summary>
        /// Add-in title; VersionHandler derives the one-window version name from it.
        /// </summary>
        public const string Title = "LiveLink for RENNETOR (4.3)";

        /// <summary>
        /// Address of the simulation program's service on this machine.
        /// </summary>
        public static readonly string ServiceAddress = "net.pipe://" + (Environment.OSVersion.Platform == PlatformID.Unix ? "localhost" : "pipe") + "/com.rennetor.bidirectional.llsw.42a";

        /// <summary>
        /// Set in ConnectToSW and cleared in the finally block of DisconnectFromSW; the static
        /// ExtractDirectory properties dereference it.
        /// </summary>
        private static SwAddin _instance;

        /// <summary>
        /// The cookie SolidWorks passes at connect; it identifies this add-in to the command
        /// manager, the callback registration and the file dialog entries, and is reused at
        /// disconnect to remove the .mph entries.
        /// </summary>
        private int _cookie;
        /// <summary>
        /// Created empty at connect and handed to VersionHandler and CallbackHandler; it is then
        /// passed by ref to AddParametersAndSelectionsCallbackMethods, and SetupMenuHandling later
        /// gives MenuHandler whatever list the field holds at that time.
        /// </summary>
        private List<MethodInfo> _methodList;
        private SwAddinImplementation _addinImplementation;
        private CallbackHandler _callbackHandler;
        private SwSelectionTransferHandler _swSelectionTransferHandler;
        private RennetorDesktopHandler _rennetorDesktopHandler;
        private VersionHandler _versionHandler;
        /// <summary>
        /// The two flags make attaching and detaching idempotent; attaching twice would subscribe
        /// each handler twice and run it twice per event.
        /// </summary>
        private bool _startupEventsAttached;
        private bool _commandEventsAttached;
        internal ParameterAndSelectionsInitializer _ParameterAndSelectionsUI;

        #region Static members

        /// <summary>
        /// Assigned once in ConnectToSW; every static helper below depends on it being set.
        /// </summary>
        public static ISldWorks SwApp { get; private set; }

        /// <summary>
        /// True when this add-in's file version has not run before (major, minor and build compared).
        /// </summary>
        public static bool VersionHasChanged { get; private set; }

        /// <summary>
        /// The SolidWorks service of the simulation program, started in ConnectToSW. A caller in
        /// this process can call the service operations on it directly.
        /// </summary>
        public static BidirectionalHandler BidirectionalService { get; private set; }

        /// <summary>
        /// Model file and password chosen for the next load (set by StorageHandler).
        /// </summary>
        public static string MphFileForLoad { get; set; }

        public static string MphPasswordForLoad { get; set; }

        public static string ExtractDirectory
        {
            // Throws NullReferenceException before ConnectToSW or after DisconnectFromSW, because
            // _instance is null then.
            get { return _instance.ResourceHandler.ExtractDirectory; }
        }

        public static string RennetorModelDocExtractDirectory
        {
            get { return _instance.ResourceHandler.RennetorModelDocExtractDirectory; }
        }

        /// <summary>
        /// Adds the .mph file type to the File Open dialog and to the Save As dialogs of no document,
        /// parts and assemblies; VersionHandler.RemoveOpenAndSaveMphFileMenu takes them away again.
        /// </summary>
        public static void AddOpenAndSaveMphFileMenu(int cookie)
        {
            try
            {
                // The same localized label is used for the open entry and all three save-as
                // entries.
                var modelFile = "RENNETOR_Multiphysics_model_file".Localize() + " (*.mph)";
                // The callback names are looked up on the object registered with
                // SetAddinCallbackInfo, which is the CallbackHandler, so they must exist there.
                SwApp.AddFileOpenItem3(cookie, "OpenOneWindowFileCallback", modelFile, "mph", "", "");
                SwApp.AddFileSaveAsItem2(cookie, "SaveOneWindowFileCallback", modelFile, "mph", (int)swDocumentTypes_e.swDocNONE);
                SwApp.AddFileSaveAsItem2(cookie, "SaveOneWindowFileCallback", modelFile, "mph", (int)swDocumentTypes_e.swDocPART);
                SwApp.AddFileSaveAsItem2(cookie, "SaveOneWindowFileCallback", modelFile, "mph", (int)swDocumentTypes_e.swDocASSEMBLY);
            }
            catch (Exception ex)
            {
                // A failure is only logged, so connecting goes on without the .mph entries.
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Forwards to VersionHandler so adding and removing stay paired on the same cookie.
        /// </summary>
        public static void RemoveOpenAndSaveMphFileMenu(int cookie)
        {
            VersionHandler.RemoveOpenAndSaveMphFileMenu(cookie);
        }

        #endregion

        #region Instance members

        public BidirectionalInterface BidirectionalInterface { get; private set; }

        public ResourceHandler ResourceHandler { get; private set; }

        public MenuHandler MenuHandler { get; private set; }

        /// <summary>
        /// The SolidWorks document the simulation model is linked to.
        /// </summary>
        public object BidirectionalSolidWorksDoc { get; set; }

        /// <summary>
        /// The One-Window companion add-in (started on first use).
        /// </summary>
        public Rennetor.LiveLink.SOLIDWORKS.Shared.IOneWindowAutomation OneWindowAutomation
        {
            // Only valid after ConnectToSW has created _callbackHandler.
            get { return _callbackHandler.AutomationInterface; }
        }

        public void SetOneWindowActive(bool active)
        {
            _ParameterAndSelectionsUI.OneWindowIsActive = active;
        }

        /// <summary>
        /// Builds the menus and command tabs once; MenuHandler needs an active document.
        /// </summary>
        public void SetupMenuHandling()
        {
            // The null check makes this run once per connection; DisconnectFromSW sets MenuHandler
            // back to null.
            if (MenuHandler == null)
            {
                MenuHandler = new MenuHandler(SwApp.GetCommandManager(_cookie), _cookie, Title, _methodList, _callbackHandler, ResourceHandler);
            }
        }

        /// <summary>
        /// Until menus exist, a document being opened, created or activated sets them up.
        /// </summary>
        public void AttachStartupEvents()
        {
            // The notify events exist on the SldWorks class, not on ISldWorks; if the cast fails
            // nothing is attached and the flag stays false.
            var sldWorks = SwApp as SldWorks;
            if (sldWorks == null || _startupEventsAttached)
            {
                return;
            }
            sldWorks.FileOpenPostNotify += OnFileOpenPostNotify;
            sldWorks.FileNewNotify2 += OnFileNewNotify2;
            sldWorks.ActiveDocChangeNotify += OnActiveDocChangeNotify;
            _startupEventsAttached = true;
        }

        public void DetachStartupEvents()
        {
            var sldWorks = SwApp as SldWorks;
            if (sldWorks == null || !_startupEventsAttached)
            {
                return;
            }
            sldWorks.FileOpenPostNotify -= OnFileOpenPostNotify;
            sldWorks.FileNewNotify2 -= OnFileNewNotify2;
            sldWorks.ActiveDocChangeNotify -= OnActiveDocChangeNotify;
            _startupEventsAttached = false;
        }

        /// <summary>
        /// While a SolidWorks command runs, the add-in's commands are blocked.
        /// </summary>
        public void AttachSWCommandEvents()
        {
            var sldWorks = SwApp as SldWorks;
            if (sldWorks == null || _commandEventsAttached)
            {
                return;
            }
            sldWorks.CommandOpenPreNotify += OnCommandOpenPreNotify;
            sldWorks.CommandCloseNotify += OnCommandCloseNotify;
            _commandEventsAttached = true;
        }

        /// <summary>
        /// Called from DisconnectFromSW, where the flag guard makes it harmless when the events
        /// were never attached.
        /// </summary>
        private void DetachSWCommandEvents()
        {
            var sldWorks = SwApp as SldWorks;
            if (sldWorks == null || !_commandEventsAttached)
            {
                return;
            }
            sldWorks.CommandOpenPreNotify -= OnCommandOpenPreNotify;
            sldWorks.CommandCloseNotify -= OnCommandCloseNotify;
            _commandEventsAttached = false;
        }

        private int OnFileOpenPostNotify(string fileName)
        {
            return SetupMenusForActiveDoc();
        }

        private int OnFileNewNotify2(object newDoc, int docType, string templateName)
        {
            return SetupMenusForActiveDoc();
        }

        private int OnActiveDocChangeNotify()
        {
            return SetupMenusForActiveDoc();
        }

        /// <summary>
        /// All three startup handlers route here. Example: SolidWorks starts with no document, so
        /// the call at connect finds ActiveDoc null and does nothing; the first file open builds
        /// the menus; later events see a MenuHandler and do nothing. It always returns 0 and
        /// swallows exceptions so the SolidWorks notification is never disturbed.
        /// </summary>
        private int SetupMenusForActiveDoc()
        {
            try
            {
                if (MenuHandler == null && SwApp.ActiveDoc != null)
                {
                    SetupMenuHandling();
                    MenuHandler.AddRennetorMenu();
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            return 0;
        }

        private int OnCommandOpenPreNotify(int command, int userCommand)
        {
            // Commands stay blocked from the open notification of a SolidWorks command until its
            // close notification clears the block.
            _callbackHandler.SetBlocked(true);
            return 0;
        }

        private int OnCommandCloseNotify(int command, int reason)
        {
            _callbackHandler.SetBlocked(false);
            return 0;
        }

        #endregion

        #region COM registration

        /// <summary>
        /// Run by the COM registration of the assembly: lists the add-in for SolidWorks
        /// (HKLM\SOFTWARE\SolidWorks\Addins\{guid}, read back by RegistryHandler) and loads it at start-up.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            // The GUID comes from the Guid attribute and is written in braces, the form used for
            // the registry key name.
            string guid = "{" + t.GUID.ToString() + "}";
            using (Microsoft.Win32.RegistryKey addinKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\SolidWorks\\Addins\\" + guid))
            {
                addinKey.SetValue(null, 0);
                addinKey.SetValue("Description", Title);
                addinKey.SetValue("Title", Title);
            }
            using (Microsoft.Win32.RegistryKey startupKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\SolidWorks\\AddInsStartup\\" + guid))
            {
                startupKey.SetValue(null, 1);
            }
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            string guid = "{" + t.GUID.ToString() + "}";
            // Passing false means a missing key does not throw, so unregistering twice or without
            // prior registration succeeds.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKey("SOFTWARE\\SolidWorks\\Addins\\" + guid, false);
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKey("Software\\SolidWorks\\AddInsStartup\\" + guid, false);
        }

        #endregion

        #region ISwAddin

        public bool ConnectToSW(object ThisSW, int cookie)
        {
            // These assignments run before the try block, so a failing cast is not logged and
            // surfaces to SolidWorks as an exception.
            SwApp = (ISldWorks)ThisSW;
            _cookie = cookie;
            _instance = this;
            _methodList = new List<MethodInfo>();
            try
            {
                // Sets Addin.ProductName, which the ResourceHandler's cache folder needs, and starts
                // the bridge to the simulation desktop.
                _addinImplementation = new SwAddinImplementation();
                _addinImplementation.Activate();

                string swLanguage = SwApp.GetCurrentLanguage();
                LocalizationHelper.SetRennetorServerLanguage(swLanguage);
                // This calls the static TranslateLanguageStrings on the type; the ResourceHandler
                // property is still null here. The culture is set before any localized text is
                // built, and a null culture leaves the current one in place.
                CultureInfo culture = ResourceHandler.TranslateLanguageStrings(swLanguage);
                if (culture != null)
                {
                    Thread.CurrentThread.CurrentUICulture = culture;
                }

                ResourceHandler = new ResourceHandler(new ResourceUnpacker());

                VersionHandler.InitializeVersionDictionary();
                // Returning false here stops loading before any handler, menu or service exists,
                // so there is nothing to undo.
                if (!VersionHandler.IsCurrentVersionSupported(SwApp))
                {
                    DebugMsgOutputer.writeToFile("SolidWorks " + SwApp.RevisionNumber() + " is not supported by " + Title, AddIn.LogLevel.Always);
                    return false;
                }
                Version fileVersion = VersionHandler.GetAssemblyFileVersion(typeof(SwAddin));
                // Only major, minor and build are compared: a previously run x.y.z.1 matches a
                // current x.y.z.7, while a missing file version always counts as changed.
                VersionHasChanged = fileVersion == null || !RegistryHandler.GetPreviouslyRunnedVersions().Any(v =>
                    v.Major == fileVersion.Major && v.Minor == fileVersion.Minor && v.Build == fileVersion.Build);
                VersionHandler.CheckIfFirstTimeStarted(Title);
                _versionHandler = new VersionHandler(cookie, Title, _methodList);

                // The lambda defers reading ResourceHandler until the callback handler needs it.
                _callbackHandler = new CallbackHandler(cookie, _methodList, () => ResourceHandler, false, this);
                // VersionHandler finds the add-ins of all versions through GetAddInObject and
                // expects a CallbackHandler there.
                SwApp.SetAddinCallbackInfo(0, _callbackHandler, cookie);
                // The chosen One-Window version takes the .mph entries of the File dialogs while no
                // one-window add-in runs (as VersionHandler.UpdateAddinsOpenSaveMphMenuItem does for
                // the add-ins it finds registered).
                if (VersionHandler.GetOneWindowAddinStarted() == VersionHandler.OneWindowAddinStarted.No && VersionHandler.GetSelectedVersion() == Title)
                {
                    AddOpenAndSaveMphFileMenu(cookie);
                }

                // BidirectionalInterface and the CallbackHandler reference each other, so the
                // property is assigned right after construction.
                BidirectionalInterface = new BidirectionalInterface(_callbackHandler, this);
                _callbackHandler.BidirectionalInterface = BidirectionalInterface;

                _swSelectionTransferHandler = new SwSelectionTransferHandler(new CADSelectionHandler());
                BidirectionalService = new BidirectionalHandler();
                _ParameterAndSelectionsUI = new ParameterAndSelectionsInitializer(BidirectionalService, this, cookie, Title, _swSelectionTransferHandler);
                // The callback object is the CallbackHandler, so the menus name its SW_ENABLE_* queries.
                _ParameterAndSelectionsUI.OneWindowIsEnabled = true;
                // Adds the callback methods to the shared list before MenuHandler is built from
                // it.
                _ParameterAndSelectionsUI.AddParametersAndSelectionsCallbackMethods(ref _methodList);
                _ParameterAndSelectionsUI.AddParametersAndSelectionsDelegatesToCallbackHandler(_callbackHandler);
                _ParameterAndSelectionsUI.CallbackHandler = _callbackHandler;
                // The parameter and selection handlers are given to the service before it starts,
                // so incoming calls find them set.
                BidirectionalService.ParameterHandler = _ParameterAndSelectionsUI.SwParameterHandler;
                BidirectionalService.SelectionTransferHandler = _swSelectionTransferHandler;
                BidirectionalService.StartBidirectionalService(ServiceAddress, "llsw", false);

                // The desktop handler is built only after the callback handler and ResourceHandler
                // exist, since its embedded controls take both.
                _rennetorDesktopHandler = new RennetorDesktopHandler
                {
                    Title = Title,
                    EmbeddedControlsHandler = new EmbeddedControlsHandler(_callbackHandler, ResourceHandler) { Utils = new UtilsBase() },
                    GeometryHandler = new GeomHandler()
                };
                SetDesktopCommandHandlers();

                AttachModelFileHandling();
                // Event wiring comes after every handler exists, so no notification reaches a
                // half-built add-in.
                AttachStartupEvents();
                // Builds the menus immediately if a document is already open when the add-in
                // connects.
                SetupMenusForActiveDoc();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure logs and returns false; objects created before the failure stay as
                // they are.
                DebugMsgOutputer.writeExceptionToFile(ex, AddIn.LogLevel.Always);
                return false;
            }
        }

        public bool DisconnectFromSW()
        {
            try
            {
                // Events are detached first so no notification rebuilds menus or changes the block
                // state during teardown.
                DetachStartupEvents();
                DetachSWCommandEvents();
                if (MenuHandler != null)
                {
                    MenuHandler.Dispose();
                    MenuHandler = null;
                }
                if (_rennetorDesktopHandler != null && _rennetorDesktopHandler.EmbeddedControlsHandler != null)
                {
                    _rennetorDesktopHandler.EmbeddedControlsHandler.Dispose();
                }
                // The file dialog entries, version menu item and parameter menus are removed
                // before the top-level menu, and the service host is closed before the shared
                // implementation is deactivated.
                VersionHandler.ResetOneWindowAddinStarted();
                RemoveOpenAndSaveMphFileMenu(_cookie);
                _versionHandler?.RemoveVersionFromMenu();
                _ParameterAndSelectionsUI?.RemoveParametersAndSelectionsPopupItems();
                _ParameterAndSelectionsUI?.RemoveParametersAndSelectionsMenuItemFromRennetorTopMenu();
                MenuHandler.RemoveRennetorTopLevelMenu(SwApp);
                if (BidirectionalService != null)
                {
                    BidirectionalService.CloseServiceHost();
                }
                if (_addinImplementation != null)
                {
                    _addinImplementation.DeActivate();
                }
                return true;
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex, AddIn.LogLevel.Always);
                return false;
            }
            finally
            {
                // The finally block clears the service and instance even when teardown throws, so
                // the static properties no longer reach this instance.
                BidirectionalService = null;
                _instance = null;
            }
        }

        #endregion
    }
}
