using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// Names entities, caches name lookups per body, and removes the names again, so a selection
    /// can be matched across assembly levels.
    /// </summary>
    public static class EntityUtils
    {
        /// <summary>
        /// Per body, maps the model name alias to its entity; used when the entity has no entity
        /// name.
        /// </summary>
        private static Dictionary<IBody2, Dictionary<string, IEntity>> _CachedEntitiesModelName = new Dictionary<IBody2, Dictionary<string, IEntity>>();
        /// <summary>
        /// Per body, maps the entity name to its entity.
        /// </summary>
        private static Dictionary<IBody2, Dictionary<string, IEntity>> _CachedEntitiesEntityName = new Dictionary<IBody2, Dictionary<string, IEntity>>();

        /// <summary>
        /// Clears any cached entities
        /// </summary>
        public static void ClearCachedEntities()
        {
            // Call this when bodies or names change, because cached lookups are never refreshed on
            // their own.
            _CachedEntitiesModelName.Clear();
            _CachedEntitiesEntityName.Clear();
        }

        /// <summary>
        /// Generates RENNETOR specific names for all TRFs that don't already have a RENNETOR specific name/alias
        /// </summary>
        /// <param name="component">The component of the assembly whose entities should be checked and named RENNETOR Nxx if needed, to be used with the SelectionTransfer functionality</param>
        public static void GenerateRENNETORNamesOnEntities(IComponent2 component)
        {
            // A null component or a component without bodies leaves every name unchanged.
            if (component == null)
                return;

            // All body types are included, so both solid and sheet bodies get names.
            object[] sldBodies = component.GetBodies3((int)swBodyType_e.swAllBodies, out var _);

            if (sldBodies == null)
                return;

            // Ensure a unique name for each entity
            int modelNumber = 0;

            foreach (IBody2 body in sldBodies)
            {
                // Iterate through faces and generate names
                if (body.GetFaceCount() != 0)
                {
                    // Faces are numbered before edges, and edges before vertices, within each
                    // body.
                    foreach (IEntity face in body.GetFaces())
                    {
                        // Only generate name if the face doesn't already have a model name alias
                        if (face.ModelName == string.Empty)
                        {
                            // If at the part level, also check the entity name (part level allows setting the entity name)
                            if (((IModelDoc2)component.GetModelDoc2()).GetEntityName(face) == string.Empty)
                            {
                                // A false return from SetEntityName means the entity name could
                                // not be set, so the same name is stored as the model name alias
                                // instead.
                                if (!((IPartDoc)(IModelDoc2)component.GetModelDoc2()).SetEntityName(face, "RENNETOR " + modelNumber))
                                    face.ModelName = "RENNETOR " + modelNumber;
                                // The counter advances only when a name is assigned, so numbers
                                // stay consecutive across all faces, edges and vertices of every
                                // body. For example, 3 unnamed faces and 2 unnamed edges get names
                                // 0 to 4.
                                modelNumber++;
                            }
                        }
                    }
                }

                // Iterate through edges and generate names
                if (body.GetEdgeCount() != 0)
                {
                    foreach (IEntity edge in body.GetEdges())
                    {
                        // Only generate name if the edge doesn't already have a model name alias
                        if (edge.ModelName == string.Empty)
                        {
                            // If at the part level, also check the entity name (part level allows setting the entity name)
                            if (((IModelDoc2)component.GetModelDoc2()).GetEntityName(edge) == string.Empty)
                            {
                                if (!((IPartDoc)(IModelDoc2)component.GetModelDoc2()).SetEntityName(edge, "RENNETOR " + modelNumber))
                                    edge.ModelName = "RENNETOR " + modelNumber;
                                modelNumber++;
                            }
                        }
                    }
                }

                // Iterate through vertices and generate names
                if (body.GetVertexCount() != 0)
                {
                    foreach (IEntity vertex in body.GetVertices())
                    {
                        // Only generate name if the vertex doesn't already have a model name alias
                        if (vertex.ModelName == string.Empty)
                        {
                            // If at the part level, also check the entity name (part level allows setting the entity name)
                            if (((IModelDoc2)component.GetModelDoc2()).GetEntityName(vertex) == string.Empty)
                            {
                                if (!((IPartDoc)(IModelDoc2)component.GetModelDoc2()).SetEntityName(vertex, "RENNETOR " + modelNumber))
                                    vertex.ModelName = "RENNETOR " + modelNumber;
                                modelNumber++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current level entity (at any level depth, many levels deep, like subassembly in subassembly), based on the TRF name, when comparing with the parent level entity 
        /// </summary>
        /// <param name="selEntityOriginObject">The parent level entity</param>
        /// <param name="currentLevelBody">A body on the current level e.g. in the sub-sub-assembly</param>
        /// <param name="component">The component on the current level e.g. in the sub-sub-assembly</param>
        /// <param name="currentActiveDoc">The active/current document that the addin is running in</param>
        /// <returns>Based on name, get the entity in the current level that referes to that name. If TRF at the parent level "RENNETOR XX", then get the entity on the current level with the TRF "RENNETOR XX"</returns>
        public static object GetCurrentLevelEntity(object selEntityOriginObject, IBody2 currentLevelBody, IComponent2 component, IModelDoc2 currentActiveDoc)
        {
            // Any null argument gives null rather than an exception.
            if (selEntityOriginObject == null || currentLevelBody == null || component == null || currentActiveDoc == null)
                return null;

            // Prevent non named features from being created
            try
            {
                // If the selected entity doesn't have a valid name: RENNETOR Nxx
                if (((IModelDoc2)component.GetModelDoc2()).GetEntityName(selEntityOriginObject as IEntity) == string.Empty && ((IEntity)selEntityOriginObject).ModelName == string.Empty)
                    return null;
            }
            catch (Exception)
            {
                // A failing name lookup, for example on an object that is not an entity, is
                // treated the same as an unnamed entity.
                return null;
            }

            // Generate cached entities (dictionaries) if there are not already some for the current level body
            if (!_CachedEntitiesEntityName.ContainsKey(currentLevelBody) && !_CachedEntitiesModelName.ContainsKey(currentLevelBody))
                GenerateCachedEntities(currentLevelBody, currentActiveDoc);


            // The type of the selected entity decides which branch runs; a body with no entities
            // of that type gives null.
            if (selEntityOriginObject is IFace2 && currentLevelBody.GetFaceCount() != 0)
            {
                // The entity name is read from the component's document, while the cache was
                // filled from the active document.
                string TRFName = ((IModelDoc2)component.GetModelDoc2()).GetEntityName(selEntityOriginObject as IEntity);
                string modelName = ((IEntity)selEntityOriginObject).ModelName;

                // The entity name is tried before the model name alias, in the same order used
                // when each name was generated.
                if (_CachedEntitiesEntityName[currentLevelBody].ContainsKey(TRFName))
                    return _CachedEntitiesEntityName[currentLevelBody][TRFName];
                else if (_CachedEntitiesModelName[currentLevelBody].ContainsKey(modelName))
                    return _CachedEntitiesModelName[currentLevelBody][modelName];
            }
            else if (selEntityOriginObject is IEdge && currentLevelBody.GetEdgeCount() != 0)
            {
                string TRFName = ((IModelDoc2)component.GetModelDoc2()).GetEntityName(selEntityOriginObject as IEntity);
                string modelName = ((IEntity)selEntityOriginObject).ModelName;

                if (_CachedEntitiesEntityName[currentLevelBody].ContainsKey(TRFName))
                    return _CachedEntitiesEntityName[currentLevelBody][TRFName];
                else if (_CachedEntitiesModelName[currentLevelBody].ContainsKey(modelName))
                    return _CachedEntitiesModelName[currentLevelBody][modelName];
            }
            else if (selEntityOriginObject is IVertex && currentLevelBody.GetVertexCount() != 0)
            {
                string TRFName = ((IModelDoc2)component.GetModelDoc2()).GetEntityName(selEntityOriginObject as IEntity);
                string modelName = ((IEntity)selEntityOriginObject).ModelName;

                if (_CachedEntitiesEntityName[currentLevelBody].ContainsKey(TRFName))
                    return _CachedEntitiesEntityName[currentLevelBody][TRFName];
                else if (_CachedEntitiesModelName[currentLevelBody].ContainsKey(modelName))
                    return _CachedEntitiesModelName[currentLevelBody][modelName];
            }

            // Reached when no cached name matches the selected entity or the entity type is not
            // handled.
            return null;
        }

        /// <summary>
        /// Generates the cached entities to be used when trying to find the IEntity to suggest based on RENNETOR name
        /// </summary>
        /// <param name="currentLevelBody">A body on the current level e.g. in the sub-sub-assembly</param>
        /// <param name="currentActiveDoc">The active/current document that the addin is running in</param>
        private static void GenerateCachedEntities(IBody2 currentLevelBody, IModelDoc2 currentActiveDoc)
        {
            // Entities of all three kinds share one dictionary per name kind, so generated names
            // must differ across faces, edges and vertices.
            var currentLevelEntitiesEntityName = new Dictionary<string, IEntity>();
            var currentLevelEntitiesModelName = new Dictionary<string, IEntity>();
            var currentLevelEntities = new List<object>();

            object[] tempEnts = currentLevelBody.GetFaces();
            // Each getter can return null when the body has none of that kind, so each result is
            // checked before it is added.
            if (tempEnts != null)
                currentLevelEntities.AddRange(new List<object>(tempEnts));

            tempEnts = currentLevelBody.GetEdges();
            if (tempEnts != null)
                currentLevelEntities.AddRange(new List<object>(tempEnts));

            tempEnts = currentLevelBody.GetVertices();
            if (tempEnts != null)
                currentLevelEntities.AddRange(new List<object>(tempEnts));

            // An empty body returns before anything is stored, so neither cache gets an entry for
            // it and the next lookup builds it again.
            if (currentLevelEntities == null || currentLevelEntities.Count == 0)
                return;

            foreach (IEntity curCurrentLevelEntity in currentLevelEntities)
            {
                string entityName = currentActiveDoc.GetEntityName(curCurrentLevelEntity);
                // An entity goes into only one cache: the entity-name cache if it has an entity
                // name, otherwise the model-name cache if it has a model name. Add throws if two
                // entities of one body share a key.
                if (entityName != string.Empty)
                    currentLevelEntitiesEntityName.Add(entityName, curCurrentLevelEntity);
                else if (curCurrentLevelEntity.ModelName != string.Empty)
                    currentLevelEntitiesModelName.Add(curCurrentLevelEntity.ModelName, curCurrentLevelEntity);
            }

            // The merge branches only run when one cache already holds this body, because
            // GetCurrentLevelEntity calls this only when neither does.
            if (!_CachedEntitiesEntityName.ContainsKey(currentLevelBody))
            {
                _CachedEntitiesEntityName.Add(currentLevelBody, currentLevelEntitiesEntityName);
            }
            else
            {
                foreach (string curCEEntityName in currentLevelEntitiesEntityName.Keys)
                    _CachedEntitiesEntityName[currentLevelBody].Add(curCEEntityName, currentLevelEntitiesEntityName[curCEEntityName]);
            }

            if (!_CachedEntitiesModelName.ContainsKey(currentLevelBody))
            {
                _CachedEntitiesModelName.Add(currentLevelBody, currentLevelEntitiesModelName);
            }
            else
            {
                foreach (string curCEModelName in currentLevelEntitiesModelName.Keys)
                    _CachedEntitiesEntityName[currentLevelBody].Add(curCEModelName, currentLevelEntitiesModelName[curCEModelName]);
            }
        }

        /// <summary>
        /// Gets the body from the IEntity instance
        /// </summary>
        /// <param name="iEntity">An IFace2, IEdge or IVertex instance</param>
        /// <returns>The body associated to the IEntity instance</returns>
        public static object GetBodyFromIEntity(IEntity iEntity)
        {
            // Returns null when the entity is not a face, edge, vertex or feature.
            if (iEntity is IFace2)
                return ((IFace2)iEntity).GetBody() as IBody2;
            else if (iEntity is IEdge)
                return ((IEdge)iEntity).GetBody();
            else if (iEntity is IVertex)
                return ((IEdge)((object[])((IVertex)iEntity).GetEdges())[0]).GetBody();
            else if (iEntity is IFeature)
                return ((IFeature)iEntity).IGetBody2();

            return null;
        }

        /// <summary>
        /// Deletes all TRF names generated by the RENNETOR live link through selection transfer
        /// </summary>
        /// <param name="assyComponents">List of all components in the assembly</param>
        public static void DeleteRENNETORNamesOnEntities(object[] assyComponents)
        {
            // Holds the documents already handled, so each document is processed only once.
            List<IModelDoc2> visiteds = new List<IModelDoc2>();

            // Iterate through all the components in the assembly
            foreach (IComponent2 asmComp in assyComponents)
            {
                IModelDoc2 comp = asmComp.GetModelDoc2() as IModelDoc2;
                // A part used by several components has the same model document, so its names are
                // deleted once.
                if (comp != null && !visiteds.Contains(comp))
                {
                    visiteds.Add(comp);

                    // Components without bodies are skipped.
                    object[] sldBodies = asmComp.GetBodies3((int)swBodyType_e.swAllBodies, out var _);

                    if (sldBodies == null)
                        continue;
                    if (sldBodies.Length == 0)
                        continue;

                    IModelDoc2 tempComp = asmComp.IGetModelDoc();

                    // DeleteEntityName exists only on a part document, so components of any other
                    // document type keep their names.
                    if (tempComp is PartDoc partDoc)
                    {
                        foreach (IBody2 body in sldBodies)
                        {
                            // Delete Face TRF names
                            if (body.GetFaceCount() != 0)
                            {
                                foreach (IEntity face in body.GetFaces())
                                {
                                    // Both kinds of name are removed, because generation may have
                                    // stored either one.
                                    partDoc.DeleteEntityName(face);
                                    face.DeleteModelName();
                                }
                            }

                            // Delete Edge TRF names
                            if (body.GetEdgeCount() != 0)
                            {
                                foreach (IEntity edge in body.GetEdges())
                                {
                                    partDoc.DeleteEntityName(edge);
                                    edge.DeleteModelName();
                                }
                            }

                            // Delete Vertex TRF names
                            if (body.GetVertexCount() != 0)
                            {
                                foreach (IEntity vertex in body.GetVertices())
                                {
                                    partDoc.DeleteEntityName(vertex);
                                    vertex.DeleteModelName();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
