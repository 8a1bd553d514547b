using System;
using System.Collections.Generic;
using System.Text;
using Rennetor.LiveLink.Core;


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

    // Format in storage stream is: [spr]sel<size>,<name><size><feature<size><entity/face/edge/vertex>[feature<size><entity/face/edge/vertex>]*[spr]+
    // where
    // [spr] = Named marker sel
    // """ sel[int size],[name][int size]""" = Representing a selection with the int size telling the size of the name
    // """ [spr]bdy[int size],[ent data][int size]""" = Representing a body storing the data of each feature
    // """ [spr]ent[int size],[ent data][int size]""" = Representing a entity/face/edge/vertex, each of them storing the data of each feature

    // Functionality goal:
    // We are trying to implement a way of storing selection between sessions. 
    // The name of the selection should describe what was selected, and optimally it should be possible to change the name
    // within SolidWorks since RENNETOR and SolidWorks cannot communicate with eachother some more information about the model
    // is needed.
    // This was implemented by saving the selected entities as "[model name][entity to model reference]".
    // Since RENNETOR does not stay open between sessions the model name is known instead of asking RENNETOR.
    // Because RENNETOR knows how the model is mesh it is possible to name the selection "[model name][entity to model reference]" and
    // have RENNETOR interpreting [entity to model reference] for save between sessions.

    #endregion

    public class SaveSelectionsToStorageStore
    {

        #region Constants

        private const string _solidWorksDocStorageName = "RENNETORDocSelectionList";

        private const string _solidWorksDocStreamName = "SelectionFileStream";

        private const int _selectionVersion1 = 1; 

        #endregion

        
        #region Public Methods

        /// <summary>
        /// Serialises the named selections into the selection stream and then copies the active
        /// transfer list of this document into the loaded list. Null or empty input clears the
        /// stream instead. Any exception is swallowed and the store is released in finally.
        /// </summary>
        public static void SaveSelectionsToFile(SolidWorks.IModelDoc2 currentDoc, SwSelectionTransferHandler swSelectionsTransferHandler, 
            Dictionary<string, List<SelectionEntity>> selectionEntities, List<SelectionEntity> loadedSelectionEntities = null, bool isSavingAnAssemblyDocument = false)
        {

            IStorage swStorage = null;
            SolidWorks.IModelDocExtension modelDocExtension = null;

            // An empty dictionary still overwrites the stream with zero bytes, so stale selections
            // do not survive a save with nothing selected.
            if (selectionEntities == null || selectionEntities.Keys.Count == 0)
            {
                ClearStorage(currentDoc);
                return;
            }

            Dictionary<string, List<SelectionEntity>> selectionEntitiesToSaveList = new Dictionary<string, List<SelectionEntity>>();
            // For an assembly, the saved data comes from loadedSelectionEntities, regrouped by
            // parent selection name, not from selectionEntities. That argument must be non-null
            // here, and each selection list must have at least one entry, because element [0] is
            // read.
            if (isSavingAnAssemblyDocument)
            {
               
                // Maps each LoadedSelectionName to the first current selection name that uses it.
                // Later selections sharing the same loaded name are ignored.
                Dictionary<string, string> parentSelectionNameForLoadedSelections = new Dictionary<string, string>(); //Keeping track of which parent selections are already loaded
                foreach (var selection in selectionEntities.Keys)
                {
                    if (!parentSelectionNameForLoadedSelections.ContainsKey(selectionEntities[selection][0].LoadedSelectionName))
                    {
                        parentSelectionNameForLoadedSelections.Add(selectionEntities[selection][0].LoadedSelectionName, selection);
                    }
                }

                List<string> parentSelectionNameToAssign = new List<string>();
                List<SelectionEntity> selectionsToRemove = new List<SelectionEntity>();
                foreach (var loadedSelection in loadedSelectionEntities)
                {
                    // The parent refers to a loaded name that now has a different current name, so
                    // it gets renamed below.
                    if (parentSelectionNameForLoadedSelections.ContainsKey(loadedSelection.ParentSelectionName) &&
                        parentSelectionNameForLoadedSelections[loadedSelection.ParentSelectionName] != loadedSelection.ParentSelectionName)
                    {
                        parentSelectionNameToAssign.Add(loadedSelection.ParentSelectionName);
                    }
                    // The parent is neither a loaded name nor a current selection name, so the
                    // selection is gone and its entities are dropped.
                    if (!parentSelectionNameForLoadedSelections.ContainsValue(loadedSelection.ParentSelectionName) &&
                        !parentSelectionNameForLoadedSelections.ContainsKey(loadedSelection.ParentSelectionName))
                    {
                        selectionsToRemove.Add(loadedSelection);
                    }
                }

                // Nothing to rename or drop means nothing to write, so the stream is left as it is
                // and the loaded list is not refreshed.
                if (parentSelectionNameToAssign.Count == 0 && selectionsToRemove.Count == 0)
                {
                    return;
                }

                foreach (var selectionToRemove in selectionsToRemove)
                {
                    // Removal is done after the loop because a list cannot be changed while it is
                    // being enumerated; this also mutates the caller's list.
                    loadedSelectionEntities.Remove(selectionToRemove);
                }

                foreach (var loadedSelection in loadedSelectionEntities)
                {
                    if (parentSelectionNameToAssign.Contains(loadedSelection.ParentSelectionName))
                    {
                        loadedSelection.ParentSelectionName = parentSelectionNameForLoadedSelections[loadedSelection.ParentSelectionName];
                    }
                }

                foreach (var selectionToSave in loadedSelectionEntities)
                {
                    if (!selectionEntitiesToSaveList.ContainsKey(selectionToSave.ParentSelectionName))
                    {
                        selectionEntitiesToSaveList.Add(selectionToSave.ParentSelectionName, new List<SelectionEntity>() { selectionToSave });
                    }
                    else
                    {
                        selectionEntitiesToSaveList[selectionToSave.ParentSelectionName].Add(selectionToSave);
                    }
                }

            }
            else
            {
                // Part documents save the caller's dictionary as given, by reference.
                selectionEntitiesToSaveList = selectionEntities;
            }
            
            try
            {
                string saveTitle = currentDoc.GetTitle();
                modelDocExtension = (SolidWorks.IModelDocExtension)currentDoc.Extension;
                swStorage = (IStorage)modelDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                if (swStorage == null)
                {
                    modelDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
                    swStorage = (IStorage)modelDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                }

                if (swStorage == null)
                {
                    Rennetor.ComAddIn.ZalviTia.Parameters.SwParameterHandler.IstorageSaveProblem = true;
                    return;
                }

                System.Runtime.InteropServices.ComTypes.IStream stream;
                swStorage.CreateStream(_solidWorksDocStreamName, (uint)(CreateStgMode.STGM_WRITE | CreateStgMode.STGM_CREATE | CreateStgMode.STGM_SHARE_EXCLUSIVE), 0, 0, out stream);

                List<string> strings = new List<string>(); // The list containing the strings containing sel/bdy/ent and their size
                List<byte> bytes = new List<byte>(); // The list containing the data of the model that will be saved
                // For each selection transfer representing one selection name in SolidWorks
                foreach (var selectionName in selectionEntitiesToSaveList.Keys)
                {
                    // Place all the selection entity objects into a dictionary, where selection entity objects with the same (parent)body id are sorted together
                    Dictionary<byte[], List<byte[]>> bodyIdDictionary = new Dictionary<byte[], List<byte[]>>(new ByteArrayComparer());
                    // ByteArrayComparer lets byte arrays with equal content share a key; with the
                    // default comparer every array instance would be its own body.
                    foreach (var selectionEntity in selectionEntitiesToSaveList[selectionName])
                    {
                        if (!bodyIdDictionary.ContainsKey(selectionEntity.ParentBodyId))
                        {
                            bodyIdDictionary.Add(selectionEntity.ParentBodyId, new List<byte[]>() { selectionEntity.EntityId });
                        }
                        else
                        {
                            bodyIdDictionary[selectionEntity.ParentBodyId].Add(selectionEntity.EntityId);
                        }
                    }

                    // Each header entry is a tag followed by the start and inclusive end offsets
                    // into the data bytes. For example, name "A" at offset 0 gives "sel,0,0". An
                    // empty name gives an end one below its start.
                    strings.Add("sel");
                    strings.Add((bytes.Count).ToString());
                    bytes.AddRange(System.Text.Encoding.ASCII.GetBytes(selectionName));
                    strings.Add((bytes.Count - 1).ToString());

                    // For each body containing entities are saved
                    foreach (var parentBodyId in bodyIdDictionary.Keys)
                    {
                        // Bodies follow their selection in the header, and entities follow their
                        // body; a reader relies on this nesting order.
                        strings.Add("bdy");
                        strings.Add((bytes.Count).ToString());
                        bytes.AddRange((byte[])parentBodyId.Clone());
                        strings.Add((bytes.Count - 1).ToString());

                        // Then for each entity with parent body id add it to the transfer list
                        foreach (var entityId in bodyIdDictionary[parentBodyId])
                        {
                            // Null entity ids are skipped, so a body can appear with no ent
                            // entries.
                            if (entityId != null)
                            {
                                strings.Add("ent");
                                strings.Add((bytes.Count).ToString());
                                bytes.AddRange(entityId);
                                strings.Add((bytes.Count - 1).ToString());
                            }
                        }
                    }
                }

                // The final version which is written into the file
                byte[] versionNumberArray = new byte[8];
                int versionNumbarLength = versionNumberArray.Length;

                // The problem with writing strings directly into the file is the mix of utf16 & ascii, since strings are utf16 -
                // simply put the file cannot be read proberly since the length of each string cannot be determined
                string header = string.Join(",", strings.ToArray());
                // Offsets are written as decimal ASCII text joined by commas, so the header's
                // length varies with the numbers.
                byte[] headerArray = System.Text.Encoding.ASCII.GetBytes(header);

                // This is the size of the body and entity data
                byte[] headerSize = new byte[8];
                int headerSizeLength = headerSize.Length;

                    // Convert the body and entity id's saved into bytes instead of int's
                byte[] bytesArray = bytes.ToArray();
                int bytesArraySize = bytesArray.Length;

                // Convert the data size to an int in the right byte order and put it into storage
                int fileSize = bytesArraySize + headerArray.Length + headerSizeLength + versionNumbarLength;
                // The subtraction leaves bytesArraySize, so this 8-byte field holds the length of
                // the data block, not of the header. The int takes only 4 of the 8 bytes.
                byte[] rawHeaderSizeArray = BitConverter.GetBytes(int.Parse((fileSize - headerSizeLength - versionNumbarLength - headerArray.Length).ToString()));
                int rawHeaderSizeLength = rawHeaderSizeArray.Length;
                Array.Copy(rawHeaderSizeArray, 0, headerSize, 0, rawHeaderSizeLength);
                // On little-endian hosts the 8-byte field is reversed as a whole, so the value
                // ends up in the last four bytes in big-endian order. For a data length of 5, the
                // bytes read 00 00 00 00 00 00 00 05.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(headerSize);
                }

                // Convert the version to an int in the right byte order and put it into storage *reversed*
                byte[] selectionVersionArray = System.Text.Encoding.ASCII.GetBytes(_selectionVersion1.ToString());
                Array.Copy(selectionVersionArray, 0, versionNumberArray, 0, selectionVersionArray.Length);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(versionNumberArray);
                }

                // Copy the complete file arrays into each other
                byte[] selectionDataArray = new byte[fileSize];
                // Layout: data bytes, header text, 8-byte version, 8-byte data length. A reader
                // can find the fixed-size fields from the end of the stream.
                Array.Copy(bytesArray,                      0, selectionDataArray,                                          0,                  bytesArraySize);
                Array.Copy(headerArray,                     0, selectionDataArray,                                          bytesArraySize,     headerArray.Length);
                Array.Copy(versionNumberArray,              0, selectionDataArray,                                          bytesArraySize + headerArray.Length, versionNumbarLength);
                Array.Copy(headerSize,                      0, selectionDataArray,                                          bytesArraySize + headerArray.Length + versionNumbarLength, headerSizeLength);

                // Write the buffered bytes to the stream
                IntPtr pcbWritten = IntPtr.Zero;
                stream.Write(selectionDataArray, selectionDataArray.Length, pcbWritten);

                // Commit changes to storage
                stream.Commit((int)tagSTGC.STGC_OVERWRITE);

                // Marks the document dirty so SolidWorks will persist the third-party storage when
                // the document is saved.
                currentDoc.SetSaveFlag();

                // Update the active selections list since SolidWorks might not save when asked too
                Dictionary<string, Dictionary<string, List<SelectionEntity>>> activeTransferList = swSelectionsTransferHandler.GetActiveTransferList;
                Dictionary<string, Dictionary<string, List<SelectionEntity>>> loadedSelectionList = swSelectionsTransferHandler.GetLoadedSelectionsList ?? new Dictionary<string, Dictionary<string, List<SelectionEntity>>>();

                // The document title is the key into both handler lists; without an active entry
                // for it, the loaded list is left untouched.
                if (!activeTransferList.ContainsKey(currentDoc.GetTitle()))
                    return;

                if (loadedSelectionList.ContainsKey(currentDoc.GetTitle()))
                {
                    // The loaded entry is emptied before it is refilled, so selection names
                    // removed since the last save do not linger.
                    loadedSelectionList[currentDoc.GetTitle()].Clear();
                }

                foreach (var selectionNameKey in activeTransferList[currentDoc.GetTitle()].Keys)
                {
                    // Copies each list so later edits to the active list do not change the loaded
                    // snapshot.
                    List<SelectionEntity> objectsToRemove = new List<SelectionEntity>();
                    foreach (var value in activeTransferList[currentDoc.GetTitle()][selectionNameKey])
                    {
                        objectsToRemove.Add(value);
                    }
                    if (!loadedSelectionList.ContainsKey(currentDoc.GetTitle()))
                    {
                        Dictionary<string, List<SelectionEntity>> addObject = new Dictionary<string, List<SelectionEntity>>();
                        addObject.Add(selectionNameKey, objectsToRemove);
                        loadedSelectionList.Add(currentDoc.GetTitle(), addObject);
                    }
                    else
                    {
                        // Add throws if the key is already present. This is safe only because the
                        // dictionary was cleared above and the active keys are unique.
                        loadedSelectionList[currentDoc.GetTitle()].Add(selectionNameKey, objectsToRemove);
                    }
                }
                swSelectionsTransferHandler.GetLoadedSelectionsList = loadedSelectionList;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                modelDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Overwrites the selection stream with zero bytes. Failures are silent and, unlike the
        /// save paths, do not set IstorageSaveProblem.
        /// </summary>
        private static void ClearStorage(SolidWorks.IModelDoc2 activeDoc)
        {
            IStorage swStorage = null;
            SolidWorks.IModelDocExtension modelDocExtension = null;

            try
            {
                modelDocExtension = (SolidWorks.IModelDocExtension)activeDoc.Extension;
                swStorage = (IStorage)modelDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                if (swStorage == null)
                {
                    modelDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
                    swStorage = (IStorage)modelDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                }

                if (swStorage == null)
                {
                    return;
                }

                string empty = "";
                byte[] stringAsByteArray = System.Text.Encoding.ASCII.GetBytes(empty);

                System.Runtime.InteropServices.ComTypes.IStream stream;
                // STGM_CREATE truncates the stream, which is what actually empties it; the write
                // that follows adds nothing.
                swStorage.CreateStream(_solidWorksDocStreamName, (uint)(CreateStgMode.STGM_WRITE | CreateStgMode.STGM_CREATE | CreateStgMode.STGM_SHARE_EXCLUSIVE), 0, 0, out stream);
                IntPtr pcbWritten = IntPtr.Zero;
                stream.Write(stringAsByteArray, stringAsByteArray.Length, pcbWritten);
                stream.Commit((int)tagSTGC.STGC_OVERWRITE);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                modelDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
        }

        #endregion

    }
}
