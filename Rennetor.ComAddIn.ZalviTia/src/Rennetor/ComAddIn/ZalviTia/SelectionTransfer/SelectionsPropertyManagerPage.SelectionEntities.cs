/*
 * Removes a named selection from the active document's stored selections and collects the entity
 * IDs stored under a selection name. Both methods look up stored data by the active document's
 * title, so they act on whichever document is active when they are called. Removal takes the
 * chosen item from the page's listbox, and retrieval merges matching entries from every stored
 * selections handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rennetor.LiveLink.Core;
using SolidWorks.Interop.sldworks;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPage : Form
    {
        public void RemoveSelectionEntities()
        {
            int nrOfSelectedItems = _SelectionsList_PM_Listbox.GetSelectedItemsCount();
            // Only the first selected index is used, and -1 is treated as no selection.
            short selectedItemNr = ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0];
            if (selectedItemNr != -1)
            {
                String selectionName = _SelectionsList_PM_Listbox[selectedItemNr];
                String fileName = ((IModelDoc2)SwApp.ActiveDoc).GetTitle();
                // Stored data is removed only when exactly one item is selected, but
                // UpdateSelection still runs for any count.
                if (nrOfSelectedItems == 1) _SelectionHandler.RemoveSelectionsFromSelectionList(fileName, selectionName);
                UpdateSelection(selectionName, selectedItemNr, nrOfSelectedItems);
            }
        }

        public Dictionary<byte[], List<byte[]>> RetrieveSelectionEntities(string selectionName)
        {
            // Keys are compared with ByteArrayComparer instead of the default array reference
            // comparison.
            Dictionary<byte[], List<byte[]>> selectionDictionary = new Dictionary<byte[], List<byte[]>>(new ByteArrayComparer());
            SwSelectionTransferHandler selectionHandler = _SelectionHandler;
            List<CADSelectionHandler.SelectionsHandler> selectionList = selectionHandler.RetrieveSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle());

            foreach (CADSelectionHandler.SelectionsHandler selectionsHandler in selectionList)
            {
                if (selectionsHandler.BodyIdSelectionList.ContainsKey(selectionName))
                {
                    List<CADSelectionHandler.BodyIDSelectionHandler> handlerList = selectionsHandler.BodyIdSelectionList[selectionName];
                    foreach (CADSelectionHandler.BodyIDSelectionHandler bodyIdSelectionHandler in handlerList)
                    {
                        Dictionary<byte[], List<byte[]>>.KeyCollection Keys = bodyIdSelectionHandler.EntityIdSelectionDictionary.Keys;
                        foreach (byte[] id in Keys)
                        {
                            // The first handler holding an ID wins, and later duplicates are
                            // skipped, not merged. The stored list object itself is added, not a
                            // copy.
                            if (!selectionDictionary.ContainsKey(id))
                                selectionDictionary.Add(id, bodyIdSelectionHandler.EntityIdSelectionDictionary[id]);
                        }
                    }
                }
            }
            return selectionDictionary;
        }
    }
}
