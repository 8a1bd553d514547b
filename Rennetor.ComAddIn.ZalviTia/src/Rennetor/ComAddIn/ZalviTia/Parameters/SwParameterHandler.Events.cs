using System.Collections.Generic;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;

namespace Rennetor.ComAddIn.ZalviTia.Parameters
{
    public partial class SwParameterHandler
    {
        /// <summary>
        /// Documents whose events are hooked, per kind, so a document is never hooked twice.
        /// </summary>
        private readonly HashSet<IModelDoc2> _saveEventDocs = new HashSet<IModelDoc2>();
        private readonly HashSet<IModelDoc2> _saveToStorageEventDocs = new HashSet<IModelDoc2>();
        private readonly HashSet<IModelDoc2> _closeEventDocs = new HashSet<IModelDoc2>();

        /// <summary>
        /// Save As and the end of a save re-key the document's parameter list (FileSaveAsNotify, FileSavePostNotify).
        /// </summary>
        public void AttachSaveEvents(IModelDoc2 modelDoc)
        {
            if (modelDoc == null || !_saveEventDocs.Add(modelDoc))
                return;
            var partDoc = modelDoc as PartDoc;
            if (partDoc != null)
            {
                partDoc.FileSaveAsNotify2 += FileSaveAsNotify;
                partDoc.FileSavePostNotify += FileSavePostNotify;
            }
            var assemblyDoc = modelDoc as AssemblyDoc;
            if (assemblyDoc != null)
            {
                assemblyDoc.FileSaveAsNotify2 += FileSaveAsNotify;
                assemblyDoc.FileSavePostNotify += FileSavePostNotify;
            }
        }

        public void DetachSaveEvents(IModelDoc2 modelDoc)
        {
            if (modelDoc == null || !_saveEventDocs.Remove(modelDoc))
                return;
            var partDoc = modelDoc as PartDoc;
            if (partDoc != null)
            {
                partDoc.FileSaveAsNotify2 -= FileSaveAsNotify;
                partDoc.FileSavePostNotify -= FileSavePostNotify;
            }
            var assemblyDoc = modelDoc as AssemblyDoc;
            if (assemblyDoc != null)
            {
                assemblyDoc.FileSaveAsNotify2 -= FileSaveAsNotify;
                assemblyDoc.FileSavePostNotify -= FileSavePostNotify;
            }
        }

        /// <summary>
        /// When SolidWorks writes the document's third-party storage, the transfer list (and the
        /// selections and material status) are written with it.
        /// </summary>
        public void AttachSaveToStorageEvents(IModelDoc2 modelDoc)
        {
            if (modelDoc == null || !_saveToStorageEventDocs.Add(modelDoc))
                return;
            var partDoc = modelDoc as PartDoc;
            if (partDoc != null)
                partDoc.SaveToStorageStoreNotify += SaveToStorageStoreNotify;
            var assemblyDoc = modelDoc as AssemblyDoc;
            if (assemblyDoc != null)
                assemblyDoc.SaveToStorageStoreNotify += SaveToStorageStoreNotify;
        }

        public void DetachSaveToStorageEvents(IModelDoc2 modelDoc)
        {
            if (modelDoc == null || !_saveToStorageEventDocs.Remove(modelDoc))
                return;
            var partDoc = modelDoc as PartDoc;
            if (partDoc != null)
                partDoc.SaveToStorageStoreNotify -= SaveToStorageStoreNotify;
            var assemblyDoc = modelDoc as AssemblyDoc;
            if (assemblyDoc != null)
                assemblyDoc.SaveToStorageStoreNotify -= SaveToStorageStoreNotify;
        }

        /// <summary>
        /// Closing the document empties its parameter list (OnDocClose_DestroyNotify).
        /// </summary>
        public void AttachCloseEvents(IModelDoc2 modelDoc)
        {
            if (modelDoc == null || !_closeEventDocs.Add(modelDoc))
                return;
            var partDoc = modelDoc as PartDoc;
            if (partDoc != null)
                partDoc.DestroyNotify2 += OnDocClose_DestroyNotify;
            var assemblyDoc = modelDoc as AssemblyDoc;
            if (assemblyDoc != null)
                assemblyDoc.DestroyNotify2 += OnDocClose_DestroyNotify;
        }

        public void DetachCloseEvents(IModelDoc2 modelDoc)
        {
            if (modelDoc == null || !_closeEventDocs.Remove(modelDoc))
                return;
            var partDoc = modelDoc as PartDoc;
            if (partDoc != null)
                partDoc.DestroyNotify2 -= OnDocClose_DestroyNotify;
            var assemblyDoc = modelDoc as AssemblyDoc;
            if (assemblyDoc != null)
                assemblyDoc.DestroyNotify2 -= OnDocClose_DestroyNotify;
        }

        /// <summary>
        /// Reads the active document's stored transfer list, material status and selections.
        /// </summary>
        public void LoadParameterListFromStorageStore()
        {
            var modelDoc = SwApp.ActiveDoc as IModelDoc2;
            if (modelDoc == null)
                return;
            object[] components = new object[] { };
            if (modelDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                components = (object[])((IAssemblyDoc)modelDoc).GetComponents(false) ?? components;
            var loadSelections = new LoadSelectionsFromCAD(modelDoc, _SwSelectionsHandler);
            var componentBodyHandler = new ComponentBodyHandler(components);
            LoadParameterListFromStorageStore(loadSelections,
                new LoadMaterialStatusFromStorageStore(_SwSelectionsHandler), componentBodyHandler);
            // An assembly's component documents keep stored lists of their own: each is read once, as
            // the Selections page reads them, and recorded as loaded for the assembly.
            var componentDocs = new List<IModelDoc2>();
            foreach (IComponent2 component in components)
            {
                var componentDoc = component.GetModelDoc2() as IModelDoc2;
                if (componentDoc == null || componentDocs.Contains(componentDoc))
                    continue;
                componentDocs.Add(componentDoc);
                _SwSelectionsHandler.AddModelDocToLoadedModelDocList(modelDoc.GetTitle(), componentDoc);
                LoadParameterListFromStorageStore(componentDoc, components, loadSelections, componentBodyHandler);
            }
            // What was read is the document's loaded state (Revert to Saved) and its active transfer list.
            _SwSelectionsHandler.AddIModelDocSelectionsToLoadedSelectionsList(modelDoc.GetTitle(), loadSelections.GetLoadedIModelDocSelections);
            _SwSelectionsHandler.AddIModelDocSelectionsToTransferList(modelDoc.GetTitle(), loadSelections.GetLoadedIModelDocSelections);
        }
    }
}
