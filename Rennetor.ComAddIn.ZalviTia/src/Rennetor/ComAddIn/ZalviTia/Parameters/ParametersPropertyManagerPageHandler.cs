/*
 * Drives the parameter selection page. Show builds the page object once, fills both lists, raises
 * the static open flag and displays the page. While the flag is up, document selections and double
 * clicks refresh the upper list or add dimensions. Add and remove build a name list from the
 * page's lower list when the page is open, or from storage otherwise, then save it for the active
 * document and refill. OnClose saves the lower list on OK and clears the flag. AfterClose disposes
 * the controls and drops the page object, so the next Show builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia.Common;
using zalvitia.UIinitializer;

namespace Rennetor.ComAddIn.ZalviTia.Parameters
{
    /// <summary>
    /// Handles the parameter selection page: the upper list shows the parameters of the selected
    /// features and dimensions, the lower list is the document's transfer list. Add copies the
    /// selected rows down, Revert to Saved reloads the list stored in the document, OK keeps the
    /// transfer list for the document, Cancel drops the changes.
    /// </summary>
    public class ParametersPropertyManagerPageHandler : IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// Static, so every handler instance sees the same open state, and the flag reflects the
        /// last Show or close on any instance.
        /// </summary>
        private static bool _PMPageIsOpen;

        internal SwParameterHandler _SwParameterHandler;

        /// <summary>
        /// Typed as object because either of the two UI classes taken by the constructors is stored
        /// here.
        /// </summary>
        private readonly object _parameterUI;
        /// <summary>
        /// Created in Show and set to null in AfterClose; the fill methods dereference it, so they
        /// need it set.
        /// </summary>
        private ParametersPropertyManagerPage _parametersPMPage;

        public ParametersPropertyManagerPageHandler(SwParameterHandler swParameterHandler, ParameterUI parameterUI)
        {
            _SwParameterHandler = swParameterHandler;
            _parameterUI = parameterUI;
        }

        public ParametersPropertyManagerPageHandler(SwParameterHandler swParameterHandler, ParameterAndSelectionsInitializer parameterAndSelectionsUI)
        {
            _SwParameterHandler = swParameterHandler;
            _parameterUI = parameterAndSelectionsUI;
        }

        public ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        public static bool PMPageIsOpen()
        {
            return _PMPageIsOpen;
        }

        public void SetPmpPageIsOpen()
        {
            _PMPageIsOpen = true;
        }

        public void SetPmpPageIsClosed()
        {
            _PMPageIsOpen = false;
        }

        /// <summary>
        /// True when every dimension selected in the document is in its transfer list.
        /// </summary>
        public bool AllSelectedDimensionIsInTransferList
        {
            get { return _SwParameterHandler.ParameterListContainsSelectedDimensions(); }
        }

        /// <summary>
        /// Opens the page for the active document with both lists filled.
        /// </summary>
        public void Show(int options)
        {
            if (_parametersPMPage == null)
            {
                _parametersPMPage = new ParametersPropertyManagerPage(this);
            }
            // The controls are set up on every Show before filling, because FillList skips a list
            // whose control is null.
            _parametersPMPage.SetupDotNetControls();
            FillTransferList(_SwParameterHandler.RetrieveParameterInfoListForCurrentDoc());
            FillSelectedFeatureList();
            // The flag is raised before the page is displayed, so selection and double-click
            // handlers act from the moment it appears.
            SetPmpPageIsOpen();
            _parametersPMPage.Show(options);
        }

        /// <summary>
        /// Adds the dimensions selected in the document to the transfer list.
        /// </summary>
        public void AddSelectedDimensionsToTransferList()
        {
            // New names are appended and names already present are skipped; for example [D1, D2]
            // with D2 and D3 selected becomes [D1, D2, D3].
            var transferList = CurrentTransferListNames();
            foreach (ParameterData parameter in SelectedParameters())
            {
                if (!transferList.Contains(parameter.Name))
                {
                    transferList.Add(parameter.Name);
                }
            }
            CommitTransferList(transferList);
        }

        /// <summary>
        /// Removes the dimensions selected in the document from the transfer list.
        /// </summary>
        public void RemoveSelectedDimensionsFromTransferList()
        {
            var transferList = CurrentTransferListNames();
            foreach (ParameterData parameter in SelectedParameters())
            {
                // List.Remove drops only the first occurrence of a name and ignores names that are
                // not in the list.
                transferList.Remove(parameter.Name);
            }
            CommitTransferList(transferList);
        }

        /// <summary>
        /// A new selection in the document refreshes the upper list.
        /// </summary>
        public void OnNewSelectionInSWDoc()
        {
            // Selections made while the page is closed leave the list untouched.
            if (PMPageIsOpen())
            {
                FillSelectedFeatureList();
            }
        }

        /// <summary>
        /// A double click in the graphics area adds the selected dimensions to the transfer list.
        /// </summary>
        public void OnLeftMouseButtonDoubleClicked(int x, int y, int wParam)
        {
            // Adds only while the page is open and the handler reports the current selection as
            // valid.
            if (PMPageIsOpen() && _SwParameterHandler.IsSelectedDimensionsValid())
            {
                AddSelectedDimensionsToTransferList();
            }
        }

        private List<ParameterData> SelectedParameters()
        {
            var features = new List<IFeature>();
            var dimensions = new List<ParameterData>();
            // The call fills the ref lists from the selection. Directly selected dimensions take
            // precedence; with none, the returned parameters of the selected features are used.
            List<ParameterData> parameters = _SwParameterHandler.GenerateParameterInfoListFromSWSelections(ref features, ref dimensions, true);
            return dimensions.Count > 0 ? dimensions : parameters;
        }

        private List<string> CurrentTransferListNames()
        {
            // While the page is open, its lower list is the source, so rows that were added but
            // not yet saved count too.
            if (PMPageIsOpen() && _parametersPMPage != null && _parametersPMPage.TransferListParameterListsControl != null)
            {
                return _parametersPMPage.TransferListParameterListsControl.GetParameterNames();
            }
            return _SwParameterHandler.RetrieveParameterInfoListForCurrentDoc().Select(p => p.Name).ToList();
        }

        private void CommitTransferList(List<string> names)
        {
            // Saved before refilling, so the lower list is rebuilt from what the handler returns
            // for the document rather than from the names passed in.
            _SwParameterHandler.SaveParameterNameListForActiveDoc(names);
            if (PMPageIsOpen() && _parametersPMPage != null)
            {
                FillTransferList(_SwParameterHandler.RetrieveParameterInfoListForCurrentDoc());
            }
        }

        private void FillTransferList(List<ParameterData> parameters)
        {
            FillList(_parametersPMPage.TransferListParameterListsControl, parameters);
        }

        private void FillSelectedFeatureList()
        {
            FillList(_parametersPMPage.SelectedFeatureParameterListsControl, SelectedParameters());
        }

        private void FillList(zalvitia.UserControls.ParameterListControl list, List<ParameterData> parameters)
        {
            if (list == null)
            {
                return;
            }
            list.ClearDataList();
            foreach (ParameterData parameter in parameters)
            {
                // Numbers are shown rounded with their unit (the document's when they have none);
                // an expression is shown as it is.
                double number;
                // Parsing uses the invariant culture without thousands separators, so "10.5" goes
                // through CreateValueWithUnitString while "10,5" is shown as raw text plus unit.
                string value = double.TryParse(parameter.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number)
                    ? _SwParameterHandler.CreateValueWithUnitString(parameter.Value, parameter.Type, parameter.Unit)
                    : parameter.Value + parameter.Unit;
                list.AddDataRow(parameter.Name, value, parameter.ConstrainedState);
            }
            // Sorted once after all rows are added, so the display order does not follow the order
            // of the parameters.
            list.Sort();
        }

        #region IPropertyManagerPage2Handler9

        public void AfterActivation()
        {
        }

        public void AfterClose()
        {
            // Clears the flag again, because AfterClose can follow a close that did not go through
            // OnClose's path.
            SetPmpPageIsClosed();
            if (_parametersPMPage != null)
            {
                _parametersPMPage.DisposeControls();
                // Dropping the page object forces Show to build a new page, since the disposed
                // controls cannot be reused.
                _parametersPMPage = null;
            }
        }

        /// <summary>
        /// OK keeps the lower list as the document's transfer list; Cancel leaves the stored one.
        /// </summary>
        public void OnClose(int Reason)
        {
            if (Reason == (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay && _parametersPMPage != null
                && _parametersPMPage.TransferListParameterListsControl != null)
            {
                // Only OK saves. Cancel and other reasons leave storage as it is, apart from a
                // Revert to Saved, which has already been written.
                _SwParameterHandler.SaveParameterNameListForActiveDoc(_parametersPMPage.TransferListParameterListsControl.GetParameterNames());
            }
            SetPmpPageIsClosed();
        }

        public void OnButtonPress(int Id)
        {
            if (_parametersPMPage == null)
            {
                return;
            }
            if (Id == _parametersPMPage.GetAddButtonID())
            {
                // Add only copies rows from the upper list into the lower control; they reach
                // storage on OK or through a later commit.
                _parametersPMPage.SelectedFeatureParameterListsControl.AddSelectionToMateList();
            }
            else if (Id == _parametersPMPage.GetRevertButtonID())
            {
                List<string> stored = _SwParameterHandler.GetParameterListFromStorageStore();
                // Revert writes the stored list to the active document at once, so a later Cancel
                // does not undo it.
                _SwParameterHandler.SaveParameterNameListForActiveDoc(stored);
                FillTransferList(_SwParameterHandler.RetrieveParameterInfoListForCurrentDoc());
            }
        }

        public void OnCheckboxCheck(int Id, bool Checked)
        {
            if (_parametersPMPage != null && Id == _parametersPMPage.GetSaveParameterListCheckBoxID())
            {
                // The setting is written when the box is clicked, whether the page then closes
                // with OK or Cancel.
                Settings55.SettingsRW.SaveParameterListInSWFile = Checked;
            }
        }

        public bool OnHelp()
        {
            // Opens the help topic under this key through the documentation client.
            return Communication.Communication.DocClient.DocRemoteClient.ShowHelp("livelinksolidworks_parameters");
        }

        /// <summary>
        /// The remaining interface members do nothing. Tab clicks and submitted selections are
        /// accepted, keystrokes are reported as unhandled, and page navigation and preview return
        /// false.
        /// </summary>
        public bool OnPreviousPage() { return false; }
        public bool OnNextPage() { return false; }
        public bool OnPreview() { return false; }
        public void OnWhatsNew() { }
        public void OnUndo() { }
        public void OnRedo() { }
        public bool OnTabClicked(int Id) { return true; }
        public void OnGroupExpand(int Id, bool Expanded) { }
        public void OnGroupCheck(int Id, bool Checked) { }
        public void OnOptionCheck(int Id) { }
        public void OnTextboxChanged(int Id, string Text) { }
        public void OnNumberboxChanged(int Id, double Value) { }
        public void OnComboboxEditChanged(int Id, string Text) { }
        public void OnComboboxSelectionChanged(int Id, int Item) { }
        public void OnListboxSelectionChanged(int Id, int Item) { }
        public void OnSelectionboxFocusChanged(int Id) { }
        public void OnSelectionboxListChanged(int Id, int Count) { }
        public void OnSelectionboxCalloutCreated(int Id) { }
        public void OnSelectionboxCalloutDestroyed(int Id) { }
        public bool OnSubmitSelection(int Id, object Selection, int SelType, ref string ItemText) { return true; }
        public int OnActiveXControlCreated(int Id, bool Status) { return 0; }
        public void OnSliderPositionChanged(int Id, double Value) { }
        public void OnSliderTrackingCompleted(int Id, double Value) { }
        public bool OnKeystroke(int Wparam, int Message, int Lparam, int Id) { return false; }
        public void OnPopupMenuItem(int Id) { }
        public void OnPopupMenuItemUpdate(int Id, ref int retval) { }
        public void OnGainedFocus(int Id) { }
        public void OnLostFocus(int Id) { }
        public int OnWindowFromHandleControlCreated(int Id, bool Status) { return 0; }
        public void OnListboxRMBUp(int Id, int PosX, int PosY) { }
        public void OnNumberBoxTrackingCompleted(int Id, double Value) { }

        #endregion
    }
}
