/*
 * Routes named commands between a bridge command manager and handlers supplied by the hosting
 * application. The host assigns an AddinDelegate to each static property of SwAddinBridgeCommands.
 * Initialize registers one nested command object per BridgeCommands.CallDotnetCmds id. When a
 * command arrives, its Execute passes the string array to the matching static delegate field and
 * returns that delegate's string. CallJava goes the other way, sending a CallJavaCmds id as its
 * enum name with string arguments through BridgeCmdMgr. SwAddinImplementation runs Initialize in
 * its Activate before the base activation, and since every command object reads the same static
 * fields at execution time, a handler assigned after Initialize is still used.
 */
using System;
using Rennetor.ComAddIn.AddIn;

namespace Rennetor.ComAddIn.Csaddinimplementation
{
    /// 
    /// This class is used to execute JAVA code from
    /// .NET
    /// 
	public static class SwAddinBridgeCommands
	{
		/// Delegates to be implemented by the hosting application
		public delegate string AddinDelegate(string[] args);
		
		/// <summary>
		/// The handler slots start null and are filled only through the public properties below.
		/// The nested command classes read these private fields directly on each Execute, so
		/// replacing a handler takes effect on the next call without running Initialize again.
		/// </summary>
		private static AddinDelegate _createMphTreeDel = null;
		private static AddinDelegate _createFtrGrpDel = null;
		private static AddinDelegate _updateToolCmdDel = null;
        private static AddinDelegate _createMenuCmdCroupDel = null;
        private static AddinDelegate _addMenuCmdDel = null;
        private static AddinDelegate _redrawActiveViewDel = null;
        private static AddinDelegate _setRenderModeDel = null;
        /// <summary>
        /// Backs the ShowGeometryInCad property and is the field IsGeomPresentInHostCmd calls, even
        /// though the names differ.
        /// </summary>
        private static AddinDelegate _showGeometryInCad = null;
        /// <summary>
        /// Invoked by SendGeomToHostCmd, which is registered under the SENDGEOMTOHOST id.
        /// </summary>
        private static AddinDelegate _transferGeometryToCadDel = null;
        private static AddinDelegate _changeSelectionFilterDel = null;
        private static AddinDelegate _highlightSelectedDel = null;
        private static AddinDelegate _createMessageAreaDel = null;
        private static AddinDelegate _createResultsAreaDel = null;
        private static AddinDelegate _promptForStorageDel = null;
        private static AddinDelegate _setupRennetorModelDocDel = null;
        private static AddinDelegate _isSettingspaneEnabledDel = null;
        private static AddinDelegate _selectPropertyPageTabDel = null;
        private static AddinDelegate _setOpenFromMphOptionsDel = null;
        /// <summary>
        /// The command class that reads this field checks it for null and returns an empty string
        /// while it is unset.
        /// </summary>
        private static AddinDelegate _getExternalSaveData = null;
        private static AddinDelegate _preferenceChangedDel = null;
        private static AddinDelegate _testCallDel = null;
        private static AddinDelegate _progressChangeDel = null;
        private static AddinDelegate _showResultDel = null;
        private static AddinDelegate _showMessageDel = null;
        private static AddinDelegate _createToolbarsDel = null;
        private static AddinDelegate _setToggleStateDel = null;
        private static AddinDelegate _changeMouseListenerDel = null;
        private static AddinDelegate _openLibraryModelDel = null;
        private static AddinDelegate _saveChangesDel = null;
        private static AddinDelegate _showTestRunnerDel = null;
        private static AddinDelegate _createTestRunnerAreaDel = null;
        private static AddinDelegate _getRenderCanvasSizeDel = null;
        private static AddinDelegate _dialogButtonClickedDel = null;
        private static AddinDelegate _getExternalResourceStringDel = null;

        /// 
        /// Create model tree delegate
        /// 
        public static AddinDelegate CreateMphTreeDel
        {
            // Returns the handler that CreateMphTreeCmd invokes. That command calls it without a
            // null check, so it must be assigned before the tree-creation command is dispatched,
            // or Execute throws NullReferenceException.
            get
            {
                return _createMphTreeDel;
            }
            set
            {
                _createMphTreeDel = value;
            }
        }

        /// 
        /// Create Feature Group delegate
        /// 
        public static AddinDelegate CreateFtrGrpDel
        {
            // Read by CreateFeatureGroupCmd with no null check, so assign it before the feature
            // group command is dispatched.
            get
            {
                return _createFtrGrpDel;
            }
            set
            {
                _createFtrGrpDel = value;
            }
        }

        /// 
        /// Update tool command bar delegate
        /// 
        public static AddinDelegate UpdateToolCmdDel
        {
            // UpdateToolCmd, registered under the UPDATETOOLBARS id, calls this handler
            // unconditionally, so the same rule of assigning it first applies.
            get
            {
                return _updateToolCmdDel;
            }
            set
            {
                _updateToolCmdDel = value;
            }
        }

        /// 
        /// Create Menu Command group delegate
        /// 
        public static AddinDelegate CreateMenuCmdCroupDel
        {
            // Handler for CreateMenuCmdCroupCmd, which calls it without checking for null.
            get
            {
                return _createMenuCmdCroupDel;
            }
            set
            {
                _createMenuCmdCroupDel = value;
            }
        }

        /// 
        /// Add new menu to the command group delegate
        /// 
        public static AddinDelegate AddMenuCmdDel
        {
            // Handler for AddMenuCmdCmd under the ADDMENUCMD id. Do not confuse it with AddMenuCmd
            // under ADDMENU, which calls no delegate and returns an empty string.
            get
            {
                return _addMenuCmdDel;
            }
            set
            {
                _addMenuCmdDel = value;
            }
        }

        /// 
        /// Request the model is viewed to be refreshed delegate
        /// 
        public static AddinDelegate RedrawActiveViewDel
        {
            // RedrawActiveViewCmd passes its arguments here unchanged, and leaving this null makes
            // that command throw.
            get
            {
                return _redrawActiveViewDel;
            }
            set
            {
                _redrawActiveViewDel = value;
            }
        }

        /// 
        /// Change render mode delegate
        /// 
        public static AddinDelegate SetRenderModeDel
        {
            // Used by SetRenderModeCmd, which has no fallback when the handler is missing.
            get
            {
                return _setRenderModeDel;
            }
            set
            {
                _setRenderModeDel = value;
            }
        }

        /// 
        /// Change Selection Filter delegate
        /// 
        public static AddinDelegate ChangeSelectionFilterDel
        {
            // ChangeSelectionFilterCmd forwards to this handler without checking for null.
            get
            {
                return _changeSelectionFilterDel;
            }
            set
            {
                _changeSelectionFilterDel = value;
            }
        }

        /// 
        /// HighlightSelected delegate
        /// 
        public static AddinDelegate HighlightSelectedDel
        {
            // HighlightSelectedCmd forwards its arguments here and returns the result as is. There
            // is no null check.
            get
            {
                return _highlightSelectedDel;
            }
            set
            {
                _highlightSelectedDel = value;
            }
        }

        /// 
        /// Create message area delegate
        /// 
        public static AddinDelegate CreateMessageAreaDel
        {
            // Handler behind CreateMessageAreaCmd. It must be set before that command arrives.
            get
            {
                return _createMessageAreaDel;
            }
            set
            {
                _createMessageAreaDel = value;
            }
        }

        /// 
        /// Create results area delegate
        /// 
        public static AddinDelegate CreateResultsAreaDel
        {
            // Handler behind CreateResultsAreaCmd, which calls it unconditionally.
            get
            {
                return _createResultsAreaDel;
            }
            set
            {
                _createResultsAreaDel = value;
            }
        }

        /// 
        /// Create test runner area delegate
        /// 
        public static AddinDelegate CreateTestRunnerAreaDel
        {
            // Handler behind CreateTestRunnerAreaCmd, which calls it unconditionally.
            get
            {
                return _createTestRunnerAreaDel;
            }
            set
            {
                _createTestRunnerAreaDel = value;
            }
        }

        /// 
        /// Show IsGeomPresentInHost delegate
        /// 
        public static AddinDelegate ShowGeometryInCad
        {
            // This is the handler invoked for the ISGEOMPRESENTINHOST id through
            // IsGeomPresentInHostCmd. Its string result goes back to the caller unchanged, so any
            // yes/no encoding is defined by the handler.
            get
            {
                return _showGeometryInCad;
            }
            set
            {
                _showGeometryInCad = value;
            }
        }

        /// 
        /// TransferGeometryToCad delegate
        /// 
        public static AddinDelegate TransferGeometryToCadDel
        {
            // Handler behind SendGeomToHostCmd. It is called without a null check, so it must be
            // assigned before geometry is sent.
            get
            {
                return _transferGeometryToCadDel;
            }
            set
            {
                _transferGeometryToCadDel = value;
            }
        }


        /// <summary>
        /// Handler for PromptForStorageCmd, which calls it without a null check.
        /// </summary>
        public static AddinDelegate PromptForStorageDel
        {
            get
            {
                return _promptForStorageDel;
            }

            set
            {
                _promptForStorageDel = value;
            }
        }

        /// <summary>
        /// Handler for SetupRennetorDocCmd, whose class and id are named differently from this
        /// property. That command calls it without a null check.
        /// </summary>
        public static AddinDelegate SetupRennetorModelDocDel
        {
            get
            {
                return _setupRennetorModelDocDel;
            }

            set
            {
                _setupRennetorModelDocDel = value;
            }
        }

        /// <summary>
        /// Handler for IsSettingspaneEnabledCmd. The returned string is handed back unchanged, so
        /// how enabled or disabled is expressed is up to the handler.
        /// </summary>
        public static AddinDelegate IsSettingspaneEnabledDel
        {
            get
            {
                return _isSettingspaneEnabledDel;
            }

            set
            {
                _isSettingspaneEnabledDel = value;
            }
        }

        /// 
        /// SelectPropertyPageTab delegate
        /// 
        public static AddinDelegate SelectPropertyPageTabDel
        {
            // SelectPropertyPageTabCmd forwards its arguments here with no null check.
            get
            {
                return _selectPropertyPageTabDel;
            }
            set
            {
                _selectPropertyPageTabDel = value;
            }
        }

        /// 
        /// Set setup options for OpenFromMph
        /// 
        public static AddinDelegate SetOpenFromMphOptionsDel
        {
            get
            {
                return _setOpenFromMphOptionsDel;
            }
            set
            {
                _setOpenFromMphOptionsDel = value;
            }
        }

        /// 
        /// Preference changed delegate
        /// 
        public static AddinDelegate PreferenceChangedDel
        {
            // Optional: PreferenceChangedCmd checks for null and returns an empty string when no
            // handler is set.
            get
            {
                return _preferenceChangedDel;
            }
            set
            {
                _preferenceChangedDel = value;
            }
        }

        /// 
        /// Test call delegate
        /// 
        public static AddinDelegate TestCallDel
        {
            // Optional in the same way: TestCallCmd yields an empty string when nothing is
            // assigned.
            get
            {
                return _testCallDel;
            }
            set
            {
                _testCallDel = value;
            }
        }

        /// 
        /// Progress change delegate
        /// 
        public static AddinDelegate ProgressChangeDel
        {
            // Optional. ProgressChangeCmd returns an empty string without a handler, so progress
            // notifications have no effect while this is unset.
            get => _progressChangeDel; set => _progressChangeDel = value;
        }

        /// <summary>
        /// Wraps _showResultDel, which ShowResultsCmd reads under the SHOWRESULTS id. A null value
        /// is allowed and makes that command return an empty string.
        /// </summary>
        public static AddinDelegate ShowResultsDel
        {
            get => _showResultDel; set => _showResultDel = value;
        }

        /// <summary>
        /// Wraps _showMessageDel, which ShowMessagesCmd reads under the SHOWMESSAGES id. A null
        /// value is allowed and yields an empty string.
        /// </summary>
        public static AddinDelegate ShowMessageDel
        {
            get => _showMessageDel; set => _showMessageDel = value;
        }

        /// 
        /// Show test runner delegate
        /// 
        public static AddinDelegate ShowTestRunnerDel
        {
            // Optional: ShowTestRunnerCmd returns an empty string when this is null.
            get => _showTestRunnerDel; set => _showTestRunnerDel = value;
        }

        /// 
        /// Set toggle state delegate
        /// 
        public static AddinDelegate SetToggleStateDel
        {
            // Optional: SetToggleStateCmd skips the call and returns an empty string when this is
            // null.
            get => _setToggleStateDel; set => _setToggleStateDel = value;
        }

        /// 
        /// Create toolbars delegate
        /// 
        public static AddinDelegate CreateToolbarsDel
        {
            // Optional: CreateToolbarsCmd returns an empty string when this is null.
            get => _createToolbarsDel; set => _createToolbarsDel = value;
        }

        /// 
        /// Change mouse listener delegate
        /// 
        public static AddinDelegate ChangeMouseListenerDel
        {
            // Optional: ChangeMouseListenerCmd returns an empty string when this is null.
            get => _changeMouseListenerDel; set => _changeMouseListenerDel = value;
        }

        /// <summary>
        /// Handler for OpenLibraryModelCmd. It is reached only when the first argument is non-null,
        /// and the handler itself is not checked for null.
        /// </summary>
        public static AddinDelegate OpenLibraryModelDel { get => _openLibraryModelDel; set => _openLibraryModelDel = value; }

        /// <summary>
        /// Handler for SaveChangesCmd, which calls it without a null check.
        /// </summary>
        public static AddinDelegate SaveChangesDel { get => _saveChangesDel; set => _saveChangesDel = value; }

        /// <summary>
        /// GetRenderCanvasSizeCmd returns whatever string this handler builds, so the size format
        /// is defined entirely by the handler.
        /// </summary>
        public static AddinDelegate GetRenderCanvasSizeDel { get => _getRenderCanvasSizeDel; set => _getRenderCanvasSizeDel = value; }

        /// <summary>
        /// Handler for DialogButtonClickedCmd, which calls it without a null check.
        /// </summary>
        public static AddinDelegate DialogButtonClickedDel { get => _dialogButtonClickedDel; set => _dialogButtonClickedDel = value; }

        /// <summary>
        /// Handler for GetExternalResourceStringCmd. The command passes the argument array through
        /// and expects this to be set.
        /// </summary>
        public static AddinDelegate GetExternalResourceStringDel { get => _getExternalResourceStringDel; set => _getExternalResourceStringDel = value; }

        /// <summary>
        /// Creates a new command object for each CallDotnetCmds id and registers it through
        /// BridgeCommands.AddCommand. The objects hold no state of their own and read the static
        /// fields at call time. Delegates may therefore be assigned before or after this method, as
        /// long as each unchecked one is set before its command is dispatched.
        /// </summary>
        public static void Initialize()
        {
            // Add supported commands to the BridgeCmdMgr
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CREATEMPHTREE,
                new CreateMphTreeCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CREATEFEATUREGROUP,
                new CreateFeatureGroupCmd());
            // ADDMENU is served by AddMenuCmd, which ignores its arguments and calls no delegate.
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.ADDMENU,
                new AddMenuCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.UPDATETOOLBARS,
                new UpdateToolCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CREATEMENUCMDCROUP,
                new CreateMenuCmdCroupCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.ADDMENUCMD,
                new AddMenuCmdCmd());
            // The ISGEOMPRESENTINHOST id reaches the handler stored through the ShowGeometryInCad
            // property.
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.ISGEOMPRESENTINHOST,
                new IsGeomPresentInHostCmd());
            // The SENDGEOMTOHOST id reaches the handler stored through TransferGeometryToCadDel.
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SENDGEOMTOHOST,
                new SendGeomToHostCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CHANGESELECTIONFILTER,
                new ChangeSelectionFilterCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.HIGHLIGHTSELECTED,
                new HighlightSelectedCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SETRENDERMODE,
                new SetRenderModeCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.REDRAWACTIVEVIEW,
                new RedrawActiveViewCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CREATEMESSAGEAREA,
                new CreateMessageAreaCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CREATERESULTSAREA,
                new CreateResultsAreaCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.PROMPTFORSTORAGE,
                new PromptForStorageCmd());
            // This id is served by SetupRennetorDocCmd, which calls the handler set through
            // SetupRennetorModelDocDel.
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SETUPCOMSOLDOC,
                new SetupRennetorDocCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.ISSETTINGSPANEENABLED,
                new IsSettingspaneEnabledCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SELECTPROPERTYPAGETAB,
                new SelectPropertyPageTabCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.PREFERENCECHANGED,
                new PreferenceChangedCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.TESTCALL,
                new TestCallCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.PROGRESSCHANGE,
                new ProgressChangeCmd());
            // SHOWMESSAGES and SHOWRESULTS both use null-checked handlers, so registering them
            // before a host assigns a handler is harmless.
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SHOWMESSAGES,
                new ShowMessagesCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SHOWRESULTS,
                new ShowResultsCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CREATETOOLBARS,
                new CreateToolbarsCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SETTOGGLESTATE,
                new SetToggleStateCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CHANGEMOUSELISTENER,
                new ChangeMouseListenerCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.OPENLIBRARYMODEL,
                new OpenLibraryModelCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SAVECHANGES,
                new SaveChangesCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.GETRENDERCANVASSIZE,
                new GetRenderCanvasSizeCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.SHOWTESTRUNNER,
               new ShowTestRunnerCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.CREATETESTRUNNERAREA,
                new CreateTestRunnerAreaCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.DIALOGBUTTONCLICKED,
                new DialogButtonClickedCmd());
            BridgeCommands.AddCommand(BridgeCommands.CallDotnetCmds.GETEXTERNALRESOURCESTRING,
                new GetExternalResourceStringCmd());
        }

        /// 
        /// Cleanup
        /// 
        public static void Dispose()
        {
        }


        /// Adds a command to the command manager
        private static void AddCommand(BridgeCommands.CallDotnetCmds id, BridgeCommand Command)
        {
            // Keys the command by the enum member's name via ToString. For example,
            // CallDotnetCmds.TESTCALL would be stored under the string "TESTCALL".
            BridgeCmdMgr.AddCommand(id.ToString(), Command);
        }

        /// 
        /// Calls a method in Java.
        /// 
        public static string CallJava(BridgeCommands.CallJavaCmds CommandId, params string[] Arguments)
        {
            // The Java side is addressed by the enum member's name, and the params array reaches
            // BridgeCmdMgr unchanged. CallJava(id) with no extra arguments sends an empty array,
            // while CallJava(id, "a", "b") sends two elements. The returned string is whatever
            // BridgeCmdMgr.CallJava yields.
            return BridgeCmdMgr.CallJava(CommandId.ToString(), Arguments);
        }

        #region internal classes  

        /// 
        /// Create feature group command
        /// 
        public class CreateFeatureGroupCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Forwards the argument array unchanged and returns the handler's string. With no
                // handler assigned, the call throws NullReferenceException.
                return _createFtrGrpDel(Arguments);
            }
        }

        public class CreateMphTreeCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Sets the shared SWTEvents flag on BridgeCommands before the handler runs, so the
                // flag is already true while the tree is being created. Nothing in this file sets
                // it back to false.
                BridgeCommands.SWTEvents = true;

                return _createMphTreeDel(Arguments);
            }
        }

        public class AddMenuCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Ignores its arguments and calls no handler, so the caller always receives an
                // empty string.
                return string.Empty;
            }
        }

        public class UpdateToolCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Passes the arguments straight through, and the handler's string is returned to
                // the bridge unchanged.
                return _updateToolCmdDel(Arguments);
            }
        }

        public class CreateMenuCmdCroupCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the menu-group handler and returns its result.
                return _createMenuCmdCroupDel(Arguments);
            }
        }

        public class AddMenuCmdCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the menu-command handler. A missing handler throws here
                // rather than returning an empty string.
                return _addMenuCmdDel(Arguments);
            }
        }

        public class ChangeSelectionFilterCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the selection filter handler and returns its result
                // unchanged.
                return _changeSelectionFilterDel(Arguments);
            }
        }

        public class IsGeomPresentInHostCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Calls the handler stored through ShowGeometryInCad, so the answer to this
                // presence query is whatever that handler returns.
                return _showGeometryInCad(Arguments);
            }
        }

        public class SendGeomToHostCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Hands the arguments to the geometry transfer handler and returns its string.
                return _transferGeometryToCadDel(Arguments);
            }
        }

        public class SetRenderModeCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the render mode handler, which decides how they are
                // interpreted.
                return _setRenderModeDel(Arguments);
            }
        }

        public class RedrawActiveViewCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the redraw handler and returns its string unchanged.
                return _redrawActiveViewDel(Arguments);
            }
        }

        public class HighlightSelectedCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the highlight handler and returns its string unchanged.
                return _highlightSelectedDel(Arguments);
            }
        }

        /// 
        /// This class is responsible for creating the messages area
        /// in the model tree. This class will instantiate the
        /// messages object that is itself a node in the model tree.
        /// The messages node would have a direct access to the
        /// table created in Com via protogen.
        /// 
        public class CreateMessageAreaCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Whatever the handler builds, this command only relays its string result back to
                // the bridge.
                return _createMessageAreaDel(Arguments);
            }
        }

        public class CreateResultsAreaCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the results-area handler, which must already be set.
                return _createResultsAreaDel(Arguments);
            }
        }

        public class CreateTestRunnerAreaCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the test-runner-area handler, which must already be set.
                return _createTestRunnerAreaDel(Arguments);
            }
        }

        public class DialogButtonClickedCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the button click arguments to the handler and returns its string. There
                // is no null check.
                return _dialogButtonClickedDel(Arguments);
            }
        }

        public class PromptForStorageCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the storage prompt handler. The returned string is
                // handed back without inspection.
                return _promptForStorageDel(Arguments);
            }
        }

        public class SetupRennetorDocCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // The SetupRennetorDoc command id is routed to the SetupRennetorModelDoc handler.
                return _setupRennetorModelDocDel(Arguments);
            }
        }

        public class IsSettingspaneEnabledCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Returns the handler's answer unchanged. Nothing here converts it to a boolean.
                return _isSettingspaneEnabledDel(Arguments);
            }
        }

        /// 
        /// Select property page tab
        /// 
        public class SelectPropertyPageTabCmd : BridgeCommand
        {
            public string Execute(params string[] Arguments)
            {
                // Relays the tab selection arguments to the handler set through
                // SelectPropertyPageTabDel.
                return _selectPropertyPageTabDel(Arguments);
            }
        }


        /// 
        /// Return the information to be saved in the SW document.
        /// 
        public class GetExternalSaveDataCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {
                // The null check makes this handler optional: with nothing assigned, the command
                // returns an empty string rather than throwing.
                if (_getExternalSaveData != null)
                    return _getExternalSaveData(Arguments);

                return "";
            }
        }

        /// 
        /// PreferenceChanged Command
        /// 
        public class PreferenceChangedCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {
                // The same optional pattern: an unset handler turns a preference change into a
                // no-op that returns an empty string.
                if (_preferenceChangedDel != null)
                    return _preferenceChangedDel(Arguments);

                return "";
            }
        }

        /// 
        /// TestCall command
        /// 
        public class TestCallCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {
                // An unset test handler yields an empty string, so a test call succeeds even when
                // no host handler exists.
                if (_testCallDel != null)
                    return _testCallDel(Arguments);

                return "";
            }
        }

        /// 
        /// Progress change command
        /// 
        public class ProgressChangeCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {
                // Progress updates are forwarded only when a handler exists. Otherwise the empty
                // string is returned.
                if (_progressChangeDel != null)
                    return _progressChangeDel(Arguments);

                return "";
            }
        }

        /// 
        /// Results output command
        /// 
        public class ShowResultsCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {

                // Forwards result output when a handler is assigned, and otherwise returns an
                // empty string.
                if (_showResultDel != null)
                    return _showResultDel(Arguments);

                return "";
            }
        }

        /// 
        /// Messages output command
        /// 
        public class ShowMessagesCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {

                // Forwards message output when a handler is assigned, and otherwise returns an
                // empty string.
                if (_showMessageDel != null)
                    return _showMessageDel(Arguments);

                return "";
            }
        }

        public class ShowTestRunnerCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {

                // Forwards only when a test runner handler is assigned. Otherwise it returns an
                // empty string.
                if (_showTestRunnerDel != null)
                    return _showTestRunnerDel(Arguments);

                return "";
            }
        }

        /// 
        /// Create toolbars command
        /// 
        public class CreateToolbarsCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {

                // Forwards only when a toolbar handler is assigned. Otherwise it returns an empty
                // string.
                if (_createToolbarsDel != null)
                    return _createToolbarsDel(Arguments);

                return "";
            }
        }

        /// 
        /// Set toggle state command
        /// 
        public class SetToggleStateCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {

                // Forwards only when a toggle handler is assigned. Otherwise it returns an empty
                // string.
                if (_setToggleStateDel != null)
                    return _setToggleStateDel(Arguments);

                return "";
            }
        }

        /// 
        /// Change mouse listener command
        /// 
        public class ChangeMouseListenerCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {

                // Forwards only when a mouse listener handler is assigned. Otherwise it returns an
                // empty string.
                if (_changeMouseListenerDel != null)
                    return _changeMouseListenerDel(Arguments);

                return "";
            }
        }

        /// 
        /// Open library model
        /// 
        public class OpenLibraryModelCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {

                // Only the first argument gates the call: ["x"] reaches the handler, while [null]
                // returns an empty string. The array needs at least one element, because an empty
                // array makes the index throw IndexOutOfRangeException before any check.
                if (Arguments[0] != null)
                    return _openLibraryModelDel(Arguments);

                return "";
            }
        }

        /// 
        /// Save changes
        /// 
        public class SaveChangesCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {
                // Relays the arguments to the save handler and returns its string. There is no
                // null check, so the handler must be assigned.
                return _saveChangesDel(Arguments);
            }
        }

        /// 
        /// Get render canvas size
        /// 
        public class GetRenderCanvasSizeCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {
                // Returns the handler's string as is, so the caller must parse whatever size
                // format the handler produces.
                return _getRenderCanvasSizeDel(Arguments);
            }
        }

        /// 
        /// Get the resource string for a resource key
        /// 
        public class GetExternalResourceStringCmd : BridgeCommand
        {
            /// 
            /// Execute
            /// 
            public string Execute(params string[] Arguments)
            {
                // Relays the resource key arguments to the handler and returns the looked-up
                // string unchanged.
                return _getExternalResourceStringDel(Arguments);
            }
        }

        #endregion internal classes         
    }

    public class SwAddinImplementation : Addin
    {
        /// <summary>
        /// Passes a fixed identifier string to the Addin base constructor. The constructor
        /// registers nothing, so commands exist only after Activate.
        /// </summary>
        public SwAddinImplementation() : base("llsw")
        {
        }

        /// 
        /// Activates the app.
        /// 
        public override void Activate()
        {
            // Registration runs before base.Activate, so the command table is already populated by
            // the time the base activation code executes.
            SwAddinBridgeCommands.Initialize();

            base.Activate();
        }

        /// 
        /// DeActivates the app.
        /// 
        public override void DeActivate()
        {
            // Only the base deactivation runs here. Registered commands and assigned handlers stay
            // in their static fields.
            base.DeActivate();
        }
    }
}
