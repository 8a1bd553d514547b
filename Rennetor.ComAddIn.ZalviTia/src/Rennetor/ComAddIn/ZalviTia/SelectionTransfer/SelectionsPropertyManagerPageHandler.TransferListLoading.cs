/*
 * Rebuilds the page's view of saved selections for the active document and returns the names the
 * page shows. Each load fetches a selection list by the document title, hands that list object to
 * `_SwSelectionsHandler`, asks it for display names, and refills `_SelectionNames` from them. The
 * storage and internal loads run the same calls. The transfer load uses the transfer variants and
 * rejects repeated names. The remaining members are empty page callbacks.
 */
using System.Collections.Generic;
using Rennetor.SelectionTransfer;
using static Rennetor.ComAddIn.ZalviTia.SelectionTransfer.CADSelectionHandler;
using Rennetor.ComAddIn.ZalviTia.Logging;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPageHandler : IPropertyManagerPage2Handler9
    {
        public List<string> LoadTransferListFromStorage()
        {
            _Selections = new List<SelectionsHandler>();
            // The list is looked up by the active document's title, so a document must be open.
            // With none, the cast yields null and `GetTitle` throws.
            _Selections = _SwSelectionsHandler.RetrieveSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
            // This is a reference assignment, so this page and `_SwSelectionsHandler` share one
            // list object.
            _SwSelectionsHandler._SelectionsData = _Selections;
            List<string> modelSelectionsList = _SwSelectionsHandler.GetSelectionListForSelectionsGUI(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
            // The name lookup is rebuilt on every load, so names from an earlier document or load
            // do not carry over.
            _SelectionNames = new Dictionary<string, int>();
            if (modelSelectionsList != null)
            {
                foreach (var selection in modelSelectionsList)
                {
                    // A name repeated in the list is kept once. The value 1 is only a placeholder;
                    // the dictionary serves as a name lookup.
                    if(!_SelectionNames.ContainsKey(selection))
                        _SelectionNames.Add(selection, 1);
                }

                return modelSelectionsList;
            }

            // With no names, the method returns null, not an empty list, and `_SelectionNames`
            // stays empty.
            return null;
        }

        /// <summary>
        /// Apart from the name, this runs the same calls as `LoadTransferListFromStorage`.
        /// </summary>
        public List<string> LoadTransferListFromInternal()
        {
            _Selections = new List<SelectionsHandler>();
            _Selections = _SwSelectionsHandler.RetrieveSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
            _SwSelectionsHandler._SelectionsData = _Selections;
            List<string> modelSelectionsList = _SwSelectionsHandler.GetSelectionListForSelectionsGUI(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
            _SelectionNames = new Dictionary<string, int>();
            if (modelSelectionsList != null)
            {
                foreach (var selection in modelSelectionsList)
                {
                    // A name repeated in the list is kept once here, so this load, like the
                    // storage load, accepts duplicates that the selection transfer load does not.
                    if(!_SelectionNames.ContainsKey(selection))
                        _SelectionNames.Add(selection, 1);
                }

                return modelSelectionsList;
            }

            return null;
        }
        
        /// <summary>
        /// Reads the transfer list through `RetrieveTransferSelectionList` and
        /// `GetSelectionTransferListForSelectionsGUI`, not the plain selection list.
        /// </summary>
        public List<string> LoadTransferListFromSelectionTransfer()
        {
            _Selections = new List<SelectionsHandler>();
            _Selections = _SwSelectionsHandler.RetrieveTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
            _SwSelectionsHandler._SelectionsData = _Selections;
            List<string> modelSelectionsList = _SwSelectionsHandler.GetSelectionTransferListForSelectionsGUI(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
            _SelectionNames = new Dictionary<string, int>();
            if (modelSelectionsList != null)
            {
                foreach (var selection in modelSelectionsList)
                {
                    // Unlike the other two loads, a repeated name here throws instead of being
                    // skipped.
                    _SelectionNames.Add(selection, 1);
                }

                // If a repeated name throws, `_SelectionNames` keeps the names added before it,
                // and nothing is returned.
                return modelSelectionsList;
            }

            return null;
        }

        /// <summary>
        /// Kept empty to satisfy `IPropertyManagerPage2Handler9`. Nothing runs after the page
        /// opens.
        /// </summary>
        public void AfterActivation()
        {
        }

        public void AfterClose()
        {
        }

        /// <summary>
        /// Returns 0 for every control, whatever `Id` or `Status` is passed.
        /// </summary>
        public int OnActiveXControlCreated(int Id, bool Status)
        {
            return 0;
        }
    }
}
