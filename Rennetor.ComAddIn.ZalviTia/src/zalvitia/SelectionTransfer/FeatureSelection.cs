namespace zalvitia.SelectionTransfer
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
    using Rennetor.ComAddIn.ZalviTia;
    using SolidWorks.Interop.sldworks;

    public class FeatureSelection
    {
        /// <summary>
        ///     Gets the selection dictionary( body as key and a list of corresponding
        ///     faces as a value ). The info of body selection is got from swSelectType_t.SwSelBODYFEATURES.
        ///     A datum plane should also be mapped to a body. So this function deals also with other selection types.
        ///     If a the feature output a body  and there is also a face selection for the disfferent body, only the body is transfered.
        ///     You will see the feature is not faded out in the feature tree.
        ///     Problem about the story!!! IFeature::GetEntities() returns all entities in currealted body, So if only one face
        ///     is selected. The body is also transfered.
        ///
        /// </summary>
        /// <param name="featureObject">IFeature pointer</param>
        /// <param name="isMultiBodyMultiFaceSelection">
        ///     Performance optimiziation, so we don't have to investigate if the
        ///     multibody multifaceselection occurs
        /// </param>
        /// <param name="isBodySel">
        ///     Performance optimiziation, so we don't have to investigate if it is
        ///     a body selection in feature
        /// </param>
        public Dictionary<byte[], List<byte[]>>
            ProcessBodyFeaturesSelection(object featureObject, byte[] bodyId, ModelDocExtension modelDocExtension,
            IModelDoc2 SOLIDWORKSDoc,
            SwSelectionTransferHandler selectionTransferHandler, string selectionName,
            out bool isMultiBodyMultiFaceSelection, out bool isBodySel
            )
        {
            var selectionUtils = new SelectionUtils(selectionTransferHandler, SOLIDWORKSDoc);
            List<byte[]> entityIdList = selectionUtils.GetEntityIdList(selectionName, bodyId);
            isBodySel = selectionUtils.IsFeatureOutputABodySelection((IFeature) featureObject);
            return getBodyIdFaceIdDictionary(isBodySel, featureObject, entityIdList, modelDocExtension,
                out isMultiBodyMultiFaceSelection);
        }

        private Dictionary<byte[], List<byte[]>> getBodyIdFaceIdDictionary(bool isBodySel, object featureObject,
            List<byte[]> entityIdList,
            ModelDocExtension modelDocExtension, out bool isMultiBodyMultiFaceSelection)
        {
            // Byte arrays compare by reference by default, so the comparer is what makes two
            // persist references with equal contents land on the same key.
            var dictionary = new Dictionary<byte[], List<byte[]>>(new ByteArrayComparer());
            int type = 0;
            // Stays true unless a body entity adds a new key; the multi-body flag below depends on
            // it.
            var allBodySelected = true;
            isMultiBodyMultiFaceSelection = false;


            var allSelectedBodies = new List<IBody2>();


            // Feature faces replace the caller's entity list when the feature does not output a
            // body, so face selections are resolved from the feature itself.
            object[] faceList = ((IFeature) featureObject).GetFaces();

            // If we select also faces we get also all faces anyway 
            // So we need to match the bodies corresponding to faces
            if (faceList != null && !isBodySel)
            {
                entityIdList = new List<byte[]>();

                foreach (IFace2 face in faceList)
                {
                    var body2 = face.GetBody() as IBody2;
                    // Faces on hidden bodies are skipped and never reach the dictionary.
                    if (body2 != null && body2.Visible)
                    {
                        entityIdList.Add((byte[]) modelDocExtension.GetPersistReference3(face));
                    }
                }
            }


            foreach (byte[] entityId in entityIdList)
            {
                // Each id is resolved to its object and its persist reference taken again, so keys
                // and face ids come from the same call and compare consistently.
                var entityObject = modelDocExtension.GetObjectByPersistReference3(entityId, out type);
                // We have to cast to byte[] here, because it returns a Variant which leads to error in a sorted
                // List or Dictionary. Because of this it is not comparable.

                var persRef = (byte[]) modelDocExtension.GetPersistReference3(entityObject);

                if (entityObject is IFace2)
                {
                    var faceObject = entityObject as IFace2;
                    var body = faceObject.GetBody() as IBody2;

                    var bodyPersRef = (byte[]) modelDocExtension.GetPersistReference3(body);

                    if (!dictionary.ContainsKey(bodyPersRef))
                    {
                        var faceList2 = new List<byte[]> {persRef};

                        dictionary.Add(bodyPersRef, faceList2);
                    }
                    else
                    {
                        // If we have already a body_id, key  in the dictionary
                        // we have to add the new face to the list of face_id

                        bool foundFace = false;

                        // Linear duplicate check with content comparison, so a face listed twice
                        // adds only one entry for its body.
                        foreach (var face_Id in dictionary[bodyPersRef])
                        {
                            if (SwUtils.ByteArrayCompare(face_Id, persRef))
                            {
                                foundFace = true;
                                break;
                            }
                        }

                        if (!foundFace)
                        {
                            dictionary[bodyPersRef].Add(persRef);
                        }
                    }
                }
                else if (entityObject is IBody2)
                {
                    // Case: Select manually body from featuretree 

                    if (!dictionary.ContainsKey(persRef))
                    {
                        allBodySelected = false;

                        var facesList = new List<byte[]>();
                        dictionary.Add(persRef, facesList);
                    }
                }
            }
            if (faceList != null && !isBodySel)
            {
                foreach (IFace2 face in faceList)
                {
                    // Unlike the earlier face loop, this call has no null check on the body.
                    IBody2 body = face.GetBody();
                    // Contains on a list of COM bodies matches by reference equality, so the count
                    // depends on the same body coming back as the same object.
                    if (body.Visible && !allSelectedBodies.Contains(body))
                    {
                        allSelectedBodies.Add(body);
                    }
                }
                // Faces spread over two or more visible bodies count as a multi-body face
                // selection.
                if (allSelectedBodies.Count > 1)
                {
                    isMultiBodyMultiFaceSelection = true;
                }
            }

            // Only when no body entity added a key do more than one key mean a multi-body face
            // selection; a directly selected body suppresses this check.
            if (allBodySelected && dictionary.Keys.Count > 1)
            {
                isMultiBodyMultiFaceSelection = true;
            }

            return dictionary;
        }
    }
}
