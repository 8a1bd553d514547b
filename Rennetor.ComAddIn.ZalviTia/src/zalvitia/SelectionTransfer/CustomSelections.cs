/*
 * Builds the text block that describes each named custom selection of a SOLIDWORKS part or
 * assembly component. Stored persistent ids of bodies, faces, edges and vertices are matched
 * against body maps from AssocGlobalMap and written as "SelectionId:", "BodyId: BodyMin",
 * "BodySel: BodyMin", "FaceSel:" and "SelectionLevel:" lines. A public entry point fetches the
 * selection names, and TraverseSelectionList runs InitializeSelections and then TraverseBodyIdList
 * for each name. Each stored body id goes to ProcessPartBody or ProcessAssemblyBody, which
 * dispatch on the type of the object the id resolves to. Text is staged in the part, assembly,
 * entity and intermediate builders and only copied into m_MainStrBuildr when a selection resolves,
 * while the flags, m_FeatureBodyId and m_FeatureDictionary carry state between steps. Names that
 * resolve to nothing are reported as empty selections, and two static fields are shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.LiveLink.SOLIDWORKS.Core;
using SolidWorks.Interop.sldworks;


namespace zalvitia.SelectionTransfer
{
    /// <summary>
    /// Holds per-run scratch state for one document or component. m_MainStrBuildr is never cleared,
    /// so calling a public method twice on the same instance appends a second copy of the output.
    /// </summary>
    public class CustomSelections
    {

        /// <summary>
        /// Part-side staging text: "BodyId: BodyMin" or "BodySel: BodyMin" followed by body map
        /// text. AppendEntityAndBodySelections copies it into m_StrBuildrIntermediate.
        /// </summary>
        private StringBuilder m_StrBuildrPart;
        /// <summary>
        /// Block for the selection name being processed: header lines, then body and entity lines.
        /// It reaches m_MainStrBuildr only when the selection resolves; otherwise it is cleared.
        /// </summary>
        private StringBuilder m_StrBuildrIntermediate;
        /// <summary>
        /// Assembly-side counterpart of m_StrBuildrPart. It holds body selection text and the
        /// "BodyId: BodyMin" prefix for component bodies.
        /// </summary>
        private StringBuilder m_strBuildrAsse;
        /// <summary>
        /// Holds the body map text and the "FaceSel:", "EdgeSel:" or "VertexSel:" label line of a
        /// non-feature entity selection until it is merged into the intermediate block.
        /// </summary>
        private StringBuilder m_StrBuildrEntity;
        /// <summary>
        /// Final result returned by both public methods. It only grows through appends of
        /// m_StrBuildrIntermediate and newline trimming.
        /// </summary>
        private StringBuilder m_MainStrBuildr;

        private ModelDocExtension m_Modeldocextensions;
        private PartDoc m_PartDoc;
        private IComponent2 m_AssemblyComponent;
        private SwSelectionTransferHandler m_SwSelectionTransferHandler;
        private AssocGlobalMap m_AssocGlobalMap;
        private IModelDoc2 m_SolidWorksDoc;

        /// <summary>
        /// Maps a body feature's body id to the face persistent ids selected on it. The
        /// ByteArrayComparer makes keys compare by content. InitializeSelections recreates it and
        /// TraverseSelectionList clears it after each name, so entries never leak between
        /// selections.
        /// </summary>
        private Dictionary<byte[], List<byte[]>> m_FeatureDictionary;

        private string m_SelectionName = "";
        private string m_InstanceName = "";

        private Feature m_SelectedFeature;
        private IFeature m_FeatureObject;
        private List<byte[]> m_UpdatedPatternEntityList;

        /// <summary>
        /// Stored body ids of the current selection name, as returned by GetBodyIdList. Null or
        /// empty entries are skipped during traversal.
        /// </summary>
        private List<byte[]> m_BodyIdList;

        /// <summary>
        /// Status codes handed back through out parameters. Most helpers first set NOT_FOUND and
        /// switch to OK only after they append or record something.
        /// </summary>
        public static readonly int OK = 0;
        public static readonly int NOT_FOUND = 1;

        /// <summary>
        /// True when the current body id stands for a whole body rather than faces, edges or
        /// vertices on it. It decides whether entity lookup runs and which builder text is
        /// committed.
        /// </summary>
        private bool m_IsBodySelection = false;
        /// <summary>
        /// True once the selection is known to come from a body feature. Body feature faces are
        /// gathered into m_FeatureDictionary and written only when the last body id is reached.
        /// </summary>
        private bool m_IsBodyFeature = false;
        /// <summary>
        /// Written as the out value of SwUtils.AssyFeaturesApplied and read right after each call
        /// to choose between the paths with and without assembly features.
        /// </summary>
        private bool m_BodyExists = false;
        /// <summary>
        /// Static, so it is shared by every instance, and each constructor call overwrites it.
        /// GetAssocBodyMapDictionary reads it to decide whether global body maps that do not
        /// resolve to a body are added.
        /// </summary>
        private static bool m_ContainsCurveFeatures = false;
        /// <summary>
        /// Set when a whole-component block has been staged for the current name. For assemblies
        /// InitializeSelections resets it, and ProcessAssemblyBody checks it before discarding the
        /// header.
        /// </summary>
        private bool componentSel = false;

        /// <summary>
        /// Body id of the body feature of the current selection. It is taken from the feature's
        /// faces, a body folder transfer id or a pattern body, and it keys m_FeatureDictionary.
        /// </summary>
        private byte[] m_FeatureBodyId;
        /// <summary>
        /// Counts down over m_BodyIdList. It reaches zero on the last id, which is when pending
        /// feature faces are written and the part block is committed.
        /// </summary>
        private int m_NumBodies;

        /// <summary>
        /// Static and shared by every instance. It maps each stored body id that still resolves to
        /// the persistent id read back from the resolved object. InitializeSelections replaces it
        /// per name before GetBodyIdList fills it, and lookups use the re-read id.
        /// </summary>
        private static Dictionary<byte[], byte[]> m_UpdatedBodyIdDictionaryOldNew;



        /// <summary>
        /// Collects the custom selections of a part or an assembly component.
        /// </summary>
        /// <param name="iModelDoc2"> The ModelDoc2 object to be used to collect selections on demand </param>
        /// <param name="partDoc"> The partDoc object to be used </param>
        /// <param name="assemblycomponent"> The assembly component to be used</param>
        /// <param name="swSelectionTransferHandler"> Used for easy access to transferHandler methods and data</param>
        /// <param name="assocGlobalMap"> Used for easy access to the AssocGlobalMap </param>
        /// <param name="instanceName"> The instance Name. </param>
        /// <param name="containsCurveFeatures"> Whether the geometry contains curve features. </param>
        public CustomSelections(IModelDoc2 iModelDoc2, PartDoc partDoc, IComponent2 assemblycomponent, SwSelectionTransferHandler swSelectionTransferHandler, AssocGlobalMap assocGlobalMap, string instanceName, bool containsCurveFeatures)
        {
            // When transfer is disabled the constructor returns before any field is set. Both
            // public methods check the same setting first and return an empty builder without
            // touching those fields.
            if (!Settings52a.SettingsRW.TransferSelectionsToRENNETOR)
            {
                return;
            }

            m_MainStrBuildr = new StringBuilder();
            m_SolidWorksDoc = iModelDoc2;
            m_AssocGlobalMap = assocGlobalMap;
            // Reads Extension from the document, so iModelDoc2 must not be null. Every persistent
            // id lookup in this class goes through this extension.
            m_Modeldocextensions = m_SolidWorksDoc.Extension;
            m_SwSelectionTransferHandler = swSelectionTransferHandler;
            m_PartDoc = partDoc;
            m_AssemblyComponent = assemblycomponent;
            m_InstanceName = instanceName;

            m_StrBuildrEntity = new StringBuilder();
            m_StrBuildrIntermediate = new StringBuilder();
            m_StrBuildrPart = new StringBuilder();
            m_strBuildrAsse = new StringBuilder();
            // Overwrites the shared static flag, so the value from the latest constructor call
            // applies to every instance.
            m_ContainsCurveFeatures = containsCurveFeatures;
        }

        /// <summary>
        /// Part entry point. It traverses every selection name and collects the names that did not
        /// resolve. After trimming one trailing newline, it adds those names as empty selections
        /// through SwUtils and strips a leading newline before returning the main builder.
        /// </summary>
        public StringBuilder GetCustomSelectionPart()
        {

            if (!Settings52a.SettingsRW.TransferSelectionsToRENNETOR)
            {
                return new StringBuilder();
            }

            // Starts as an empty list so the count check below works when no selection names
            // exist.
            var emptySelectionList = new List<string>();

            List<string> selectionNameList = GetSelectionsList();

            if (selectionNameList != null)
            {
                emptySelectionList=TraverseSelectionList(selectionNameList);
            }

            // The trailing newline is trimmed before empty selections are appended so no blank
            // line sits between the found and the empty entries.
            RemoveTrailingNewLine(m_MainStrBuildr);

            // the selections that were not found are added as empty selections:
            if (emptySelectionList.Count != 0)
            {
                // No component is passed here (null), because in the part path every unresolved
                // name is written into the text itself.
                SwUtils.AddEmptySelectionsToStrBuildr(ref m_MainStrBuildr, emptySelectionList, null, m_SolidWorksDoc, "");
            }

            // remove newline if first line is : "\r\n"
            if (m_MainStrBuildr.ToString().StartsWith(Environment.NewLine))
            {
                // Removes two characters, the length of "\r\n" that the check above matches as
                // Environment.NewLine.
                m_MainStrBuildr.Remove(0, 2);
            }

            return m_MainStrBuildr;
        }


        /// <summary>
        /// Assembly entry point. It writes no empty-selection text. Instead it records the
        /// unresolved names under m_AssemblyComponent and appends the resolved names to
        /// selectionsFoundInTransferredGeometry.
        /// </summary>
        public StringBuilder GetCustomSelectionAssembly(
                ref Dictionary<IComponent2, List<string> > emptySelectionsDictionary,
                ref List<string> selectionsFoundInTransferredGeometry)
        {

            if (!Settings52a.SettingsRW.TransferSelectionsToRENNETOR)
            {
                return new StringBuilder();
            }

            var emptySelectionList = new List<string>();

            List<string> selectionNameList = GetSelectionsList();

            if (selectionNameList != null)
            {
                emptySelectionList=TraverseSelectionList(selectionNameList);
            }

            // The staging builders are cleared so that no half-built assembly or entity text
            // remains after the traversal.
            m_strBuildrAsse.Clear();
            m_StrBuildrEntity.Clear();

            RemoveTrailingNewLine(m_MainStrBuildr);

            // create a list of selections that were found in the transferred geometry
            if (selectionNameList != null)
            {
                // Keeps the original order of the names. Example: names {A, B, C} with unresolved
                // {B} add A and C. When the name list is null nothing is added and an empty list
                // is recorded below.
                foreach (string selectionName in selectionNameList)
                    if (!emptySelectionList.Contains(selectionName))
                        selectionsFoundInTransferredGeometry.Add(selectionName);
            }

            // Dictionary.Add throws ArgumentException when the same component key is already
            // present, so each component may be reported only once per dictionary.
            emptySelectionsDictionary.Add(m_AssemblyComponent, emptySelectionList);
            return m_MainStrBuildr;
        }



        /// <summary>
        /// Runs each selection name through InitializeSelections and TraverseBodyIdList and returns
        /// the names whose final status was NOT_FOUND. A name that appears twice is recorded only
        /// once.
        /// </summary>
        private List<string> TraverseSelectionList(List<string> selectionList)
        {
            List<string> unupdatedSelectionNameList = new List<string>();

            int status;
            foreach (string selectionName in selectionList)
            {
                status = NOT_FOUND;
                // Every helper reads the current name from this field rather than from a
                // parameter, so it must be set before InitializeSelections.
                m_SelectionName = selectionName;

                // Must run before TraverseBodyIdList: it writes the header lines, resets the flags
                // and builds m_BodyIdList and the old-to-new id map that the traversal reads.
                InitializeSelections();

                TraverseBodyIdList(out status);

                if ((status == NOT_FOUND) && !unupdatedSelectionNameList.Contains(selectionName))
                {
                    // Discards the staged header of an unresolved name so only resolved selections
                    // reach the main builder.
                    m_StrBuildrIntermediate.Clear();
                    unupdatedSelectionNameList.Add(selectionName);
                }

                // A selection that is both a body feature and a body selection leaves one extra
                // newline, which is removed here.
                if (m_IsBodyFeature && m_IsBodySelection)
                {
                    // remove newline
                    RemoveTrailingNewLine(m_MainStrBuildr);
                }

                // Resets per-name state so the next name starts without this name's feature
                // entries or leftover intermediate text.
                m_IsBodySelection = false;
                m_FeatureDictionary.Clear();
                m_StrBuildrIntermediate.Clear();
            }

            return unupdatedSelectionNameList;
        }


        /// <summary>
        /// Prepares one selection name. It resets the flags and pattern cache, creates fresh
        /// byte-content dictionaries, loads the body ids and writes the header. Example: title T
        /// and name N give "SelectionId: T.N" and "SelectionName: N".
        /// </summary>
        private void InitializeSelections()
        {

            m_IsBodyFeature = false;
            m_IsBodySelection = false;
            m_FeatureBodyId = null;
            m_UpdatedPatternEntityList = null;
            m_FeatureDictionary = new Dictionary<byte[], List<byte[]>>(new ByteArrayComparer());
            // Must be created before GetBodyIdList on the next line, which fills it with the
            // old-to-new body ids.
            m_UpdatedBodyIdDictionaryOldNew = new Dictionary<byte[], byte[]>(new ByteArrayComparer());
            m_BodyIdList = GetBodyIdList(m_SelectionName);
            m_StrBuildrIntermediate.Append("SelectionId: ");
            m_StrBuildrIntermediate.Append(m_SolidWorksDoc.GetTitle()).Append(".").Append(m_SelectionName);
            m_StrBuildrIntermediate.AppendLine();
            m_StrBuildrIntermediate.Append("SelectionName: ");
            m_StrBuildrIntermediate.Append(m_SelectionName);
            m_StrBuildrIntermediate.AppendLine();

            // Only component selections get the "InstanceIDSel:" line and reset the component flag
            // and assembly builder.
            if (m_AssemblyComponent != null)
            {
                m_StrBuildrIntermediate.Append("InstanceIDSel: ");
                m_StrBuildrIntermediate.Append(m_InstanceName);
                m_StrBuildrIntermediate.AppendLine();

                componentSel = false;
                m_strBuildrAsse.Clear();
            }

            m_StrBuildrEntity.Clear();
        }



        /// <summary>
        /// Walks the stored body ids of the current name. Parts go through ProcessPartBody, which
        /// commits only at the last id. Assemblies go through ProcessAssemblyBody and commit each
        /// id that resolves. The builders are cleared afterwards.
        /// </summary>
        private void TraverseBodyIdList(out int status)
        {

            status = NOT_FOUND;
            bool found = false;

            // Placeholder for the previous body feature id. Each processed body returns its
            // m_FeatureBodyId, which becomes the value for the next body.
            byte[] oldBodyFeatId = new byte[1];


            // Counts down from the list length. Example: three ids leave 2, 1 and 0, so only the
            // third id sees the last-body value.
            m_NumBodies = m_BodyIdList.Count();

            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary = new Dictionary<byte[], AssocBodyMap>(new ByteArrayComparer());

            if (m_AssemblyComponent != null)
            {
                object bodiesInfo;

                // Only visible component bodies are used to build the body map dictionary for the
                // assembly path.
                object[] bodiesArr = (object[])m_AssemblyComponent.GetBodies3((int)SolidWorks.Interop.swconst.swBodyType_e.swAllBodies, out bodiesInfo);
                List<IBody2> bodies = new List<IBody2>();
                if (bodiesArr != null)
                {
                    foreach (IBody2 ibody in bodiesArr)
                    {
                        if ((bool)ibody.Visible)
                        {
                            bodies.Add(ibody);
                        }
                    }
                }

                assocBodyMapDictionary = GetAssocBodyMapDictionary(bodies);
            }
            else
            {
                // The part path rebuilds its body map dictionary inside each helper, so only the
                // part builder needs resetting here.
                m_StrBuildrPart.Clear();
            }

            foreach (byte[] bodyId in m_BodyIdList)
            {
                // Decremented before the null check, so a skipped id still uses up a position in
                // the countdown.
                m_NumBodies--; // index for body table row id

                if (bodyId == null || bodyId.Length == 0)
                {
                    continue;
                }

                if (m_AssemblyComponent == null)
                {
                    oldBodyFeatId = ProcessPartBody(oldBodyFeatId, bodyId, out status);
                }
                else // assembly
                {
                    oldBodyFeatId = ProcessAssemblyBody(oldBodyFeatId, assocBodyMapDictionary, bodyId, out status);
                    // An assembly body that resolves is committed to the main builder at once, and
                    // the name counts as found.
                    if (status != NOT_FOUND)
                    {
                        AppendComponentSelectionToStrBldr();
                        found = true;
                    }
                }

            } // foreach

            m_StrBuildrIntermediate.Clear();
            m_StrBuildrEntity.Clear();
            m_strBuildrAsse.Clear();

            // Only the assembly path sets found. For parts, status stays as returned by the last
            // processed body id.
            if (found)
            {
                status = OK;
            }

        }

        /// <summary>
        /// Handles one assembly body id. It stages a whole-component block, looks for a body
        /// feature and checks that the body exists in the map. It then dispatches on the object
        /// type, adds entity or feature selections and merges the staged text into the intermediate
        /// block. It returns the body feature id for the next body.
        /// </summary>
        private byte[] ProcessAssemblyBody(byte[] oldBodyFeatId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, byte[] bodyId, out int status)
        {
            status = NOT_FOUND;

            int err = 0;
            // The stored id is resolved once, and both its object and its type string are passed
            // on to the helpers below.
            object objectFromPersistRef = m_Modeldocextensions.GetObjectByPersistReference3(bodyId, out err);
            string selectionObjectType = GetSelectionObjectType(objectFromPersistRef);

            // Only acts when the id resolves to a component. It then writes "SelectionLevel: 2" or
            // "3" and that component's body selections into the intermediate block.
            AppendComponentSelectionToStrBldrTmp(bodyId, selectionObjectType, out status);

            // Does nothing unless the object is a feature. Otherwise it fills m_FeatureDictionary
            // or m_FeatureBodyId, which CheckIfBodyExist consults next.
            GetFeatureBodyId(m_SelectionName, bodyId, assocBodyMapDictionary, objectFromPersistRef);

            if (CheckIfBodyExist(bodyId, assocBodyMapDictionary))
            {

                ProcessSelectionObject(bodyId, assocBodyMapDictionary, objectFromPersistRef as IEntity, selectionObjectType, out status);

                bool hasEntitylist = false;

                // Entity processing runs only while at most one body feature key is recorded.
                if (m_FeatureDictionary.Keys.Count < 2)
                {
                    if (!m_IsBodySelection)
                    {
                        hasEntitylist = ProcessNonBodySelection(m_FeatureBodyId, bodyId, assocBodyMapDictionary, out status);
                    }
                    else
                    {
                        hasEntitylist = false;
                    }

                    // Workaround for the case when we nothing is appended to any of the strBuilder's in the method : ProcessNonBodySelection()
                    oldBodyFeatId = m_FeatureBodyId;
                }

                // Each out call above overwrites status, so the value returned is the one set by
                // this final merge step.
                AppendEntitiesAndBodySelectionsToStrBldr(hasEntitylist, out status);

            }
            else if (m_NumBodies == 0 && m_StrBuildrEntity.Length == 0 && !componentSel)
            {
                // When the last body matched nothing, collected no entity text and staged no
                // component block, the header is dropped so nothing is committed for it.
                m_StrBuildrIntermediate.Clear();
            }

            return oldBodyFeatId;
        }



        /// <summary>
        /// Handles one part body id. It stages body selection text, adds face, edge or vertex
        /// labels when the id is not a whole body, and merges the result into the intermediate
        /// block. That block reaches the main builder only at the last body.
        /// </summary>
        private byte[] ProcessPartBody(byte[] oldBodyFeatId, byte[] bodyId, out int status)
        {
            status = NOT_FOUND;

            // Each body starts with an empty part builder, so prefixes from the previous body do
            // not carry over.
            m_StrBuildrPart.Clear();

            GetBodySel(bodyId, out status);

            bool hasEntitylist = false;

            if (!m_IsBodySelection)
            {
                // Entity lookup is skipped for whole-body selections, which already produced their
                // "BodySel:" text.
                hasEntitylist = SelectionEntity(oldBodyFeatId, bodyId, out status);
            }

            AppendEntityAndBodySelections(hasEntitylist, out status);

            // Remembered for the next body, so SelectionEntity can tell whether the same body
            // feature repeats and skip a duplicate "BodyId: BodyMin" prefix.
            oldBodyFeatId = m_FeatureBodyId;
            
            // Commits only at the last body, when entity labels were found, when it was a plain
            // body selection, or when a body feature wrote faces with status OK. Example: with
            // three ids, the first two only add to the intermediate block and the third copies it
            // into the main builder.
            if (hasEntitylist && m_NumBodies == 0 || !hasEntitylist && m_IsBodySelection && m_NumBodies == 0 || m_IsBodyFeature && m_NumBodies == 0 && OK == status)
            {
                m_MainStrBuildr.Append(m_StrBuildrIntermediate);
            }

            return oldBodyFeatId;

        }


        /// <summary>
        /// Dispatches a part body id by its resolved type: bodies, whole components, body features
        /// and body folders. Any other type leaves status NOT_FOUND, and the body may still be
        /// handled as an entity selection.
        /// </summary>
        private void GetBodySel(byte[] bodyId, out int status)
        {
            int err = 0;
            object objectFromPersistRef = m_Modeldocextensions.GetObjectByPersistReference3(bodyId, out err);
            string selectionObjectType = GetSelectionObjectType(objectFromPersistRef);
            switch (selectionObjectType)
            {
                case "IBody2":
                    ProcessBodySelection(bodyId, out status);
                    break;
                case "IComponent2":
                    ProcessComponentSelection(bodyId, out status);
                    break;
                case "swSelBODYFEATURES":
                    IEntity bodyFeaturesSelection = objectFromPersistRef as IEntity;
                    ProcessBodyFeaturesSelection(bodyId, objectFromPersistRef, bodyFeaturesSelection, out status);
                    break;
                 case "swSelBODYFOLDER":
                    IEntity bodyFolderSelection = objectFromPersistRef as IEntity;
                    ProcessBodyFolderSelection(bodyFolderSelection, out status);
                    break;
                default:
                    status = NOT_FOUND;
                    break;
            }

        }

        /// <summary>
        /// Looks for a stored entity id whose bytes equal the body id, which means the whole body
        /// was selected. The map entry is looked up with the re-read id from
        /// m_UpdatedBodyIdDictionaryOldNew. The body selection flag is set even when that body has
        /// no map, and the search stops at the first match.
        /// </summary>
        private void ProcessBodySelection(byte[] bodyId, out int status)
        {
            status = NOT_FOUND;
            m_IsBodySelection = false;

            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary = GetAssocBodyMapDictionary(null);

            List<byte[]> entityIdList = GetEntityIdList(m_SelectionName, bodyId);

            foreach (byte[] entityId in entityIdList)
            {
                if (entityId != null && bodyId.Length != 0 && SwUtils.ByteArrayCompare(bodyId, entityId))
                {
                    if (assocBodyMapDictionary.ContainsKey(m_UpdatedBodyIdDictionaryOldNew[entityId]))
                    {
                        m_StrBuildrPart.Append("BodySel: BodyMin");
                        m_StrBuildrPart.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[m_UpdatedBodyIdDictionaryOldNew[entityId]]));
                        status = OK;
                    }

                    m_IsBodySelection = true;

                    break;
                }
            }
        }

        /// <summary>
        /// A whole-component selection in a part turns into a body selection of every part body.
        /// Their persistent ids feed AppendBodySelToStrBuilderPart, and any object other than a
        /// component leaves the list empty, which gives NOT_FOUND.
        /// </summary>
        private void ProcessComponentSelection(byte[] bodyId, out int status)
        {
            List<byte[]> entityIdList = new List<byte[]>();
            int err = 0;
            object objectFromPersistRef = m_Modeldocextensions.GetObjectByPersistReference3(bodyId, out err);

            if (objectFromPersistRef is IComponent2)
            {
                object[] bodiesObjectArray = m_PartDoc.GetBodies2(-1, true); 

                if (bodiesObjectArray != null)
                {
                    foreach (object body in bodiesObjectArray)
                    {
                        entityIdList.Add(m_Modeldocextensions.GetPersistReference3(body));
                    }
                }
            }

            AppendBodySelToStrBuilderPart(entityIdList, out status);
        }

        /// <summary>
        /// Appends a "BodySel: BodyMin" entry for each id found in the part body map and skips the
        /// rest. Example: two mapped ids give two entries in one builder, and status is OK if at
        /// least one matched.
        /// </summary>
        private void AppendBodySelToStrBuilderPart(List<byte[]> entityIdList, out int status)
        {
            status = NOT_FOUND;
            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary = GetAssocBodyMapDictionary(null);
            m_IsBodySelection = false;
            foreach (byte[] entityId in entityIdList)
            {
                if (entityId != null && entityId.Length != 0 && assocBodyMapDictionary.ContainsKey(entityId))
                {
                    // always add body selection -> there will be no body feature
                    m_StrBuildrPart.Append("BodySel: BodyMin");
                    m_StrBuildrPart.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[entityId]));
                    m_IsBodySelection = true;
                    status = OK;
                }
            }
        }


        /// <summary>
        /// Delegates to FeatureSelection. If the feature counts as a body feature, the returned
        /// dictionary is merged into m_FeatureDictionary and the selection is marked as a body
        /// feature. Otherwise the stored ids decide between face-derived, plain body and pattern
        /// body selections.
        /// </summary>
        private void ProcessBodyFeaturesSelection(byte[] bodyId, object selObject, IEntity iE, out int status)
        {
            FeatureSelection obj = new FeatureSelection();
            Dictionary<byte[], List<byte[]>> featureDictionary = new Dictionary<byte[], List<byte[]>>(new ByteArrayComparer());
            bool hasBodyFeatureAsSelection = false;
            bool isBodySelection = false;

            featureDictionary = (Dictionary<byte[], List<byte[]>>)obj.ProcessBodyFeaturesSelection(selObject, bodyId,
                m_Modeldocextensions, m_SolidWorksDoc, m_SwSelectionTransferHandler,
                m_SelectionName, out hasBodyFeatureAsSelection, out isBodySelection);

            m_IsBodySelection = isBodySelection;
            if (hasBodyFeatureAsSelection)
            {
                if (m_FeatureDictionary.Count != 0)
                {
                    // Merges key by key. Example: existing {K1: [a]} and new {K1: [a, b], K2: [c]}
                    // give {K1: [a, b], K2: [c]}.
                    foreach (byte[] key in featureDictionary.Keys)
                    {
                        if (!m_FeatureDictionary.Keys.Contains(key))
                        {
                            m_FeatureDictionary.Add(key, featureDictionary[key]);
                        }
                        else
                        {
                            foreach (byte[] entityId in featureDictionary[key])
                            {
                                if (!m_FeatureDictionary[key].Contains(entityId))
                                {
                                    m_FeatureDictionary[key].Add(entityId);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With nothing recorded yet, the returned dictionary object is used as it is.
                    m_FeatureDictionary = featureDictionary;
                }

                m_SelectedFeature = selObject as Feature;
                m_IsBodySelection = false;
                m_IsBodyFeature = true;
                
                //in order not to get SelectionLevel: -1 from part
                status = OK;
            }
            else
            {
                m_SelectedFeature = selObject as Feature;

                List<byte[]> entityIdList = GetEntityIdList(m_SelectionName, bodyId);

                int errCode = 0;
                // Only the first stored entity id is tested. First throws
                // InvalidOperationException on an empty list, so at least one id must be stored
                // for the body feature.
                object retVal = m_Modeldocextensions.GetObjectByPersistReference3(entityIdList.First(), out errCode);
                iE = retVal as IEntity;

                //Body selection
                if (iE != null)
                {
                    // The first id resolves to an entity such as a face, so the body feature id is
                    // derived from the feature's faces instead of writing a body selection.
                    GetBodyFeatureIdFromFeatureFaceSelection(bodyId, out status);
                }
                else
                {
                    // A non-pattern feature selects its stored bodies directly. Pattern features
                    // are handled by ProcessPatternFeatureBodySelection, which re-derives bodies
                    // from the feature's faces.
                    if (!IsPattern(m_SelectedFeature))
                    {
                        AppendBodySelToStrBuilderPart(entityIdList, out status);
                    }
                    else
                    {
                        ProcessPatternFeatureBodySelection(out status);
                    }
                }

            }
        }

        /// <summary>
        /// Derives m_FeatureBodyId from the faces of the feature output and marks the selection as
        /// a body feature. Status is OK only when a non-empty id came back.
        /// </summary>
        private void GetBodyFeatureIdFromFeatureFaceSelection(byte[] bodyId, out int status)
        {
            status = NOT_FOUND;
            var selectionUtils = new SelectionUtils(m_SwSelectionTransferHandler, m_SolidWorksDoc);
            selectionUtils.GetFeatureBodyIdFromTheFacesOfTheFeatureOutput(m_Modeldocextensions, bodyId, out m_FeatureBodyId);

            m_IsBodySelection = false;
            m_IsBodyFeature = true;

            if (m_FeatureBodyId.Length != 0)
            {
                status = OK;
            }
        }

        /// <summary>
        /// Appends a "BodySel: BodyMin" entry for each pattern body found in the part body map.
        /// m_FeatureBodyId ends up as the last body that matched.
        /// </summary>
        private void ProcessPatternFeatureBodySelection(out int status)
        {
            status = NOT_FOUND;
            m_IsBodySelection = false;

            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary = GetAssocBodyMapDictionary(null);

            // Cached here so ProcessBodyFeatureSelection can reuse the same list for this
            // selection name.
            m_UpdatedPatternEntityList = UpdatePatternEntitySelection(m_Modeldocextensions, m_SelectedFeature);

            foreach (byte[] bodyFeatId in m_UpdatedPatternEntityList)
            {
                if (bodyFeatId != null && assocBodyMapDictionary.ContainsKey(bodyFeatId))
                {
                    m_StrBuildrPart.Append("BodySel: BodyMin");
                    m_FeatureBodyId = bodyFeatId;
                    m_StrBuildrPart.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[bodyFeatId]));

                    m_IsBodySelection = true;
                    m_IsBodyFeature = true;
                    status = OK;
                }
            }
        }


        /// <summary>
        /// A body folder selection becomes a body selection of every body the folder contains.
        /// </summary>
        private void ProcessBodyFolderSelection(IEntity iE, out int status)
        {
            List<byte[]> entityIdList = UpdateBodyFolder(m_Modeldocextensions, iE);
            AppendBodySelToStrBuilderPart(entityIdList, out status);
        }

        // Get selection of entity selected inside a body
        private bool SelectionEntity(byte[] oldBodyFeatId, byte[] bodyId, out int status)
        {
            // When the body feature id repeats the previous body's id, the part builder is cleared
            // instead of getting a second "BodyId: BodyMin" prefix. Otherwise the prefix is
            // appended.
            status = NOT_FOUND;
            List<int> entities = new List<int>();

            if (m_IsBodyFeature && m_FeatureBodyId != null)
            {
                if (!SwUtils.ByteArrayCompare(oldBodyFeatId, m_FeatureBodyId))
                {
                    m_StrBuildrPart.Append("BodyId: BodyMin");
                }
                else
                {
                    m_StrBuildrPart.Clear();
                }
            }
            else
            {
                m_StrBuildrPart.Append("BodyId: BodyMin");
            }
            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary = GetAssocBodyMapDictionary(null);

            // The non-feature path runs when either the stored body id or its re-read id has a
            // body map. Body features instead need their feature body id in the map.
            if ((!m_IsBodyFeature && assocBodyMapDictionary.ContainsKey(bodyId)) ||
                      (!m_IsBodyFeature && m_UpdatedBodyIdDictionaryOldNew.ContainsKey(bodyId) && assocBodyMapDictionary.ContainsKey(m_UpdatedBodyIdDictionaryOldNew[bodyId])))
            {
                ProcessNonBodyFeatureSelection(ref entities, bodyId, assocBodyMapDictionary, out status);
            }

            else if (m_FeatureBodyId != null && (m_IsBodyFeature && assocBodyMapDictionary.ContainsKey(m_FeatureBodyId)))
            {
                ProcessBodyFeatureSelection(bodyId, assocBodyMapDictionary, out status);
            }

            // Only the non-feature path fills entities. The body feature path records faces in
            // m_FeatureDictionary and returns false; those faces are written later by
            // SelectionFeatureFace.
            return entities.Count > 0;
        }


        /// <summary>
        /// Writes the body map text, then the entity type and labels of the stored entity ids of
        /// one body into m_StrBuildrEntity. If no label matches, it clears that text and removes
        /// the prefix that SelectionEntity added.
        /// </summary>
        private void ProcessNonBodyFeatureSelection(ref List<int> entities, byte[] bodyId,
            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            status = NOT_FOUND;

            List<byte[]> entityIdList = new List<byte[]>();

            // Uses the re-resolved id when it has a body map, and the stored id otherwise. The
            // caller's condition ensures that one of them is in the body map dictionary.
            byte[] mapBodyId = m_UpdatedBodyIdDictionaryOldNew.ContainsKey(bodyId) && assocBodyMapDictionary.ContainsKey(m_UpdatedBodyIdDictionaryOldNew[bodyId]) ? m_UpdatedBodyIdDictionaryOldNew[bodyId] : bodyId;
            m_StrBuildrEntity.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[mapBodyId]));

            entityIdList = GetEntityIdList(m_SelectionName, bodyId);
            entities = new List<int>();
            List<byte[]> entityIdListUpdated = new List<byte[]>();
            foreach (byte[] id in entityIdList)
            {
                int err = 0;
                object myObject = m_Modeldocextensions.GetObjectByPersistReference3(id, out err);
                string selectionObjectType = GetSelectionObjectType(myObject);

                // A helix stands for its curve segments. Each segment's persistent id is read from
                // this document, or from the owning component's model when that read gives null.
                if (selectionObjectType == "swSelHELIX")
                {
                    Feature selectedFeature = myObject as Feature;
                    IReferenceCurve specificFeature = (IReferenceCurve)selectedFeature.GetSpecificFeature2();
                    int segments = specificFeature.GetSegmentCount();
                    object[] segmentList = (object[])specificFeature.GetSegments();
                    List<Edge> segmentsList = new List<Edge>();
                    foreach (Edge segment in segmentList)
                    {
                        segmentsList.Add(segment);
                        byte[] persistID = (byte[])m_Modeldocextensions.GetPersistReference3(segment);
                        if (persistID == null)
                        {
                            var ent = (object)selectedFeature as IEntity; 
                            var component = ent.IGetComponent2();
                            IModelDoc2 modeldoc = component.GetModelDoc2();
                            persistID = (byte[])modeldoc.Extension.GetPersistReference3(segment);
                        }
                        entityIdListUpdated.Add(persistID);

                    }
                }

            }

            // If any helix segments were found, they replace the whole list, so non-helix ids
            // stored next to them are not looked up.
            if (entityIdListUpdated.Count() != 0)
            {
                entityIdList = entityIdListUpdated;
            }


            // The returned type string comes before the labels. Example: faces labelled 4 and 7
            // give "FaceSel: 4 7 " followed by a newline.
            m_StrBuildrEntity.Append(TraverseEntityIdListForNonBodyFeature(entities, assocBodyMapDictionary[mapBodyId], entityIdList, out status));
            foreach (int entity in entities)
            {
                m_StrBuildrEntity.Append(entity).Append(" ");
            }
            m_StrBuildrEntity.AppendLine();

            if (entities.Count == 0)
            {
                m_StrBuildrEntity.Clear();
                // Removes 15 characters, the length of "BodyId: BodyMin" that SelectionEntity
                // appended. That prefix is always present here because this method runs only when
                // the selection is not a body feature.
                m_StrBuildrPart.Remove(m_StrBuildrPart.Length - 15, 15);
                status = NOT_FOUND;
            }

        }

        /// <summary>
        /// Finds labels in the body map for each stored id and returns "FaceSel: ", "EdgeSel: ",
        /// "VertexSel: " or an empty string. The first kind found fixes the type, and later ids are
        /// checked only against that kind. Example: ids [face, edge] record only the face label,
        /// because the edge and vertex checks are skipped once the type is "FaceSel: ".
        /// </summary>
        private string TraverseEntityIdListForNonBodyFeature(List<int> entities, AssocBodyMap assocBody, List<byte[]> entityIdList, out int status)
        {
            // not all selections are valid for the RENNETOR PartFromOtherCAD geometry type. This method intercepts such selections and sorts them out.
            // SOLIDWORKS API is capable of hooking up SOLIDWORKS selectionnames with a SOLIDWORKS BodyMIN body.

            status = NOT_FOUND;
            string selectionType = "";

            foreach (byte[] entityIdorigin in entityIdList)
            {
                // Ids are re-resolved before matching. In an assembly, an id that does not resolve
                // in this document is retried through the component's own model.
                byte[] entityId = SwUtils.UpdateEntityIds(entityIdorigin, m_Modeldocextensions);

                // handle selections inside assemblies. (path-difference)
                if (entityId == null && m_AssemblyComponent != null)
                {
                    entityId = SwUtils.UpdateEntityIds(entityIdorigin, ((IModelDoc2)m_AssemblyComponent.GetModelDoc2()).Extension);
                }

                // Each helper assigns its own entity list through this reference. The value is not
                // read again here.
                PersistentIdList<AssocEntity> assocEntityList = null;

                // entity selection is a face, unless an edge or a vertex selection was found already.
                if (selectionType != "EdgeSel: " && selectionType != "VertexSel: ")
                {
                    // With no type fixed yet, a face match sets the type. Status is then
                    // overwritten by each later check, so its final value comes from the last
                    // check that ran.
                    string faceType = SelectionEntityFace(m_Modeldocextensions, entities, assocBody, entityId, ref assocEntityList, out status);
                    if (selectionType == "")
                    {
                        selectionType = faceType;
                    }
                }

                // entity selection is an edge, unless a face or a vertex selection was found already.
                if (selectionType != "FaceSel: " && selectionType != "VertexSel: ")
                {
                    string edgeType = SelectionEntityEdge(m_Modeldocextensions, entities, assocBody, entityId, ref assocEntityList, out status, selectionType);
                    if (selectionType == "")
                    {
                        selectionType = edgeType;
                    }
                }

                // entity selection is a vertex, unless an edge or a face selection was found already.
                if (selectionType != "EdgeSel: " && selectionType != "FaceSel: ")
                {
                    string vertexType = SelectionEntityVertex(m_Modeldocextensions, entities, assocBody, entityId, ref assocEntityList, out status, selectionType);
                    if (selectionType == "")
                    {
                        selectionType = vertexType;
                    }
                }
            }

            return selectionType;
        }


        // Get list of face entities inside a solid body
        private static string SelectionEntityFace(ModelDocExtension m_Modeldocextensions, List<int> entities, AssocBodyMap assocBody,
                                                    byte[] persistentId, ref PersistentIdList<AssocEntity> assocEntityList, out int status)
        {
            // Matches the id against the body map's faces, either by the same resolved face object
            // or by equal id bytes. It adds the label of the first match and returns "FaceSel: ",
            // or an empty string when nothing matches.
            status = NOT_FOUND;
            assocEntityList = assocBody.Faces;

            //let the persistent id of a face return a face object
            int err = 0;
            object tmpFace = m_Modeldocextensions.GetObjectByPersistReference3(persistentId, out err);
            IFace2 iFaceObject = tmpFace as IFace2;

            foreach (AssocEntity fEntity in assocEntityList)
            {
                //let the persistent id of a face return a face object
                IFace2 oFace = m_Modeldocextensions.GetObjectByPersistReference3(fEntity.GetPersistentId(), out err);


                if ((iFaceObject != null && iFaceObject == oFace)
                    || SwUtils.ByteArrayCompare(fEntity.GetPersistentId(), persistentId))
                {
                    entities.Add(fEntity.Label);
                    status = OK;
                    return "FaceSel: ";
                }
            }

            return "";
        }

        // Get list of edge entities inside a solid body
        private static string SelectionEntityEdge(ModelDocExtension m_Modeldocextensions, List<int> entities, AssocBodyMap assocBody, 
                                                                byte[] persistentId, ref PersistentIdList<AssocEntity> assocEntityList, out int status, string selectionType)
        {
            // Same matching as the face lookup, but over the body map's edges, returning "EdgeSel:
            // " on the first match.
            status = NOT_FOUND;
            assocEntityList = assocBody.Edges;

            //let the persistent id of a edge return a edge object
            int err = 0;
            object tmpedge = m_Modeldocextensions.GetObjectByPersistReference3(persistentId, out err);
            IEdge iEdgeObject = tmpedge as IEdge;

            foreach (AssocEntity fEntity in assocEntityList)
            {
                //let the persistent id of a edge return a edge object
                IEdge oEdge = m_Modeldocextensions.GetObjectByPersistReference3(fEntity.GetPersistentId(), out err);


                if ((iEdgeObject != null && iEdgeObject == oEdge)
                    || SwUtils.ByteArrayCompare(fEntity.GetPersistentId(), persistentId))
                {
                    entities.Add(fEntity.Label);
                    status = OK;
                    return  "EdgeSel: ";
                }
            }

            return "";
        }


        // Get list of vertex entities inside a solid body
        private static string SelectionEntityVertex(ModelDocExtension m_Modeldocextensions, List<int> entities, AssocBodyMap assocBody, 
                                                        byte[] persistentId, ref PersistentIdList<AssocEntity> assocEntityList, out int status, string selectionType)
        {
            // Same matching as the face lookup, but over the body map's vertices, returning
            // "VertexSel: " on the first match.
            status = NOT_FOUND;
            assocEntityList = assocBody.Vertices;

            //let the persistent id of a vertex return a vertex object
            int err = 0;
            object tmpvertex = m_Modeldocextensions.GetObjectByPersistReference3(persistentId, out err);
            IVertex iVertexObject = tmpvertex as IVertex;

            foreach (AssocEntity fEntity in assocEntityList)
            {
                //let the persistent id of a vertex return a vertex object
                IVertex oVertex = m_Modeldocextensions.GetObjectByPersistReference3(fEntity.GetPersistentId(), out err);


                if ((iVertexObject != null && iVertexObject == oVertex)
                    || SwUtils.ByteArrayCompare(fEntity.GetPersistentId(), persistentId))
                {
                    entities.Add(fEntity.Label);
                    status = OK;
                    return "VertexSel: ";
                }
            }

            return "";
        }


        /// <summary>
        /// Gathers the stored entity ids of a body feature, or the pattern's derived ids for
        /// pattern features, and records the matching faces under m_FeatureBodyId. The caller
        /// checks that m_FeatureBodyId has a body map before calling.
        /// </summary>
        private void ProcessBodyFeatureSelection(byte[] bodyId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            status = NOT_FOUND;

            List<byte[]> entityIdList = null;

            if (!IsPattern(m_SelectedFeature))
            {
                entityIdList = GetEntityIdList(m_SelectionName, bodyId);
            }
            else
            {
                // Reuses the pattern list already derived for this selection name, so the faces
                // are scanned only once.
                if (m_UpdatedPatternEntityList == null)
                {
                    m_UpdatedPatternEntityList = UpdatePatternEntitySelection(m_Modeldocextensions, m_SelectedFeature);
                }
                entityIdList = m_UpdatedPatternEntityList;
            }
            TraverseEntityIdListForBodyFeature(assocBodyMapDictionary[m_FeatureBodyId], entityIdList, out status);
        }


        /// <summary>
        /// Records each stored face that matches a face in the feature body's map under
        /// m_FeatureBodyId. A face is added only if no equal id bytes are already in that key's
        /// list. Nothing is written to text here.
        /// </summary>
        private void TraverseEntityIdListForBodyFeature(AssocBodyMap assocBody, List<byte[]> entityIdList, out int status)
        {
            status = NOT_FOUND;
            PersistentIdList<AssocEntity> assocEntityList = assocBody.Faces;

            int err = 0;
            foreach (byte[] entityIdorigin in entityIdList)
            {
                byte[] entityId = SwUtils.UpdateEntityIds(entityIdorigin, m_Modeldocextensions);
                object tmpFace = m_Modeldocextensions.GetObjectByPersistReference3(entityId, out err);
                IFace2 iFaceObject = tmpFace as IFace2;
                foreach (AssocEntity fEntity in assocEntityList)
                {
                    tmpFace = m_Modeldocextensions.GetObjectByPersistReference3(fEntity.GetPersistentId(), out err);
                    IFace2 oFace = tmpFace as IFace2;

                    if ((iFaceObject != null && iFaceObject == oFace)
                        || SwUtils.ByteArrayCompare(fEntity.GetPersistentId(), entityId))
                    {
                        // Do not add duplicate body features 
                        if (m_FeatureDictionary.Count != 0)
                        {
                            if (m_FeatureDictionary.ContainsKey(m_FeatureBodyId))
                            {
                                bool isEntityAlreadyExists = false;
                                foreach (byte[] bid in m_FeatureDictionary[m_FeatureBodyId])
                                {
                                    if (SwUtils.ByteArrayCompare(bid, entityId))
                                    {
                                        isEntityAlreadyExists = true;
                                        break;
                                    }
                                }

                                if (!isEntityAlreadyExists)
                                {
                                    m_FeatureDictionary[m_FeatureBodyId].Add(entityId);
                                }
                            }
                            else
                            {
                                List<byte[]> value = new List<byte[]>();
                                value.Add(entityId);
                                m_FeatureDictionary.Add(m_FeatureBodyId, value);
                            }
                        }
                        else
                        {
                            List<byte[]> value = new List<byte[]>();
                            value.Add(entityId);
                            m_FeatureDictionary.Add(m_FeatureBodyId, value);
                        }
                        status = OK;
                    }
                }
            }

        }


        /// <summary>
        /// Writes the recorded body feature faces for the part path. Each key with a body map gives
        /// a "BodyId: BodyMin&lt;map text&gt;FaceSel: l1 l2 " line, and keys without a map are
        /// skipped. Status is OK when at least one label matched.
        /// </summary>
        private void SelectionFeatureFace(out int status)
        {
            status = NOT_FOUND;
            StringBuilder strBuilderFaceSel = new StringBuilder();
            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary = GetAssocBodyMapDictionary(null);
            int err = 0;
            object tmpFactory;

            foreach (byte[] bodyFeatureId in m_FeatureDictionary.Keys)
            {
                if (assocBodyMapDictionary.ContainsKey(bodyFeatureId))
                {
                    PersistentIdList<AssocEntity> assocEntityList = assocBodyMapDictionary[bodyFeatureId].Faces;

                    strBuilderFaceSel.Append("BodyId: BodyMin");
                    strBuilderFaceSel.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[bodyFeatureId]));
                    strBuilderFaceSel.Append("FaceSel: ");

                    foreach (byte[] entityId in m_FeatureDictionary[bodyFeatureId])
                    {
                        tmpFactory = m_Modeldocextensions.GetObjectByPersistReference3(entityId, out err);
                        IFace2 iFaceObject = tmpFactory as IFace2;
                        foreach (AssocEntity fEntity in assocEntityList)
                        {
                            //let the persistent id of a face return a face object
                            tmpFactory = m_Modeldocextensions.GetObjectByPersistReference3(fEntity.GetPersistentId(), out err);
                            IFace2 oFace = tmpFactory as IFace2;


                            if ((iFaceObject != null && iFaceObject == oFace)
                                    || SwUtils.ByteArrayCompare(fEntity.GetPersistentId(), entityId))
                            {
                                strBuilderFaceSel.Append(fEntity.Label);
                                strBuilderFaceSel.Append(" ");
                                status = OK;
                            }
                        }
                    }

                    strBuilderFaceSel.AppendLine();
                }
            }

            m_StrBuildrIntermediate.Append(strBuilderFaceSel);
            strBuilderFaceSel.Clear();
        }

        /// <summary>
        /// Writes the recorded body feature faces for an assembly component. Keys whose bodies
        /// carry no assembly features use the per-body map. Keys with assembly features use the
        /// component-wide face ids from SwUtils.GetBodyMinValue.
        /// </summary>
        private void TraverseFaceFeatureDictionary(out int status)
        {
            status = NOT_FOUND;
            m_BodyExists = false;

            object[] bodiesObjectArray = (object[])m_AssemblyComponent.GetBodies2(
                 (int)SolidWorks.Interop.swconst.swBodyType_e.swAllBodies);

            List<IBody2> bodies = new List<IBody2>();
            if (bodiesObjectArray != null)
            {
                foreach (IBody2 ibody in bodiesObjectArray)
                {
                    if ((bool)ibody.Visible)
                    {
                        bodies.Add(ibody);
                    }
                }
            }

            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary = GetAssocBodyMapDictionary(bodies);
            foreach (byte[] bodyFeatId in m_FeatureDictionary.Keys)
            {
                // AssyFeaturesApplied is called again in the else branch, so m_BodyExists there
                // reflects the second call.
                if (!SwUtils.AssyFeaturesApplied(m_AssocGlobalMap, bodyFeatId, m_AssemblyComponent, m_Modeldocextensions, out m_BodyExists) && m_BodyExists)
                {
                    AppendFeatureFaceSelWithoutAssyFeatToStrBldr(assocBodyMapDictionary, bodyFeatId, out status);
                }

                // if assembly features are set and entity type is body feature
                else if (SwUtils.AssyFeaturesApplied(m_AssocGlobalMap, bodyFeatId, m_AssemblyComponent, m_Modeldocextensions, out m_BodyExists) && m_BodyExists)
                {
                    AppendFaceFeaturesSelectionWithAssemblyFeaturesAppliedToItToStrBldr(out status);
                }
            }

        }
        /// <summary>
        /// Intersects the feature's face ids with each body's face id list from
        /// SwUtils.GetBodyMinValue. The selection string is keyed by the smallest face id of that
        /// body. Example: body faces [3, 5, 9] and feature faces [5, 9, 12] give "BodyId: BodyMin"
        /// plus the string for 3, a newline, then "FaceSel: 5 9 ".
        /// </summary>
        private void AppendFaceFeaturesSelectionWithAssemblyFeaturesAppliedToItToStrBldr(out int status)
        {
            status = NOT_FOUND;

            StringBuilder strBuilderFaceSel = new StringBuilder();
            StringBuilder tmpStrBuilder;

            Dictionary<int, List<int>> comFacesIDDic; //set when SetComponentFaceDictionary() is called
            Dictionary<int, List<int>> comEdgesIDDic; //set when SetComponentEdgeDictionary() is called
            Dictionary<int, List<int> > bodyFacesIDDic;  //set when SetBodyFacesIDDictionary() is called
            Dictionary<int, string> bodyFacesIDDicSelStr; //we set the dictionary when we set bodyFacesIDDic
            Dictionary<int, string> boddIDToBodyMinDic;  //we set the dictionary when we set BodyFacesIDDic

            SwUtils.GetBodyMinValue(m_AssemblyComponent, m_Modeldocextensions, out comFacesIDDic, out comEdgesIDDic, out bodyFacesIDDic, 
                                                                            out bodyFacesIDDicSelStr, out boddIDToBodyMinDic);

            List<int> faces = GetEntityFaceList(m_SelectedFeature);
            foreach (List<int> fids in bodyFacesIDDic.Values)
            {
                tmpStrBuilder = new StringBuilder();
                tmpStrBuilder.Append("BodyId: BodyMin");
                tmpStrBuilder.Append(bodyFacesIDDicSelStr[fids.Min()]);
                tmpStrBuilder.AppendLine();
                tmpStrBuilder.Append("FaceSel: ");
                var intersect = fids.Intersect(faces);
                foreach (int fid in intersect)
                {
                    strBuilderFaceSel.Append(fid);
                    strBuilderFaceSel.Append(" ");
                }
                // A body that shares no face with the feature writes nothing.
                if (strBuilderFaceSel.Length == 0)
                { //no body selected
                    tmpStrBuilder.Clear();
                }
                else
                {
                    m_StrBuildrIntermediate.Append(tmpStrBuilder);
                    m_StrBuildrIntermediate.Append(strBuilderFaceSel);
                    strBuilderFaceSel.Clear();
                    m_StrBuildrIntermediate.AppendLine();
                    status = OK;
                }
            }

            
        }

        /// <summary>
        /// getting the list of entity ids of this feature object
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        private static List<int> GetEntityFaceList(Feature feature)
        {
            List<int> entityList = new List<int>();


            foreach (Face2 face in feature.GetFaces())
            {

                var ent = (object)face as IEntity;

                // Face ids are read as the digits that follow "RENNETOR " in the entity's
                // ModelName. For example, a ModelName containing "RENNETOR 42" yields 42, and
                // faces without that marker are left out.
                var componentid =  Regex.Match(ent.ModelName, "(?<=RENNETOR )(\\d+)");
                int val = 0;
                if (int.TryParse(componentid.ToString(), out val))
                {
                    entityList.Add(val);
                }
            }

            return entityList;

        }



        /// <summary>
        /// Writes one body feature key for an assembly body without assembly features. The "BodyId:
        /// BodyMin" and map text are followed by the labels of the recorded faces, matched by face
        /// object or by id bytes. Nothing is written when the key has no body map.
        /// </summary>
        private void AppendFeatureFaceSelWithoutAssyFeatToStrBldr(Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary,
            byte[] bodyId, out int status)
        {

            status = NOT_FOUND;
            if (assocBodyMapDictionary.ContainsKey(bodyId))
            {
                PersistentIdList<AssocEntity> assocEntityList = assocBodyMapDictionary[bodyId].Faces;
                m_StrBuildrIntermediate.Append("BodyId: BodyMin");
                m_StrBuildrIntermediate.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[bodyId]));
                m_StrBuildrIntermediate.Append("FaceSel: ");

                int err = 0;
                object tmpFace;
                foreach (byte[] entityId in m_FeatureDictionary[bodyId])
                {
                    //let the persistent id return a face object
                    tmpFace = m_Modeldocextensions.GetObjectByPersistReference3(entityId, out err);
                    IFace2 iFaceObject = tmpFace as IFace2;
                    foreach (AssocEntity fEntity in assocEntityList)
                    {
                        //let the persistent id of a face return a face object
                        IFace2 oFace = m_Modeldocextensions.GetObjectByPersistReference3(fEntity.GetPersistentId(), out err);

                        if (iFaceObject == oFace
                            || SwUtils.ByteArrayCompare(fEntity.GetPersistentId(), entityId))
                        {
                            m_StrBuildrIntermediate.Append(fEntity.Label);
                            m_StrBuildrIntermediate.Append(" ");
                            status = OK;
                        }

                    }
                }

                m_StrBuildrIntermediate.AppendLine();
            }

        }


        /// <summary>
        /// Commits the intermediate block to the main builder, adding a newline between them when
        /// neither side already has one at the join. It then clears the three staging builders.
        /// </summary>
        private void AppendComponentSelectionToStrBldr()
        {
            if (m_MainStrBuildr.Length > 0 && m_MainStrBuildr.ToString(m_MainStrBuildr.Length - 2, 2) != Environment.NewLine
                && m_StrBuildrIntermediate.Length > 0 && m_StrBuildrIntermediate.ToString(0, 2) != Environment.NewLine)
            {
                m_MainStrBuildr.Append(Environment.NewLine);
            }
            m_MainStrBuildr.Append(m_StrBuildrIntermediate);
            m_StrBuildrIntermediate.Clear();
            m_StrBuildrEntity.Clear();
            m_strBuildrAsse.Clear();
        }

        /// <summary>
        /// Only for ids that resolve to a component. It stages "SelectionLevel: 2" when the
        /// component's first body is a sheet (surface) body, "SelectionLevel: 3" otherwise, and
        /// then the component body selections. An empty body text leaves status NOT_FOUND and
        /// writes nothing.
        /// </summary>
        private void AppendComponentSelectionToStrBldrTmp(byte[] bodyId, string selectionObjectType, out int status)
        {

            status = NOT_FOUND;
            if (selectionObjectType != "IComponent2")
            {
                return;
            }

            bool isSurfaceBody = false;
            m_strBuildrAsse.Append(getComponentBodies(bodyId, out isSurfaceBody));

            if (m_strBuildrAsse != null && m_strBuildrAsse.Length != 0)
            {
                if (isSurfaceBody)
                {
                    m_StrBuildrIntermediate.Append("SelectionLevel: 2");
                }
                else
                {
                    m_StrBuildrIntermediate.Append("SelectionLevel: 3");
                }

                m_StrBuildrIntermediate.AppendLine();

                m_StrBuildrIntermediate.Append(m_strBuildrAsse);

                m_strBuildrAsse.Clear();
                componentSel = true;
                status = OK;
            }

        }

        //check if selection &body is a body feature
        private bool ProcessNonBodySelection(byte[] oldBodyFeatId, byte[] bodyId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {

            // Assembly counterpart of the prefix logic in SelectionEntity. A repeated body feature
            // id clears m_strBuildrAsse instead of adding another "BodyId: BodyMin".
            if (m_IsBodyFeature)
            {
                if (!SwUtils.ByteArrayCompare(oldBodyFeatId, m_FeatureBodyId))
                {
                    m_strBuildrAsse.Append("BodyId: BodyMin");
                }
                else
                {
                    m_strBuildrAsse.Clear();
                }
            }
            else
            {
                m_strBuildrAsse.Append("BodyId: BodyMin");
            }

            return TraverseBodiesForNonBodySelectionAssembly(bodyId, assocBodyMapDictionary, out status);
        }

        /// <summary>
        /// Dispatches an assembly body id by its resolved type. Any type other than body folder,
        /// body feature or component is treated as a plain body selection, which first clears the
        /// body selection flag.
        /// </summary>
        private void ProcessSelectionObject(byte[] bodyId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, IEntity selBodyObject, string selectionObjectType, out int status)
        {
            switch (selectionObjectType)
            {
                case "swSelBODYFOLDER":
                    SelectionBodyFolderAssembly(selBodyObject, assocBodyMapDictionary, out status);
                    break;
                case "swSelBODYFEATURES":
                    SelectionBodyFeatureAssembly(bodyId, selBodyObject, assocBodyMapDictionary, out status);
                    break;
                case "IComponent2":
                    AppendComponentSelectionToStrBldrAssy(bodyId, assocBodyMapDictionary, out status);
                    break;
                default:
                    m_IsBodySelection = false;
                    AppendDefaultAssyBodySelToStrBldr(bodyId, assocBodyMapDictionary, out status);
                    break;
            }
        }


        /// <summary>
        /// Considers only stored entity ids whose bytes equal the body id. For each, it chooses
        /// between the paths with and without assembly features, using the re-read id from
        /// m_UpdatedBodyIdDictionaryOldNew. An id that does not equal the body id clears
        /// m_BodyExists.
        /// </summary>
        private void AppendDefaultAssyBodySelToStrBldr(byte[] bodyId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            status = NOT_FOUND;

            List<byte[]> entityIdList = GetEntityIdList(m_SelectionName, bodyId);
            foreach (byte[] entityId in entityIdList)
            {
                if (entityId == null || !SwUtils.ByteArrayCompare(bodyId, entityId))
                    m_BodyExists = false;
                else if (!SwUtils.AssyFeaturesApplied(m_AssocGlobalMap, m_UpdatedBodyIdDictionaryOldNew[entityId], m_AssemblyComponent, m_Modeldocextensions, out m_BodyExists) && m_BodyExists)
                {
                    if (SwUtils.ByteArrayCompare(bodyId, entityId))
                    {
                        AppendBodyWithoutAssyFeaturesToStrBldr(m_UpdatedBodyIdDictionaryOldNew[entityId], assocBodyMapDictionary, out status);
                    }
                    else
                    {
                        m_IsBodySelection = false;
                    }

                }
                else if (SwUtils.AssyFeaturesApplied(m_AssocGlobalMap, m_UpdatedBodyIdDictionaryOldNew[entityId], m_AssemblyComponent, m_Modeldocextensions, out m_BodyExists) && m_BodyExists)
                {
                    AppendBodyWithAssyfeaturesToStrBldr(assocBodyMapDictionary, m_UpdatedBodyIdDictionaryOldNew[entityId], out status);
                }
            }


        }



        /// <summary>
        /// A whole-component selection inside the assembly becomes a body selection of every stored
        /// id that has a body map.
        /// </summary>
        private void AppendComponentSelectionToStrBldrAssy(byte[] bodyId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            List<byte[]> entityIdList = GetEntityIdList(m_SelectionName, bodyId);
            AppendBodySelToStrBuilderAsse(entityIdList, assocBodyMapDictionary, out status);
        }


        /// <summary>
        /// Appends a "BodySel: BodyMin" entry for each stored id found in the assembly body map.
        /// Status is OK when at least one matched.
        /// </summary>
        private void AppendBodySelToStrBuilderAsse(List<byte[]> entityIdList, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            status = NOT_FOUND;
            foreach (byte[] entityId in entityIdList)
            {
                if (entityId != null && entityId.Length != 0 && assocBodyMapDictionary.ContainsKey(entityId))
                {
                    m_strBuildrAsse.Append("BodySel: BodyMin");
                    m_strBuildrAsse.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[entityId]));
                    m_IsBodySelection = true;
                    status = OK;
                }
            }
        }
        /// <summary>
        /// For a body that carries assembly features, the face ids are read as the number after
        /// "RENNETOR " in each face's ModelName. The smallest one selects the body's string from
        /// GetBodyMinValue. Example: faces numbered 12, 7 and 30 use the string keyed 7.
        /// </summary>
        private void AppendBodyWithAssyfeaturesToStrBldr(Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, byte[] entityId, out int status)
        {
            status = NOT_FOUND;
            Dictionary<int, List<int>> comFacesIDDic; //set when SetComponentFaceDictionary() is called
            Dictionary<int, List<int>> comEdgesIDDic; //set when SetComponentEdgeDictionary() is called
            Dictionary<int, List<int> > bodyFacesIDDic;  //set when SetBodyFacesIDDictionary() is called  
            Dictionary<int, string> bodyFacesIDDicSelStr; //we set the dictionary when we set bodyFacesIDDic
            Dictionary<int, string> boddIDToBodyMinDic;  //we set the dictionary when we set BodyFacesIDDic
            List<int> faceIdList = new List<int>();
            SwUtils.GetBodyMinValue(m_AssemblyComponent, m_Modeldocextensions, out comFacesIDDic, out comEdgesIDDic, 
                                                out bodyFacesIDDic, out bodyFacesIDDicSelStr, out boddIDToBodyMinDic);
            //We call GetBodyMinValue just to get bodyFaceIDDicSelStr
            if (bodyFacesIDDicSelStr.Count != 0)
            {
                if (assocBodyMapDictionary.ContainsKey(entityId))
                {

                    int err = 0;
                    foreach (Face2 face in (object[])m_Modeldocextensions.GetObjectByPersistReference3(entityId, out err).GetFaces())
                    {
                        
                        var ent = (object)face as IEntity;
                         
                        var componentid =  Regex.Match(ent.ModelName, "(?<=RENNETOR )(\\d+)");
                        int val = 0;
                        if (int.TryParse(componentid.ToString(), out val))
                        {
                            faceIdList.Add(val);
                        }
                    }

                    m_strBuildrAsse.Append("BodySel: BodyMin");
                    m_strBuildrAsse.Append(bodyFacesIDDicSelStr[faceIdList.Min()]);
                    m_strBuildrAsse.AppendLine();
                    m_IsBodySelection = true;
                    status = OK;

                }
            }
        }

        private void GetFeatureBodyId(string selectionName, byte[] bodyId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, object selBodyObject)
        {

            // Only features can carry a body feature id, so other objects leave the feature state
            // unchanged.
            if (!(selBodyObject is IFeature))
            {
                return;
            }
            var selectionUtils = new SelectionUtils(m_SwSelectionTransferHandler, m_SolidWorksDoc);
            FeatureSelection obj = new FeatureSelection();
            Dictionary<byte[], List<byte[]>> featureDictionary = new Dictionary<byte[], List<byte[]>>(new ByteArrayComparer());
            bool hasBodyFeatureAsSelection = false;
            bool isBodySelection = false;

            featureDictionary = (Dictionary<byte[], List<byte[]>>)obj.ProcessBodyFeaturesSelection(selBodyObject, bodyId, m_Modeldocextensions, 
                                m_SolidWorksDoc, m_SwSelectionTransferHandler, m_SelectionName, out hasBodyFeatureAsSelection, out isBodySelection);
            m_IsBodySelection = isBodySelection;

            // A body feature result is merged into m_FeatureDictionary the same way as in
            // ProcessBodyFeaturesSelection, and the method returns without deriving
            // m_FeatureBodyId.
            if (hasBodyFeatureAsSelection)
            {
                if (m_FeatureDictionary.Count != 0)
                {
                    foreach (byte[] key in featureDictionary.Keys)
                    {
                        if (!m_FeatureDictionary.Keys.Contains(key))
                        {
                            m_FeatureDictionary.Add(key, featureDictionary[key]);
                        }
                        else
                        {
                            foreach (byte[] entityId in featureDictionary[key])
                            {
                                if (!m_FeatureDictionary[key].Contains(entityId))
                                {
                                    m_FeatureDictionary[key].Add(entityId);
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_FeatureDictionary = featureDictionary;
                }

                m_SelectedFeature = selBodyObject as Feature;
                m_FeatureObject = selBodyObject as IFeature;
                m_IsBodySelection = false;
                m_IsBodyFeature = true;
                return;
            }

            //Get the body feature id
            m_FeatureObject = selBodyObject as IFeature;
            // For other features, the body feature id is taken from the faces of the feature
            // output.
            selectionUtils.GetFeatureBodyIdFromTheFacesOfTheFeatureOutput(m_Modeldocextensions, bodyId, out m_FeatureBodyId);

            // For body folders, the stored transfer ids override that result. The last id with a
            // body map wins.
            if (m_FeatureObject.GetTypeName2() == "SolidBodyFolder" || m_FeatureObject.GetTypeName2() == "Surface Bodies")
            {
                List<byte[]> entityListTransfer = m_SwSelectionTransferHandler.GetEntityIdTransferList(m_SolidWorksDoc.GetTitle(), selectionName, bodyId);
                if (entityListTransfer != null)
                {
                    foreach (byte[] entityId in entityListTransfer)
                    {
                        if (entityId != null && assocBodyMapDictionary.ContainsKey(entityId))
                        {
                            m_FeatureBodyId = entityId;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Tells whether the current assembly body can be resolved, in this order: a body folder
        /// containing a mapped body, a mapped body feature key, a mapped re-read body id, or a
        /// mapped feature body id from a feature.
        /// </summary>
        private bool CheckIfBodyExist(byte[] bodyId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary)
        {

            int err = 0;
            object selectionObject = m_Modeldocextensions.GetObjectByPersistReference3(bodyId, out err);
            string selectionObjectType = GetSelectionObjectType(selectionObject);

            if (selectionObjectType == "swSelBODYFOLDER")
            {
                List<byte[]> entityIdList = GetEntityIdList(m_SelectionName, bodyId);
                foreach (byte[] entityId in entityIdList)
                {
                    if (assocBodyMapDictionary.ContainsKey(entityId))
                    {
                        return true;
                    }
                }
            }

            // An empty or null body map means nothing can match, except the body folder case
            // above, which returns earlier.
            if (assocBodyMapDictionary == null || assocBodyMapDictionary.Keys.Count() == 0)
                return false;
            foreach (byte[] bodyFeatureId in m_FeatureDictionary.Keys)
            {
                if (assocBodyMapDictionary.ContainsKey(bodyFeatureId))
                {
                    return true;
                }
            }

            if ((m_UpdatedBodyIdDictionaryOldNew.ContainsKey(bodyId) && assocBodyMapDictionary.ContainsKey(m_UpdatedBodyIdDictionaryOldNew[bodyId]))
                 || (m_FeatureObject != null && (m_FeatureBodyId != null && assocBodyMapDictionary.ContainsKey(m_FeatureBodyId))))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Merges the staged assembly text into the intermediate block. Unlike the other helpers,
        /// status starts as OK. Only the last-body fallback with neither selection kind sets
        /// NOT_FOUND and writes "SelectionLevel: -1".
        /// </summary>
        private void AppendEntitiesAndBodySelectionsToStrBldr(bool hasentities, out int status)
        {
            status = OK;

            // without entity selections or body selections, we only proceed to the checks below.
            if (!m_IsBodySelection && !m_IsBodyFeature && hasentities)
            {
                m_StrBuildrIntermediate.Append(m_strBuildrAsse);
                m_StrBuildrIntermediate.Append(m_StrBuildrEntity);
            }

            else if (m_IsBodySelection)
            {
                m_StrBuildrIntermediate.Append(m_strBuildrAsse);
                m_strBuildrAsse.Clear();
                // The body selection flag stays set for body features, so TraverseSelectionList
                // still trims the extra newline afterwards.
                if (!m_IsBodyFeature)
                {
                    m_IsBodySelection = false;

                }
            }

            else if (!m_IsBodySelection && m_IsBodyFeature && m_NumBodies == 0)
            {

                TraverseFaceFeatureDictionary(out status);
                
            }

            else if (m_NumBodies == 0)
            {
                m_StrBuildrIntermediate.Append("SelectionLevel: -1");
                status = NOT_FOUND;
            }
        }

        /// <summary>
        /// Assembly counterpart of ProcessNonBodyFeatureSelection. It expands helix ids into
        /// segments and then either writes entity labels for a mapped non-feature body or records
        /// faces for a mapped body feature. It returns true only when labels were written.
        /// </summary>
        private bool TraverseBodiesForNonBodySelectionAssembly(byte[] bodyId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            status = NOT_FOUND;
            string tmpSelectionType;
            List<int> entities = new List<int>();
            List<byte[]> entityIdList = GetEntityIdList(m_SelectionName, bodyId);

            List<byte[]> entityIdListUpdated = new List<byte[]>();
            foreach (byte[] id in entityIdList)
            {
                int err = 0;
                object myObject = m_Modeldocextensions.GetObjectByPersistReference3(id, out err);
                string selectionObjectType = GetSelectionObjectType(myObject);

                if (selectionObjectType == "swSelHELIX")
                {
                    Feature selectedFeature = myObject as Feature;
                    IReferenceCurve specificFeature = (IReferenceCurve)selectedFeature.GetSpecificFeature2();
                    int segments = specificFeature.GetSegmentCount();
                    object[] segmentList = (object[])specificFeature.GetSegments();
                    List<Edge> segmentsList = new List<Edge>();
                    foreach (Edge segment in segmentList)
                    {
                        segmentsList.Add(segment);
                        byte[] persistID = (byte[])m_Modeldocextensions.GetPersistReference3(segment);
                        if (persistID == null)
                        {
                            var ent = (object)selectedFeature as IEntity;
                            var component = ent.IGetComponent2();
                            IModelDoc2 modeldoc = component.GetModelDoc2();
                            persistID = (byte[])modeldoc.Extension.GetPersistReference3(segment);
                        }
                        entityIdListUpdated.Add(persistID);

                    }
                }


            }

            if (entityIdListUpdated.Count() != 0)
            {
                entityIdList = entityIdListUpdated;
            }

            // Only a bodyId that resolved to an object in GetBodyIdList is in the old-to-new map.
            if (!m_IsBodyFeature && m_UpdatedBodyIdDictionaryOldNew.ContainsKey(bodyId) && assocBodyMapDictionary.ContainsKey(m_UpdatedBodyIdDictionaryOldNew[bodyId]))
            {
                m_StrBuildrEntity.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[m_UpdatedBodyIdDictionaryOldNew[bodyId]]));
                tmpSelectionType = TraverseEntityIdListForNonBodyFeature(entities, assocBodyMapDictionary[m_UpdatedBodyIdDictionaryOldNew[bodyId]], entityIdList, out status);
                AppendAssemblyEntitySelectionToStrBldr(entities, tmpSelectionType);
            }
            else if (m_IsBodyFeature && m_FeatureBodyId != null && assocBodyMapDictionary.ContainsKey(m_FeatureBodyId))
            {
                TraverseEntityIdListForNonBodySelections(assocBodyMapDictionary[m_FeatureBodyId], entityIdList, out status);
            }
            return entities.Count > 0;


        }



        /// <summary>
        /// Without labels, the entity builder is cleared, which also drops the body map text
        /// written before the traversal. Otherwise the type and labels follow. Example: "EdgeSel: 2
        /// 5 " and a newline.
        /// </summary>
        private void AppendAssemblyEntitySelectionToStrBldr(List<int> entities, string selectionType)
        {
            if (entities.Count == 0)
            {
                m_StrBuildrEntity.Clear();
                return;
            }
            m_StrBuildrEntity.Append(selectionType);
            foreach (int entity in entities)
            {
                m_StrBuildrEntity.Append(entity + " ");
            }

            m_StrBuildrEntity.AppendLine();

        }

        /// <summary>
        /// Records the stored faces of a body feature under m_FeatureBodyId, using the pattern's
        /// derived ids for pattern features. Unlike the face lookups above, matching is by id bytes
        /// only, and equal ids are never added twice.
        /// </summary>
        private void TraverseEntityIdListForNonBodySelections(AssocBodyMap assocBody, List<byte[]> entityIdList, out int status)
        {

            status = NOT_FOUND;
            List<byte[]> tmpEntityIdList = UpdateEntityIdList(entityIdList);
            foreach (byte[] entityId in tmpEntityIdList)
            
            {
                if (entityId != null)
                {


                    byte[] persId = SwUtils.UpdateEntityIds(entityId, m_Modeldocextensions);

                    foreach (AssocEntity fEntity in assocBody.Faces)
                    {
                        if (SwUtils.ByteArrayCompare(fEntity.GetPersistentId(), persId))
                        {
                            // Do not add duplicate body features 
                            if (m_FeatureDictionary.ContainsKey(m_FeatureBodyId))
                            {
                                bool isAlreadyExists = false;
                                foreach (byte[] bid in m_FeatureDictionary[m_FeatureBodyId])
                                {
                                    if (SwUtils.ByteArrayCompare(bid, persId))
                                    {
                                        isAlreadyExists = true;
                                        break;
                                    }
                                }

                                if (!isAlreadyExists)
                                {
                                    m_FeatureDictionary[m_FeatureBodyId].Add(persId);
                                }

                            }
                            else
                            {
                                List<byte[]> value = new List<byte[]>();
                                value.Add(persId);
                                m_FeatureDictionary.Add(m_FeatureBodyId, value);
                            }

                            status = OK;
                        }
                    }
                }
            }

        }


        /// <summary>
        /// An assembly body feature selection. If the first stored id resolves to an entity, faces
        /// are handled elsewhere, so this returns with the body selection flag cleared. Otherwise
        /// the stored bodies, or the pattern bodies, become body selections.
        /// </summary>
        private void SelectionBodyFeatureAssembly(byte[] bodyId, object selObject, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            status = NOT_FOUND;
            m_SelectedFeature = selObject as Feature;
            m_IsBodyFeature = true;
            List<byte[]> entityIdList = GetEntityIdList(m_SelectionName, bodyId);
            int err = 0;
            object tmpbfs = m_Modeldocextensions.GetObjectByPersistReference3(entityIdList[0], out err);
            IEntity iE = tmpbfs as IEntity;

            if (iE != null)
            {
                m_IsBodySelection = false;
                return;
            }
            if (!IsPattern(m_SelectedFeature))
            {
                TraverseBodyEntityIdList(entityIdList, assocBodyMapDictionary, out status);
            }
            else
            {
                m_UpdatedPatternEntityList = UpdatePatternEntitySelection(m_Modeldocextensions, m_SelectedFeature);
                foreach (byte[] entityId in m_UpdatedPatternEntityList)
                {
                    AppendBodyWithoutAssyFeaturesToStrBldr(entityId, assocBodyMapDictionary, out status);
                }
            }
        }

        /// <summary>
        /// Sends each stored body id to the path with or without assembly features. Ids whose body
        /// does not exist in the component take neither branch, and status comes from the last
        /// branch taken.
        /// </summary>
        private void TraverseBodyEntityIdList(List<byte[]> entityIdList, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            status = NOT_FOUND;
            m_BodyExists = false;
            foreach (byte[] entityId in entityIdList)
            {
                if (entityId != null)
                {
                    if (!SwUtils.AssyFeaturesApplied(m_AssocGlobalMap, entityId, m_AssemblyComponent, m_Modeldocextensions, out m_BodyExists) && m_BodyExists)
                    {
                        AppendBodyWithoutAssyFeaturesToStrBldr(entityId, assocBodyMapDictionary, out status); //Non assembly feature

                    }

                    // if assembly features are set and entity type is body feature
                    else if (SwUtils.AssyFeaturesApplied(m_AssocGlobalMap, entityId, m_AssemblyComponent, m_Modeldocextensions, out m_BodyExists) && m_BodyExists)
                    {
                        AppendBodyWithAssyfeaturesToStrBldr(out status);

                    }
                }
            }

        }



        private void AppendBodyWithoutAssyFeaturesToStrBldr(byte[] entityId, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            status = NOT_FOUND;
            // The "BodySel: BodyMin" prefix is appended only when the body is found. Otherwise
            // status stays NOT_FOUND and nothing is written.
            if (assocBodyMapDictionary.ContainsKey(entityId))
            {
                m_strBuildrAsse.Append("BodySel: BodyMin");
                m_strBuildrAsse.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[entityId]));
                m_IsBodySelection = true;
                status = OK;
            }

        }

        private void SelectionBodyFolderAssembly(IEntity iE, Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary, out int status)
        {
            List<byte[]> entityIdList = UpdateBodyFolder(m_Modeldocextensions, iE);
            TraverseBodyEntityIdList(entityIdList, assocBodyMapDictionary, out status);
        }

        /// <summary>
        /// Writes every body selection string of the component from GetBodyMinValue, each followed
        /// by a "SelectionLevel: 3" line. Status is OK if at least one string exists.
        /// </summary>
        private void AppendBodyWithAssyfeaturesToStrBldr(out int status)
        {
            status = NOT_FOUND;
            Dictionary<int, List<int>> comFacesIDDic; //set when SetComponentFaceDictionary() is called
            Dictionary<int, List<int>> comEdgesIDDic; //set when SetComponentEdgeDictionary() is called
            Dictionary<int, List<int> > bodyFacesIDDic;  //set when SetBodyFacesIDDictionary() is called
            Dictionary<int, string> bodyFacesIDDicSelStr; //we set the dictionary when we set bodyFacesIDDic
            Dictionary<int, string> boddIDToBodyMinDic;  //we set the dictionary when we set BodyFacesIDDic
            SwUtils.GetBodyMinValue(m_AssemblyComponent, m_Modeldocextensions, out comFacesIDDic, out comEdgesIDDic, 
                                            out bodyFacesIDDic, out bodyFacesIDDicSelStr, out boddIDToBodyMinDic);
            foreach (string selStr in bodyFacesIDDicSelStr.Values)
            {
                m_strBuildrAsse.Append("BodySel: BodyMin");
                m_strBuildrAsse.Append(selStr);
                m_strBuildrAsse.AppendLine();
                m_strBuildrAsse.Append("SelectionLevel: 3");
                m_strBuildrAsse.AppendLine();
                m_IsBodySelection = true;
                status = OK;
            }
        }

        /// <summary>
        /// Part counterpart of the assembly merge. It copies part and entity text for entity
        /// selections, writes pending body feature faces at the last body, or copies body selection
        /// text. Otherwise status stays NOT_FOUND.
        /// </summary>
        private void AppendEntityAndBodySelections(bool hasentities, out int status)
        {
            status = NOT_FOUND;

            if (hasentities && !m_IsBodyFeature)
            {
                m_StrBuildrIntermediate.Append(m_StrBuildrPart);
                m_StrBuildrIntermediate.Append(m_StrBuildrEntity);
                m_StrBuildrEntity.Clear();
                status = OK;
            }
            else if (m_IsBodyFeature && !m_IsBodySelection && m_NumBodies == 0)
            {
                SelectionFeatureFace(out status);
            }
            else if (m_IsBodySelection)
            {
                m_StrBuildrIntermediate.Append(m_StrBuildrPart);
                status = OK;
            }
        }

        // get the body selections of the assembly component
        private StringBuilder getComponentBodies(byte[] bodyId, out bool isSurfaceBody)
        {
            // Builds the body selection text of m_AssemblyComponent for a component selection, and
            // reports through isSurfaceBody whether the first body is a sheet body.
            isSurfaceBody = false;
            StringBuilder strBuilderBodies = new StringBuilder();
            List<byte[]> bodyIdList = new List<byte[]>();
            int err = 0;
            object selectionObject = m_Modeldocextensions.GetObjectByPersistReference3(bodyId, out err);

            // a selected subcomponent other than this component is skipped
            if (selectionObject != null && selectionObject is IComponent2 && m_AssemblyComponent != (IComponent2)selectionObject
                && !((IComponent2)selectionObject).IsRoot())
            {
                // Returns empty text when the selected object is some other, non-root component.
                return strBuilderBodies;
            }

            object bodiesInfo;
            object[] bodiesArray = (object[])m_AssemblyComponent.GetBodies3((int)SolidWorks.Interop.swconst.swBodyType_e.swAllBodies, out bodiesInfo);
            if (bodiesArray == null)
            {
                return strBuilderBodies;
            }

            if (bodiesArray != null && bodiesArray[0] is IBody2
                && ((IBody2)bodiesArray[0]).GetType() == (int)SolidWorks.Interop.swconst.swBodyType_e.swSheetBody)
            {
                isSurfaceBody = true;
            }

            // Ids are read for every body, but the map holds only visible bodies, so hidden bodies
            // without assembly features write nothing.
            foreach (object body in bodiesArray)
            {
                bodyIdList.Add(m_Modeldocextensions.GetPersistReference3(body));
            }

            List<IBody2> bodies = new List<IBody2>();
            foreach (IBody2 ibody in bodiesArray)
            {
                if (ibody.Visible)
                {
                    bodies.Add(ibody);
                }
            }

            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary = GetAssocBodyMapDictionary(bodies);
            foreach (byte[] componentBodyId in bodyIdList)
            {
                bool bodyExists = false;
                bool assyFeaturesApplied = SwUtils.AssyFeaturesApplied(m_AssocGlobalMap, componentBodyId, m_AssemblyComponent, m_Modeldocextensions, out bodyExists);

                if (!assyFeaturesApplied && bodyExists)
                {
                    if (assocBodyMapDictionary.ContainsKey(componentBodyId))
                    {
                        strBuilderBodies.Append("BodySel: BodyMin");
                        strBuilderBodies.Append(m_SwSelectionTransferHandler.stringOutputFormatter(assocBodyMapDictionary[componentBodyId]));
                    }
                }
                else if (assyFeaturesApplied && bodyExists)
                {
                    // Bodies with assembly features get the component-wide selection strings
                    // instead of their own map text.
                    AppendAssemblyFeatureBodyToStrBldr(m_AssemblyComponent, m_Modeldocextensions, strBuilderBodies);
                }
            }

            return strBuilderBodies;
        }

        /// <summary>
        /// Appends one "BodySel: BodyMin" line for each selection string that
        /// SwUtils.GetBodyMinValue produced for the component.
        /// </summary>
        private static void AppendAssemblyFeatureBodyToStrBldr(IComponent2 assembly, ModelDocExtension mde, StringBuilder retVal)
        {
            Dictionary<int, List<int>> comFacesIDDic;
            Dictionary<int, List<int>> comEdgesIDDic;
            Dictionary<int, List<int> > bodyFacesIDDic;
            Dictionary<int, string> bodyFacesIDDicSelStr;
            Dictionary<int, string> boddIDToBodyMinDic;
            SwUtils.GetBodyMinValue(assembly, mde, out comFacesIDDic, out comEdgesIDDic,
                                            out bodyFacesIDDic, out bodyFacesIDDicSelStr, out boddIDToBodyMinDic);
            foreach (string selStr in bodyFacesIDDicSelStr.Values)
            {
                retVal.Append("BodySel: BodyMin");
                retVal.Append(selStr);
                retVal.AppendLine();
            }
        }



        /// <summary>
        /// Turns a pattern feature into ids. If its faces all lie on one body it returns face ids;
        /// if the faces span several bodies it returns body ids. A feature without faces gives an
        /// empty list.
        /// </summary>
        private static List<byte[]> UpdatePatternEntitySelection(ModelDocExtension mde, IFeature selectedFeature)
        {
            List<byte[]> retVal = new List<byte[]>();
            var facess = (object[])(selectedFeature.GetFaces());
            if (facess == null)
            {
                return retVal;
            }

            Body2 selectedBody = null;
            bool multipleBodies = false;
            // Comparison starts from the first face's body, so a change of body at any face marks
            // the feature as spanning several bodies.
            byte[] prev = (byte[])mde.GetPersistReference3(((Face2)facess[0]).GetBody());
            byte[] tmpid;

            foreach (Face2 face in facess)
            {
                selectedBody = face.GetBody();
                tmpid = (byte[])mde.GetPersistReference3(selectedBody);
                if (!SwUtils.ByteArrayCompare(tmpid, prev))
                {
                    multipleBodies = true;
                    break;
                }

                prev = tmpid;
            }
            if (multipleBodies)
            {
                UpdatePatternForBodies(mde, retVal, ref selectedBody, facess);
            }
            else
            {
                UpdatePatternForFaces(mde, selectedFeature, retVal, facess);
            }

            return retVal;
        }

        /// <summary>
        /// Keeps a face when its owning feature's GetTypeName2 equals its GetTypeName, or when that
        /// feature has the same type name as the selected feature.
        /// </summary>
        private static void UpdatePatternForFaces(ModelDocExtension mde, IFeature selectedFeature, List<byte[]> retVal, object[] facess)
        {

            Feature tmpFeature; 
            byte[] persistId;
            foreach (Face2 face in facess)
            {
                tmpFeature = face.GetFeature() as Feature;

                if (tmpFeature.GetTypeName2() ==  tmpFeature.GetTypeName()  || selectedFeature.GetTypeName() == tmpFeature.GetTypeName())
                {
                    persistId = (byte[])mde.GetPersistReference3(face);
                    retVal.Add(persistId);
                }

            }
        }

        /// <summary>
        /// Adds the body id of the first face and then of every face whose body differs from the
        /// previous face's body. Example: bodies A, A, B, A give A, B, A, so a body is repeated
        /// when non-adjacent faces return to it.
        /// </summary>
        private static void UpdatePatternForBodies(ModelDocExtension mde, List<byte[]> retVal, ref Body2 selectedBody, object[] facess)
        {
            byte[] prev2 = null;
            byte[] tmpid;
            foreach (Face2 face in facess)
            {
                selectedBody = face.GetBody();
                tmpid = (byte[])mde.GetPersistReference3(selectedBody);
                if (SwUtils.ByteArrayCompare(tmpid, prev2) == false && prev2 != null)
                {
                    retVal.Add(tmpid);
                }

                if (prev2 == null)
                {
                    retVal.Add(tmpid);
                }

                prev2 = tmpid;
            }
        }



        /// <summary>
        /// Lists the persistent ids of the bodies in a body folder. A body whose id cannot be read
        /// in this document is matched by name against the owning component's bodies, and their ids
        /// are used instead.
        /// </summary>
        private static List<byte[]> UpdateBodyFolder(ModelDocExtension mde, IEntity entityObject)
        {
            List<byte[]> retVal = new List<byte[]>();
            BodyFolder bodyFolder = ((Feature)(object)(entityObject)).GetSpecificFeature2() as BodyFolder;
            var bodiesInFolder = (object[])(bodyFolder.GetBodies());
            // a body can only be in one bodyfolder
            foreach (IBody2 body in bodiesInFolder)
            {
                if ((byte[])mde.GetPersistReference3(body) != null)
                {
                    retVal.Add((byte[])mde.GetPersistReference3(body));
                }
                else
                {

                    IComponent2 component = entityObject.GetComponent();
                    object dumy;
                    object[] bodyArrayFromComponent = (object[])component.GetBodies3(-1, out dumy);
                    if (bodyArrayFromComponent != null)
                    {
                        foreach (IBody2 tmpBody in bodyArrayFromComponent)
                        {
                            if (body.Name == tmpBody.Name)
                            {
                                retVal.Add((byte[])mde.GetPersistReference3(tmpBody));

                            }
                        }
                    }
                }

            }

            return retVal;
        }

        //Get a dictionary with body Id & the asscociated body map object
        private Dictionary<byte[], AssocBodyMap> GetAssocBodyMapDictionary(List<IBody2> bodyArray)
        {
            //If bodyArray is empty and part doc is not empty, then get the bodies from the part document
            if (bodyArray == null && m_PartDoc != null)
            {

                // With a null list and a part document, the visible bodies of the part are used.
                // With a null list in an assembly, no bodies are added and only the curve feature
                // step below can fill the map.
                bodyArray = new List<IBody2>();
                object[] bodiesObjectArray = m_PartDoc.GetBodies2(
                             (int)SolidWorks.Interop.swconst.swBodyType_e.swAllBodies
                            , false);
                if (bodiesObjectArray != null)
                {
                    foreach (IBody2 ibody in bodiesObjectArray)
                    {
                        if ((bool)ibody.Visible)
                        {

                            bodyArray.Add(ibody);
                        }

                    }
                }

            }


            // Keys compare through SwUtils.CustomComparer. When two bodies give the same
            // persistent id, the first map is kept.
            Dictionary<byte[], AssocBodyMap> assocBodyMapDictionary =
                    new Dictionary<byte[], AssocBodyMap>(new SwUtils.CustomComparer());

            if (bodyArray != null)
            {
                foreach (IBody2 body in bodyArray)
                {
                    AssocBodyMap bodyMap = m_AssocGlobalMap.getBodyAssocMap(body,
                           m_Modeldocextensions, new byte[0], false);
                    byte[] bodyPerId = bodyMap.GetPersistentId();
                    if (!assocBodyMapDictionary.ContainsKey(bodyPerId))
                    {
                        assocBodyMapDictionary.Add(bodyPerId, bodyMap);
                    }
                }
            }


            // With curve features, global body maps whose ids do not resolve to a body are also
            // added, except maps whose BodyMinLabelType is "Dummy".
            if (m_ContainsCurveFeatures && m_AssocGlobalMap.getBodyMapCount() != 0)
            {

                foreach (AssocBodyMap bodyMap in m_AssocGlobalMap)
                {
                    byte[] bodyPerId = bodyMap.GetPersistentId();
                    int err = 0;
                    object tmpbodyy = m_Modeldocextensions.GetObjectByPersistReference3(bodyPerId, out err);
                    if (!(tmpbodyy is IBody2))
                    {
                        if (!assocBodyMapDictionary.ContainsKey(bodyPerId) && bodyMap.BodyMinLabelType != "Dummy")
                        {
                            assocBodyMapDictionary.Add(bodyPerId, bodyMap);
                        }
                    }
                }

            }

            return assocBodyMapDictionary;

        }

        // get list of custom selection names
        private List<string> GetSelectionsList()
        {
            // Prefers the transfer list of selection names and falls back to the plain selection
            // list. The result may still be null, which the callers check.
            List<string> selectionNameList = m_SwSelectionTransferHandler.GetTransferSelectionsList(m_SolidWorksDoc.GetTitle());

            if (selectionNameList == null)
            {
                selectionNameList = m_SwSelectionTransferHandler.GetSelectionsList(m_SolidWorksDoc.GetTitle());
            }

            return selectionNameList;
        }

        // get list of body ids 
        private List<byte[]> GetBodyIdList(string selectionName)
        {
            // Loads the stored body ids, from the transfer list or the plain list, and records in
            // the shared old-to-new map the re-read id of every body id that still resolves. Ids
            // that no longer resolve stay in the list but get no map entry.
            List<byte[]> entityList = m_SwSelectionTransferHandler.GetBodyIdTransferList(m_SolidWorksDoc.GetTitle(), selectionName);
            Dictionary<byte[], int> removeBodyIdDictionary = new Dictionary<byte[], int>(new Rennetor.ComAddIn.ZalviTia.ByteArrayComparer());
            int err = 0;
            object tmpBodyp2;

            if (entityList == null)
            {
                entityList = m_SwSelectionTransferHandler.GetBodyIdList(m_SolidWorksDoc.GetTitle(), selectionName);
                foreach (byte[] bodyp2bodyId in entityList)
                {
                    tmpBodyp2 = m_Modeldocextensions.GetObjectByPersistReference3(bodyp2bodyId, out err);
                    if (tmpBodyp2 != null)
                    {
                        if (!m_UpdatedBodyIdDictionaryOldNew.ContainsKey(bodyp2bodyId))
                        {
                            m_UpdatedBodyIdDictionaryOldNew.Add(bodyp2bodyId, (byte[])m_Modeldocextensions.GetPersistReference3(tmpBodyp2));
                        }
                        else
                        {
                            m_UpdatedBodyIdDictionaryOldNew[bodyp2bodyId] = (byte[])m_Modeldocextensions.GetPersistReference3(tmpBodyp2);
                        }
                    }
                }
            }
            else
            {
                foreach (byte[] bodyEntity in entityList)
                {
                    tmpBodyp2 = m_Modeldocextensions.GetObjectByPersistReference3(bodyEntity, out err);
                    if (tmpBodyp2 != null)
                    {
                        if (!m_UpdatedBodyIdDictionaryOldNew.ContainsKey(bodyEntity))
                        {
                            m_UpdatedBodyIdDictionaryOldNew.Add(bodyEntity, (byte[])m_Modeldocextensions.GetPersistReference3(tmpBodyp2));
                        }
                        else
                        {
                            m_UpdatedBodyIdDictionaryOldNew[bodyEntity] = (byte[])m_Modeldocextensions.GetPersistReference3(tmpBodyp2);
                        }
                    }
                }
            }


            // if no body features selections have been selected, select all the bodies.
            if (entityList.Count() == 1)
            {
                byte[] fistEntityResult= entityList[0];
                byte[] zeroBytes= new byte [8];
           
                if (SwUtils.ByteArrayCompare(fistEntityResult, zeroBytes))
                {
                    Dictionary<byte[], AssocBodyMap> assocBodyMapDictionaryLocal = GetAssocBodyMapDictionary(null);
                    List<byte[]> entityIdList = GetEntityIdList(m_SelectionName, entityList[0]);
                    entityList.RemoveAt(0);
                    foreach (byte[] entityId in entityIdList)
                    {
                        //GetObjectByPersistReference3 needs to get object from component
                        int errCode = 0;
                        object retValobj = m_Modeldocextensions.GetObjectByPersistReference3(entityId, out errCode);
                        // In an assembly, the lookup result from the component's model replaces
                        // the one from the top-level extension.
                        if (m_AssemblyComponent != null)
                        {
                            IModelDoc2 modeldoc = m_AssemblyComponent.GetModelDoc2();
                            retValobj = modeldoc.Extension.GetObjectByPersistReference3(entityId, out errCode);
                        }


                        if (retValobj is Edge)
                        {

                            foreach (byte[] key in assocBodyMapDictionaryLocal.Keys)
                            {
                                AssocBodyMap assocMap = assocBodyMapDictionaryLocal[key];
                                AssocEntity retAssocEntity = assocMap.Edges.Retrieve(entityId);
                                if (retAssocEntity != null)
                                {
                                    if (!removeBodyIdDictionary.ContainsKey(assocMap.GetPersistentId()))
                                    {
                                        removeBodyIdDictionary.Add(assocMap.GetPersistentId(), 0);
                                    }
                                }
                            }

                        }

                    }
                    // The dictionary only removes duplicate ids; its keys are what gets added to
                    // the body id list.
                    entityList.AddRange(removeBodyIdDictionary.Keys);
                }
            }

            return entityList;
        }

        /// <summary>
        /// Loads the stored entity ids of one body, preferring the transfer list. Unless the
        /// selection is a body selection and the body id resolves to a feature with faces, those
        /// ids are replaced by the persistent ids of the feature's faces that lie on visible
        /// bodies.
        /// </summary>
        private List<byte[]> GetEntityIdList(string selectionName, byte[] bodyId)
        {
            List<byte[]> entityIdList = m_SwSelectionTransferHandler.GetEntityIdTransferList(m_SolidWorksDoc.GetTitle(), selectionName, bodyId);

            if (entityIdList == null)
            {
                entityIdList = m_SwSelectionTransferHandler.GetEntityIdList(m_SolidWorksDoc.GetTitle(), selectionName, bodyId);
            }


            if (m_IsBodySelection)
            {
                return entityIdList;
            }

            int err;
            object tmpEntityId = m_Modeldocextensions.GetObjectByPersistReference3(bodyId, out err);
            if (!(tmpEntityId is Feature))
            {
                return entityIdList;
            }

            object[] facess = ((Feature)tmpEntityId).GetFaces();

            if (facess == null)
            {
                return entityIdList;
            }

            entityIdList = new List<byte[]>();
            SolidWorks.Interop.sldworks.IBody2 compBody;
            byte[] entityId;
            foreach (IFace2 face in facess)
            {
                compBody = face.GetBody();
                if (compBody.Visible == true)
                {
                    entityId = (byte[])(m_Modeldocextensions.GetPersistReference3(face));
                    entityIdList.Add(entityId);

                }

            }



            return entityIdList;



        }

        // get the selection object type
        private static string GetSelectionObjectType(object selectionObject)
        {
            // Entities return the name of their select type, for example "swSelBODYFEATURES"; an
            // undefined value prints as its number. Components and bodies return fixed names, and
            // anything else, including null, returns an empty string.
            if (selectionObject is IEntity)
            {
                return (SolidWorks.Interop.swconst.swSelectType_e)((IEntity)selectionObject).GetType() + "";
            }

            if (selectionObject is IComponent2)
            {
                return "IComponent2";
            }

            if(selectionObject is IBody2)
            {
                return "IBody2";
            }
            
            return "";
        }

        // updateEntityIdList for pattern features
        private List<byte[]> UpdateEntityIdList(List<byte[]> entityIdList)
        {
            // Pattern features are re-derived from m_FeatureObject. For any other feature the
            // stored list is returned unchanged.
            if (IsPattern(m_SelectedFeature))
            {
                return UpdatePatternEntitySelection(m_Modeldocextensions, m_FeatureObject);
            }

            return entityIdList;
        }

        // check if selected feature is part of a pattern
        private static bool IsPattern(Feature selectedFeature)
        {
            // Recognises five feature type names as patterns or mirrors. Every other type name
            // returns false.
            switch (selectedFeature.GetTypeName())
            {
                case "LPattern":
                case "CirPattern":
                case "MirrorSolid":
                case "MirrorPattern":
                case "MirrorStock":
                    return true;
                default:
                    return false;
            }

        }

        //Checks if there's the newline
        private static void RemoveTrailingNewLine(StringBuilder strBuildr)
        {
            // Removes only one trailing Environment.NewLine. Example: "a\r\n\r\n" becomes "a\r\n",
            // and a builder shorter than two characters is left unchanged.
            if (strBuildr.Length > 1 && strBuildr.ToString(strBuildr.Length - 2, 2) == Environment.NewLine)
            {
                strBuildr.Remove(strBuildr.Length - 2, 2);
            }

        }
    }
}
