/*
 * Reads a selection list saved inside a SolidWorks document's third-party storage, resolves its
 * persistent references against the currently active document, and rebuilds SelectionEntity
 * objects from them. A load method opens the stored stream and checks a 16-byte trailer that holds
 * a format version and the offset of a comma-separated index. It then passes the index and the
 * whole buffer to the dictionary builder, which parses the index into raw body and entity IDs.
 * Each resolved entity is filed in a dictionary keyed by component name or document title. In most
 * branches it is also registered in the handler's selection and transfer lists under the active
 * document's title. The constructor empties those lists, so entries added by later load calls on
 * the same instance accumulate on a cleared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using STGM = Rennetor.ComAddIn.ZalviTia.STGMConstants;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// Each instance holds the dictionary it fills and the list of model documents whose generated
    /// names were already refreshed. Both persist across calls, so several load calls on one
    /// instance share them.
    /// </summary>
    public class LoadSelectionsFromCAD 
    {
        /// <summary>
        /// Storage lookup key passed to IGet3rdPartyStorageStore and to the matching release in
        /// each finally block; both calls must use the same name.
        /// </summary>
        private const string _solidWorksSelectionsDocStorageName = "RENNETORDocSelectionList";
        /// <summary>
        /// Stream opened inside that storage; if it cannot be opened, the reads that follow fail
        /// and the load method's catch returns with nothing loaded.
        /// </summary>
        private const string _solidWorksSelectionsDocStreamName = "SelectionFileStream";
        /// <summary>
        /// Only trailers whose version text parses to this value are read further; any other
        /// version leaves the document's selections unloaded.
        /// </summary>
        private const int _selectionVersion1 = 1;
        /// <summary>
        /// Both handler fields refer to the one object passed to the constructor; this field is
        /// used to clear and add to the per-document selection and transfer lists.
        /// </summary>
        private CADSelectionHandler _CADSelectionHandler;
        /// <summary>
        /// The same object typed as the transfer handler, used for registering loaded entities and
        /// for the new/loaded selection-name mapping.
        /// </summary>
        private SwSelectionTransferHandler _swSelectionTransferHandler;
        // List of modeldocs that have already been processed, this is done so that delete and generation is not repeated on an external component that has multiple instances
        private List<IModelDoc2> processedModelDocs = new List<IModelDoc2>();
        /// <summary>
        /// Results of all loads on this instance, keyed by component Name2 on the assembly paths or
        /// by the active document's title on the part path; one list may hold entities from several
        /// selection names.
        /// </summary>
        private Dictionary<string,List<SelectionEntity>> m_IModelDocSelections;
        /// <summary>
        /// Static, so each new instance overwrites the value for every instance.
        /// </summary>
        private static IModelDoc2 _TopLevelDoc;
        /// <summary>
        /// Unless a component is being added, both stored lists for the active document are cleared
        /// before anything loads, so the loads that follow rebuild them. When isNewComponentAdded
        /// is true the existing entries stay and new ones are appended to them.
        /// </summary>
        public LoadSelectionsFromCAD(IModelDoc2 topLevelDocument, SwSelectionTransferHandler selectionTransferHandler, bool isNewComponentAdded = false)
        {
            m_IModelDocSelections = new Dictionary<string, List<SelectionEntity>>();
            _CADSelectionHandler = selectionTransferHandler;
            _swSelectionTransferHandler = selectionTransferHandler;
            
            //Delete the old selection list 
            if(!isNewComponentAdded)
            {
                // Both clears key on the active document's title, not on topLevelDocument,
                // matching the title used by every later AddToSelectionList and
                // AddToTransferSelectionList call.
                _CADSelectionHandler.ClearCustomSelections(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
                _CADSelectionHandler.ClearSelectionsTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
            }
            
            //This is the current top level modeldoc i.e Assembly or Part
            _TopLevelDoc = topLevelDocument;
        }
        /// <summary>
        /// Fetches the application object from SwAddin on each access; ActiveDoc is read through it
        /// at every use, so titles and extensions come from whichever document is active at that
        /// moment.
        /// </summary>
        private static SolidWorks.Interop.sldworks.ISldWorks SwApp
        {
            get
            {
                return SwAddin.SwApp;
            }
        }
        /// <summary>
        /// Returns the live dictionary, not a copy; assigning a new dictionary makes later loads on
        /// this instance add into that one instead.
        /// </summary>
        public Dictionary<string,List<SelectionEntity>> GetLoadedIModelDocSelections
        {
            get
            {
                return m_IModelDocSelections;
            }
            set
            {
                m_IModelDocSelections = value;
            }
        }
        /// <summary>
        /// Reads the stored selection stream from iModelDoc2 and hands the decoded index to
        /// AddSelectionsFromFileToDictionary; the other three arguments pass through unchanged. It
        /// returns without adding anything when the storage is absent, the stream is under 16
        /// bytes, or the version is not 1. Any exception in reading or in building the dictionary
        /// is caught and ends the call quietly.
        /// </summary>
        public void LoadSelectionsFromDocument(IModelDoc2 iModelDoc2, object[] components, IModelDoc2 topLevelDocument, ComponentBodyHandler componentBodyHandler)
        {
            // Both settings flags are switched on before anything is read, so they end up set even
            // when the document has no stored list.
            Settings55.SettingsRW.GenerateMaterialSelections = true;
            Settings55.SettingsRW.TransferSelectionsToRENNETOR = true;
            IModelDocExtension pModelDocExtension = null;
            cswaddin.IStorage CadStorage = null;
            try
            {
                // Get the sub-document's extension object.
                pModelDocExtension = iModelDoc2.Extension;
                // Check if the sub-document's IStorage object exists.
                CadStorage = (cswaddin.IStorage)pModelDocExtension.IGet3rdPartyStorageStore(_solidWorksSelectionsDocStorageName,false);
                if ( CadStorage==null)
                {
                    return;
                }

                // Opens the memory file containing the saved selection list from CAD.  
                IStream pStream = null;
                // Read-only access with exclusive sharing; no creation flags are passed, so a
                // missing stream is not created.
                CadStorage.OpenStream(_solidWorksSelectionsDocStreamName, new IntPtr(0), (uint)(STGM.STGM_READ | STGM.STGM_SHARE_EXCLUSIVE), 0, out pStream);

                STATSTG pStreatTstg = new STATSTG();
                // cbSize is the stream length; it sizes the buffer so that a single Read call
                // fetches the whole stream.
                pStream.Stat(out pStreatTstg, 0);

                byte[] fileByteArray = new byte[pStreatTstg.cbSize];
                pStream.Read(fileByteArray, fileByteArray.Length, new IntPtr(0));

                int dataBufferSize = fileByteArray.Length;
                // The trailer is the last 16 bytes: an 8-byte version field followed by an 8-byte
                // offset. For a 100-byte stream the version sits in bytes 84 to 91 and the offset
                // in bytes 92 to 99.
                int indexOfCodeBlockVersion = fileByteArray.Length - 16;

                List<byte> tempList = new List<byte>();
                // A stream shorter than 16 bytes gives a negative index, leaves the version bytes
                // empty, and so yields an empty version string that skips all parsing.
                if (indexOfCodeBlockVersion > -1)
                {
                    for (int i=indexOfCodeBlockVersion;i< dataBufferSize-8;i++)
                    {
                        tempList.Add((byte)fileByteArray.GetValue(i));
                    }
                }

                byte[] codeBlockVersionByteArray = tempList.ToArray();
                // The 8 version bytes are reversed on little-endian hosts and then decoded as
                // ASCII text, so the digits are read in the reversed byte order.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(codeBlockVersionByteArray);

                List<byte> tempList2 = new List<byte>();
                for (long j = 0; j < 8; j++)
                {
                    // Guards the short-stream case, where indexing the empty array would throw.
                    if (codeBlockVersionByteArray.Length != 0)
                        tempList2.Add((byte)codeBlockVersionByteArray.GetValue(j));
                }

                string codeBlockVersion = Encoding.ASCII.GetString(tempList2.ToArray());

                // The empty test runs first so short streams never reach int.Parse; version text
                // that is not a number makes int.Parse throw, and the catch turns that into a
                // silent return.
                if (codeBlockVersion != "" && int.Parse(codeBlockVersion) == _selectionVersion1)
                {
                    // The offset field is the final 8 bytes.
                    int indexOfCodeBlockSelection = fileByteArray.Length - 8;
                    List<byte> tempList3 = new List<byte>();
                    for (int k = indexOfCodeBlockSelection; k < dataBufferSize; k++)
                    {
                        tempList3.Add((byte)fileByteArray.GetValue(k));
                    }
                    byte[] codeBlockSelectionByteArray = tempList3.ToArray();
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(codeBlockSelectionByteArray);
                    // After the little-endian reversal ToInt64 reads the bytes as a big-endian
                    // value, so the stored offset is interpreted the same way on any host.
                    long startLongSelection = BitConverter.ToInt64(codeBlockSelectionByteArray, 0);
                    List<byte> tempList4 = new List<byte>();
                    // The index text runs from the stored offset up to the start of the trailer.
                    // With a 100-byte stream and an offset of 60, bytes 60 to 83 become the
                    // comma-separated index string.
                    for (long selectionindex = startLongSelection; selectionindex < dataBufferSize - 16; selectionindex++)
                    {
                        tempList4.Add((byte)fileByteArray.GetValue(selectionindex));
                    }
                    string codeBlockSelection = Encoding.ASCII.GetString(tempList4.ToArray());

                    // The full byte array goes along as well, because the index holds start and
                    // end positions into it rather than the IDs themselves.
                    AddSelectionsFromFileToDictionary(codeBlockSelection, fileByteArray,pModelDocExtension, components, topLevelDocument, componentBodyHandler);

                }

                return;
                
            }
            catch(Exception)
            {
                // Every failure path returns without rethrowing, so the caller gets the same
                // result for a missing list as for an unreadable one.
                return;
            }
            finally
            {
                //This is to release the memory resource when you read the file
                pModelDocExtension.IRelease3rdPartyStorageStore(_solidWorksSelectionsDocStorageName);
            }
        }
        /// <summary>
        /// Runs the same settings, read, trailer check, parse and storage release as
        /// LoadSelectionsFromDocument, statement for statement; the two differ only in name, so any
        /// change to the stream layout has to be made in both.
        /// </summary>
        public void LoadSelectionsFromComponents(IModelDoc2 iModelDoc2, object[] components, IModelDoc2 topLevelDocument, ComponentBodyHandler componentBodyHandler)
        {
            Settings55.SettingsRW.GenerateMaterialSelections = true;
            Settings55.SettingsRW.TransferSelectionsToRENNETOR = true;
            IModelDocExtension pModelDocExtension = null;
            cswaddin.IStorage CadStorage = null;
            
            try
            {
                // Get the sub-document's extension object.
                pModelDocExtension = iModelDoc2.Extension;
                // Check if the sub-document's IStorage object exists.
                CadStorage = (cswaddin.IStorage)pModelDocExtension.IGet3rdPartyStorageStore(_solidWorksSelectionsDocStorageName, false);
                if (CadStorage == null)
                {
                    return;
                }

                // Opens the memory file containing the saved selection list from CAD.  
                IStream pStream = null;
                CadStorage.OpenStream(_solidWorksSelectionsDocStreamName, new IntPtr(0), (uint)(STGM.STGM_READ | STGM.STGM_SHARE_EXCLUSIVE), 0, out pStream);

                STATSTG pStreatTstg = new STATSTG();
                pStream.Stat(out pStreatTstg, 0);

                // The whole stream is read into one buffer; every later offset, including those
                // inside the index text, is a position in this buffer.
                byte[] fileByteArray = new byte[pStreatTstg.cbSize];
                pStream.Read(fileByteArray, fileByteArray.Length, new IntPtr(0));

                int dataBufferSize = fileByteArray.Length;
                int indexOfCodeBlockVersion = fileByteArray.Length - 16;

                List<byte> tempList = new List<byte>();
                if (indexOfCodeBlockVersion > -1)
                {
                    for (int i = indexOfCodeBlockVersion; i < dataBufferSize - 8; i++)
                    {
                        tempList.Add((byte)fileByteArray.GetValue(i));
                    }
                }

                byte[] codeBlockVersionByteArray = tempList.ToArray();
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(codeBlockVersionByteArray);

                List<byte> tempList2 = new List<byte>();
                for (long j = 0; j < 8; j++)
                {
                    if (codeBlockVersionByteArray.Length != 0)
                        tempList2.Add((byte)codeBlockVersionByteArray.GetValue(j));
                }

                string codeBlockVersion = Encoding.ASCII.GetString(tempList2.ToArray());

                // Only version 1 is understood; for any other value nothing from this document is
                // added and the method still returns normally.
                if (codeBlockVersion != "" && int.Parse(codeBlockVersion) == _selectionVersion1)
                {
                    int indexOfCodeBlockSelection = fileByteArray.Length - 8;
                    List<byte> tempList3 = new List<byte>();
                    for (int k = indexOfCodeBlockSelection; k < dataBufferSize; k++)
                    {
                        tempList3.Add((byte)fileByteArray.GetValue(k));
                    }
                    byte[] codeBlockSelectionByteArray = tempList3.ToArray();
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(codeBlockSelectionByteArray);
                    long startLongSelection = BitConverter.ToInt64(codeBlockSelectionByteArray, 0);
                    List<byte> tempList4 = new List<byte>();
                    // Bytes from the stored offset up to the trailer form the index; an offset at
                    // or past the trailer start gives an empty index string.
                    for (long selectionindex = startLongSelection; selectionindex < dataBufferSize - 16; selectionindex++)
                    {
                        tempList4.Add((byte)fileByteArray.GetValue(selectionindex));
                    }
                    string codeBlockSelection = Encoding.ASCII.GetString(tempList4.ToArray());

                    AddSelectionsFromFileToDictionary(codeBlockSelection, fileByteArray, pModelDocExtension, components, topLevelDocument, componentBodyHandler);
                }

                return;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                //This is to release the memory resource when you read the file
                pModelDocExtension.IRelease3rdPartyStorageStore(_solidWorksSelectionsDocStorageName);
            }
        }
        /// <summary>
        /// Parses the index into raw entities, then resolves each against the current documents and
        /// records the result. modeldocextensions belongs to the document the list was read from;
        /// comparing it, or its Document, with topLevelDocument tells whether the list came from a
        /// sub-document. Assembly calls with a non-empty components array take the
        /// component-mapping path, and every other call resolves IDs directly in the active
        /// document.
        /// </summary>
        private void AddSelectionsFromFileToDictionary(string codeblock, byte[] bytearray, IModelDocExtension modeldocextensions, object[] components, IModelDoc2 topLevelDocument, ComponentBodyHandler componentBodyHandler)
        {
            //Parse the codeblock to get the content
            List<SelectionEntity> selectionList = GetBodyIdAndEntityIdFromCodeBlock(codeblock, bytearray);

            // An index with no complete body/entity pair leaves the dictionary and the handler
            // lists untouched.
            if (selectionList == null || selectionList.Count == 0)
                return;

            //To maintain the parent selection name in top level and other level save it in this list
            Dictionary<string, List<string>> parentSelectionNameDict = new Dictionary<string, List<string>>();
            List<SelectionEntity> filteredSelectionList = new List<SelectionEntity>();

            // Every parsed entity is flagged as loaded from a component before any filtering when
            // the list is mapped into an assembly's components.
            if (topLevelDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && components != null && components.Count() != 0)
            {
                //This is used to identify the component original body and enitites
                foreach (SelectionEntity selectionEntity in selectionList)
                {
                    selectionEntity.IsLoadedFromComponent = true;
                }
            }

            EntityUtils.ClearCachedEntities();
            // Filtering runs only when the list was read from a document other than the top-level
            // assembly. Example: if entities A and B share the selection name S and their body IDs
            // both resolve to feature Boss1, only A is kept. An entity whose body ID does not
            // resolve to a feature is always kept, and entities with no EntityId are left out in
            // this branch.
            if (topLevelDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && modeldocextensions != topLevelDocument.Extension)
            {
                foreach (SelectionEntity entityitem in selectionList)
                {
                    if (entityitem.EntityId != null && entityitem.EntityId.Length != 0)
                    {
                        // The stored body ID goes through SwUtils.UpdateBodyIds with the source
                        // document's extension before the lookup; the raw stored ID is not looked
                        // up here.
                        byte[] updatedBodyId = zalvitia.SwUtils.UpdateBodyIds(entityitem.ParentBodyId, modeldocextensions);
                        int error;
                        object entityBodyRefObj = modeldocextensions.GetObjectByPersistReference3(updatedBodyId, out error);
                        //Body level selections are handled seperately other level entities belonging to same parent need not be processed
                        if (entityBodyRefObj != null && entityBodyRefObj is IFeature)
                        {
                            if (!parentSelectionNameDict.ContainsKey(entityitem.ParentSelectionName))
                            {
                                parentSelectionNameDict.Add(entityitem.ParentSelectionName, new List<string>() { ((IFeature)entityBodyRefObj).Name });
                                filteredSelectionList.Add(entityitem);
                            }
                            else
                            {
                                if (!parentSelectionNameDict[entityitem.ParentSelectionName].Contains(((IFeature)entityBodyRefObj).Name))
                                {
                                    parentSelectionNameDict[entityitem.ParentSelectionName].Add(((IFeature)entityBodyRefObj).Name);
                                    filteredSelectionList.Add(entityitem);
                                }
                            }
                        }
                        else
                        {

                            filteredSelectionList.Add(entityitem);
                        }
                    }
                }
            }
            else
            {
             // No filtering: both names refer to the same list, so changes made to its items below
             // also appear through selectionList.
             filteredSelectionList = selectionList;   
            }

            if (topLevelDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && components != null && 
                components.Length != 0) // if any one of the conditions is not satisyfied then below code will crash as it has component array dependency
            {
                // The loaded entities are handed to the transfer handler for the source document
                // before any of them are resolved below.
                _swSelectionTransferHandler.AddSelectionEntitiesToLoadedSelectionEntities(modeldocextensions.Document, filteredSelectionList);
            }

            // Only entities with a non-empty EntityId are processed; all others are skipped
            // without being recorded.
            foreach (SelectionEntity entityitem in filteredSelectionList)
            {
                if (entityitem.EntityId != null && entityitem.EntityId.Length != 0)
                {
                    // Updated IDs are computed on both paths; the component path may later replace
                    // updatedBodyId with a feature reference and updatedEntityId with the
                    // current-level reference.
                    byte[] updatedBodyId = zalvitia.SwUtils.UpdateBodyIds(entityitem.ParentBodyId, modeldocextensions);
                    byte[] updatedEntityId = zalvitia.SwUtils.UpdateEntityIds(entityitem.EntityId, modeldocextensions);

                    if (topLevelDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && components != null && components.Count() != 0)
                    {
                        //Get individual component
                        foreach (IComponent2 _currentComponent in components)
                        {
                            if ((_currentComponent.GetModelDoc2() as IModelDoc2) == modeldocextensions.Document)
                            {
                                // This flag is only true for body and feature selections
                                bool isBodyFeatureWithProximitySelections = false;
                                int errorCode;
                                //Get features in the assembly and part level to tranfer across those selections
                                object topLevelfeatureObject1 = ((IModelDoc2)_currentComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(entityitem.ParentBodyId, out errorCode);
                                if (topLevelfeatureObject1 != null && topLevelfeatureObject1 is IFeature)
                                {
                                    //Feature selection and component has a proximity selections side
                                    isBodyFeatureWithProximitySelections = true;
                                }

                                object LevelEntityFeatureObject = ((IModelDoc2)_currentComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(entityitem.EntityId, out errorCode);
                                // Both the parent and the entity must resolve in the component's
                                // document; otherwise this component contributes nothing for this
                                // entity.
                                if (topLevelfeatureObject1 != null && LevelEntityFeatureObject != null)
                                {
                                    object currentCurrentLevelObject = null;
                                    IBody2 originLevelBody = null;
                                    // Starts as UNSUPPORTED and stays so when the entity is none
                                    // of the handled kinds and the parent is not a component.
                                    int currentEntityType = SelectionEntity.UNSUPPORTED;
                                    // A face under a feature parent is matched by name against the
                                    // component's features. On a match it becomes a body-feature
                                    // selection that points at the component-level feature, and
                                    // its body ID becomes that feature's reference in the
                                    // top-level document. Without a match the type stays FACE and
                                    // both the origin body and the current-level object stay null.
                                    if (LevelEntityFeatureObject is IFace2)
                                    {
                                        currentEntityType = SelectionEntity.FACE;
                                        if (!isBodyFeatureWithProximitySelections)
                                        {
                                            originLevelBody = (((IFace2)LevelEntityFeatureObject).GetBody()) as IBody2;
                                        }
                                        else
                                        {
                                            string featureNameToBeCompared = ((IFeature)topLevelfeatureObject1).Name;
                                            for (IFeature _compfeat = _currentComponent.FirstFeature(); _compfeat != null; _compfeat = _compfeat.GetNextFeature())
                                            {
                                                if (_compfeat.Name == featureNameToBeCompared)
                                                {
                                                    updatedBodyId = topLevelDocument.Extension.GetPersistReference3(_compfeat);
                                                    originLevelBody = (((IFace2)LevelEntityFeatureObject).GetBody()) as IBody2;
                                                    currentEntityType = SelectionEntity.BODYFEATURE;
                                                    currentCurrentLevelObject = _compfeat;
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                    else if (LevelEntityFeatureObject is IEdge)
                                    {
                                        currentEntityType = SelectionEntity.EDGE;
                                        originLevelBody = ((IEdge)LevelEntityFeatureObject).GetBody();
                                    }
                                    else if (LevelEntityFeatureObject is IVertex)
                                    {
                                        currentEntityType = SelectionEntity.VERTEX;
                                        // A vertex gives no body directly here, so the body of its
                                        // first edge is used.
                                        originLevelBody = ((IEdge)((IVertex)LevelEntityFeatureObject).GetEdges()[0]).GetBody();
                                    }
                                    else if (LevelEntityFeatureObject is Surface)
                                    {
                                        currentEntityType = SelectionEntity.SURFACEBODY;
                                        originLevelBody = (Surface)LevelEntityFeatureObject as IBody2;
                                    }
                                    else if (LevelEntityFeatureObject is IBody2)
                                    {
                                        // Sheet bodies count as surface bodies; every other body
                                        // type counts as a solid body.
                                        if (((IBody2)LevelEntityFeatureObject).GetType() == (int)swBodyType_e.swSheetBody)
                                        {
                                            currentEntityType = SelectionEntity.SURFACEBODY;
                                        }
                                        else
                                        {
                                            currentEntityType = SelectionEntity.SOLIDBODY;
                                        }

                                        originLevelBody = LevelEntityFeatureObject as IBody2;
                                        if (originLevelBody != null)
                                        {
                                            object bodiesInfo;
                                            // Finds the component-level body with the same name as
                                            // the stored body; the first name match wins, and no
                                            // match leaves the current-level object null.
                                            foreach (IBody2 _compBody2 in _currentComponent.GetBodies3((int)swBodyType_e.swAllBodies, out bodiesInfo))
                                            {
                                                if (_compBody2.Name == originLevelBody.Name)
                                                {
                                                    currentCurrentLevelObject = _compBody2;
                                                    break;
                                                }
                                            }
                                        }

                                        if (topLevelfeatureObject1 is IFeature) // for bad bodies we get Nxx resluts which is not true and crashes
                                        {
                                            // When the parent resolved to a feature, the component
                                            // feature of the same name overrides the body found by
                                            // name: the body of that feature's first face becomes
                                            // the current-level object and the feature's top-level
                                            // reference becomes the body ID.
                                            string featureNameToBeCompared = ((IFeature)topLevelfeatureObject1).Name;
                                            for (IFeature _compfeat = _currentComponent.FirstFeature(); _compfeat != null; _compfeat = _compfeat.GetNextFeature())
                                            {
                                                if (_compfeat.Name == featureNameToBeCompared)
                                                {
                                                    updatedBodyId = topLevelDocument.Extension.GetPersistReference3(_compfeat);
                                                    currentCurrentLevelObject = ((IFace)_compfeat.GetFaces()[0]).GetBody() as IBody2;
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                    else if (LevelEntityFeatureObject is IFeature)
                                    {
                                        // A feature entity's body comes from IGetBody2. When that
                                        // is null and the parent is a helix or reference-curve
                                        // feature, the component feature of the same name becomes
                                        // the current-level object.
                                        currentEntityType = SelectionEntity.BODYFEATURE;
                                        originLevelBody = ((IFeature)LevelEntityFeatureObject).IGetBody2();
                                        if (originLevelBody == null)
                                        {
                                            if (topLevelfeatureObject1 is IFeature && 
                                                (((IEntity)topLevelfeatureObject1).GetType() == (int)swSelectType_e.swSelHELIX ||
                                                 ((IEntity)topLevelfeatureObject1).GetType() == (int)swSelectType_e.swSelREFCURVES))
                                            {
                                                //This is used to handle the proximity selections on component top level features
                                                string featureNameToBeCompared = ((IFeature)topLevelfeatureObject1).Name;
                                                for (IFeature _compfeat = _currentComponent.FirstFeature(); _compfeat != null; _compfeat = _compfeat.GetNextFeature())
                                                {
                                                    if (_compfeat.Name == featureNameToBeCompared)
                                                    {
                                                        updatedBodyId = topLevelDocument.Extension.GetPersistReference3(_compfeat);
                                                        currentCurrentLevelObject = _compfeat;
                                                        break;
                                                    }
                                                }
                                            }

                                        }

                                    }
                                    else if (topLevelfeatureObject1 is IComponent2)
                                    {
                                        // Component selections set only the type here; no origin
                                        // body or current-level object is found for them.
                                        currentEntityType = SelectionEntity.COMPONENT;
                                    }

                                    
                                    
                                    // Only face, edge and vertex selections that found an origin
                                    // body are mapped through EntityUtils to an entity at the
                                    // current level; body, component and feature selections keep
                                    // the object found above.
                                    if (currentEntityType != SelectionEntity.SOLIDBODY && currentEntityType != SelectionEntity.SURFACEBODY &&
                                        currentEntityType != SelectionEntity.COMPONENT && currentEntityType != SelectionEntity.BODYFEATURE && originLevelBody != null)
                                    {

                                        if (topLevelDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && components!=null && components.Length !=0)
                                        {
                                            // Generated names are refreshed only when the active
                                            // document is an assembly, and at most once per model
                                            // document for this instance: the delete runs before
                                            // the generate, and processedModelDocs then records
                                            // the document so other instances of the same part
                                            // skip the work.
                                            if (((IModelDoc2)SwApp.ActiveDoc).GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                                            {
                                                IModelDoc2 _currentModelDoc2 = _currentComponent.GetModelDoc2();
                                                if (_currentModelDoc2 != null && !processedModelDocs.Contains(_currentModelDoc2))
                                                {
                                                    object[] _currentComponent2Array = { _currentComponent };
                                                    //First delete all existing RENNETOR generation name on entities
                                                    //Delete the existing RENNETOR generation names on the entities
                                                    EntityUtils.DeleteRENNETORNamesOnEntities(_currentComponent2Array);
                                                    //Generate all the RENNETOR generation names
                                                    EntityUtils.GenerateRENNETORNamesOnEntities(_currentComponent);
                                                    processedModelDocs.Add(_currentModelDoc2);
                                                }
                                            }
                                        }
                                        // The current-level body is looked up from the origin body
                                        // for this component instance, then used together with the
                                        // entity to find the matching entity in the top-level
                                        // document.
                                        currentCurrentLevelObject = EntityUtils.GetCurrentLevelEntity(LevelEntityFeatureObject, componentBodyHandler.GetCurrentLevelBodyFromOriginBody(originLevelBody, _currentComponent), _currentComponent, topLevelDocument);
                                    }
                                    // A new entity is built for every component instance instead
                                    // of reusing entityitem, so each instance's result carries its
                                    // own IDs and objects.
                                    SelectionEntity selectionEntity = new SelectionEntity();
                                    selectionEntity.ParentSelectionName = entityitem.ParentSelectionName;
                                    selectionEntity.SelectionEntityType = currentEntityType;
                                    //Origin of the entity when it is in the other level
                                    selectionEntity.SelectionEntityOrigin = LevelEntityFeatureObject;
                                    // Entity object on the current level top most amybe assembly
                                    selectionEntity.SelectionEntityObjectCurrentLevel = currentCurrentLevelObject;
                                    selectionEntity.IsLoadedFromComponent = true;
                                    // DocumentName is the active document's title, not the source
                                    // document's.
                                    selectionEntity.DocumentName = ((IModelDoc2)SwApp.ActiveDoc).GetTitle();
                                    // LoadedSelectionName keeps the name read from the file, so it
                                    // stays unchanged if a type suffix is later added to
                                    // ParentSelectionName.
                                    selectionEntity.LoadedSelectionName = entityitem.ParentSelectionName;
                                    //If body/Feature based selections
                                    //1) Body/feature inside component - Fill the Parentname and Point at the Parentbody only
                                    //2) Face/Edge/Vertex selections - Fill the parent name and add the parent body as well
                                    byte[] currentLevelBodyId;
                                    // Feature-based selections keep updatedBodyId, which holds the
                                    // top-level feature reference when a matching feature was
                                    // found and the UpdateBodyIds result otherwise. Other
                                    // selections take the persistent reference of the
                                    // current-level body in the active document.
                                    if (isBodyFeatureWithProximitySelections)
                                    {
                                        currentLevelBodyId = updatedBodyId;
                                    }
                                    else
                                    {
                                        //Get persistRefid of the current level body
                                        currentLevelBodyId = ((IModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(componentBodyHandler.GetCurrentLevelBodyFromOriginBody(originLevelBody, _currentComponent));
                                    }
                                    // When no reference can be made, the body ID stored in the
                                    // file is kept instead.
                                    if (currentLevelBodyId != null)
                                    {
                                        selectionEntity.ParentBodyId = currentLevelBodyId;
                                    }
                                    else
                                    {
                                        selectionEntity.ParentBodyId = entityitem.ParentBodyId;
                                    }

                                    //Get persistRefid of the current level feature
                                    updatedEntityId = ((IModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(selectionEntity.SelectionEntityObjectCurrentLevel);
                                    if (updatedEntityId != null)
                                    {
                                        selectionEntity.EntityId = updatedEntityId;
                                    }
                                    else
                                    {
                                        selectionEntity.EntityId = entityitem.EntityId;
                                    }

                                    // The key is the component's Name2, so all entities of one
                                    // instance collect in one list. The first entity for a
                                    // component is always added and registered in the selection
                                    // list, the transfer list and the name mapping.
                                    if (!m_IModelDocSelections.ContainsKey(_currentComponent.Name2))
                                    {
                                        selectionEntity.IsMigratedOrMerged = true;
                                        m_IModelDocSelections.Add(_currentComponent.Name2, new List<SelectionEntity>() { selectionEntity });
                                        _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionEntity.ParentSelectionName, selectionEntity.ParentBodyId, updatedEntityId);
                                        _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionEntity.ParentSelectionName, selectionEntity.ParentBodyId, updatedEntityId);
                                        _swSelectionTransferHandler.AddSelectionNameToNewAndLoadedSelectionName(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentSelectionName);
                                    }
                                    else
                                    {
                                        // Gathers every existing entity, across all components,
                                        // whose selection name equals the new one. Grouping them
                                        // by that name gives at most one key, so the check below
                                        // only asks whether the name is already used anywhere.
                                        List<SelectionEntity> selectionListOfParentName = new List<SelectionEntity>();
                                        foreach(string _modeldocname in m_IModelDocSelections.Keys)
                                        {
                                            foreach(SelectionEntity _selectionEntityTemp in m_IModelDocSelections[_modeldocname])
                                            {
                                                if(_selectionEntityTemp.ParentSelectionName == selectionEntity.ParentSelectionName)
                                                {
                                                    selectionListOfParentName.Add(_selectionEntityTemp);
                                                }
                                            }
                                        }
                                        Dictionary<string, List<SelectionEntity>> _tempSelDictLevel2 = new Dictionary<string, List<SelectionEntity>>();
                                        foreach (SelectionEntity _selectionEntityTemp2 in selectionListOfParentName)
                                        {
                                            if (!_tempSelDictLevel2.ContainsKey(_selectionEntityTemp2.ParentSelectionName))
                                            {
                                                _tempSelDictLevel2.Add(_selectionEntityTemp2.ParentSelectionName, new List<SelectionEntity>() { _selectionEntityTemp2 });
                                            }
                                            else
                                            {
                                                _tempSelDictLevel2[_selectionEntityTemp2.ParentSelectionName].Add(_selectionEntityTemp2);
                                            }
                                        }

                                        // First use of this selection name in this load: the
                                        // entity is added to the component's list and registered,
                                        // as for a new component.
                                        if (!_tempSelDictLevel2.ContainsKey(selectionEntity.ParentSelectionName))
                                        {
                                            selectionEntity.IsMigratedOrMerged = true;
                                            //Adding the new entity to global dictionary for assigning features to entities
                                            m_IModelDocSelections[_currentComponent.Name2].Add(selectionEntity);
                                            _tempSelDictLevel2.Add(selectionEntity.ParentSelectionName, new List<SelectionEntity>() { selectionEntity });
                                            _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionEntity.ParentSelectionName, selectionEntity.ParentBodyId, updatedEntityId);
                                            _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionEntity.ParentSelectionName, selectionEntity.ParentBodyId, updatedEntityId);
                                            _swSelectionTransferHandler.AddSelectionNameToNewAndLoadedSelectionName(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentSelectionName);

                                        }
                                        else
                                        {
                                            // If an existing entity with this name already points
                                            // at the same current-level object (compared with ==),
                                            // the new one is linked to it instead of being added,
                                            // so one object reached through several instances is
                                            // recorded once.
                                            bool isCurrentLevelEntityAlreadyPresent = false;
                                            foreach (SelectionEntity _selectionEntityMerge in _tempSelDictLevel2[selectionEntity.ParentSelectionName])
                                            {
                                                if (_selectionEntityMerge.SelectionEntityObjectCurrentLevel == selectionEntity.SelectionEntityObjectCurrentLevel)
                                                {
                                                    isCurrentLevelEntityAlreadyPresent = true;
                                                    _selectionEntityMerge.AddLinkedSelection(selectionEntity);
                                                    break;
                                                }
                                            }

                                            //Handle entity migration and mixed type selection migration
                                            //Mixed selection and has to migrate
                                            if (!isCurrentLevelEntityAlreadyPresent && _tempSelDictLevel2[selectionEntity.ParentSelectionName][0].SelectionEntityType != selectionEntity.SelectionEntityType)
                                            {
                                                if (selectionEntity.SelectionEntityType == SelectionEntity.EDGE)
                                                {
                                                    selectionEntity.ParentSelectionName = selectionEntity.ParentSelectionName + ".edge";
                                                }
                                                else if (selectionEntity.SelectionEntityType == SelectionEntity.FACE)
                                                {
                                                    selectionEntity.ParentSelectionName = selectionEntity.ParentSelectionName + ".surface";
                                                }
                                                else if (selectionEntity.SelectionEntityType == SelectionEntity.VERTEX)
                                                {
                                                    selectionEntity.ParentSelectionName = selectionEntity.ParentSelectionName + ".vertex";
                                                }
                                                else if (selectionEntity.SelectionEntityType == SelectionEntity.SOLIDBODY)
                                                {
                                                    //if current level is face it gives error on multiple bodies and leads to wrong parent name save in RENNETOR
                                                    if(_tempSelDictLevel2[selectionEntity.ParentSelectionName][0].SelectionEntityType != SelectionEntity.FACE)
                                                    {
                                                        selectionEntity.ParentSelectionName = selectionEntity.ParentSelectionName + ".solObj";
                                                    }
                                                }
                                                else if (selectionEntity.SelectionEntityType == SelectionEntity.SURFACEBODY)
                                                {
                                                    selectionEntity.ParentSelectionName = selectionEntity.ParentSelectionName + ".surfObj";
                                                }
                                                selectionEntity.IsMigratedOrMerged = true;
                                            }

                                            // An unlinked entity is added only if its type equals
                                            // the type EntityTypeHandler reports for its
                                            // current-level object; otherwise it is dropped.
                                            // Registration uses the possibly suffixed name, while
                                            // the name mapping receives the original name for both
                                            // arguments.
                                            if ((selectionEntity.SelectionEntityType == EntityTypeHandler.GetEntityType(selectionEntity.SelectionEntityObjectCurrentLevel)) && (!isCurrentLevelEntityAlreadyPresent))
                                            {
                                                selectionEntity.IsMigratedOrMerged = true;
                                                m_IModelDocSelections[_currentComponent.Name2].Add(selectionEntity);
                                                _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionEntity.ParentSelectionName, selectionEntity.ParentBodyId, updatedEntityId);
                                                _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionEntity.ParentSelectionName, selectionEntity.ParentBodyId, updatedEntityId);
                                                _swSelectionTransferHandler.AddSelectionNameToNewAndLoadedSelectionName(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentSelectionName);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Parts, and assemblies without a component array, resolve both updated
                        // IDs directly in the active document; featureObject is the entity and
                        // LevelEntityFeatureObject is the body or feature it belongs to.
                        int errorCode;
                        object featureObject = ((IModelDoc2)SwApp.ActiveDoc).Extension.GetObjectByPersistReference3(updatedEntityId, out errorCode);
                        object LevelEntityFeatureObject = ((IModelDoc2)SwApp.ActiveDoc).Extension.GetObjectByPersistReference3(updatedBodyId, out errorCode);
                        int objectType = EntityTypeHandler.GetEntityType(featureObject);
                        entityitem.SelectionEntityType = objectType;
                        // Only a list read from the top-level document itself records an origin;
                        // lists read from other documents leave the origin null.
                        if (modeldocextensions.Document == topLevelDocument)
                        {
                            entityitem.SelectionEntityOrigin = entityitem.SelectionEntityObjectCurrentLevel = featureObject;
                        }
                        else
                        {
                            entityitem.SelectionEntityObjectCurrentLevel = featureObject;
                            entityitem.SelectionEntityOrigin = null;
                        }
                        // Directly resolved entities are marked as not migrated, unlike every
                        // entity the component path adds to the dictionary.
                        entityitem.IsMigratedOrMerged = false;
                        entityitem.DocumentName = ((IModelDoc2)SwApp.ActiveDoc).GetTitle();

                        // In a part, entries are keyed by the active document's title and
                        // registered with the updated IDs, not the stored ones.
                        if ((topLevelDocument.GetType() == (int)swDocumentTypes_e.swDocPART))
                        {

                            if (!m_IModelDocSelections.ContainsKey(entityitem.DocumentName))
                            {
                                m_IModelDocSelections.Add(entityitem.DocumentName, new List<SelectionEntity>() { entityitem });
                            }
                            else
                            {
                                m_IModelDocSelections[entityitem.DocumentName].Add(entityitem);
                            }

                            _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, updatedBodyId, updatedEntityId);
                            _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, updatedBodyId, updatedEntityId);
                        }
                        else
                        {
                            int entityType = EntityTypeHandler.GetEntityType(featureObject);
                            // BodyType classifies the parent object and entityType the entity;
                            // together they detect a whole body selected through its feature.
                            int BodyType = BodyTypeHandler.GetBodyType(LevelEntityFeatureObject);

                            // The owning component comes from the entity itself, from the body
                            // through componentBodyHandler, or, when the entity does not resolve
                            // but a body ID is stored, from the parent object; an entity with no
                            // component is skipped.
                            IComponent2 component;
                            if (featureObject is IEntity)
                            {
                                component = ((IEntity)featureObject).GetComponent() as IComponent2;
                            }
                            else if (featureObject is IBody2)
                            {
                                component = componentBodyHandler.GetComponentFromBody(featureObject as IBody2);
                            }
                            else if (featureObject == null && entityitem.ParentBodyId != null && entityitem.ParentBodyId.Length != 0)
                            {
                                component = LevelEntityFeatureObject as IComponent2;
                                if (component == null)
                                    continue;
                            }
                            else
                            {
                                component = null;
                                continue;
                            }

                            if (!m_IModelDocSelections.ContainsKey(component.Name2))
                            {
                                // A body selected through a body feature is checked: if the
                                // feature's face count differs from the body's, the body is split
                                // into one FACE entity per face, and if the counts are equal it is
                                // registered as a solid body.
                                if ((BodyType == SelectionEntity.BODYFEATURE && entityType == SelectionEntity.SOLIDBODY) ||
                                    (BodyType == SelectionEntity.BODYFEATURE && entityType == SelectionEntity.SURFACEBODY))
                                {
                                    // Weld members skip the face-count check and are stored as the
                                    // entity itself, like any other selection.
                                    if (((IFeature)LevelEntityFeatureObject).GetTypeName2() != "WeldMemberFeat")
                                    {
                                        if (((IFeature)LevelEntityFeatureObject).GetFaceCount() != ((IBody2)featureObject).GetFaces().Length)
                                        {
                                            // Each face becomes its own entity, built from its
                                            // persistent reference in the active document, sharing
                                            // the selection name and the stored body ID, and
                                            // registered with that entity's EntityId.
                                            foreach (IFace2 face in ((IBody2)featureObject).GetFaces())
                                            {
                                                SelectionEntity _entityitem = new SelectionEntity(((IModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(face));
                                                _entityitem.ParentSelectionName = entityitem.ParentSelectionName;
                                                _entityitem.SelectionEntityObjectCurrentLevel = face;
                                                _entityitem.SelectionEntityOrigin = face;
                                                _entityitem.SelectionEntityType = SelectionEntity.FACE;
                                                _entityitem.FeatureOutputType = SelectionEntity.FACE;
                                                _entityitem.IsLoadedFromComponent = false;
                                                _entityitem.ParentBodyId = entityitem.ParentBodyId;

                                                if (!m_IModelDocSelections.ContainsKey(component.Name2))
                                                {
                                                    m_IModelDocSelections.Add(component.Name2, new List<SelectionEntity>() { _entityitem });
                                                }
                                                else
                                                {
                                                    m_IModelDocSelections[component.Name2].Add(_entityitem);
                                                }

                                                _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), _entityitem.ParentSelectionName, _entityitem.ParentBodyId, _entityitem.EntityId);
                                                _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), _entityitem.ParentSelectionName, _entityitem.ParentBodyId, _entityitem.EntityId);
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            // Equal face counts register the entity as a solid
                                            // body in both lists; no dictionary key is created for
                                            // the component in this case.
                                            entityitem.FeatureOutputType = SelectionEntity.SOLIDBODY;
                                            entityitem.SelectionEntityType = SelectionEntity.SOLIDBODY;
                                            _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentBodyId, entityitem.EntityId);
                                            _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentBodyId, entityitem.EntityId);
                                            continue;
                                        }
                                    }
                                }
                                // Any other entity opens the component's list and is registered
                                // with the IDs stored in the file, not the updated ones.
                                m_IModelDocSelections.Add(component.Name2, new List<SelectionEntity>() { entityitem });
                                _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentBodyId, entityitem.EntityId);
                                _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentBodyId, entityitem.EntityId);
                            }
                            else
                            {
                                // Same checks as the first-entry branch, except that split faces
                                // are appended to the component's existing list.
                                if ((BodyType == SelectionEntity.BODYFEATURE && entityType == SelectionEntity.SOLIDBODY) ||
                                    (BodyType == SelectionEntity.BODYFEATURE && entityType == SelectionEntity.SURFACEBODY))
                                {
                                    if (((IFeature)LevelEntityFeatureObject).GetTypeName2() != "WeldMemberFeat")
                                    {
                                        if (((IFeature)LevelEntityFeatureObject).GetFaceCount() == ((IBody2)featureObject).GetFaces().Length)
                                        {
                                            // When the face counts match, the body is kept as a
                                            // whole solid body, as in the first-entry branch.
                                            entityitem.FeatureOutputType = SelectionEntity.SOLIDBODY;
                                            entityitem.SelectionEntityType = SelectionEntity.SOLIDBODY;
                                            _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentBodyId, entityitem.EntityId);
                                            _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentBodyId, entityitem.EntityId);
                                            continue;
                                        }
                                        // Unequal face counts: the body is replaced by its faces,
                                        // each appended to the existing list and registered.
                                        foreach (IFace2 face in ((IBody2)featureObject).GetFaces())
                                        {
                                            SelectionEntity _entityitem = new SelectionEntity(((IModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(face));
                                            _entityitem.ParentSelectionName = entityitem.ParentSelectionName;
                                            _entityitem.SelectionEntityObjectCurrentLevel = face;
                                            _entityitem.SelectionEntityOrigin = face;
                                            _entityitem.SelectionEntityType = SelectionEntity.FACE;
                                            _entityitem.FeatureOutputType = SelectionEntity.FACE;
                                            _entityitem.IsLoadedFromComponent = false;
                                            _entityitem.ParentBodyId = entityitem.ParentBodyId;
                                            m_IModelDocSelections[component.Name2].Add(_entityitem);

                                            _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), _entityitem.ParentSelectionName, _entityitem.ParentBodyId, _entityitem.EntityId);
                                            _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), _entityitem.ParentSelectionName, _entityitem.ParentBodyId, _entityitem.EntityId);
                                        }
                                        continue;
                                    }
                                }
                                // Plain entities are appended and registered with their stored
                                // IDs.
                                m_IModelDocSelections[component.Name2].Add(entityitem);
                                _CADSelectionHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentBodyId, entityitem.EntityId);
                                _CADSelectionHandler.AddToTransferSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), entityitem.ParentSelectionName, entityitem.ParentBodyId, entityitem.EntityId);

                            }

                        }

                    }
                }
            }

        }

        /// <summary>
        /// Turns the index text into entities. The text is a flat list of type,start,end triples
        /// whose inclusive positions point into the full stream buffer: sel sets the current name,
        /// bdy the current body ID, ent an entity ID, and unknown types are ignored. Example:
        /// sel,0,3,bdy,4,9,ent,10,15,ent,16,20 yields two entities named by bytes 0 to 3, both
        /// carrying the 6-byte body ID from bytes 4 to 9.
        /// </summary>
        private List<SelectionEntity> GetBodyIdAndEntityIdFromCodeBlock(string codeblock, byte[] bytearray)
        {
            byte[] codeBlockByteArray = bytearray;
            long bodyIdLength = 0;
            byte[] bodyIdByteArray = null, entityIdByteArray = null;
            string selectionName = "";
            List<SelectionEntity> selectionList = new List<SelectionEntity>();

            // The field count is expected to be a multiple of three; otherwise the index access
            // throws and the caller's catch ends the load.
            string[] res = codeblock.Split(new char[] { ',' });
            for (int i = 0; i < res.Length; i = i + 3)
            {
                string type = res[i];
                string start = res[i + 1];
                string end = res[i + 2];
                switch (type)
                {
                    case "sel":
                        List<byte> selNameBytes = new List<byte>();
                        // End is inclusive: start 0 and end 3 read four bytes.
                        for (long j = long.Parse(start); j <= long.Parse(end); j++)
                        {
                            selNameBytes.Add((byte)codeBlockByteArray.GetValue(j));
                        }
                        selectionName = Encoding.ASCII.GetString(selNameBytes.ToArray());
                        break;
                    case "bdy":
                        // Length is end minus start plus one, matching the inclusive range, so
                        // bdy,4,9 copies 6 bytes.
                        bodyIdLength = (long.Parse(end) - long.Parse(start)) + 1;
                        bodyIdByteArray = new byte[bodyIdLength];
                        Array.Copy(codeBlockByteArray, long.Parse(start), bodyIdByteArray, 0, bodyIdLength);
                        break;
                    case "ent":
                        long entityIdLength = (long.Parse(end) - long.Parse(start)) + 1;
                        entityIdByteArray = new byte[entityIdLength];
                        Array.Copy(codeBlockByteArray, long.Parse(start), entityIdByteArray, 0, entityIdLength);
                        break;
                }
                // An entity is emitted as soon as both IDs are set. Only the entity ID is reset,
                // so the body ID and the name carry over to every later ent until the next bdy or
                // sel.
                if (bodyIdByteArray != null && entityIdByteArray != null && (bodyIdByteArray.Length != 0 || entityIdByteArray.Length != 0))
                {
                    SelectionEntity selectionEntity = new SelectionEntity(entityIdByteArray) { ParentBodyId = bodyIdByteArray, ParentSelectionName = selectionName };
                    selectionList.Add(selectionEntity);
                    entityIdByteArray = null;
                }
            }
            return selectionList;
        }
    }
}
