/*
 * Keeps at most one SolidWorks document hooked to this class's storage save and load handlers, and
 * _storageEventsDoc remembers which one. Switching documents unhooks the old one before hooking
 * the new one. Passing null unhooks the current document and leaves none hooked.
 */
using SolidWorks.Interop.sldworks;

namespace Rennetor.ComAddIn.ZalviTia
{
    internal partial class StorageHandler
    {
        private ModelDoc2 _storageEventsDoc;

        /// <summary>
        /// Saving the document writes the session's .mph links into its storage, and loading it
        /// reads them; a document attached before is detached.
        /// </summary>
        public void AttachStorageEvents(ModelDoc2 solidWorksDoc)
        {
            // For the same document, returning here keeps the handlers from being added a second
            // time.
            if (_storageEventsDoc == solidWorksDoc)
            {
                return;
            }
            // The old document is unhooked while the field still refers to it, before it is
            // overwritten.
            if (_storageEventsDoc != null)
            {
                SetStorageEvents(_storageEventsDoc, false);
            }
            // The field is recorded even when it is null, so a later call with a real document
            // does not try to unhook anything.
            _storageEventsDoc = solidWorksDoc;
            if (solidWorksDoc != null)
            {
                SetStorageEvents(solidWorksDoc, true);
            }
        }

        private void SetStorageEvents(ModelDoc2 solidWorksDoc, bool attach)
        {
            var partDoc = solidWorksDoc as PartDoc;
            var assemblyDoc = solidWorksDoc as AssemblyDoc;
            // The attach flag chooses between += and -=; a document that is neither a part nor an
            // assembly falls through both branches, so nothing changes.
            if (partDoc != null && attach)
            {
                partDoc.SaveToStorageStoreNotify += SaveToStorageStoreNotify;
                partDoc.LoadFromStorageStoreNotify += LoadFromStorageStoreNotify;
            }
            else if (partDoc != null)
            {
                partDoc.SaveToStorageStoreNotify -= SaveToStorageStoreNotify;
                partDoc.LoadFromStorageStoreNotify -= LoadFromStorageStoreNotify;
            }
            if (assemblyDoc != null && attach)
            {
                assemblyDoc.SaveToStorageStoreNotify += SaveToStorageStoreNotify;
                assemblyDoc.LoadFromStorageStoreNotify += LoadFromStorageStoreNotify;
            }
            else if (assemblyDoc != null)
            {
                assemblyDoc.SaveToStorageStoreNotify -= SaveToStorageStoreNotify;
                assemblyDoc.LoadFromStorageStoreNotify -= LoadFromStorageStoreNotify;
            }
        }
    }
}
