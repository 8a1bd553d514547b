/*
 * Rebuilds the property manager page's selections list box so it shows only stored selections that
 * contain edges or certain curve features, or only those that contain vertices. Both methods read
 * the stored selections for the active document's title and resolve each saved persist reference
 * back to a live model object. A selection key is kept, once, as soon as any one of its entities
 * passes the filter. The row selected before the rebuild is remembered by its text and picked
 * again if it survives; otherwise the model selection is cleared and the first row, if any, is
 * picked. In an assembly a component body helper is built first for the fallback body lookup.
 */
namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    using SolidWorks.Interop.sldworks;
    using SolidWorks.Interop.swconst;

    using SolidWorksTools;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;


    using static CADSelectionHandler;


    public partial class SelectionsPropertyManagerPage : System.Windows.Forms.Form
    {
        /// <summary>
        /// Use to filter the entity types.
        /// </summary> 
        public void EdgeFilterSelections()
        {
            ModelDoc2 swModelDoc = (ModelDoc2)SwApp.ActiveDoc;
            var title = swModelDoc.GetTitle();

            string v_SelectedItem = string.Empty;
            // Called with the document title before RetrieveSelectionList reads the stored
            // selections for that same title further down.
            _SelectionHandler.GetSelectionTransferListForSelectionsGUI(swModelDoc.GetTitle());
            if (_SelectionsList_PM_Listbox.GetSelectedItemsCount() > 0)
            {
                // Only the first selected row is remembered.
                var firstSelectedItem = ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0];
                v_SelectedItem = _SelectionsList_PM_Listbox[firstSelectedItem];
            }

            // The remembered row text must be read before this call, because clearing the list box
            // also drops its selection.
            _SelectionsList_PM_Listbox.Clear();

            bool FoundSelection = false;
            // Tracks the keys already added, so a key that appears under several selection
            // handlers is listed only once.
            List<string> _SelectionsAlreadyInListbox = new List<string>();

            // Check if the open document is an assembly.
            ComponentBodyHandler _ComponentBodyHandler = null;
            // Only an assembly gets a component body handler; for a part or drawing it stays null,
            // which turns off the fallback body lookup below.
            if (swModelDoc.GetType() == ((int)swDocumentTypes_e.swDocASSEMBLY))
            {
                _ComponentBodyHandler = new ComponentBodyHandler(((AssemblyDoc)swModelDoc).GetComponents(false) as object[]);
            }

            foreach (SelectionsHandler iteratingSelectionsHandler in _SelectionHandler.RetrieveSelectionList(swModelDoc.GetTitle()))
            {
                foreach (string Key in iteratingSelectionsHandler._BodyIdSelectionList.Keys)
                {
                    if (!_SelectionsAlreadyInListbox.Contains(Key))
                    {
                        bool breakIteration = false;
                        foreach (BodyIDSelectionHandler bodyEntityKeys in iteratingSelectionsHandler._BodyIdSelectionList[Key])
                        {
                            // Each dictionary key is a persist reference of a body, and each of
                            // its values is a persist reference of an entity on that body.
                            foreach (Byte[] entityBinary in bodyEntityKeys.EntityIdSelectionDictionary.Keys)
                            {
                                foreach (Byte[] entityBinary2 in bodyEntityKeys.EntityIdSelectionDictionary[entityBinary])
                                {
                                    int status = -1;
                                    // Either lookup yields null when the reference no longer
                                    // resolves in this document; the status from the second call
                                    // overwrites the first.
                                    object anObject = swModelDoc.Extension.GetObjectByPersistReference3(entityBinary2, out status);
                                    object anObjectBody = swModelDoc.Extension.GetObjectByPersistReference3(entityBinary, out status);

                                    // A null body with a live entity means the stored body
                                    // reference does not resolve at assembly level, so the body is
                                    // looked up again inside the component's own document. This
                                    // branch runs only in an assembly: in any other document the
                                    // handler is null.
                                    if (anObjectBody == null &&
                                        _ComponentBodyHandler != null &&
                                        anObject is IEntity)
                                    {
                                        IBody2 originBodyFromEntity = EntityUtils.GetBodyFromIEntity(anObject as IEntity) as IBody2;
                                        IComponent2 swComponent = _ComponentBodyHandler.GetComponentFromBody(originBodyFromEntity);
                                        IModelDoc2 leafModelDoc2 = (IModelDoc2)swComponent.GetModelDoc2();
                                        _ComponentBodyHandler.GetCurrentLevelBodyFromOriginBody(leafModelDoc2.Extension.GetObjectByPersistReference3(entityBinary, out status) as IBody2, swComponent);
                                    }

                                    // A stale entity reference resolves to null and is simply
                                    // skipped, so the key may still qualify through a later
                                    // entity.
                                    if (anObject != null)
                                    {
                                        // Plain edges always pass. Body features pass only if
                                        // their type name is one of the six curve types listed
                                        // below.
                                        var entityType = EntityTypeHandler.GetEntityType(anObject);
                                        if (entityType == SelectionEntity.EDGE ||
                                            entityType == SelectionEntity.BODYFEATURE)
                                        {
                                            if(entityType == SelectionEntity.BODYFEATURE)
                                            {
                                                // For example, a feature whose type name is "Helix"
                                                // falls through and is added, while any name not in
                                                // the list skips just that entity.
                                                var typeName = ((IFeature)anObject).GetTypeName2();
                                                if (typeName != "ImportedCurve" &&
                                                    typeName != "Helix" &&
                                                    typeName != "3DSplineCurve" &&
                                                    typeName != "CurveInFile" &&
                                                    typeName != "CompositeCurve" &&
                                                    typeName != "RefCurve")
                                                {
                                                    // This continue only moves to the next entity
                                                    // reference of the same body; it does not drop the
                                                    // whole key.
                                                    continue;
                                                }
                                            }
                                            // The key goes into the tracking list and the list box
                                            // together, which keeps the two in step for the
                                            // duplicate check at the top of the key loop.
                                            _SelectionsAlreadyInListbox.Add(Key);
                                            _SelectionsList_PM_Listbox.AddItems(Key);
                                            // The selection is restored only if the previously
                                            // selected key passed the filter again; a key filtered
                                            // out leaves FoundSelection false.
                                            if (v_SelectedItem == Key)
                                                FoundSelection = true;
                                            // Setting this flag and breaking out of three nested
                                            // loops moves straight on to the next key once one
                                            // qualifying entity is found.
                                            breakIteration = true;
                                            break;
                                        }
                                    }
                                }
                                if (breakIteration == true) break;
                            }
                            if (breakIteration == true) break;
                        }
                    }
                }
            }

            if (FoundSelection)
            {
                // The loop index is a short because the list box indexer and SetSelectedItem take
                // short indices; because keys are deduplicated, at most one row matches.
                for (short i = 0; i < _SelectionsList_PM_Listbox.ItemCount; i++)
                {
                    if (_SelectionsList_PM_Listbox[i] == v_SelectedItem)
                    {
                        _SelectionsList_PM_Listbox.SetSelectedItem(i, true);
                    }
                }

            }
            else
            {
                ((IModelDoc2)SwApp.ActiveDoc).ClearSelection2(true);
                // With nothing kept, row 0 is picked and its entities are shown. If no selection
                // matched, the list is empty and nothing is picked.
                if (_SelectionsList_PM_Listbox.ItemCount != 0)
                {
                    _SelectionsList_PM_Listbox.SetSelectedItem(0, true);
                    v_SelectedItem = _SelectionsList_PM_Listbox[0];
                    // The single-element array mimics the index array that GetSelectedItems
                    // returns, so the entity list is filled for row 0.
                    PopulateEntityListBox(new short[] { 0 });
                }
            }
        }

        /// <summary>
        /// Use to filter the entity types.
        /// </summary> 
        public void VertexFilterSelections()
        {
            ModelDoc2 swModelDoc = (ModelDoc2)SwApp.ActiveDoc;
            var title = swModelDoc.GetTitle();
            string v_SelectedItem = string.Empty;
            // As in the edge filter, the stored list is prepared for this title before the
            // selected row is read and the list box is cleared.
            _SelectionHandler.GetSelectionTransferListForSelectionsGUI(swModelDoc.GetTitle());
            if (_SelectionsList_PM_Listbox.GetSelectedItemsCount() > 0)
            {
                // Only the first selected row is remembered.
                var firstSelectedItem = ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0];
                v_SelectedItem = _SelectionsList_PM_Listbox[firstSelectedItem];
            }

            _SelectionsList_PM_Listbox.Clear();

            bool FoundSelection = false;
            List<string> _SelectionsAlreadyInListbox = new List<string>();

            // Check if the open document is an assembly.
            ComponentBodyHandler _ComponentBodyHandler = null;
            // Same assembly-only setup as in the edge filter; outside an assembly the fallback
            // below never runs.
            if (swModelDoc.GetType() == ((int)swDocumentTypes_e.swDocASSEMBLY))
            {
                _ComponentBodyHandler = new ComponentBodyHandler(((AssemblyDoc)swModelDoc).GetComponents(false) as object[]);
            }


            foreach (SelectionsHandler iteratingSelectionsHandler in _SelectionHandler.RetrieveSelectionList(swModelDoc.GetTitle()))
            {
                foreach (string Key in iteratingSelectionsHandler._BodyIdSelectionList.Keys)
                {
                    if (!_SelectionsAlreadyInListbox.Contains(Key))
                    {
                        bool breakIteration = false;
                        foreach (BodyIDSelectionHandler bodyEntityKeys in iteratingSelectionsHandler._BodyIdSelectionList[Key])
                        {
                            foreach (Byte[] entityBinary in bodyEntityKeys.EntityIdSelectionDictionary.Keys)
                            {
                                foreach (Byte[] entityBinary2 in bodyEntityKeys.EntityIdSelectionDictionary[entityBinary])
                                {
                                    int status = -1;
                                    object anObject = swModelDoc.Extension.GetObjectByPersistReference3(entityBinary2, out status);
                                    object anObjectBody = swModelDoc.Extension.GetObjectByPersistReference3(entityBinary, out status);
                                    // Same fallback body lookup as in the edge filter, taken only
                                    // when the body reference is null in an assembly and the
                                    // entity is live.
                                    if (anObjectBody == null &&
                                        _ComponentBodyHandler != null &&
                                        anObject is IEntity)
                                    {
                                        IBody2 originBodyFromEntity = EntityUtils.GetBodyFromIEntity(anObject as IEntity) as IBody2;
                                        IComponent2 swComponent = _ComponentBodyHandler.GetComponentFromBody(originBodyFromEntity);
                                        IModelDoc2 leafModelDoc2 = (IModelDoc2)swComponent.GetModelDoc2();
                                        _ComponentBodyHandler.GetCurrentLevelBodyFromOriginBody(leafModelDoc2.Extension.GetObjectByPersistReference3(entityBinary, out status) as IBody2, swComponent);
                                    }
                                    // Unlike the edge filter, there is no feature-name check; only
                                    // entities that classify as a vertex qualify the key.
                                    if (anObject != null &&
                                        EntityTypeHandler.GetEntityType(anObject) == SelectionEntity.VERTEX)
                                    {
                                        // Once the first vertex is found, the key is listed, and
                                        // the flag plus the breaks below skip this key's remaining
                                        // bodies and entities.
                                        _SelectionsAlreadyInListbox.Add(Key);
                                        _SelectionsList_PM_Listbox.AddItems(Key);
                                        if (v_SelectedItem == Key)
                                            FoundSelection = true;
                                        breakIteration = true;
                                        break;
                                    }
                                }
                                if (breakIteration == true) break;
                            }
                            if (breakIteration == true) break;
                        }
                    }
                }
            }

            // The earlier row is re-picked only if its key still contains a vertex; otherwise the
            // else branch falls back to row 0.
            if (FoundSelection)
            {
                for (short i = 0; i < _SelectionsList_PM_Listbox.ItemCount; i++)
                {
                    if (_SelectionsList_PM_Listbox[i] == v_SelectedItem)
                    {
                        _SelectionsList_PM_Listbox.SetSelectedItem(i, true);
                    }
                }

            }
            else
            {
                ((IModelDoc2)SwApp.ActiveDoc).ClearSelection2(true);
                // With nothing kept, row 0 is picked and its entities are shown. If no vertex
                // selection was found, the list is empty and nothing is picked.
                if (_SelectionsList_PM_Listbox.ItemCount != 0)
                {
                    _SelectionsList_PM_Listbox.SetSelectedItem(0, true);
                    v_SelectedItem = _SelectionsList_PM_Listbox[0];
                    // Loads the entities of row 0 into the entity list, just as the edge filter
                    // does after its fallback.
                    PopulateEntityListBox(new short[] { 0 });
                }
            }
        }
    }
}
