/*
 * Acts as the add-in's COM dispatch object: the host asks it for members through IReflect and
 * calls menu, toolbar and enable callbacks by tag name through InvokeMember. Reflection queries
 * are answered from SwAddin's type, while GetMethods returns the shared handler list built by the
 * add-in and extended by Add42ToMenuIfNotPatchedAndNotAdded. InvokeMember answers parameter,
 * selection and version tags first, then stops while AddinIsEnabled is false, records toggle state
 * for some tags, and passes the rest to CallbackFromCommands. CallbackFromCommands answers
 * "SW_ENABLE" queries from shared state (_isBlocked, the client-installation flag, the two enable
 * flags, RennetorIsStarted, the current operation context and toggle) and runs other tags locally
 * or through AutomationInterface.RunAction. The first AutomationInterface read creates the link
 * through OneWindowHandling and sets the started flags, and RemoveOneWindowHandling clears them so
 * the next read reconnects.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Rennetor.ComAddIn;
using zalvitia.ResourceManagement;
using zalvitia.VersionHandling;
using Rennetor.ComAddIn.Common;
using Rennetor.ComAddIn.ZalviTia.Properties;
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.ComAddIn.AddIn;
using zalvitia;
using zalvitia.UIinitializer;
using Communication.Communication.DocClient;
using Settings55;
using Rennetor.LiveLink.Core;
using Rennetor.LiveLink;
using Rennetor.LiveLink.ApplicationsLaunching;

namespace Rennetor.ComAddIn.ZalviTia
{
    public partial class CallbackHandler : System.Runtime.InteropServices.Expando.IExpando, System.Reflection.IReflect, IRennetorSwAddin, IParameterVersionHandler
    {
        /// <summary>
        /// Cached link interface. The first AutomationInterface read fills it, and
        /// RemoveOneWindowHandling sets it back to null so the following read fetches a new one.
        /// </summary>
        private IOneWindowAutomation _AutomationInterface;
        /// <summary>
        /// Set once by the constructor. When true, enable queries for the new/open model,
        /// application, server and model library commands return 0 whatever the other flags hold.
        /// </summary>
        private readonly bool _isClientInstallation;
        /// <summary>
        /// The list passed in by the add-in, not a copy, so entries that
        /// Add42ToMenuIfNotPatchedAndNotAdded appends are also seen by the add-in and by later
        /// GetMethods calls.
        /// </summary>
        private List<MethodInfo> _methodList;
        /// <summary>
        /// Run by the "OpenOneWindowFileOptionsCallback" tag only when it is non-null and exactly
        /// one argument arrives; this class never assigns it.
        /// </summary>
        private CommandDelegate _openSaveOptionsDel;
        private CommandDelegate _openOneWindowFileCallbackDel;
        private CommandDelegate _saveOneWindowFileCallbackDel;
        /// <summary>
        /// Filled by the constructor on non-client installations. The "New RENNETOR Model" and
        /// "Open RENNETOR Model" tags call the Run methods directly rather than through these
        /// fields.
        /// </summary>
        private CommandDelegate _newRennetorModelButtonClickDel;
        private CommandDelegate _openRennetorModelButtonClickDel;
        private CommandDelegate _ShowParametersPMPageDel;
        private CommandDelegate _AddDimensionsToTransferListDel;
        private CommandDelegate _ShowSelectionsPMPageDel;
        private SwAddin _addin;
        private OneWindowHandling _OneWindowHandling;
        /// <summary>
        /// Cookie the host gave this add-in. Menu item registration and removal pass it back, and
        /// the enable/disable log lines include it.
        /// </summary>
        private int _cookie;
        /// <summary>
        /// Backs RennetorIsStarted. When it is false, enable queries that reach the native branch
        /// return 0, and the help desk tag opens the help desk instead of going to RunAction.
        /// </summary>
        private bool _rennetorIsStarted;
        /// <summary>
        /// Changed only through SetBlocked. While true, every enable query that reaches
        /// CallbackFromCommands returns 0, but the parameter, selection and version enable tags
        /// answered earlier in InvokeMember are not affected.
        /// </summary>
        private bool _isBlocked;
        /// <summary>
        /// Host state code for the model, application, server and library commands: 1 enables them
        /// and 0 disables them. Client installations start it at 0.
        /// </summary>
        private int _enableFlagAnalyze = 1;
        /// <summary>
        /// Gate for native command enable queries. When it is non-zero and the link is started, the
        /// context rules below decide the result, and its own value is the fallback for unmatched
        /// tags.
        /// </summary>
        private int _enableFlagNativeRennetor = 1;
        /// <summary>
        /// Flipped by the "show_more_options" tag. Its enable query reports 3 (checked) while this
        /// is true and 1 otherwise, so the button starts checked.
        /// </summary>
        private bool _showMoreOptions = true;
        /// <summary>
        /// Flipped by "show_equation_view_action". Its enable query reports 3 while true, so the
        /// button starts unchecked.
        /// </summary>
        private bool _showEquationView = false;
        internal bool loadFromPreOWLibrary = false;
        private ParameterAndSelectionsInitializer _ParameterAndSelectionsUI;
        /// <summary>
        /// Chooses which family of enable tags (PostProcessing, Study, Meshing) is enabled. Its
        /// default is NonSpecific, so all three families report 0 until something sets it.
        /// </summary>
        private ModelOperationContext _currentModelOperationContext;
        /// <summary>
        /// Last toggle action chosen. Its "SW_ENABLE_Toggle_PostProcessing_" tag reports 3 while
        /// the other toggles report 1. It starts as none, so no toggle shows checked at first.
        /// </summary>
        private ToggleActionSelected _currentToggleActionSelected;

        public static bool PreRennetorDesktopModelLibraryIsClosed;

        /// <summary>
        /// Callers in this class pass null or a file path as input, and either drop the result or
        /// hand it back to the host.
        /// </summary>
        public delegate object CommandDelegate(object input);

        public delegate void OpenLibraryModelHandler(FileInfo mphModelFileInfo);
        public event OpenLibraryModelHandler OpenLibraryModelCalled;

        /// <summary>
        /// Becomes true on the first AutomationInterface read. Commands test it so that they can
        /// switch documents, save, show tabs or unhide without starting the link as a side effect.
        /// </summary>
        public bool OneWindowStarted { get; set; }

        public BidirectionalInterface BidirectionalInterface { get; set; }

        /// <summary>
        /// Created on first read from the add-in's interface and resource handler.
        /// RemoveOneWindowHandling clears it, so the next read builds a new one.
        /// </summary>
        internal OneWindowHandling OneWindowHandling 
        {
            get
            {
                if (_OneWindowHandling == null)
                {
                    // Needs _addin, which the constructor sets. The host object comes from
                    // SwAddin, and the interface and resource handler come from the add-in
                    // instance.
                    _OneWindowHandling = new OneWindowHandling(this.SwApp, _addin.BidirectionalInterface, _addin.ResourceHandler);
                }
                return _OneWindowHandling;
            }
            set
            {
                _OneWindowHandling = value;
            }
        }

        /// <summary>
        /// First read fetches the interface and marks the link as started. That is why callers
        /// check OneWindowStarted before reading it when they must not start the link.
        /// </summary>
        public IOneWindowAutomation AutomationInterface
        {
            get
            {
                if (this._AutomationInterface == null)
                {
                    _AutomationInterface = OneWindowHandling.GetAutomationInterface();
                    // Both flags are set together here, so any command that reads
                    // AutomationInterface also turns on the native enable rules in
                    // CallbackFromCommands.
                    OneWindowStarted = true;
                    RennetorIsStarted = true;
                }
                return _AutomationInterface;
            }
        }

        /// <summary>
        /// Resets the started flags and cached objects, so the next AutomationInterface read
        /// reconnects. Native commands are left disabled (0) and Analyze is re-enabled (1).
        /// </summary>
        internal void RemoveOneWindowHandling()
        {
            OneWindowStarted = false;
            RennetorIsStarted = false;
            this.EnableFlagAnalyze = 1;
            this.EnableFlagNativeRennetor = 0;
            this._AutomationInterface = null;
            this._OneWindowHandling = null;
        }

        /// <summary>
        /// Read by CallbackFromCommands for the model, application, server and library tags.
        /// RemoveOneWindowHandling sets it to 1 even on client installations, but the client checks
        /// run first, so those tags still return 0 there.
        /// </summary>
        public int EnableFlagAnalyze
        {
            get
            {
                return _enableFlagAnalyze;
            }
            set
            {
                _enableFlagAnalyze = value;
            }
        }

        internal bool IsRennetorModelLibraryCreated { get; set; }

        /// <summary>
        /// Read through SwAddin's static property on every access, so this handler never keeps its
        /// own reference to the host application.
        /// </summary>
        private SolidWorks.Interop.sldworks.ISldWorks SwApp { get { return SwAddin.SwApp; } }

        /// <summary>
        /// One instance per handler, used only by the "RENNETOR_Server" command to open the
        /// application library view.
        /// </summary>
        private readonly ApplicationsHandling _applicationsHandling = new ApplicationsHandling();

        /// <summary>
        /// Must be set before the host sends the parameter or selection page tags, because
        /// InvokeMember and CallbackFromCommands read it without a null test.
        /// </summary>
        internal ParameterAndSelectionsInitializer ParameterAndSelectionsUI
        {
            get { return _ParameterAndSelectionsUI; }
            set { _ParameterAndSelectionsUI = value; }
        }

        /// <summary>
        /// The parameters-only UI, when that one is used instead of ParameterAndSelectionsUI.
        /// </summary>
        internal Parameters.ParameterUI ParameterUI { get; set; }

        /// <summary>
        /// Returned as the text "true" or "false" rather than as a bool.
        /// </summary>
        public string GetSelectServerAtStartup()
        {
            return SettingsRW.SelectServerAtStartup ? "true" : "false";
        }

        /// <summary>
        /// Forwards the handler to the parameter handler held by ParameterAndSelectionsUI, so that
        /// UI must already exist.
        /// </summary>
        public void SetActiveParameterListHandler(object activeSwParameterListHandler)
        {
            var swParameterListHandler = _ParameterAndSelectionsUI.SwParameterHandler;
            swParameterListHandler.SetActiveParameterListHandler(activeSwParameterListHandler);
        }

        public object GetParameterListHandler()
        {
            return _ParameterAndSelectionsUI.SwParameterHandler;
        }

        /// <summary>
        /// Kept empty; the selection list handler is this object itself.
        /// </summary>
        public void SetActiveSelectionTransferListHandler(object activeSwSelectionTransferListHandler)
        {
        }

        public object GetSelectionTransferListHandler()
        {
            return this;
        }

        /// <summary>
        /// The constructor sets it to true, and EnableAddin and DisableAddin flip it. While it is
        /// false, InvokeMember returns null for every tag after the parameter, selection and
        /// version checks.
        /// </summary>
        internal bool AddinIsEnabled { get; set; }

        /// <summary>
        /// Both the log call and the flag change are inside the try, so a failure is written to the
        /// debug log and is not passed back to the host.
        /// </summary>
        public void EnableAddin()
        {
            try
            {
                DebugMsgOutputer.writeToFile("EnableAddin in " + _cookie + " called", LogLevel.Info);
                AddinIsEnabled = true;
            }
            catch (Exception e)
            {
                DebugMsgOutputer.writeExceptionToFile(e);
            }
        }

        public void DisableAddin()
        {
            try
            {
                DebugMsgOutputer.writeToFile("DisableAddin in " + _cookie + " called", LogLevel.Info);
                AddinIsEnabled = false;
            }
            catch (Exception e)
            {
                DebugMsgOutputer.writeExceptionToFile(e);
            }
        }

        /// <summary>
        /// Both the add and remove calls are delegated to SwAddin with this handler's cookie, so
        /// the pair refers to the same registration.
        /// </summary>
        public void AddOpenSaveMphMenuItem()
        {
            SwAddin.AddOpenAndSaveMphFileMenu(_cookie);
        }

        public void RemoveOpenSaveMphMenuItem()
        {
            SwAddin.RemoveOpenAndSaveMphFileMenu(_cookie);
        }

        /// <summary>
        /// Adds the 4.2 entry under "One-Window Version@RENNETOR" only if that submenu does not
        /// already list it. The call tag and its enable tag are registered in _methodList so
        /// GetMethods exposes them to dispatch. The entry is added for no-document, part and
        /// assembly frames.
        /// </summary>
        private void Add42ToMenuIfNotPatchedAndNotAdded()
        {
            // Held as dynamic, so GetSubMenus is bound at run time on the host frame object.
            dynamic frame = (SolidWorks.Interop.sldworks.Frame)this.SwApp.Frame();
            // Lists the entries now under the "One-Window Version" submenu of the RENNETOR menu.
            // The loop below checks them so the 4.2 entry is not added a second time on a later
            // enable query.
            var placements = (string[])frame.GetSubMenus(0, "One-Window Version@RENNETOR");

            bool isAdded = false;
            string menuName = "LiveLink for RENNETOR (4.2)";
            // CompareTo is a culture-sensitive comparison, and 0 means the two names are equal.
            // The loop still continues after a match, which does not change the result.
            foreach (string current in placements)
            {
                if (current.CompareTo(menuName) == 0)
                    isAdded = true;
            }

            if (!isAdded)
            {
                string tagName = "SetOneWindowToUse_4_2";
                // Both the command tag and its "SW_ENABLE_" tag go into the shared list, so the
                // host can dispatch them. The enable tag then comes back through InvokeMember,
                // which turns "SW_ENABLE_SetOneWindowToUse_4_2" into the version "4.2".
                _methodList.Add(new MethodHandler(tagName));
                string enableTagName = String.Format("SW_ENABLE_{0}", tagName);
                _methodList.Add(new MethodHandler(enableTagName));
                // Arguments in order: document type, cookie, "item@submenu@menu" path, position 0,
                // callback tag, enable tag, then empty hint text and bitmap. The three calls
                // differ only in document type.
                this.SwApp.AddMenuItem4((int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocNONE, _cookie, menuName + "@One-Window Version@RENNETOR", 0 /*position*/, tagName, enableTagName, "", "");
                this.SwApp.AddMenuItem4((int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART, _cookie, menuName + "@One-Window Version@RENNETOR", 0 /*position*/, tagName, enableTagName, "", "");
                this.SwApp.AddMenuItem4((int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY, _cookie, menuName + "@One-Window Version@RENNETOR", 0 /*position*/, tagName, enableTagName, "", "");
            }
        }
        /// <summary>
        /// Besides gating native enable queries, this decides the help desk command: "help_desk"
        /// opens the help desk only while this is false and otherwise goes on to RunAction.
        /// </summary>
        public bool RennetorIsStarted    // property
        {
            get { return _rennetorIsStarted; }   // get method
            set { _rennetorIsStarted = value; }  // set method
        }

        /// <summary>
        /// Set from outside through CurrentModelOperationContext. The names Study and Meshing are
        /// built into enable tag prefixes with ToString, so renaming them changes which tags match.
        /// </summary>
        public enum ModelOperationContext
        {
            NonSpecific,
            Meshing,
            PostProcessing,
            Study
        }

        /// <summary>
        /// Member names are appended to "Meshing" to build meshing tag fragments, for example
        /// "SW_ENABLE_MeshingEdges" or "SW_ENABLE_Toggle_MeshingPoints", so renaming a member
        /// changes the tags it matches.
        /// </summary>
        public enum SelectionOperationContext
        {
            NoneSpecific,
            Domains,
            Boundaries,
            DomainsAndBoundaries,
            Edges,
            Points
        }

        public ModelOperationContext CurrentModelOperationContext { get { return _currentModelOperationContext; } set { _currentModelOperationContext = value; } }

        /// <summary>
        /// Affects only enable queries in CallbackFromCommands. Command tags still run while
        /// blocked.
        /// </summary>
        internal void SetBlocked(bool blocked)
        {
            _isBlocked = blocked;
        }

        public CommandDelegate OpenOneWindowFileCallbackDel { get { return _openOneWindowFileCallbackDel; } set { _openOneWindowFileCallbackDel = value; } }

        public CommandDelegate SaveOneWindowFileCallbackDel { get { return _saveOneWindowFileCallbackDel; } set { _saveOneWindowFileCallbackDel = value; } }

        public CommandDelegate ShowParametersPMPageDel { get { return _ShowParametersPMPageDel; } set { _ShowParametersPMPageDel = value; } }

        public CommandDelegate ShowSelectionsPMPageDel { get { return _ShowSelectionsPMPageDel; } set { _ShowSelectionsPMPageDel = value; } }

        public CommandDelegate AddDimensionsToTransferListDel { get { return _AddDimensionsToTransferListDel; } set { _AddDimensionsToTransferListDel = value; } }

        internal Func<ResourceHandler> GetResourceHandler { get; set; }

        /// <summary>
        /// The names are identical to the toggle command tags and to the suffixes of the
        /// "SW_ENABLE_Toggle_PostProcessing_" tags. SetToggleState parses them by name, so they
        /// must stay in step.
        /// </summary>
        public enum ToggleActionSelected
        {
            none,
            evaluate3d,
            line_first_point,
            line_second_point,
            line_dir,
            line_normal,
            plane_first_point,
            plane_second_point,
            plane_dir,
            plane_normal
        }

        /// <summary>
        /// Client installations start with Analyze disabled and never get the open/save or new/open
        /// model delegates wired, so those commands stay inert there.
        /// </summary>
        internal CallbackHandler(int cookie, List<MethodInfo> methodList, Func<ResourceHandler> getResourceHandler, bool isClientInstallation, SwAddin addin)
        {
            GetResourceHandler = getResourceHandler;
            AddinIsEnabled = true;
            _addin = addin;
            _methodList = methodList;
            _cookie = cookie;
            _isClientInstallation = isClientInstallation;

            if (_isClientInstallation)
            {
                _enableFlagAnalyze = 0;
            }

            if (!isClientInstallation)
            {
                // Delegate.Combine with a null first value returns just the new delegate. The
                // property setter stores the result, so each of these starts with exactly one
                // target here.
                OpenOneWindowFileCallbackDel = (CommandDelegate)Delegate.Combine(OpenOneWindowFileCallbackDel, new CommandDelegate(RunOpenOneWindowFileCallback));
                SaveOneWindowFileCallbackDel = (CommandDelegate)Delegate.Combine(SaveOneWindowFileCallbackDel, new CommandDelegate(RunSaveOneWindowFileCallback));
                // These two fields get their targets only here. The shown command paths call
                // RunNewRennetorModelCmd and RunOpenRennetorModelCmd directly.
                _newRennetorModelButtonClickDel += RunNewRennetorModelCmd;
                _openRennetorModelButtonClickDel += RunOpenRennetorModelCmd;
            }
        }

        public bool IsClientInstallation()
        {
            return _isClientInstallation;
        }

        /// <summary>
        /// The reflection members describe SwAddin, so the host sees SwAddin's members through this
        /// object. Only GetMethods returns the dynamically registered handler list instead.
        /// </summary>
        public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return typeof(SwAddin).GetMethod(name, bindingAttr, binder, types, modifiers);
        }

        public MethodInfo GetMethod(string name, BindingFlags bindingAttr)
        {
            return typeof(SwAddin).GetMethod(name, bindingAttr);
        }

        public MethodInfo[] GetMethods(BindingFlags bindingAttr)
        {
            // ToArray makes a fresh array on each call, so entries appended to the list later show
            // up on the next GetMethods query.
            return _methodList.ToArray();
        }

        public FieldInfo GetField(string name, BindingFlags bindingAttr)
        {
            return typeof(SwAddin).GetField(name, bindingAttr);
        }

        public FieldInfo[] GetFields(BindingFlags bindingAttr)
        {
            return typeof(SwAddin).GetFields(bindingAttr);
        }

        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr)
        {
            return typeof(SwAddin).GetProperty(name, bindingAttr);
        }

        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return typeof(SwAddin).GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
        }

        public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            typeof(SwAddin).GetProperties(bindingAttr);
            return typeof(SwAddin).GetProperties(bindingAttr);
        }

        public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            return typeof(SwAddin).GetMembers(bindingAttr);
        }

        public MemberInfo[] GetMembers(BindingFlags bindingAttr)
        {
            return typeof(SwAddin).GetMembers(bindingAttr);
        }

        /// <summary>
        /// COM dispatch entry point: the host calls every menu, toolbar and enable callback by its
        /// tag name, and this routes the name. Enable tags ("SW_ENABLE_...") return the host state
        /// code: 0 = disabled, 1 = enabled, 3 = enabled and checked (1 + 2).
        /// </summary>
        public Object InvokeMember(String cmdtag, BindingFlags invokeAttr, Binder binder, Object target, Object[] args, ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, String[] namedParameters)
        {
            // These parameter and selection page queries are answered before the AddinIsEnabled
            // check, so they still work while the add-in is disabled.
            if (cmdtag == "SW_ENABLE_ShowParametersPMPage")
            {
                // Returns whatever state code the parameter and selection UI computes, without any
                // block or enable check.
                return ParameterAndSelectionsUI.EnableShowParametersPMPageItem();
            }

            if (cmdtag == "SW_ENABLE_OpenParametersPMPageTopMenu")
            {
                return ParameterAndSelectionsUI.EnableOpenParametersPMPageTopMenuItem();
            }

            if (cmdtag == "SW_ENABLE_AddDimensionToTransferList")
            {
                return ParameterAndSelectionsUI.EnableAddDimensionToTransferListItem();
            }

            if (cmdtag == "SW_ENABLE_ShowSelectionsPMPage")
            {
                return ParameterAndSelectionsUI.EnableOpenSelectionsPMPageTopMenuItem();
            }

            // Brings the SOLIDWORKS document forward only while the link is already running, so
            // opening the page never starts the link.
            if (cmdtag == "ShowParametersPMPageCallback")
            {
                if (OneWindowStarted)
                {
                    AutomationInterface.SwitchToSolidWorksDoc();
                }
                return this.RunShowParameterPMPageCallback(null);
            }

            if (cmdtag == "AddDimensionsToTransferListCallback")
            {
                // The delegate is called without a null test and its result goes back to the host,
                // so it must be assigned before this tag arrives.
                return this._AddDimensionsToTransferListDel(null);
            }

            if (cmdtag == "ShowSelectionsPMPageCallback")
            {
                if (OneWindowStarted)
                {
                    AutomationInterface.SwitchToSolidWorksDoc();
                }
                return this.RunShowSelectionsPMPageCallback(null);
            }

            // Answered by the same UI method as "SW_ENABLE_ShowSelectionsPMPage", so both tags
            // report the same state.
            if (cmdtag == "SW_ENABLE_OpenSelectionsPMPageTopMenu")
            {
                return ParameterAndSelectionsUI.EnableOpenSelectionsPMPageTopMenuItem();
            }

            // This test must stay before the plain "SetOneWindowToUse_" test, because that
            // substring also occurs in every enable tag.
            if (cmdtag.Contains("SW_ENABLE_SetOneWindowToUse_"))
            {
                // The 4.2 entry is added lazily during this enable query while the old 4.2 version
                // is active. Repeated queries do not add it twice, because the method first checks
                // the existing submenu entries.
                if (VersionHandler.IsOldNonCompatible42Active())
                    Add42ToMenuIfNotPatchedAndNotAdded();
                // Example: "SW_ENABLE_SetOneWindowToUse_4_2" becomes "4.2", which is looked up as
                // "LiveLink for RENNETOR (4.2)".
                string version = cmdtag.Replace("SW_ENABLE_SetOneWindowToUse_", "").Replace("_", ".");
                return VersionHandler.GetEnableStatus("LiveLink for RENNETOR (" + version + ")");
            }

            if (cmdtag.Contains("SetOneWindowToUse_"))
            {
                // Example: "SetOneWindowToUse_4_2" selects "LiveLink for RENNETOR (4.2)".
                string version = cmdtag.Replace("SetOneWindowToUse_", "").Replace("_", ".");
                VersionHandler.SetOneWindowToUse("LiveLink for RENNETOR (" + version + ")");
                return null;
            }

            // Everything below this check is ignored while the add-in is disabled, including
            // enable queries, which then return null.
            if (!AddinIsEnabled)
            {
                return null;
            }

            // "[DISPID=-1]" is the name COM uses when it asks for the default member, and this
            // object answers it with null.
            if (cmdtag.Equals("[DISPID=-1]"))
            {
                return null;
            }

            string strFile;
            // Cases that return end the call here. Toggle cases that break, and tags not listed at
            // all, go on to CallbackFromCommands below.
            switch (cmdtag)
            {
                case "OpenOneWindowFileCallback":
                    // args[0] must contain ".mph" in any letter case, or Substring throws. The
                    // text is cut after the first match and the extension is forced to lower case.
                    // Example: "C:\m\a.MPH;x" gives "C:\m\a.mph".
                    strFile = ((string)args[0]).Substring(0, ((string)args[0]).ToLower().IndexOf(".mph")) + ".mph";
                    return RunOpenOneWindowFileCallback(strFile);
                case "SaveOneWindowFileCallback":
                    // The path is cut at the first ".mph" in the same way as for opening, so a
                    // save path without that extension throws here.
                    strFile = ((string)args[0]).Substring(0, ((string)args[0]).ToLower().IndexOf(".mph")) + ".mph";
                    return RunSaveOneWindowFileCallback(strFile);

                // The options delegate runs only for exactly one argument. It is never assigned
                // here, so nothing runs unless it is set elsewhere.
                case "OpenOneWindowFileOptionsCallback":
                    {
                        if (_openSaveOptionsDel != null && args.Length == 1)
                        {
                            _openSaveOptionsDel(args);
                        }
                        return null;
                    }

                // The toggle cases only record state and then break, so they still fall through to
                // CallbackFromCommands, which passes the tag on to AutomationInterface.RunAction.
                case "show_equation_view_action":
                    // Flips the flag, so the next "SW_ENABLE_show_equation_view_action" query
                    // reports 3 when it is now true and 1 when false.
                    if (_showEquationView)
                    {
                        _showEquationView = false;
                    }
                    else
                    {
                        _showEquationView = true;
                    }
                    break;

                case "show_more_options":
                    if (_showMoreOptions)
                    {
                        _showMoreOptions = false;
                    }
                    else
                    {
                        _showMoreOptions = true;
                    }
                    break;

                // Each tag stores the enum member of the same name and replaces the previous
                // selection, so at most one post-processing toggle reports checked.
                case "evaluate3d":
                    _currentToggleActionSelected = ToggleActionSelected.evaluate3d;
                    break;

                case "line_first_point":
                    _currentToggleActionSelected = ToggleActionSelected.line_first_point;
                    break;

                case "line_second_point":
                    _currentToggleActionSelected = ToggleActionSelected.line_second_point;
                    break;

                case "line_dir":
                    _currentToggleActionSelected = ToggleActionSelected.line_dir;
                    break;

                case "line_normal":
                    _currentToggleActionSelected = ToggleActionSelected.line_normal;
                    break;

                case "plane_first_point":
                    _currentToggleActionSelected = ToggleActionSelected.plane_first_point;
                    break;

                case "plane_second_point":
                    _currentToggleActionSelected = ToggleActionSelected.plane_second_point;
                    break;

                case "plane_dir":
                    _currentToggleActionSelected = ToggleActionSelected.plane_dir;
                    break;

                case "plane_normal":
                    _currentToggleActionSelected = ToggleActionSelected.plane_normal;
                    break;


            }

            // Reached by all remaining tags, including every "SW_ENABLE_" query not answered above
            // and the toggle tags after their state is recorded.
            return CallbackFromCommands(cmdtag);
        }

        /// <summary>
        /// Reported as SwAddin so the host's type checks agree with the reflection members, which
        /// also describe SwAddin.
        /// </summary>
        public System.Type UnderlyingSystemType
        {
            get { return typeof(SwAddin); }
        }

        /// <summary>
        /// RemoveOneWindowHandling sets this to 0. After a reconnect, RennetorIsStarted is true
        /// again but the flag stays 0, so native enable queries keep returning 0 until other code
        /// sets it non-zero.
        /// </summary>
        public int EnableFlagNativeRennetor
        {
            get
            {
                return _enableFlagNativeRennetor;
            }
            set
            {
                _enableFlagNativeRennetor = value;
            }
        }

        /// <summary>
        ///  without used
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public FieldInfo AddField(string name)
        {
            return null;
        }

        /// <summary>
        ///  without used
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public PropertyInfo AddProperty(string name)
        {
            return null;
        }

        /// <summary>
        ///  without used
        /// </summary>
        /// <param name="name"></param>
        /// <param name="method"></param> 
        /// <returns></returns>
        public MethodInfo AddMethod(string name, Delegate method)
        {
            return null;
        }

        /// <summary>
        ///  without used
        /// </summary>
        /// <param name="m"></param>
        public void RemoveMember(MemberInfo m)
        {
        }

        /// <summary>
        /// Handles enable queries (tags containing "SW_ENABLE") first. Every other tag either runs
        /// a local command or ends in AutomationInterface.RunAction.
        /// </summary>
        private object CallbackFromCommands(string cmdtag)
        {
            // The order matters: the block check comes first, then the toolbar tags, then the
            // fixed model, server and library tags, and only then the native context rules.
            if (cmdtag.Contains("SW_ENABLE"))
            {
                // While blocked, every enable query reports disabled.
                if (_isBlocked)
                {
                    return 0;
                }

                // Contains is used, so any enable tag holding this text is answered by the
                // parameter page state, not only the exact toolbar tag.
                if (cmdtag.Contains("Parameter_selection_toolbar_button"))
                {
                    return ParameterAndSelectionsUI.EnableOpenParametersPMPageTopMenuItem();
                }

                if (cmdtag.Contains("Selections_toolbar_button"))
                {
                    return ParameterAndSelectionsUI.EnableOpenSelectionsPMPageTopMenuItem();
                }

                // Model, application, server and library commands are always disabled on client
                // installations; otherwise they follow _enableFlagAnalyze.
                if (cmdtag.Contains("New RENNETOR Model"))
                {
                    if (_isClientInstallation)
                    {
                        return 0;
                    }
                    return _enableFlagAnalyze;
                }
                else if (cmdtag.Contains("Open RENNETOR Model"))
                {
                    if (_isClientInstallation)
                    {
                        return 0;
                    }
                    return _enableFlagAnalyze;
                }

                else if (cmdtag.Contains("Run_application"))
                {
                    if (_isClientInstallation)
                    {
                        return 0;
                    }
                    return _enableFlagAnalyze;
                }
                else if (cmdtag.Equals("SW_ENABLE_RENNETOR_Server"))
                {
                    if (_isClientInstallation)
                    {
                        return 0;
                    }
                    return _enableFlagAnalyze;
                }
                else if (cmdtag.Contains("Connect_to_Server"))
                {
                    // Checked and enabled (3) while the server is chosen at startup, plain enabled
                    // (1) otherwise.
                    return SettingsRW.SelectServerAtStartup ? 3 : 1;
                }
                else if (cmdtag.CompareTo("SW_ENABLE_openmodlibButton") == 0)
                {
                    if (_isClientInstallation)
                    {
                        return 0;
                    }
                    return _enableFlagAnalyze;
                }
                else if (cmdtag.CompareTo("SW_ENABLE_help_desk") == 0)
                {
                    // Help desk stays enabled whatever the installation type or flags, as long as
                    // the block is off.
                    return 1;
                }
                else if (_enableFlagNativeRennetor != 0 && RennetorIsStarted)
                {
                    switch (cmdtag)
                    {
                        case "SW_ENABLE_show_equation_view_action":
                            if (_showEquationView)
                            {
                                return 3;
                            }
                            return 1;

                        case "SW_ENABLE_show_more_options":
                            if (_showMoreOptions)
                            {
                                return 3;
                            }
                            return 1;

                        default:
                            // This prefix does not match "SW_ENABLE_Toggle_PostProcessing_..."
                            // tags, which are handled by the block below.
                            if (cmdtag.Contains("SW_ENABLE_PostProcessing_"))
                            {
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    return 1;
                                }
                                return 0;
                            }
                            // Tags with no case here break out and go on to the toggle, study and
                            // meshing checks. If none of those match, the method returns
                            // _enableFlagNativeRennetor, which is non-zero inside this branch.
                            break;
                    }

                    // Toggle buttons are enabled only in the post-processing context, and they
                    // show as checked when their action is the current toggle selection.
                    if (cmdtag.Contains("SW_ENABLE_Toggle_PostProcessing_"))
                    {
                        if (_currentModelOperationContext != ModelOperationContext.PostProcessing)
                        {
                            return 0;
                        }

                        // The inner context tests repeat the outer one, so each named case reduces
                        // to 3 for the selected action and 1 otherwise. Example: with line_dir
                        // selected, "..._line_dir" gives 3 and "..._plane_dir" gives 1.
                        switch (cmdtag)
                        {
                            case "SW_ENABLE_Toggle_PostProcessing_evaluate3d":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.evaluate3d)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                break;

                            case "SW_ENABLE_Toggle_PostProcessing_line_first_point":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.line_first_point)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                break;

                            case "SW_ENABLE_Toggle_PostProcessing_line_second_point":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.line_second_point)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                break;

                            case "SW_ENABLE_Toggle_PostProcessing_line_dir":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.line_dir)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                break;

                            case "SW_ENABLE_Toggle_PostProcessing_line_normal":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.line_normal)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                return 0;

                            case "SW_ENABLE_Toggle_PostProcessing_plane_first_point":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.plane_first_point)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                break;

                            case "SW_ENABLE_Toggle_PostProcessing_plane_second_point":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.plane_second_point)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                break;

                            case "SW_ENABLE_Toggle_PostProcessing_plane_dir":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.plane_dir)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                break;

                            case "SW_ENABLE_Toggle_PostProcessing_plane_normal":
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    if (_currentToggleActionSelected == ToggleActionSelected.plane_normal)
                                    {
                                        return 1 + 2;
                                    }
                                    return 1;
                                }
                                break;

                            default:
                                // Toggle tags not listed above are enabled but never shown as
                                // checked.
                                if (_currentModelOperationContext == ModelOperationContext.PostProcessing)
                                {
                                    return 1;
                                }
                                break;
                        }
                    }

                    // Matches tags that begin with "SW_ENABLE_Study".
                    if (cmdtag.StartsWith("SW_ENABLE_" + ModelOperationContext.Study.ToString()))
                    {
                        if (_currentModelOperationContext == ModelOperationContext.Study)
                        {
                            return 1;
                        }
                        return 0;
                    }

                    // Meshing tags are enabled only in the meshing context. Sub-tags also need the
                    // host selection filter to allow the matching entity type; a meshing tag with
                    // no entity part is simply enabled.
                    if (cmdtag.StartsWith("SW_ENABLE_Meshing") || cmdtag.StartsWith("SW_ENABLE_Toggle_Meshing"))
                    {
                        if (_currentModelOperationContext == ModelOperationContext.Meshing)
                        {
                            // Example: "SW_ENABLE_MeshingDomainsX" returns 1 only when the host's
                            // selection filter includes solid bodies. The tests run in this order
                            // and the first match decides.
                            if (cmdtag.Contains("SW_ENABLE_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.Domains.ToString()) || cmdtag.Contains("SW_ENABLE_Toggle_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.Domains.ToString()))
                            {
                                // GetSelectionFilter reports whether the host selection filter now
                                // lets this entity type be picked, so the result follows filter
                                // changes made in the host.
                                if (SwApp.GetSelectionFilter((int)SolidWorks.Interop.swconst.swSelectType_e.swSelSOLIDBODIES))
                                {
                                    return 1;
                                }
                                return 0;
                            }

                            if (cmdtag.Contains("SW_ENABLE_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.Boundaries.ToString()) || cmdtag.Contains("SW_ENABLE_Toggle_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.Boundaries.ToString()))
                            {
                                // Either faces or surface bodies in the filter is enough to enable
                                // boundary tags.
                                if (SwApp.GetSelectionFilter((int)SolidWorks.Interop.swconst.swSelectType_e.swSelFACES) ||
                                    SwApp.GetSelectionFilter((int)SolidWorks.Interop.swconst.swSelectType_e.swSelSURFACEBODIES))
                                {
                                    return 1;
                                }
                                return 0;
                            }

                            if (cmdtag.Contains("SW_ENABLE_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.DomainsAndBoundaries.ToString()) || cmdtag.Contains("SW_ENABLE_Toggle_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.DomainsAndBoundaries.ToString()))
                            {
                                if (SwApp.GetSelectionFilter((int)SolidWorks.Interop.swconst.swSelectType_e.swSelSOLIDBODIES) || SwApp.GetSelectionFilter((int)SolidWorks.Interop.swconst.swSelectType_e.swSelFACES) || SwApp.GetSelectionFilter((int)SolidWorks.Interop.swconst.swSelectType_e.swSelSURFACEBODIES))
                                {
                                    return 1;
                                }
                                return 0;
                            }

                            if (cmdtag.Contains("SW_ENABLE_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.Edges.ToString()) || cmdtag.Contains("SW_ENABLE_Toggle_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.Edges.ToString()))
                            {
                                if (SwApp.GetSelectionFilter((int)SolidWorks.Interop.swconst.swSelectType_e.swSelEDGES))
                                {
                                    return 1;
                                }
                                return 0;
                            }

                            if (cmdtag.Contains("SW_ENABLE_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.Points.ToString()) || cmdtag.Contains("SW_ENABLE_Toggle_" + ModelOperationContext.Meshing.ToString() + SelectionOperationContext.Points.ToString()))
                            {
                                if (SwApp.GetSelectionFilter((int)SolidWorks.Interop.swconst.swSelectType_e.swSelVERTICES))
                                {
                                    return 1;
                                }
                                return 0;
                            }

                            // A meshing tag that matches no entity fragment is enabled whenever
                            // the meshing context is active.
                            return 1;
                        }
                        return 0;
                    }
                }
                else if (!RennetorIsStarted)
                {
                    return 0;
                }
                // Reached for unmatched enable tags. From the native branch it returns the
                // non-zero flag, and from the branch above it returns the flag while it is 0, so
                // the result is 0 there.
                return _enableFlagNativeRennetor;
            }
            else if (cmdtag.Equals("Parameter_selection_toolbar_button"))
            {
                // As in InvokeMember, the document switch happens only while the link already
                // runs.
                if (OneWindowStarted)
                {
                    AutomationInterface.SwitchToSolidWorksDoc();
                }
                return this.RunShowParameterPMPageCallback(null);
            }
            else if (cmdtag.Equals("Selections_toolbar_button"))
            {
                if (OneWindowStarted)
                {
                    AutomationInterface.SwitchToSolidWorksDoc();
                }
                return this.RunShowSelectionsPMPageCallback(null);
            }
            else if (cmdtag.Equals("New RENNETOR Model"))
            {
                return this.RunNewRennetorModelCmd(null);
            }
            else if (cmdtag.Equals("Open RENNETOR Model"))
            {
                return this.RunOpenRennetorModelCmd(null);
            }

            else if (cmdtag.Equals("Run_application"))
            {
                // Starts an application from the add-in's CsRoot path with no second argument, and
                // does not go through the link.
                ApplicationsUtil.RunMphApplication(Rennetor.ComAddIn.AddIn.CsPaths.CsRoot, null);

                return null;
            }
            else if (cmdtag.Equals("RENNETOR_Server"))
            {
                // Errors from the library view are only traced, so the host callback never sees an
                // exception.
                try
                {
                    _applicationsHandling.ShowApplicationLibraryView();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return null;
            }
            else if (cmdtag.Equals("Connect_to_Server"))
            {
                // Flips the stored setting, so the next "Connect_to_Server" enable query shows 3
                // (checked) or 1 to match.
                if (SettingsRW.SelectServerAtStartup)
                {
                    SettingsRW.SelectServerAtStartup = false;
                }
                else
                {
                    SettingsRW.SelectServerAtStartup = true;
                }

                return null;
            }
            else if (cmdtag.Equals("show_all_in_sw"))
            {
                return this.ShowAllButtonCmd(null);
            }
            else if (cmdtag.Equals("openmodlibButton"))
            {
                // Before the link is started, ShowModelLibraryPreJava answers instead. This avoids
                // reading AutomationInterface, which would start the link.
                if (!OneWindowStarted)
                {
                    return ShowModelLibraryPreJava();
                }
                AutomationInterface.OpenAppLib();
                return null;
            }
            else if (cmdtag.Equals("openmodlib"))
            {
                // Unlike "openmodlibButton", this reads AutomationInterface without checking
                // OneWindowStarted, so it starts the link if needed.
                AutomationInterface.OpenModLib();
                return null;
            }
            else if (cmdtag.CompareTo("help_desk") == 0 && !RennetorIsStarted)
            {
                DocRemoteClient.ShowHelpDesk();
                return null;
            }
            else if (cmdtag.Equals("open_log_view"))
            {
                // Log and progress tabs are shown only on a running link. Otherwise the tag is
                // ignored and null is returned.
                if (this.OneWindowStarted)
                {
                    AutomationInterface.ShowLogTab();
                }
                return null;
            }
            else if (cmdtag.Equals("open_progress_view"))
            {
                if (this.OneWindowStarted)
                {
                    AutomationInterface.ShowProgressTab();
                }
                return null;
            }
            else if (cmdtag.Equals("testviewaction"))
            {
                AutomationInterface.CreateCadTestRunner();
            }

            // Catch-all for command tags: the linked application receives the tag as an action
            // name, and the link starts first if it is not running.
            AutomationInterface.RunAction(cmdtag);
            return null;
        }


        /// <summary>
        /// Opens the file even when the link is not started, because reading AutomationInterface
        /// starts it.
        /// </summary>
        public object RunOpenOneWindowFileCallback(object mphFile)
        {
            // The file object is passed on as received. InvokeMember passes the path with its
            // ".mph" extension already set to lower case.
            AutomationInterface.OpenOneWindowFile(mphFile);
            
            return null;
        }

        /// <summary>
        /// Saving is skipped, with only the log line written, when the link has not been started.
        /// </summary>
        public object RunSaveOneWindowFileCallback(object mphFile)
        {
            // The log line is written before the started check, so skipped saves still leave a
            // trace in the debug log.
            DebugMsgOutputer.writeToFile(String.Format("Callback SaveOneWindowFileCallback called with file name = {0}", mphFile), LogLevel.Info);

            if (OneWindowStarted)
            {
                AutomationInterface.SaveModel(mphFile);
            }

            return null;
        }

        /// <summary>
        /// Reading AutomationInterface here starts the link if needed.
        /// </summary>
        public object RunNewRennetorModelCmd(object none)
        {
            AutomationInterface.NewRennetorModel();
            return null;
        }

        /// <summary>
        /// Reading AutomationInterface here starts the link if needed, as for a new model.
        /// </summary>
        public object RunOpenRennetorModelCmd(object none)
        {
            AutomationInterface.OpenRennetorModel();
            return null;
        }

        /// <summary>
        /// The argument is ignored. When no page delegate has been assigned, nothing happens and
        /// null is returned.
        /// </summary>
        public object RunShowParameterPMPageCallback(object obj)
        {
            if (_ShowParametersPMPageDel != null)
            {
                this._ShowParametersPMPageDel(null);
            }

            return null;
        }

        /// <summary>
        /// Same pattern as the parameter page: the argument is ignored and nothing happens when the
        /// delegate is unset.
        /// </summary>
        public object RunShowSelectionsPMPageCallback(object obj)
        {
            if (_ShowSelectionsPMPageDel != null)
            {
                this._ShowSelectionsPMPageDel(null);
            }

            return null;
        }

        /// <summary>
        /// Reached through the "show_all_in_sw" tag. HideAll(false) is sent only while the link
        /// runs, so the button never starts it.
        /// </summary>
        public object ShowAllButtonCmd(object none)
        {
            if (OneWindowStarted)
            {
                AutomationInterface.HideAll(false);
            }

            return null;
        }

        /// <summary>
        /// Returns true when the active document has no solid or surface bodies and no curve
        /// features. An active document is required. Any type other than part or assembly, such as
        /// a drawing, counts as having no geometry.
        /// </summary>
        public bool CheckForNoGeometry()
        {
            var swModel = (SolidWorks.Interop.sldworks.ModelDoc2)SwApp.ActiveDoc;
            // ModelDoc2.GetType returns the host's swDocumentTypes_e code as an int, not the .NET
            // type, which is why it is compared with those constants.
            switch (swModel.GetType())
            {
                case (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART:
                    {
                        var part = (SolidWorks.Interop.sldworks.PartDoc)swModel;
                        // Get all bodies
                        object[] ary = part.GetBodies2((int)SolidWorks.Interop.swconst.swBodyType_e.swAllBodies, true);

                        if (ary != null && ary.Length > 0)
                        {
                            return false;
                        }
                        else
                        {
                            //Some none solid bodies results in no entries in body list, check for this case
                            var firstFeature = (SolidWorks.Interop.sldworks.Feature)swModel.FirstFeature();
                            // Walks the feature tree from its first feature looking for curve
                            // features. Finding one means the part counts as having geometry even
                            // without bodies.
                            bool hasCurve = zalvitia.Associativity.WireframeAssociativity.CheckGeometryForCurveFeatures(firstFeature);
                            if (hasCurve)
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                case (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY:
                    {
                        var assy = (SolidWorks.Interop.sldworks.AssemblyDoc)swModel;
                        // false includes components at every level, not just the top-level ones.
                        var comps = (object[])assy.GetComponents(false);
                        // Stops at the first component with a body or a curve feature. An assembly
                        // with an empty component array returns true.
                        foreach (SolidWorks.Interop.sldworks.IComponent2 comp in comps)
                        {
                            // no need to continue because we found one geometry then iterate code below is useless
                            if ((SolidWorks.Interop.sldworks.IBody2)comp.GetBody() != null)
                            {
                                return false;
                            }

                            //Some none solid bodies results in no entries in body list, check for this case
                            var firstFeature = (SolidWorks.Interop.sldworks.Feature)comp.FirstFeature();
                            // Same curve-feature check as for parts, started from this component's
                            // first feature.
                            bool hasCurve = zalvitia.Associativity.WireframeAssociativity.CheckGeometryForCurveFeatures(firstFeature);
                            if (hasCurve)
                            {
                                return false;
                            }
                        }

                        return true;
                    }
            }

            // Reached by any document type other than part or assembly, so such a document always
            // counts as having no geometry.
            return true;
        }

        /// <summary>
        /// Only a true state changes the selection. A false state leaves the previous toggle in
        /// place. The name must match a ToggleActionSelected member exactly, or Enum.Parse throws.
        /// </summary>
        public void SetToggleState(string toggleActionSelected, bool toggleState)
        {
            if (toggleState)
            {
                // Enum.Parse is case-sensitive here. Example: ("plane_dir", true) selects
                // plane_dir, so its toggle enable tag reports 3, while ("plane_dir", false) leaves
                // the selection unchanged.
                _currentToggleActionSelected = (ToggleActionSelected)Enum.Parse(typeof(ToggleActionSelected), toggleActionSelected);
            }
        }
    }
}
