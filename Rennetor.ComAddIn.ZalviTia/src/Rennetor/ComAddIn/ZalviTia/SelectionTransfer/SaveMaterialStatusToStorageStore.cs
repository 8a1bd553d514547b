using System;
using System.Text;


using cswaddin;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    using SolidWorks = SolidWorks.Interop.sldworks;
    using CreateStgMode = STGMConstants;
    #region Comments
    // This is a third party storage. The software obtains/opens it from the database using this:
    //
    //  IStorage swStorage = GetThirdPartyStorageStore(raw);
    //
    // Short guide to the storage structure:
    // - Each storage contains other storages, streams and 
    // key(storage and the attached stream) values pairs.
    // - Thus, a storage is like a folder. A stream is a file
    // format. And a key value pair is similar to a file name and the attached
    // data.
    // - Streams are like a sequence of bytes, in our case string literals.

    #endregion

    public class SaveMaterialStatusToStorageStore
    {

        #region Constants

        private const string _solidWorksDocStorageName = "RENNETORDocMaterial";

        private const string _solidWorksDocStreamName = "MaterialFileStream";

        #endregion


        #region Public Methods

        /// <summary>
        /// Writes "true" or "false" as UTF-8 into the material stream, replacing any earlier
        /// content because the stream is created with STGM_CREATE. Failures are swallowed; a store
        /// that cannot be opened sets IstorageSaveProblem instead.
        /// </summary>
        public static void SaveMaterialStatus(SolidWorks.IModelDoc2 currentDoc, bool materialStatus)
        {
            IStorage swStorage = null;
            SolidWorks.IModelDocExtension modelDocExtension = null;
            try
            {
                string saveTitle = currentDoc.GetTitle();
                modelDocExtension = (SolidWorks.IModelDocExtension)currentDoc.Extension;
                // The store is asked for with create set to true; if it comes back null it is
                // released and requested once more before giving up.
                swStorage = (IStorage)modelDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                if (swStorage == null)
                {
                    modelDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
                    swStorage = (IStorage)modelDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                }

                // Second failure to get the store: flag the problem globally and leave without
                // writing. The finally block still releases the store.
                if (swStorage == null)
                {
                    Rennetor.ComAddIn.ZalviTia.Parameters.SwParameterHandler.IstorageSaveProblem = true;
                    return;
                }

                System.Runtime.InteropServices.ComTypes.IStream stream;
                // STGM_CREATE truncates an existing stream, so the stored value is always exactly
                // one of the two words, never a leftover tail.
                swStorage.CreateStream(_solidWorksDocStreamName, (uint)(CreateStgMode.STGM_WRITE | CreateStgMode.STGM_CREATE | CreateStgMode.STGM_SHARE_EXCLUSIVE), 0, 0, out stream);
                byte[] bytes = null;
                if (materialStatus)
                {
                    bytes = System.Text.Encoding.UTF8.GetBytes("true");
                }
                else
                {
                    bytes = System.Text.Encoding.UTF8.GetBytes("false");
                }

                // Write the buffered bytes to the stream
                IntPtr pcbWritten = IntPtr.Zero;
                // A zero pointer is passed for the written count, so the number of bytes actually
                // written is not checked.
                stream.Write(bytes, bytes.Length, pcbWritten);

                // Commit changes to storage
                stream.Commit((int)tagSTGC.STGC_OVERWRITE);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Runs on every path, including the early returns, so the store is always
                // released; modelDocExtension is null only if currentDoc.Extension itself threw.
                modelDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
        }

        #endregion

    }
}
