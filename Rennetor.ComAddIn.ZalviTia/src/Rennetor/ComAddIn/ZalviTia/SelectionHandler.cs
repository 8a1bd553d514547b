/*
 * Keeps the SolidWorks selection of one model document in step with highlight state held on the CS
 * side, in both directions. Highlight requests arrive through HighlightSelected as part ids for
 * one mark type and dimension. They are cached in _highlightedEntities and pushed to SolidWorks as
 * selections carrying mark numbers, either one change at a time or by rebuilding the whole
 * selection from the cache. Selections made in SolidWorks come back through SelectEventHandler,
 * are turned into ids through SelectionEntityMap and passed to CsCommands.SwSetSelection, whose
 * answer decides whether the cached marks are reapplied. Shared flags such as
 * skipNextSelectionEvent, _highlightingResetBySW and _lastHighlightedDimension link the two
 * directions, so each path depends on state the other one left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using Rennetor.ComAddIn.AddIn;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksTools;
using Address = System.Collections.Generic.Dictionary<int, int>;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// This class is used to implement the entity selection handling.
    /// </summary>
    internal partial class SelectionHandler : Base
    {
        /// <summary>
        /// SolidWorks filter types indexed by dimension 0 to 3, in the order vertices, edges,
        /// faces, solid bodies; ChangeSelectionFilter indexes this array directly with its
        /// argument.
        /// </summary>
        private readonly int[] swSelectionTypes = { (int)swSelectType_e.swSelVERTICES, (int)swSelectType_e.swSelEDGES, (int)swSelectType_e.swSelFACES, (int)swSelectType_e.swSelSOLIDBODIES };

        /// <summary>
        /// Selection Manager associated with the model.
        /// </summary>
        private ISelectionMgr _iselMgr;
        /// <summary>
        /// Selection Data required for adding selections.
        /// </summary>
        private SelectData _iselData;

        /// <summary>
        /// Created empty in the constructor and cleared and set to null in Dispose, together with
        /// the reversed map below.
        /// </summary>
        private Dictionary<Tuple<int, int>, object> _geometryMapping;
        private Dictionary<object, Tuple<int, int>> _reversedGeometryMapping;
        private IModelDoc2 _rennetorModelDoc;
        private bool skipNextSelectionEvent;
        private bool _invertSelectionSelected;
        private bool _selectOtherSelected;
        /// <summary>
        /// One row per dimension, where entry j holds the CS virtual index of SW real index j; a
        /// null map, null row or empty row means indices pass through unchanged.
        /// </summary>
        private int[][] _realToVirtualMap;
        /// <summary>
        /// Cache of highlighted part ids for each mark type, with one set per dimension 0 to 3; ids
        /// are real SW-side indices after VirtualToRealMapConvert, zero-based.
        /// </summary>
        private Dictionary<AddIn.MgdMarkType, HashSet<int>[]> _highlightedEntities;
        /// <summary>
        /// Set by every SelectEventHandler call that gets past its first two early returns, and
        /// consumed by the next HighlightSelected, which then rebuilds from the cache instead of
        /// applying a single change.
        /// </summary>
        private bool _highlightingResetBySW;
        /// <summary>
        /// Dimension of the last highlight request; ApplyCachedHighlighting and SelectEventHandler
        /// restore only this dimension's cached marks.
        /// </summary>
        private int _lastHighlightedDimension;
        private bool _SelectionEventsAttached;
        /// <summary>
        /// While true, SelectEventHandler returns 1 at once and passes no SW selection to CS.
        /// </summary>
        public bool _PMPActive = false;

        private HashSet<IBody2> _curveBodies;
        private HashSet<IVertex> _curveVertices;
        private SelectionEntityMap _selectionEntityMap;

        /// <summary>
        /// Get handle to the SolidWorks application.
        /// </summary>
        private ISldWorks SwApp 
        {
            // Reads the application handle from SwAddin each time instead of keeping a copy.
            get { return SwAddin.SwApp; }
        }

        #region Constructors & destructors

        /// <summary>
        /// Takes the model whose selection manager is driven and the map that translates between SW
        /// objects and (dimension, id + 1) keys; the SelectData created here is reused for every
        /// Select call in this class.
        /// </summary>
        public SelectionHandler(IModelDoc2 rennetorModelDoc, SelectionEntityMap selectionEntityMap)
            : base()
        {
            _rennetorModelDoc = rennetorModelDoc;
            _selectionEntityMap = selectionEntityMap;

            _geometryMapping = new Dictionary<Tuple<int, int>, object>();
            _reversedGeometryMapping = new Dictionary<object, Tuple<int, int>>();

            _iselMgr = (ISelectionMgr)_rennetorModelDoc.SelectionManager;
            _iselData = _iselMgr.CreateSelectData();
            _iselMgr[2] = 209;
            _iselMgr[3] = 128;
            _iselMgr[4] = 102;
            _iselMgr[5] = 103;
            _iselMgr[6] = 114;
            _iselMgr[7] = 209;

            // Both flags start cleared, so the first processed SW selection is neither skipped nor
            // preceded by a CS clear.
            skipNextSelectionEvent = false;
            _invertSelectionSelected = false;

            // Filling every enum value with four sets means lookups by any mark type and any
            // dimension from 0 to 3 never miss a key later on.
            _highlightedEntities = new Dictionary<AddIn.MgdMarkType, HashSet<int>[]>();
            foreach (AddIn.MgdMarkType markType in Enum.GetValues(typeof(AddIn.MgdMarkType)))
            {
                _highlightedEntities.Add(markType, new HashSet<int>[4] { new HashSet<int>(), new HashSet<int>(), new HashSet<int>(), new HashSet<int>() });
            }
        }

        #endregion

        #region Invert Selection

        /// <summary>
        /// Only raises a flag; the next SelectEventHandler call that reaches CS clears the CS
        /// selection before sending the SW selection, and then lowers the flag.
        /// </summary>
        internal void InvertSelection()
        {
            _invertSelectionSelected = true;
        }

        #endregion

        #region ClearSelection

        internal void ClearSelection()
        {
            // Forwards straight to CS; the SW selection and the highlight cache are left untouched
            // here.
            AddIn.CsCommands.ClearSelection();
        }

        /// <summary>
        /// Makes SelectEventHandler return 1 without processing until ClearSelectionEventHandler
        /// lowers the flag again.
        /// </summary>
        internal void SelectOtherCalled()
        {
            _selectOtherSelected = true;
        }

        #endregion

        #region Highlight

        /// <summary>
        /// Entry point for CS highlight changes: flag true adds partIds under the given mark type,
        /// false removes them, changedDomain picks the dimension and clearAll wipes everything.
        /// </summary>
        internal void HighlightSelected(int enumInt, int[] partIds, bool flag, int changedDomain, bool clearAll)
        {
            try
            {
                // The cast does not check its range; a value outside MgdMarkType only fails later
                // at the dictionary lookup, with KeyNotFoundException, and not on the clearAll
                // path.
                AddIn.MgdMarkType type = (AddIn.MgdMarkType)enumInt;

                // clear all highlightings
                if (clearAll)
                {
                    // The cache is emptied before the SW selection, so no cached mark survives to
                    // be reapplied by a later rebuild.
                    ClearHighlightingCache();
                    ClearHighlighting();
                    return;
                }

                // Converted before caching, so every id stored in _highlightedEntities is a real
                // SW-side index.
                partIds = VirtualToRealMapConvert(partIds, changedDomain);
                _lastHighlightedDimension = changedDomain;

                //check if there was a selection with SW and SW cleared highlighting afterwards
                if (_highlightingResetBySW)
                {
                    //restore highlighting
                    _highlightingResetBySW = false;
                    // After SW reset the selection, the cache is first updated for this request
                    // alone, without touching SW, and then the whole dimension is rebuilt below.
                    foreach (int partId in partIds)
                    {
                        if (flag)
                        {
                            _highlightedEntities[type][changedDomain].Add(partId);
                        }
                        else
                        {
                            _highlightedEntities[type][changedDomain].Remove(partId);
                        }
                    }
                    //SW changes projection destination marks to initial marked
                    _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].UnionWith(_highlightedEntities[AddIn.MgdMarkType.projection_dest_mark][changedDomain]);
                    // Projection destinations were folded into initial marks just above, so they
                    // are emptied here; freezepoints and initial marks are the only cached types
                    // not cleared on this path.
                    _highlightedEntities[AddIn.MgdMarkType.projection_dest_mark][changedDomain].Clear();

                    //SW clears all other types of highlighting
                    _highlightedEntities[AddIn.MgdMarkType.pair_mark][changedDomain].Clear();
                    _highlightedEntities[AddIn.MgdMarkType.union_mark][changedDomain].Clear();
                    _highlightedEntities[AddIn.MgdMarkType.pair_and_freeze_mark][changedDomain].Clear();
                    _highlightedEntities[AddIn.MgdMarkType.projection_source_mark][changedDomain].Clear();

                    // Passing true restores only initial marks and returns before the loop over
                    // the other types, matching the cache state just produced.
                    ApplyCachedHighlighting(true);//resets highlighting with newly added entities only
                    return;
                }

                // Normal path: apply only the difference for these ids, without clearing the SW
                // selection.
                ApplyRennetorHighlightChanges(type, partIds, flag, changedDomain);
            } catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Empties every set of every mark type but keeps the dictionary and arrays, so later
        /// indexing still finds its keys.
        /// </summary>
        private void ClearHighlightingCache()
        {
            foreach (HashSet<int>[] entities in _highlightedEntities.Values)
            {
                foreach (HashSet<int> intSet in entities)
                {
                    intSet.Clear();
                }
            }
        }

        private void ClearHighlighting()
        {
            // Clearing the SW selection is bracketed by the detach and attach calls, as in the
            // other methods here that change the SW selection.
            DetachSelectionEvents();
            _rennetorModelDoc.ClearSelection2(true);
            AttachSelectionEvents();
        }

        
        //converts an index, that is virtual in CS to a real index in SW
        private int[] VirtualToRealMapConvert(int[] virtualIndices, int dim)
        {
            //no map existing? -> return same indices
            if (_realToVirtualMap == null || _realToVirtualMap[dim] == null || _realToVirtualMap[dim].Length == 0)
                return virtualIndices;

            //convert
            List<int> realIndices = new List<int>(_realToVirtualMap[dim].Length);
            // Maps each virtual index back by a full scan of this dimension's row, so the cost
            // grows with the number of inputs times the row length.
            foreach (int virtualIndice in virtualIndices)
            {
                for (int j = 0; j < _realToVirtualMap[dim].Length; j++)
                {
                    // Every real index whose entry equals the virtual one is added, so one virtual
                    // index can expand to several real ones, and one with no entry adds nothing.
                    // Example: row [5, 3, 5] with input [5] gives [0, 2].
                    if (virtualIndice == _realToVirtualMap[dim][j])
                        realIndices.Add(j);
                }
            }

            return realIndices.ToArray();
        }

        /// <summary>
        /// Rebuilds the SW selection from the cache for _lastHighlightedDimension only: initial
        /// marks are added in one batch, and unless newSelection is set, every other type except
        /// freezepoint is selected and marked one at a time.
        /// </summary>
        private void ApplyCachedHighlighting(bool newSelection = false)
        {
            try
            {
                DetachSelectionEvents();
                // Starting from an empty SW selection means the result reflects the cache alone,
                // whatever SW held before.
                _rennetorModelDoc.ClearSelection2(true);

                List<DispatchWrapper> toAdd = new List<DispatchWrapper>();
                //towards selection data object must always be same
                //towards the updated GetSelectedObjectCount2
                List<Object> swObjects = new List<object>();

                //add only newly selected items
                int markType = GetMarkFromType(AddIn.MgdMarkType.initial_mark);
                // Initial marks need no per-item SetSelectedObjectMark call; the batch below adds
                // them with the selection's default mark, noted as 1.
                foreach (int entity in _highlightedEntities[AddIn.MgdMarkType.initial_mark][_lastHighlightedDimension])
                {
                    // ReverseExtractEntityMapping adds 1 to the id before the lookup, matching the
                    // key scheme of SelectionEntityMap.
                    swObjects.Add(ReverseExtractEntityMapping(_lastHighlightedDimension, entity));
                    toAdd.Add(new DispatchWrapper(swObjects[swObjects.Count-1]));
                }
                _iselMgr.AddSelectionListObjects(toAdd.ToArray(), _iselData); //Select in SW => Mark 1

                // Returning here still runs the finally block, so events are reattached on this
                // path too.
                if (newSelection) //exclude above
                    return;

                //add all remaining items
                object selData;
                IEntity entityFound;
                IBody2 bodyFound;

                foreach (AddIn.MgdMarkType markTypeEnum in Enum.GetValues(typeof(AddIn.MgdMarkType)))
                {
                    switch (markTypeEnum)
                    {
                        case AddIn.MgdMarkType.initial_mark:
                            /* already covered above in "newSelection"*/
                            break;
                        // Freezepoints are never shown in SW on their own;
                        // ApplyRennetorHighlightChanges only shows them as the mark given to
                        // projection destinations.
                        case AddIn.MgdMarkType.freezepoint:
                            break;
                        default:
                            markType = GetMarkFromType(markTypeEnum);
                            // Cached ids are zero-based while SelectionEntityMap keys use id + 1,
                            // so part id 0 is looked up as (dimension, 1).
                            foreach (int entity in _highlightedEntities[markTypeEnum][_lastHighlightedDimension])
                            {
                                selData = _selectionEntityMap.GetObject(new Tuple<int, int>(_lastHighlightedDimension, entity + 1));
                                entityFound = selData as IEntity;
                                if (entityFound != null)
                                {
                                    // Deselecting first makes the following Select append the item
                                    // as the last selected object, which is the index
                                    // SetSelectedObjectMark then targets through
                                    // GetSelectedObjectCount2(-1).
                                    entityFound.DeSelect();
                                    entityFound.Select4(true, _iselData); //Select in SW => Mark 1
                                }
                                else
                                { //body
                                    // Anything that is not an IEntity is handled as an IBody2.
                                    bodyFound = selData as IBody2;
                                    bodyFound.DeSelect();
                                    bodyFound.Select2(true, _iselData); //Select in SW => Mark 1
                                }
                                //Set Mark
                                _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), markType, 1);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is written to the trace and then rethrown; the finally block still
                // reattaches events.
                Trace.WriteLine(e);
                throw e;
            }
            finally
            {
                AttachSelectionEvents();
            }
        }

        /// <summary>
        /// Mark numbers set on SW selections: initial 1, projection destination 2, pair 3, union 4,
        /// pair and freeze 5, freezepoint 6, projection source 7; any other value falls back to 1.
        /// </summary>
        private int GetMarkFromType(AddIn.MgdMarkType type)
        {
            switch (type)
            {
                case AddIn.MgdMarkType.initial_mark:
                    return 1;
                case AddIn.MgdMarkType.projection_dest_mark:
                    return 2;
                case AddIn.MgdMarkType.pair_mark:
                    return 3;
                case AddIn.MgdMarkType.union_mark:
                    return 4;
                case AddIn.MgdMarkType.pair_and_freeze_mark:
                    return 5;
                case AddIn.MgdMarkType.freezepoint:
                    return 6;
                case AddIn.MgdMarkType.projection_source_mark:
                    return 7;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Applies one change set to SW incrementally: each id is added to or removed from the
        /// cache, and SW is touched only when the cache actually changed, so duplicates and ids
        /// that are absent do nothing.
        /// </summary>
        private void ApplyRennetorHighlightChanges(AddIn.MgdMarkType type, int[] partIds, bool flag, int changedDomain)
        {
            try
            {
                DetachSelectionEvents();

                // Computed once, but projection destinations may still receive the freezepoint
                // mark instead, as decided below.
                int markType = GetMarkFromType(type);

                //add new selection
                foreach (int partId in partIds)
                {
                    // HashSet.Add returns false for an id already cached, which skips the SW work;
                    // freezepoints are cached but never selected in SW here.
                    if (flag)
                    {
                        //freezepoints are not applied to SW
                        if (_highlightedEntities[type][changedDomain].Add(partId) && type != AddIn.MgdMarkType.freezepoint)
                        {
                            //apply to SW
                            var selData = _selectionEntityMap.GetObject(new Tuple<int, int>(changedDomain, (partId + 1)));
                            // The map key is (dimension, id + 1), the same scheme used by
                            // ApplyCachedHighlighting.
                            var entity = selData as IEntity;
                            if (entity != null)
                            {
                                // A projection destination is always deselected first, and pair,
                                // union or pair-and-freeze only when the item already carries an
                                // initial mark, so the new Select replaces the item's single mark
                                // instead of adding a second one.
                                if (type == AddIn.MgdMarkType.projection_dest_mark || 
                                    (type == AddIn.MgdMarkType.pair_mark && _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId) ||
                                    (type == AddIn.MgdMarkType.union_mark && _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId) ||
                                    type == AddIn.MgdMarkType.pair_and_freeze_mark && _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId))))
                                {
                                    //if already selected before, deselect before selecting to avoid a second mark type
                                    entity.DeSelect();
                                }
                                // Select4 with true appends, so the item becomes the last selected
                                // object and GetSelectedObjectCount2(-1) below returns its 1-based
                                // index.
                                entity.Select4(true, _iselData); //Select in SW => Mark 1
                            }
                            else
                            { //body
                                // Same rules as the entity branch, using the body's own DeSelect
                                // and Select2.
                                IBody2 body = selData as IBody2;
                                if (type == AddIn.MgdMarkType.projection_dest_mark ||
                                    (type == AddIn.MgdMarkType.pair_mark && _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId) ||
                                    (type == AddIn.MgdMarkType.union_mark && _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId) ||
                                    type == AddIn.MgdMarkType.pair_and_freeze_mark && _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId))))
                                {
                                    //if already selected before, deselect before selecting to avoid a second mark type
                                    body.DeSelect();
                                }
                                body.Select2(true, _iselData); //Select in SW => Mark 1
                            }

                            //Set Mark
                            if ((type == AddIn.MgdMarkType.projection_dest_mark &&
                                _highlightedEntities[AddIn.MgdMarkType.freezepoint][changedDomain].Contains(partId))
                                ||
                                (type == AddIn.MgdMarkType.projection_dest_mark &&
                                (_highlightedEntities[AddIn.MgdMarkType.pair_mark][changedDomain].Count > 0 ||
                                _highlightedEntities[AddIn.MgdMarkType.union_mark][changedDomain].Count > 0 ||
                                _highlightedEntities[AddIn.MgdMarkType.pair_and_freeze_mark][changedDomain].Count > 0)))
                            {
                                // A projection destination gets mark 6 when its id is a cached
                                // freezepoint or when any pair, union or pair-and-freeze mark
                                // exists in this dimension. Example: adding id 4 as projection
                                // destination while pair_mark holds {7} sets mark 6 on item 4.
                                _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.freezepoint), 1);
                            }
                            else
                            {
                                _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), markType, 1);
                            }
                        }
                    }
                    else if (_highlightedEntities[type][changedDomain].Remove(partId))
                    {
                        //remove selection
                        var selData = _selectionEntityMap.GetObject(new Tuple<int, int>(changedDomain, (partId + 1)));                        
                        // Removal path, reached only when Remove found the id: the SW item is
                        // deselected and, when another cached mark still applies, selected again
                        // with that mark.
                        var entity = selData as IEntity;
                        if (entity != null)
                        {
                            entity.DeSelect();
                            // Reselect when a non-freezepoint projection destination still has an
                            // initial, pair, union or pair-and-freeze mark, or when a pair, union
                            // or pair-and-freeze removal leaves an initial mark. Example: id 4 in
                            // initial and pair; removing pair deselects it, selects it again and
                            // sets mark 1.
                            if ((type == AddIn.MgdMarkType.projection_dest_mark && //deselction of singular standard mark, another still present
                                !_highlightedEntities[AddIn.MgdMarkType.freezepoint][changedDomain].Contains(partId) &&
                                (_highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId)||
                                _highlightedEntities[AddIn.MgdMarkType.pair_mark][changedDomain].Contains(partId) ||
                                _highlightedEntities[AddIn.MgdMarkType.union_mark][changedDomain].Contains(partId) ||
                                _highlightedEntities[AddIn.MgdMarkType.pair_and_freeze_mark][changedDomain].Contains(partId)) )
                               ||
                               (type == AddIn.MgdMarkType.pair_mark && 
                                _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId)) ||
                                (type == AddIn.MgdMarkType.union_mark &&
                                _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId)) ||
                                (type == AddIn.MgdMarkType.pair_and_freeze_mark && 
                                _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId))
                                )
                            {
                                //re-select a different other type
                                entity.Select4(true, _iselData); //Select in SW => Mark 1
                                //set mark properly
                                if (_highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId))
                                    _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.initial_mark), 1);
                                else if (_highlightedEntities[AddIn.MgdMarkType.pair_mark][changedDomain].Contains(partId))
                                    _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.pair_mark), 1);
                                else if (_highlightedEntities[AddIn.MgdMarkType.union_mark][changedDomain].Contains(partId))
                                    _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.union_mark), 1);
                                else if (_highlightedEntities[AddIn.MgdMarkType.pair_and_freeze_mark][changedDomain].Contains(partId))
                                    _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.pair_and_freeze_mark), 1);

                            }
                        }
                        else
                        { //body
                            // Mirrors the entity branch for bodies, with the same conditions and
                            // the same mark priority: initial, then pair, union, pair and freeze.
                            IBody2 body = selData as IBody2;
                            body.DeSelect();
                            if ((type == AddIn.MgdMarkType.projection_dest_mark && //deselction of singular standard mark, another still present
                                  !_highlightedEntities[AddIn.MgdMarkType.freezepoint][changedDomain].Contains(partId) &&
                                  (_highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId) ||
                                  _highlightedEntities[AddIn.MgdMarkType.pair_mark][changedDomain].Contains(partId) ||
                                  _highlightedEntities[AddIn.MgdMarkType.union_mark][changedDomain].Contains(partId) ||
                                  _highlightedEntities[AddIn.MgdMarkType.pair_and_freeze_mark][changedDomain].Contains(partId)))
                                ||
                                  (type == AddIn.MgdMarkType.pair_mark &&
                                  _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId)) ||
                                   (type == AddIn.MgdMarkType.union_mark &&
                                  _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId)) ||
                                   (type == AddIn.MgdMarkType.pair_and_freeze_mark &&
                                  _highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId))
                                  )
                            {
                                //re-select a different other type
                                body.Select2(true, _iselData); //Select in SW => Mark 1
                                //set mark properly
                                if (_highlightedEntities[AddIn.MgdMarkType.initial_mark][changedDomain].Contains(partId))
                                    _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.initial_mark), 1);
                                else if (_highlightedEntities[AddIn.MgdMarkType.pair_mark][changedDomain].Contains(partId))
                                    _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.pair_mark), 1);
                                else if (_highlightedEntities[AddIn.MgdMarkType.union_mark][changedDomain].Contains(partId))
                                    _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.union_mark), 1);
                                else if (_highlightedEntities[AddIn.MgdMarkType.pair_and_freeze_mark][changedDomain].Contains(partId))
                                    _iselMgr.SetSelectedObjectMark(_iselMgr.GetSelectedObjectCount2(-1), GetMarkFromType(AddIn.MgdMarkType.pair_and_freeze_mark), 1);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                throw e;
            }
            finally
            {
                // Runs after a success or a failure, so a throw in the middle never leaves SW
                // selection events detached.
                AttachSelectionEvents(); 
            }
        }

        /// <summary>
        /// Keeps the given array itself, so later changes made to it by the caller are seen by
        /// VirtualToRealMapConvert; null switches the conversion off.
        /// </summary>
        internal void SetVirtualMap(int[][] realToVirtualMatrix)
        {
            _realToVirtualMap = realToVirtualMatrix;
        }

        #endregion

        #region Selection Events

        public void ChangeSelectionFilter(int selectionDimension)
        {
            // A selectionDimension outside 0 to 3 throws IndexOutOfRangeException before any
            // filter is changed.
            int selectionType = swSelectionTypes[selectionDimension];

            // All four filters are switched off and then only the requested one is switched on, so
            // exactly one of these four types stays selectable.
            foreach (int selType in swSelectionTypes)
                SwApp.SetSelectionFilter(selType, false);
            SwApp.SetSelectionFilter(selectionType, true);
        }

        /// <summary>
        /// This function is executed before the select event.
        /// </summary>
        /// <param name="type">Type of the selection event.</param>
        private int PreSelectionEventHandler(int type)
        {
            // Any pre-selection notification cancels a pending skip that a "deselect" answer in
            // SelectEventHandler had set.
            skipNextSelectionEvent = false;
            return 0;
        }

        /// <summary>
        /// This function is executed after the select event.
        /// </summary>
        private int PostSelectionEventHandler()
        {
            skipNextSelectionEvent = false;
            return 0;
        }

        private int ClearSelectionEventHandler()
        {
            // ClearSelection is called from Inspect, Add/Create Pair, Select/Deselect All, Create Partner, Set Freeze By Length
            // ClearSelection is not called when deleting a single freezepoint
            _selectOtherSelected = false;

            return 0;
        }

        /// <summary>
        /// This function is executed for the select event.
        /// </summary>
        private int SelectEventHandler()
        {
            // Returns 1 without reading the selection while the flag is set.
            if (_PMPActive) return 1;

            // currently SelectOtherEventHandler is executed for 2+ selection
            if (_selectOtherSelected) return 1;

            // Selection indices are 1-based, so this count is also the index of the last selected
            // object.
            int selectedCount = _iselMgr.GetSelectedObjectCount2(-1);
            HashSet<int> selectedSolids = new HashSet<int>();
            HashSet<int> selectedFaces = new HashSet<int>();
            HashSet<int> selectedEdges = new HashSet<int>();
            HashSet<int> selectedVertices = new HashSet<int>();

            // check if this selection event was triggered by SolidWorks 
            // (and not by CS, because then this function is also called)
            // if yes => marked freezepoints are reset by SW
            _highlightingResetBySW = true;

            /*
             * only handle selection when selection is from number 0-2, handle again when number is 3
             * e.g. model was hidden and selection mark 1/3 was removed by Solidworks => skip to avoid false selection and bug
             */
            if (_iselMgr.GetSelectedObjectCount2(0)
              + _iselMgr.GetSelectedObjectCount2(1)
              + _iselMgr.GetSelectedObjectCount2(2) < selectedCount)
            {
                return 0;
            }

            // cleared selection from Solidworks (by Ctrl+Click) (selecting not lead to this event)
            if (selectedCount == 0 && _highlightedEntities[AddIn.MgdMarkType.initial_mark][_lastHighlightedDimension].Count > 1)
            {
                ApplyCachedHighlighting();
                return 1;
            }
            
            // Set after a "deselect" answer; the following event only reapplies the cache and is
            // not sent to CS.
            if (skipNextSelectionEvent)
            {
                skipNextSelectionEvent = false;
                
                //callback to reapply marks of initial, pair, union in case they already got violated
                ApplyCachedHighlighting();

                return 0;
            }

            Tuple<int, int> id = null;
            int objectType = 0;
            // Walks every selected object by its 1-based index; objects unknown to
            // SelectionEntityMap come back as null and are skipped.
            for (int selNumber = 1; selNumber <= selectedCount; selNumber++)
            {
                objectType = _iselMgr.GetSelectedObjectType3(selNumber, -1);
                id = ExtractEntityMapping(selNumber);//movde to new method to improve performance
                if (id != null)
                {
                    switch (objectType)
                    {
                        case (int)swSelectType_e.swSelVERTICES:
                            // Item2 is the map key as stored, id + 1, and is sent to CS without
                            // subtracting 1; the sets remove duplicate ids.
                            selectedVertices.Add(id.Item2);
                            break;
                        case (int)swSelectType_e.swSelEDGES:
                        // Reference edges are reported to CS together with ordinary edges.
                        case (int)swSelectType_e.swSelREFEDGES:
                            selectedEdges.Add(id.Item2);
                            break;
                        case (int)swSelectType_e.swSelFACES:
                            selectedFaces.Add(id.Item2);
                            break;
                        case (int)swSelectType_e.swSelSOLIDBODIES:
                            selectedSolids.Add(id.Item2);
                            break;
                    }
                }
            }

            //rennetor interprets selections made in SW as ctrl + click, means: selections are added or removed but not cleared
            //to achieve a new selection, SW clares the selection first and CS needs that information
            //the flag is set once clear/deselect all is called before selecting something in SW
            if (_invertSelectionSelected)
            {
                AddIn.CsCommands.ClearSelection();
                _invertSelectionSelected = false;
            }

            // Each dimension is sent as a space-separated id string, empty when nothing of that
            // type is selected.
            string selectionMade = AddIn.CsCommands.SwSetSelection(HashSetToString(selectedVertices),
                                                                HashSetToString(selectedEdges),
                                                                HashSetToString(selectedFaces),
                                                                HashSetToString(selectedSolids));

            // "select" keeps the SW selection as it is, "deselect" makes the next event reapply
            // the cache, and any other answer reapplies the cache now.
            switch (selectionMade)
            {
                case "select":
                    skipNextSelectionEvent = false;
                    break;
                case "deselect":
                    skipNextSelectionEvent = true; //SW would deselect anyway afterwards
                    break;
                default:
                    //callback to reapply marks of initial, pair, union in case they already got violated
                    ApplyCachedHighlighting(); 
                    break;
            }

            // Returns 1 for every processed selection; the early returns use 0 or 1 as shown
            // above.
            return 1;
        }
        
        /// <summary>
        /// Helper function to convert HashSet of IDs to a formatted string.
        /// </summary>
        /// <param name="hSet">HashSet of indices of items.</param>
        /// <returns>Formatted string containing the IDs.</returns>
        private string HashSetToString(HashSet<int> hSet)
        {
            // An empty set yields an empty string without building anything.
            if (hSet.Count == 0)
                return "";

             System.Text.StringBuilder s = new System.Text.StringBuilder();
             // Ids follow the set's enumeration order, each followed by one space, so {3, 7} can
             // give "3 7 " with a trailing space.
             foreach (int item in hSet)
             {
                 s.Append(item);
                 s.Append(' ');
             }
             return s.ToString();
        }
     
        /// <summary>
        /// Translate SolidWorks internal IDs to visible IDs.
        /// </summary>
        /// <param name="selNumber">Selected object number.</param>
        /// <returns>2 element Tuple, where first item represents dimension
        /// and second represents visible ID (null is returned when ID cannot be obtained).</returns>
        private Tuple<int, int> ExtractEntityMapping(int selNumber)
        {
            // Only KeyNotFoundException is turned into null; other failures from the selection
            // manager or the map propagate to the caller.
            try
            {
                object swObject = _iselMgr.GetSelectedObject6(selNumber, -1);

                // Returns the map's (dimension, id + 1) key for the selected SW object.
                return _selectionEntityMap.GetKey(swObject);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Despite the parameter name, selNumber is a zero-based cached part id, shifted by 1 to
        /// form the map key.
        /// </summary>
        private object ReverseExtractEntityMapping(int domainType, int selNumber)
        {
            try
            {
                return _selectionEntityMap.GetObject(new Tuple<int, int>(domainType, (selNumber + 1)));
            }
            catch (KeyNotFoundException)
            {
                // On a missing key a one-character string is returned instead of throwing, so
                // ApplyCachedHighlighting still adds an item for that id.
                return " ";
            }
        }

        #endregion

        #region Cleanup

        private bool disposed = false;

        /// <summary>
        /// Managed state is released only when disposing is true and only on the first call;
        /// base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (_geometryMapping != null)
                    {
                        // Each map is cleared and set to null, so the null checks keep a second
                        // managed dispose from failing.
                        _geometryMapping.Clear();
                        _geometryMapping = null;
                    }

                    if (_reversedGeometryMapping != null)
                    {
                        _reversedGeometryMapping.Clear();
                        _reversedGeometryMapping = null;
                    }
                    // detach rennetor event handlers
                    DetachSelectionEvents();
                }
            }
            // Set even when disposing is false, so a later call with true does not clean up
            // managed state.
            disposed = true;
            base.Dispose(disposing);
        }
        
        #endregion
    }
}
