/*
 * Builds lookup tables that link the bodies of assembly components to their components, to the
 * components' model documents and, for part documents, to the part-level bodies they came from.
 * The constructor does all the work: it groups the components by model document, then passes each
 * component body to AddBodyAndComponent, which fills the body tables. After construction the
 * tables are only read by the public getters, which return null for a null or unknown key.
 * GetCurrentLevelBodyFromOriginBody reverses the origin-body link, using the owning component to
 * pick one body among several instances.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Collections.Generic;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public class ComponentBodyHandler
    {
        #region internal members

        /// <summary>
        /// Maps each assembly-level body to the component whose GetBodies3 call returned it; its
        /// keys also decide whether AddBodyAndComponent skips a body as already seen.
        /// </summary>
        private Dictionary<IBody2, IComponent2> m_BodyComponentDictionary;
        /// <summary>
        /// Maps a part-level origin body to every component that has a body matched to it by name.
        /// </summary>
        private Dictionary<IBody2, List<IComponent2>> m_OriginBodyComponentDictionary;
        /// <summary>
        /// Maps each assembly-level body to its component's model document, which may be null.
        /// </summary>
        private Dictionary<IBody2, IModelDoc2> m_BodyOriginDocument;
        /// <summary>
        /// Maps an assembly-level body to the first part body with the same Name.
        /// </summary>
        private Dictionary<IBody2, IBody2> m_BodyOriginBody;
        /// <summary>
        /// Reverse of m_BodyOriginBody: one origin body can list several assembly-level bodies, one
        /// per component instance of the part.
        /// </summary>
        private Dictionary<IBody2, List<IBody2>> m_OriginBodyCurrentLevelBody;
        /// <summary>
        /// Maps a model document to the components that return it, in input order.
        /// </summary>
        private Dictionary<IModelDoc2, List<IComponent2>> m_OriginDocumentCurrentComponents;

        #endregion


        #region public api

        /// <summary>
        /// Constructor that takes the entities in an assembly as input and uses it to create an internal dictionary
        /// </summary>
        /// <param name="components"></param>
        public ComponentBodyHandler(object[] components)
        {
            m_BodyComponentDictionary = new Dictionary<IBody2, IComponent2>();
            m_OriginBodyComponentDictionary = new Dictionary<IBody2, List<IComponent2>>();
            m_BodyOriginDocument = new Dictionary<IBody2, IModelDoc2>();
            m_BodyOriginBody = new Dictionary<IBody2, IBody2>();
            m_OriginBodyCurrentLevelBody = new Dictionary<IBody2, List<IBody2>>();
            m_OriginDocumentCurrentComponents = new Dictionary<IModelDoc2, List<IComponent2>>();

            // Each element is cast straight to IComponent2, so any other element type throws
            // InvalidCastException.
            foreach (var component in components)
            {
                IModelDoc2 modelDoc = ((IComponent2)component).GetModelDoc2();
                // A component without a model document is left out of the grouping, but its bodies
                // are still registered below.
                if (modelDoc != null)
                {
                    if (!m_OriginDocumentCurrentComponents.ContainsKey(modelDoc))
                    {
                        m_OriginDocumentCurrentComponents.Add(modelDoc, new List<IComponent2> { component as IComponent2 }); 
                    } else {
                        m_OriginDocumentCurrentComponents[modelDoc].Add(component as IComponent2);
                    }
                }
                object columnInfo;
                object[] bodies = ((IComponent2)component).GetBodies3((int)swBodyType_e.swAllBodies, out columnInfo);
                // A null body array adds nothing for this component.
                if (bodies != null)
                {
                    foreach (var body in bodies)
                    {
                        // A body already registered by an earlier component is skipped and keeps
                        // its first component.
                        AddBodyAndComponent((body as IBody2), (component as IComponent2));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it changes the handler's data.
        /// </summary>
        public List<IComponent2> GetComponentsFromOriginDocument(IModelDoc2 modelDoc)
        {
            if (modelDoc != null && m_OriginDocumentCurrentComponents != null && m_OriginDocumentCurrentComponents.ContainsKey(modelDoc))
            {
                return m_OriginDocumentCurrentComponents[modelDoc];
            }
            return null;
        }
        public IComponent2 GetComponentFromBody(IBody2 body)
        {
            if (body == null || m_BodyComponentDictionary.ContainsKey(body) == false)
            {
                return null;
            }
            return m_BodyComponentDictionary[body];
        }

        public List<IComponent2> GetComponentFromOriginBody(IBody2 body)
        {
            if (body == null || m_OriginBodyComponentDictionary.ContainsKey(body) == false)
            {
                return null;
            }
            return m_OriginBodyComponentDictionary[body];
        }

        public IModelDoc2 GetOriginDocumentFromBody(IBody2 body)
        {
            if (body == null || m_BodyOriginDocument.ContainsKey(body) == false)
            {
                return null;
            }
            return m_BodyOriginDocument[body];
        }

        public IBody2 GetOriginBodyFromCurrentLevelBody(IBody2 body)
        {
            if (body == null || m_BodyOriginBody.ContainsKey(body) == false)
            {
                return null;
            }
            return m_BodyOriginBody[body];
        }

        /// <summary>
        /// Example: a part used as components A and B gives origin body X the list [bodyA, bodyB];
        /// calling with (X, B) returns bodyB. Null if no listed body belongs to the given
        /// component.
        /// </summary>
        public IBody2 GetCurrentLevelBodyFromOriginBody(IBody2 body, IComponent2 component)
        {
            if (body == null || m_OriginBodyCurrentLevelBody.ContainsKey(body) == false)
            {
                return null;
            }
            foreach (var item in m_OriginBodyCurrentLevelBody[body])
            {
                // Every listed body was added to m_BodyComponentDictionary at the same time, so
                // this lookup cannot miss.
                if (m_BodyComponentDictionary[item] == component)
                {
                    return item;
                }
            }
            return null;
        }

        #endregion
        #region private methods

        /// <summary>
        /// Creates a link between a SolidWorks body entitiy and the component that it belongs to.
        /// </summary>
        /// <param name="body"></param>
        /// <param name="component"></param>
        /// <returns></returns>
        private bool AddBodyAndComponent(IBody2 body, IComponent2 component)
        {
            // Returns true when the body is newly registered, false when it was already known.
            if (m_BodyComponentDictionary.ContainsKey(body) == false)
            {
                m_BodyComponentDictionary.Add(body, component);
                m_BodyOriginDocument.Add(body, component.GetModelDoc2() as IModelDoc2);
                // Only part documents supply origin bodies; bodies of other documents get a
                // component and document but no origin body.
                if ((component.GetModelDoc2() as IModelDoc2) is PartDoc)
                {
                    // A null body list from the part is replaced by an empty array, so the loop
                    // does nothing.
                    foreach (var originBody in ((PartDoc)(component.GetModelDoc2() as IModelDoc2)).GetBodies2((int)swBodyType_e.swAllBodies, true) as IEnumerable<object> ?? new object[0])
                    {
                        // Bodies are matched by Name alone; if several part bodies share a name,
                        // the first one wins.
                        if (body.Name == (originBody as IBody2).Name)
                        {
                            if (m_OriginBodyComponentDictionary.ContainsKey(originBody as IBody2) == false)
                            {
                                m_OriginBodyComponentDictionary.Add(originBody as IBody2, new List<IComponent2> { component });
                            }
                            else
                            {
                                m_OriginBodyComponentDictionary[originBody as IBody2].Add(component);
                            }

                            m_BodyOriginBody.Add(body, originBody as IBody2);
                            if (m_OriginBodyCurrentLevelBody.ContainsKey(originBody as IBody2) == false)
                            {
                                m_OriginBodyCurrentLevelBody.Add(originBody as IBody2, new List<IBody2> { body });
                            }
                            else
                            {
                                m_OriginBodyCurrentLevelBody[originBody as IBody2].Add(body);
                            }
                            break;
                        }
                    }
                }
                // Returns true even when no origin body matched.
                return true;
            }

            return false;
        }

        #endregion
    }
}
