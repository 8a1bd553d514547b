/*
 * Prepares selection and material data for a SolidWorks add-in. It reduces per-component lists of
 * unresolved selection names to the names common to all components, writes them as text records
 * into a StringBuilder, walks component trees down to their unsuppressed leaves, re-derives
 * persistent reference IDs in the current document, and groups body entities by labels taken from
 * "RENNETOR n" model names. GetMaterialPropertiesFromDB reads a SolidWorks material XML file and
 * turns one material's physical properties into three parallel lists of id, value and unit,
 * merging orthotropic components into vector or matrix strings. Apart from the nested byte-array
 * comparer the methods are static; GetChildComponents and GetBranchComponent share one static list
 * field, and AssyFeaturesApplied builds on ByteArrayCompare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.LiveLink;
using Rennetor.ComAddIn.ZalviTia;
using SelectionMgr = SolidWorks.Interop.sldworks.SelectionMgr;

namespace zalvitia
{
    /// <summary>
    /// SolidWorks helper utilities
    /// </summary>
    class SwUtils
    {
        /// <summary>
        /// Result buffer for GetChildComponents. That method assigns a new list and the recursive
        /// GetBranchComponent appends to it, so GetBranchComponent only works after
        /// GetChildComponents has set the field. Because each call assigns a fresh list, a list
        /// returned by an earlier call is not altered by a later one.
        /// </summary>
        private static List<IComponent2> _ListOfChildComponents;

        #region Public Methods
        // Returns list of empty selections.
        public static List<string> GetAssemblyEmptySelectionsList(Dictionary<IComponent2, List<string>> emptySelectionsDictionary, List<string> selectionsFoundInTransferredGeometry)
        {
            // Keeps only the names that are empty in every component's list and are not in
            // selectionsFoundInTransferredGeometry. Example: A = [s1, s2, s3] and B = [s2, s3, s4]
            // with s3 transferred give [s1, s2, s3] after A, the intersection [s2, s3] after B,
            // and [s2] after filtering. An empty dictionary returns an empty list.
            var emptySelections = new List<string>();
            var components = new List<IComponent2>();
            components.AddRange(emptySelectionsDictionary.Keys);

            // Check for common non-transferable selections across all components configurations
            // Undefined selections in assembly is not dependent on any configurations.
            // Retrieve the list of empty selections that is not on the transferred geometry
            for (int i = 0; i < components.Count(); i++)
            {
                // The transferred-geometry filter sits in this branch, so it applies from the
                // second component on; with a single component, that component's list is returned
                // as it stands.
                if (i != 0)
                {
                    // Intersect drops duplicates and keeps the order of the running list, so the
                    // result follows the first component's ordering; which component is first
                    // depends on the dictionary's key enumeration order.
                    var updatedEmptySelectionsList = emptySelections.Intersect(emptySelectionsDictionary[components[i]]).ToList();
                    emptySelections.Clear();

                    foreach (var emptySel in updatedEmptySelectionsList)
                    {
                        if (!selectionsFoundInTransferredGeometry.Contains(emptySel))
                        {
                            emptySelections.Add(emptySel);
                        }
                    }
                }
                else
                {
                    // The first component seeds the running list; each later component can only
                    // shrink it.
                    emptySelections.AddRange(emptySelectionsDictionary[components[i]]);
                }
            }
            return emptySelections;

        }
        /// <summary>
        /// Add the empty selections with SelectionLevel: -1 to the stringbuilder in the temp file.
        /// </summary>
        public static void AddEmptySelectionsToStrBuildr(ref StringBuilder stringBuilder, List<string> emptySelectionsList,
            IComponent2 component, IModelDoc2 document, string instanceName, 
            Dictionary<string, int> proposedSelectionsToTransfer=null)
        {
            // Each name becomes one record: a SelectionId line made of the document title, '.',
            // and the name, a SelectionName line, an InstanceIDSel line when a component is given,
            // and a SelectionLevel line last. Example: title T and name N give 'SelectionId: T.N'
            // and 'SelectionName: N'.
            foreach (var emptySelectionName in emptySelectionsList)
            {
                // The level line is appended without a trailing newline, so this check starts each
                // record on a fresh line, including after text the caller left unterminated. It
                // builds the whole string once per name.
                if (!stringBuilder.ToString().EndsWith(Environment.NewLine))
                {
                    stringBuilder.AppendLine();
                }
                stringBuilder.Append("SelectionId: ");
                stringBuilder.Append(document.GetTitle());
                stringBuilder.Append(".");
                stringBuilder.Append(emptySelectionName);
                stringBuilder.AppendLine();
                stringBuilder.Append("SelectionName: ");
                stringBuilder.Append(emptySelectionName);
                stringBuilder.AppendLine();

                // Instance ID and the type-based level are written only for selections that belong
                // to a component.
                if (component != null)
                {
                    stringBuilder.Append("InstanceIDSel: ");
                    stringBuilder.Append(instanceName);
                    stringBuilder.AppendLine();
                    // The indexer needs every name in emptySelectionsList to be a key of the map,
                    // otherwise it throws KeyNotFoundException. The mapped value is a
                    // swSelectType_e code that AppendSelectionNotFoundString turns into the level
                    // line.
                    if (proposedSelectionsToTransfer != null && proposedSelectionsToTransfer.Keys.Count > 0)
                    {
                        AppendSelectionNotFoundString(stringBuilder, proposedSelectionsToTransfer[emptySelectionName]);
                    }
                }
                // Should be last 
                if (proposedSelectionsToTransfer == null || proposedSelectionsToTransfer.Keys.Count == 0)
                {
                    // The fixed level -1 is written only when no map, or an empty one, was passed;
                    // with a non-empty map the level comes from the mapped type in the component
                    // branch above.
                    stringBuilder.Append("SelectionLevel: -1");
                }
            }
        }

        /// <summary>
        /// Equality comparer that lets byte arrays such as persistent IDs act as dictionary or set
        /// keys by content instead of by reference.
        /// </summary>
        public class CustomComparer : IEqualityComparer<byte[]>
        {

            /// <summary>
            /// Two arrays are equal when their lengths match and every index holds the same byte.
            /// </summary>
            public bool Equals(byte[] bodyId1, byte[] bodyId2)
            {
                if (bodyId2.Length != bodyId1.Length)
                    return false;

                for (int i = 0; i < bodyId2.Length; i++)
                    if (bodyId2[i] != bodyId1[i])
                    {
                        return false;
                    }

                return true;
            }

            public int GetHashCode(byte[] key)
            {
                if (key == null) throw new ArgumentNullException("key");

                // The hash is the plain sum of the bytes, so equal arrays always get the same
                // hash, as Equals requires. Different arrays can collide, e.g. {1, 2, 3} and {3,
                // 2, 1} both give 6; Equals then tells them apart.
                int sum = 0;
                foreach (byte cur in key)
                    sum += cur;
                return sum;
            }

        }

        //Compare each element of the Byte arrays to see if they are equal
        public static bool ByteArrayCompare(byte[] array1, byte[] array2)
        {
            // A null on either side gives false, even when both are null, so a missing ID never
            // counts as a match.
            if (array1 == null || array2 == null)
                return false;

            if (array2.Length != array1.Length)
                return false;

            for (int i = 0; i < array2.Length; i++)
                if (array2[i] != array1[i])
                {
                    return false;
                }

            return true;
        }
        
        /// <summary>
        /// Returns the unsuppressed leaf components below childComp, depth first in GetChildren
        /// order. childComp itself is not included, and subassemblies are descended into rather
        /// than added. Example: children A (leaf) and B with leaves B1 and suppressed B2 give [A,
        /// B1].
        /// </summary>
        public static List<IComponent2> GetChildComponents(IComponent2 childComp)
        { 
            // Must be set before the recursion starts, since GetBranchComponent appends to this
            // field.
            _ListOfChildComponents = new List<IComponent2>();

            dynamic childCom = (object[])childComp.GetChildren(); 
            foreach (IComponent2 icom in childCom)
            {
                GetBranchComponent(icom);
            }

            return _ListOfChildComponents;
        }

        private static void GetBranchComponent(IComponent2 childComp)
        {
            dynamic childCom = (object[])childComp.GetChildren(); 
            // A component with no children counts as a leaf; only leaves are collected, and a
            // suppressed leaf is dropped.
            if (childCom.Length == 0)
            {
                if (childComp.IsSuppressed())
                    return;
                _ListOfChildComponents.Add(childComp);
            }
            else
            {
                foreach (IComponent2 child in childCom)
                {
                    GetBranchComponent(child);
                }
            }
            
        }

        //update body Ids for bodies in assembly file
        public static byte[] UpdateBodyIds(byte[] bodyId, IModelDocExtension modeldocextensions)
        {
            // Resolves a stored persistent reference to its object in this document and asks for a
            // new reference to the same object, so the returned ID matches the current document.
            // Kinds are tried in the order body, component, feature, entity, and the first match
            // wins. If the reference resolves to none of these, null is returned.
            byte[] bodyId2 = null;
            int id;
            object obj;
            obj = modeldocextensions.GetObjectByPersistReference3(bodyId, out id);
            if (obj is IBody2)
            {
                var body = (IBody2)obj;
                return modeldocextensions.GetPersistReference3(body);
            }

            if (obj is IComponent2)
            {
                var component = (IComponent2)obj;
                return modeldocextensions.GetPersistReference3(component);
            }

            if (obj is IFeature)
            {
                var feature = (IFeature)obj;
                return modeldocextensions.GetPersistReference3(feature);
            }

            if (obj is IEntity)
            {
                var entity = (IEntity)obj;
                return modeldocextensions.GetPersistReference3(entity);
            }
            return bodyId2;
        }
        /// <summary>
        /// Same idea as UpdateBodyIds with fewer kinds: an entity is tried first, and any other
        /// resolved object goes through an 'as' cast to IBody2 before a new reference is requested.
        /// </summary>
        public static byte[] UpdateEntityIds(byte[] entityId, IModelDocExtension modeldocextensions)
        {
            int id;
            object obj = modeldocextensions.GetObjectByPersistReference3(entityId, out id);

            if (obj is IEntity)
            {

                var entity = (IEntity)obj;
                return modeldocextensions.GetPersistReference3(entity);
            }

            var body = obj as IBody2;
            return modeldocextensions.GetPersistReference3(body);
        }
        
        /// <summary>
        /// Returns the highest number that directly follows selectionName in any list box item, or
        /// 0 if none does. Example: selectionName 'Face' with items 'Face1', 'Face12' and 'Edge3'
        /// gives 12.
        /// </summary>
        public static int AutoGeneratedEntityNumber(IPropertyManagerPageListbox selectionsListBox, string selectionName)
        {
            int maxNumber = 0;
            int tempCurrentNum = 0;
            for (int i = 0, listBoxCount = selectionsListBox.ItemCount; i < listBoxCount; i++)
            {
                // selectionName goes into the lookbehind as regex text without escaping, so
                // characters such as '.' or '(' act as regex syntax. A failed match yields an
                // empty string, and digit runs too large for int fail TryParse; both are skipped.
                if (int.TryParse(Regex.Match(selectionsListBox[(short)i], "(?<=" + selectionName + ")(\\d+)").ToString(), out tempCurrentNum))
                {
                    if (tempCurrentNum > maxNumber)
                    {
                        maxNumber = tempCurrentNum;
                    }
                }
            }

            return maxNumber;
        }

        /// <summary>
        /// For each body of the component, RetrieveEntityLabels finds the smallest label among its
        /// vertices, edges and faces and groups all labels under those minima. This method then
        /// maps the body's minimum face label, and its minimum edge label, to a string naming the
        /// lowest-level labelled entity. The result is true on every path that completes.
        /// </summary>
        public static bool GetBodyMinValue(IComponent2 component, IModelDocExtension modeldocextensions, out Dictionary<int, List<int>> bodyMinVertexDictionary, out Dictionary<int, List<int>> bodyMinEdgeDictionary, out Dictionary<int, List<int>> bodyMinFaceDictionary, out Dictionary<int, string> bodyMinFaceLabelDictionary, out Dictionary<int, string> bodyMinEdgeLabelDictionary)
        {
            bool getBodyMin = true;
            bodyMinVertexDictionary = new Dictionary<int, List<int>>();
            bodyMinEdgeDictionary = new Dictionary<int, List<int>>();
            bodyMinFaceDictionary = new Dictionary<int, List<int>>();
            // These labels are passed by ref and not reset per body, so a body with no vertices,
            // edges or faces keeps the previous body's value for that kind, which can steer the
            // branch below.
            int bodyMinVertexLabel = 0, bodyMinEdgeLabel = 0, bodyMinFaceLabel = 0;
            bodyMinFaceLabelDictionary = new Dictionary<int, string>();
            bodyMinEdgeLabelDictionary = new Dictionary<int, string>();
            object componentsTemp;
            // GetBodies3(swAllBodies, ...) is cast to an array without a null check, so a component with no
            // bodies throws here.
            foreach (IBody2 ibdy in (object[])component.GetBodies3((int)swBodyType_e.swAllBodies, out componentsTemp))
            {
                RetrieveEntityLabels(bodyMinVertexDictionary, bodyMinEdgeDictionary, bodyMinFaceDictionary, ref bodyMinVertexLabel, ref bodyMinEdgeLabel, ref bodyMinFaceLabel, ibdy);
                // A set vertex label takes priority. Example: vertex labels 3 and 7, edges 12 and
                // 15, faces 20 and 21 add 20 -> 'Vertex$3' to the face map and 12 -> 'Vertex$3' to
                // the edge map. A label still at 0 passes control to the next kind.
                if (bodyMinVertexLabel != 0)
                {
                    // Existing keys are kept, so when two bodies share a minimum label the first
                    // body's string stays.
                    if (!bodyMinFaceLabelDictionary.ContainsKey(bodyMinFaceLabel))
                        bodyMinFaceLabelDictionary.Add(bodyMinFaceLabel, "Vertex$" + bodyMinVertexLabel);
                    if (!bodyMinEdgeLabelDictionary.ContainsKey(bodyMinEdgeLabel))
                        bodyMinEdgeLabelDictionary.Add(bodyMinEdgeLabel, "Vertex$" + bodyMinVertexLabel);
                }
                else if (bodyMinEdgeLabel != 0)
                {
                    // Without a vertex label, the minimum edge label names both entries. In the
                    // example above without vertices, this gives 20 -> 'Edge$12' and 12 ->
                    // 'Edge$12'.
                    if (!bodyMinFaceLabelDictionary.ContainsKey(bodyMinFaceLabel))
                        bodyMinFaceLabelDictionary.Add(bodyMinFaceLabel, "Edge$" + bodyMinEdgeLabel);
                    if (!bodyMinEdgeLabelDictionary.ContainsKey(bodyMinEdgeLabel))
                        bodyMinEdgeLabelDictionary.Add(bodyMinEdgeLabel, "Edge$" + bodyMinEdgeLabel);
                }
                else
                {
                    // With neither a vertex nor an edge label, only the face map gets an entry,
                    // e.g. 20 -> 'Face$20'.
                    if (!bodyMinFaceLabelDictionary.ContainsKey(bodyMinFaceLabel))
                        bodyMinFaceLabelDictionary.Add(bodyMinFaceLabel, "Face$" + bodyMinFaceLabel);
                }

            }

            return getBodyMin;
        }
        /// <summary>
        /// Fills the three grouped dictionaries. Each body's labels of one kind are stored under
        /// that kind's minimum label, and bodies with the same minimum have their lists
        /// concatenated.
        /// </summary>
        private static void RetrieveEntityLabels(Dictionary<int, List<int>> bodyMinVertexDictionary, Dictionary<int, List<int>> bodyMinEdgeDictionary, Dictionary<int, List<int>> bodyMinFaceDictionary, ref int bodyMinVertexLabel, ref int bodyMinEdgeLabel, ref int bodyMinFaceLabel, IBody2 ibdy)
        {
            if (ibdy.GetVertices() != null)
            {
                List<int> vertexModelNamelist = GetEntityModelNameArray((object[])ibdy.GetVertices());
                // Min needs at least one labelled entity. If no vertex has a 'RENNETOR n' model
                // name, the list is empty and Min throws InvalidOperationException; the same
                // applies to edges and faces below.
                bodyMinVertexLabel = vertexModelNamelist.Min();
                if (bodyMinVertexDictionary.ContainsKey(bodyMinVertexLabel))
                {
                    // AddRange extends the list object stored by an earlier body, which is that
                    // body's own label list.
                    bodyMinVertexDictionary[bodyMinVertexLabel].AddRange(vertexModelNamelist);
                }
                else
                {
                    bodyMinVertexDictionary.Add(bodyMinVertexLabel, vertexModelNamelist);
                }
            }
            if (ibdy.GetEdges() != null)
            {
                List<int> edgeModelNamelist = GetEntityModelNameArray((object[])ibdy.GetEdges());
                bodyMinEdgeLabel = edgeModelNamelist.Min();
                if (bodyMinEdgeDictionary.ContainsKey(bodyMinEdgeLabel))
                {
                    bodyMinEdgeDictionary[bodyMinEdgeLabel].AddRange(edgeModelNamelist);
                }
                else
                {
                    bodyMinEdgeDictionary.Add(bodyMinEdgeLabel, edgeModelNamelist);
                }
            }
            if (ibdy.GetFaces() != null)
            {
                List<int> faceModelNamelist = GetEntityModelNameArray((object[])ibdy.GetFaces());
                bodyMinFaceLabel = faceModelNamelist.Min();
                if (bodyMinFaceDictionary.ContainsKey(bodyMinFaceLabel))
                {
                    bodyMinFaceDictionary[bodyMinFaceLabel].AddRange(faceModelNamelist);
                }
                else
                {
                    bodyMinFaceDictionary.Add(bodyMinFaceLabel, faceModelNamelist);
                }
            }
        }
        /// <summary>
        /// Keeps only entities whose ModelName contains "RENNETOR " followed by digits, and takes
        /// those digits as the label. Example: "RENNETOR 12" gives 12. Other entities are skipped.
        /// </summary>
        private static List<int> GetEntityModelNameArray(object[] objArray)
        {
            // Each item is cast to IEntity, so objArray must hold entity objects.
            int entityLabel = 0;
            List<int> modelNamelist = new List<int>();
            foreach (var item in objArray)
            {
                if (int.TryParse(Regex.Match(((IEntity)item).ModelName, "(?<=RENNETOR )(\\d+)").ToString(), out entityLabel))
                {
                    modelNamelist.Add(entityLabel);
                }
            }
            return modelNamelist;
        }

        /// <summary>
        /// Returns true when at least two of the component's bodies have a body-map persistent ID
        /// equal to entityid, and sets BodyExist when at least one does. Once persistentId is set,
        /// the second comparison agrees with the first because both values already equal entityid.
        /// A null body list leaves both results false.
        /// </summary>
        public static bool AssyFeaturesApplied(AssocGlobalMap assocGlobalMap, byte[] entityid, IComponent2 component, ModelDocExtension modeldocextensions, out bool BodyExist)
        {
            var applied = false;
            object componentsTemp;
            object[] bodyList = (object[])component.GetBodies3((int)swBodyType_e.swAllBodies, out componentsTemp);
            byte[] persistentId = null;
            bool bodyExist = false;

            if ((bodyList != null))
            {
                foreach (IBody2 bdy in bodyList)
                {
                    byte[] persistentId2 = assocGlobalMap.getBodyAssocMap(bdy, modeldocextensions, new byte[0], false).GetPersistentId();
                    if (SwUtils.ByteArrayCompare(persistentId2, entityid))
                    {
                        if (persistentId == null)
                        {
                            persistentId = persistentId2;
                            bodyExist = true;
                        }
                        else if (SwUtils.ByteArrayCompare(persistentId2, persistentId))
                        {
                            applied = true;
                            persistentId = persistentId2;
                        }
                    }
                }
            }
            BodyExist = bodyExist;
            return applied;
        }

        /// <summary>
        /// Counts the document's What's Wrong items using the boolean array GetWhatsWrong returns
        /// in errorCode: false entries count as errors and true entries as warnings. Example:
        /// [false, true, false] gives 2 errors and 1 warning. With a count of 0 the call is skipped
        /// and both stay 0.
        /// </summary>
        public static void RetrieveNumberOfErrorsAndWarnings(ModelDocExtension modelDocExtension, out int errorCount, out int warningCount)
        {
            errorCount = 0;
            warningCount = 0;
            int whatsWrongCount = modelDocExtension.GetWhatsWrongCount();
            if (whatsWrongCount != 0)
            {
                object objVar;
                object featureNames;
                object errorCode;
                modelDocExtension.GetWhatsWrong(out objVar, out featureNames, out errorCode);
                for (int i = 0; i < ((Boolean[])errorCode).Count(); i++)
                {
                    if (((Boolean[])errorCode)[i] == false)
                        errorCount++;
                    else
                        warningCount++;
                }
            }
        }

        /// <summary>
        /// Maps a selection entity type to the level number written out: faces and surface bodies give 2, edges
        /// give 1, vertices give 0, and solid bodies give 3. Any other type gives -1. Like the level lines
        /// above, this writes no trailing newline.
        /// </summary>
        private static void AppendSelectionNotFoundString(StringBuilder selectionsInDocument, int selectionEntityType = -1)
        {
            switch (selectionEntityType)
            {
                case (int)swSelectType_e.swSelSURFACEBODIES:
                    selectionsInDocument.Append("SelectionLevel: 2");
                    break;
                case (int)swSelectType_e.swSelFACES:
                    selectionsInDocument.Append("SelectionLevel: 2");
                    break;
                case (int)swSelectType_e.swSelEDGES:
                    selectionsInDocument.Append("SelectionLevel: 1");
                    break;
                case (int)swSelectType_e.swSelVERTICES:
                    selectionsInDocument.Append("SelectionLevel: 0");
                    break;
                case (int)swSelectType_e.swSelSOLIDBODIES:
                    selectionsInDocument.Append("SelectionLevel: 3");
                    break;
                default:
                    selectionsInDocument.Append("SelectionLevel: -1");
                    break;
            }
        }
        /// <summary>
        /// Fills three parallel lists, so index i of ids, values and units describes the same
        /// property. The material is the first one in a matching database file whose matid or name
        /// equals partMatId, and only properties with a mapped id are added.
        /// </summary>
        public static void GetMaterialPropertiesFromDB(string partMatId, string materialDataBaseName, string[] materialDatabases, out List<string> materialPropIds, out List<string> materialPropValues, out List<string> materialPropUnits)
        {
            materialPropIds = new List<string>();
            materialPropValues = new List<string>();
            materialPropUnits = new List<string>();
            // Order is important for some properties in the dictionary!!!
            var properyListNames = new Dictionary<string, List<string>>();

            // Only files whose upper-cased name without extension equals materialDataBaseName are
            // read, so the comparison works only if the caller passes that name in upper case.
            // properyListNames is declared outside this loop, so partly filled groups carry over
            // from one matching file to the next.
            foreach (var file in materialDatabases)
            {
                if (Path.GetFileNameWithoutExtension(file).ToUpper() != materialDataBaseName)
                    continue;
                using (Stream stream = File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    XmlDocument xdoc = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities that the
                    // file refers to.
                    xdoc.XmlResolver = null;
                    xdoc.Load(stream);

                    if (xdoc != null)
                    {
                        XmlNamespaceManager ns = new XmlNamespaceManager(xdoc.NameTable);
                        // Only the root step of the XPath carries the prefix, so the root must be
                        // in this namespace; the unprefixed classification and material steps
                        // match elements in no namespace.
                        ns.AddNamespace("mstns", "http://www.solidworks.com/sldmaterials");

                        var materials = xdoc.SelectNodes("/mstns:materials/classification/material", ns);
                        foreach (XmlNode material in materials)
                        {
                            #region Retrive and check material
                            var id = material.Attributes.GetNamedItem("matid");
                            // '-1' stands in for a missing matid attribute. Such a material then
                            // matches by name, or when partMatId is '-1'.
                            string matid = "-1";
                            if (id != null)
                            {
                                matid = id.Value;
                            }
                            if (partMatId == matid || partMatId == material.Attributes.GetNamedItem("name").Value)
                            {
                                var name = material.Attributes.GetNamedItem("name").Value;
                                #endregion
                                #region Material Properties 
                                // Only the first physicalproperties child is used, because the
                                // break after its handling ends this loop.
                                foreach (XmlNode property in material.ChildNodes)
                                {
                                    if (property.Name != "physicalproperties")
                                        continue;
                                    var dictCadname = new Dictionary<string, string>();

                                    var dictUnitValue = new Dictionary<string, string>();
                                    // Each property element contributes its element name as key,
                                    // plus its displayname and value attributes; materialmodel and
                                    // materialcurve elements are skipped. A repeated element name
                                    // makes Dictionary.Add throw ArgumentException.
                                    foreach (XmlNode matprops in property.ChildNodes)
                                    {
                                        if (matprops.Name == "materialmodel" || matprops.Name == "materialcurve")
                                            continue;
                                        dictCadname.Add(matprops.Name, matprops.Attributes.GetNamedItem("displayname").Value);
                                        dictUnitValue.Add(matprops.Name, matprops.Attributes.GetNamedItem("value").Value);
                                    }

                                    var livelinkcom = new Rennetor.LiveLink.Core.Material();

                                    // Any one of these keys marks the material as orthotropic, and
                                    // the flag is passed to the id lookup below.
                                    var orthoDefault = false;
                                    if (dictCadname.ContainsKey("EY") || dictCadname.ContainsKey("NUYZ") || dictCadname.ContainsKey("GXZ") ||
                                        dictCadname.ContainsKey("ALPY")|| dictCadname.ContainsKey("KY") || dictCadname.ContainsKey("SIGYT") ||
                                        dictCadname.ContainsKey("SIGYC"))
                                    {
                                        orthoDefault = true;
                                    }

                                    foreach (var key in dictCadname.Keys)
                                    {
                                        // A key with no mapped id (null) adds nothing to any of
                                        // the three lists.
                                        string rennetorPropertyId = livelinkcom.GetRENNETORProperty(1, key, orthoDefault);
                                        if (rennetorPropertyId != null)
                                        {
                                            var unit = livelinkcom.GetRENNETORUnit(1, key);
                                            // Rewrites an exponent into a compact form: group 1 is
                                            // the mantissa, group 2 an exponent minus sign, and
                                            // group 3 the exponent digits after one optional
                                            // leading zero. Example: '2.1e+011' becomes '2.1e11'
                                            // and '1.5e-005' becomes '1.5e-05'. '7800' has no
                                            // group 3 and stays unchanged.
                                            var match = Regex.Match(dictUnitValue[key], @"(-?\d*\.?\d*)[eE]?\+?(-)?0?(\d+)?");
                                            if (!String.IsNullOrEmpty(match.Groups[3].Value))
                                            {
                                                dictUnitValue[key] = match.Groups[1].Value + "e" + match.Groups[2].Value + match.Groups[3].Value;
                                            }
                                            
                                            #region Orthotropic Heat and EM
                                            // Components are collected in dictCadname's
                                            // enumeration order, with commas changed to points.
                                            // When the third arrives, they are written as a
                                            // diagonal 3x3 matrix in row order. Example: 10, 20
                                            // and 30 give '10,0,0,0,20,0,0,0,30'. The unit is that
                                            // of the key that completes the group.
                                            if (rennetorPropertyId == "k_iso11" || rennetorPropertyId == "k_iso22" || rennetorPropertyId == "k_iso33")
                                            {
                                                if (!properyListNames.ContainsKey("def.thermalconductivity"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("def.thermalconductivity", values);
                                                }
                                                else
                                                {
                                                    properyListNames["def.thermalconductivity"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["def.thermalconductivity"].Count == 3)
                                                {
                                                    materialPropIds.Add("def.thermalconductivity");
                                                    materialPropValues.Add(properyListNames["def.thermalconductivity"][0] + ",0,0,0," +
                                                       properyListNames["def.thermalconductivity"][1] + ",0,0,0," +
                                                       properyListNames["def.thermalconductivity"][2]);
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "alpha11" || rennetorPropertyId == "alpha22" || rennetorPropertyId == "alpha33")
                                            {
                                                if (!properyListNames.ContainsKey("def.thermalexpansioncoefficient"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("def.thermalexpansioncoefficient", values);
                                                }
                                                else
                                                {
                                                    properyListNames["def.thermalexpansioncoefficient"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["def.thermalexpansioncoefficient"].Count == 3)
                                                {
                                                    materialPropIds.Add("def.thermalexpansioncoefficient");
                                                    materialPropValues.Add(properyListNames["def.thermalexpansioncoefficient"][0] + ",0,0,0," +
                                                       properyListNames["def.thermalexpansioncoefficient"][1] + ",0,0,0," +
                                                       properyListNames["def.thermalexpansioncoefficient"][2]);
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "alpha111" || rennetorPropertyId == "alpha333")
                                            {
                                                // This two-value form shares the thermal expansion
                                                // list with the three-value form above, so values of
                                                // both forms count toward the same total. Its first
                                                // value fills the first two diagonal slots: 5 then 8
                                                // give '5,0,0,0,5,0,0,0,8'.
                                                if (!properyListNames.ContainsKey("def.thermalexpansioncoefficient"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("def.thermalexpansioncoefficient", values);
                                                }
                                                else
                                                {
                                                    properyListNames["def.thermalexpansioncoefficient"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["def.thermalexpansioncoefficient"].Count == 2)
                                                {
                                                    materialPropIds.Add("def.thermalexpansioncoefficient");
                                                    materialPropValues.Add(properyListNames["def.thermalexpansioncoefficient"][0] + ",0,0,0," +
                                                       properyListNames["def.thermalexpansioncoefficient"][0] + ",0,0,0," +
                                                       properyListNames["def.thermalexpansioncoefficient"][1]);
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            #endregion
                                            #region Orthotropic Structural Model                                            
                                            else if (rennetorPropertyId == "Evector1" || rennetorPropertyId == "Evector2" || rennetorPropertyId == "Evector3")
                                            {
                                                // The three Evector components are joined as 'a,b,c'
                                                // in arrival order once the third one arrives.
                                                if (!properyListNames.ContainsKey("Evector"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("Evector", values);
                                                }
                                                else
                                                {
                                                    properyListNames["Evector"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["Evector"].Count == 3)
                                                {
                                                    materialPropIds.Add("Orthotropic.Evector");
                                                    materialPropValues.Add(properyListNames["Evector"][0] + "," + properyListNames["Evector"][1] + "," + properyListNames["Evector"][2]);
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "Evector111" || rennetorPropertyId == "Evector333")
                                            {
                                                // The two-value form repeats its first value: 'a'
                                                // then 'b' give 'a,a,b'. It shares the Evector list
                                                // with the three-value form.
                                                if (!properyListNames.ContainsKey("Evector"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("Evector", values);
                                                }
                                                else
                                                {
                                                    properyListNames["Evector"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["Evector"].Count == 2)
                                                {
                                                    materialPropIds.Add("Orthotropic.Evector");
                                                    materialPropValues.Add(properyListNames["Evector"][0] + "," + properyListNames["Evector"][0] + "," + properyListNames["Evector"][1]);
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "nuvector1" || rennetorPropertyId == "nuvector2" || rennetorPropertyId == "nuvector3")
                                            {
                                                // Joined as 'a,b,c' in arrival order once the third
                                                // component arrives.
                                                if (!properyListNames.ContainsKey("nuvector"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("nuvector", values);
                                                }
                                                else
                                                {
                                                    properyListNames["nuvector"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["nuvector"].Count == 3)
                                                {
                                                    materialPropIds.Add("Orthotropic.nuvector");
                                                    materialPropValues.Add(properyListNames["nuvector"][0] + "," + properyListNames["nuvector"][1] + "," + properyListNames["nuvector"][2]);
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "nuvector111" || rennetorPropertyId == "nuvector222")
                                            {
                                                // This two-value form repeats its second value: 'a'
                                                // then 'b' give 'a,b,b'. The Evector two-value form
                                                // repeats the first value instead.
                                                if (!properyListNames.ContainsKey("nuvector"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("nuvector", values);
                                                }
                                                else
                                                {
                                                    properyListNames["nuvector"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["nuvector"].Count == 2)
                                                {
                                                    materialPropIds.Add("Orthotropic.nuvector");
                                                    materialPropValues.Add(properyListNames["nuvector"][0] + "," + properyListNames["nuvector"][1] + "," + properyListNames["nuvector"][1]);
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "Gvector1" || rennetorPropertyId == "Gvector2" || rennetorPropertyId == "Gvector3")
                                            {
                                                // The three Gvector components are joined in arrival
                                                // order once the group is complete.
                                                if (!properyListNames.ContainsKey("Gvector"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("Gvector", values);
                                                }
                                                else
                                                {
                                                    properyListNames["Gvector"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["Gvector"].Count == 3)
                                                {
                                                    materialPropIds.Add("Orthotropic.Gvector");
                                                    materialPropValues.Add(properyListNames["Gvector"][0] + "," + properyListNames["Gvector"][1] + "," + properyListNames["Gvector"][2]);
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "Gvector222")
                                            {
                                                // A single value G is written at once as '0,G,G',
                                                // without using the accumulator.
                                                materialPropIds.Add("Orthotropic.Gvector");
                                                materialPropValues.Add("0," + dictUnitValue[key].Replace(",", ".") + "," + dictUnitValue[key].Replace(",", "."));
                                                materialPropUnits.Add(unit);
                                            }
                                            #endregion
                                            #region Orthotropic Yield and Fracture Criterion
                                            else if (rennetorPropertyId == "sigmats1" || rennetorPropertyId == "sigmats2")
                                            {
                                                // Two components are padded with a trailing zero:
                                                // 'a' then 'b' give 'a,b,0'.
                                                if (!properyListNames.ContainsKey("sigmats"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("sigmats", values);
                                                }
                                                else
                                                {
                                                    properyListNames["sigmats"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["sigmats"].Count == 2)
                                                {
                                                    materialPropIds.Add("OrthotropicStrengthParameters.sigmats");
                                                    materialPropValues.Add(properyListNames["sigmats"][0] + "," + properyListNames["sigmats"][1] + ",0");
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "sigmacs1" || rennetorPropertyId == "sigmacs2")
                                            {
                                                // Same padding as sigmats: 'a' then 'b' give
                                                // 'a,b,0'.
                                                if (!properyListNames.ContainsKey("sigmacs"))
                                                {
                                                    var values = new List<string>();
                                                    values.Add(dictUnitValue[key].Replace(",", "."));
                                                    properyListNames.Add("sigmacs", values);
                                                }
                                                else
                                                {
                                                    properyListNames["sigmacs"].Add(dictUnitValue[key].Replace(",", "."));
                                                }
                                                if (properyListNames["sigmacs"].Count == 2)
                                                {
                                                    materialPropIds.Add("OrthotropicStrengthParameters.sigmacs");
                                                    materialPropValues.Add(properyListNames["sigmacs"][0] + "," + properyListNames["sigmacs"][1] + ",0");
                                                    materialPropUnits.Add(unit);
                                                }
                                            }
                                            else if (rennetorPropertyId == "sigmass3")
                                            {
                                                // A single value s is written at once as '0,0,s'.
                                                materialPropIds.Add("OrthotropicStrengthParameters.sigmass");
                                                materialPropValues.Add("0,0," + dictUnitValue[key].Replace(",", "."));
                                                materialPropUnits.Add(unit);
                                            }
                                            #endregion
                                            else
                                            {
                                                // Any other mapped property becomes one entry. Its
                                                // value keeps the exponent rewrite, but unlike the
                                                // grouped values its commas are not replaced.
                                                materialPropIds.Add(rennetorPropertyId);
                                                materialPropValues.Add(dictUnitValue[key]);
                                                materialPropUnits.Add(unit);
                                            }
                                        }
                                    }
                                    // Ends the property loop after the first physicalproperties
                                    // element.
                                    break;
                                }
                                #endregion
                                // Stops scanning materials once the first match has been handled;
                                // the file loop still goes on to any other matching files.
                                break;
                            }
                        }
                    }
                }            
            }
        }
        #endregion
    }
}
