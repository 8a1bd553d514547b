using System;
using System.Runtime.InteropServices.ComTypes;

using SolidWorks.Interop.sldworks;

using cswaddin;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    using STGM = STGMConstants;

    /// <summary>
    /// Reads back the material-selections switch that SaveMaterialStatusToStorageStore wrote into
    /// a document ("true"/"false" in storage RENNETORDocMaterial, stream MaterialFileStream).
    /// </summary>
    public class LoadMaterialStatusFromStorageStore
    {
        private const string _solidWorksDocStorageName = "RENNETORDocMaterial";

        private const string _solidWorksDocStreamName = "MaterialFileStream";

        private readonly SwSelectionTransferHandler _swSelectionTransferHandler;

        public LoadMaterialStatusFromStorageStore(SwSelectionTransferHandler swSelectionTransferHandler)
        {
            _swSelectionTransferHandler = swSelectionTransferHandler;
        }

        /// <summary>
        /// Records the stored status as the document's loaded and current material status and
        /// returns it; a document without the storage keeps its entries and gives false.
        /// </summary>
        public bool LoadMaterialStatus(IModelDoc2 currentDoc)
        {
            if (currentDoc == null)
            {
                return false;
            }
            IModelDocExtension modelDocExtension = currentDoc.Extension;
            try
            {
                var storage = (IStorage)modelDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, false);
                if (storage == null)
                {
                    // Nothing stored: no material selections for this document.
                    _swSelectionTransferHandler.AddMaterialStatusToLoadedMaterialStatus(currentDoc, false);
                    _swSelectionTransferHandler.AddMaterialStatusToCurrentMaterialStatus(currentDoc, false);
                    return false;
                }
                IStream stream;
                storage.OpenStream(_solidWorksDocStreamName, IntPtr.Zero, (uint)(STGM.STGM_READ | STGM.STGM_SHARE_EXCLUSIVE), 0, out stream);
                STATSTG stats;
                stream.Stat(out stats, 0);
                byte[] bytes = new byte[stats.cbSize];
                stream.Read(bytes, bytes.Length, IntPtr.Zero);
                bool status = System.Text.Encoding.UTF8.GetString(bytes) == "true";
                _swSelectionTransferHandler.AddMaterialStatusToLoadedMaterialStatus(currentDoc, status);
                _swSelectionTransferHandler.AddMaterialStatusToCurrentMaterialStatus(currentDoc, status);
                return status;
            }
            catch (Exception ex)
            {
                Common.DebugMsgOutputer.writeExceptionToFile(ex, AddIn.LogLevel.DEBUG);
                return false;
            }
            finally
            {
                modelDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
        }
    }
}
