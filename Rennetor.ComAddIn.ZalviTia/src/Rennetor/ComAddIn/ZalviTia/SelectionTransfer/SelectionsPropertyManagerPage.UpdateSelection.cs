/*
 * Copies the active model's current selection into one named entry of a property manager page's
 * selection list. UpdateSelection first highlights the entry and focuses the selection box. It
 * then visits every selected object and works out a pair of persistent reference byte arrays for
 * each record, picking the pair by what was selected: components, faces, edges, vertices,
 * reference curves, body folders, body or surface features, and component patterns. Each pair goes
 * to _SelectionHandler.AddToSelectionList with the document title and the selection name, but only
 * when numberOfSelectedItems is 1. Page focus is restored at the end.
 */
using System;
using System.Collections.Generic;
using Rennetor.LiveLink.Api;
using Rennetor.Bidirectional.Base;
using zalvitia;
using zalvitia.csBidirectionalBase;
using zalvitia.SelectionTransfer;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksTools;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    //client class for PM page
    public partial class SelectionsPropertyManagerPage : System.Windows.Forms.Form 
    {
        /// <summary>
        /// selectionId chooses the list entry and selectionName labels the records.
        /// numberOfSelectedItems acts only as a switch, because every AddToSelectionList call below
        /// needs it to equal 1. With 0 or 2, for example, the selected objects are still visited
        /// and focus still moves, but nothing is added to the list.
        /// </summary>
        public void UpdateSelection(string selectionName, short selectionId, int numberOfSelectedItems) 
        {

            //Set list of selections focus in the property manager page
            _SelectionsList_PM_Listbox.SetSelectedItem(selectionId, true);
            // The selection box is focused before the model is read, so it is the box that takes
            // the model selection while the page is showing.
            _SelectionEntityList_PM_Selectionbox.SetSelectionFocus();

            // The active document is cast straight to IModelDoc2, so a document must be open. Its
            // extension supplies every persistent reference below, and its selection manager
            // supplies the selected objects.
            IModelDoc2 myModel = (IModelDoc2)SwApp.ActiveDoc;
            ModelDocExtension swModelDocExt = myModel.Extension;
            SelectionMgr swSelMgr = (SelectionMgr)myModel.SelectionManager;

            // Both references are declared outside the loop. entid is overwritten for each
            // selected object, and compid is set again by each branch before it is passed on.
            byte[] compid = null;
            byte[] entid = null;

            short[] selectionArray = (short[])_SelectionEntityList_PM_Selectionbox.GetSelectedItems();
            // With zero selections the whole walk is skipped. Mark -1 counts selections of every
            // mark.
            if (swSelMgr.GetSelectedObjectCount2(-1) != 0)
            {
                // The utility object is built once per call, and only the body feature and
                // reference surface case uses it.
                SelectionUtils swEntityUtil = new SelectionUtils(_SelectionHandler, myModel);
                // Selection indices are 1-based, so the loop runs from 1 up to and including the
                // count, and it reads the count again on every pass.
                for (int iteratorA = 1; iteratorA <= swSelMgr.GetSelectedObjectCount2(-1); iteratorA++)
                {
                    object obj = swSelMgr.GetSelectedObject6(iteratorA, /*mark*/-1);
                    // entid is the persistent reference of the selected object itself. Depending
                    // on the branch below, it becomes the first argument of a record, the second,
                    // or both.
                    entid = swModelDocExt.GetPersistReference3(obj);

                    // Objects that are not entities, such as components, take the branch below.
                    // Entities are sent on by their select type in the switch.
                    var entity = obj as IEntity;
                    if (entity == null)
                    {
                        var comp2 = obj as IComponent2;
                        if (comp2 != null)
                        {
                            // Each returned body becomes one record that pairs the component's own
                            // reference (entid) with the body's reference, so a component with
                            // three bodies gives three records.
                            object[] bodies = comp2.GetBodies3(/*included all, visible or non visible*/ (int)swBodyType_e.swAllBodies, out object temp);

                            if (bodies != null)
                            {
                                foreach (IBody2 body in bodies)
                                {
                                    compid = swModelDocExt.GetPersistReference3(body);
                                    if (numberOfSelectedItems == 1)
                                    {
                                        _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, entid, compid);                                                                        
                                    }
                                }
                            }
                            else //handle Hybrid Model case
                            {
                                // The child components replace the field _ListOfComponents, so
                                // after this point the field holds the children of the last
                                // component handled here in this call.
                                _ListOfComponents = new List<IComponent2>();
                                _ListOfComponents = SwUtils.GetChildComponents(comp2);
                                foreach (IComponent2 cmp in _ListOfComponents)
                                {
                                    swModelDocExt.GetPersistReference3(cmp);
                                    // A null body array is replaced by an empty one, so the loop
                                    // is skipped. Each child body is recorded with the selected
                                    // component's entid first and the body reference second.
                                    foreach (IBody2 body in cmp.GetBodies2((int)swBodyType_e.swAllBodies) ?? new object[0])
                                    {
                                        compid = swModelDocExt.GetPersistReference3(body);
                                        if (numberOfSelectedItems == 1)
                                        {
                                            _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, entid, compid);                                                                        
                                        }
                                    }
                                }

                            }

                        }
                        else 
                        {
                            // Any other selection that is not an entity records its own reference
                            // in both positions.
                            compid = entid;
                            if (numberOfSelectedItems == 1)
                            {
                                _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, compid, entid);                                                                        
                            }
                        }
                    }
                    else
                    switch ((swSelectType_e)entity.GetType()) 
                    {
                        case swSelectType_e.swSelFACES:
                            Face2 selectedFace = (Face2)entity;
                            object faceBody = selectedFace.GetBody();

                            // A face is recorded with its owning body's reference first and the
                            // face's own reference second, the reverse of the order used in the
                            // component branch.
                            compid = swModelDocExt.GetPersistReference3(faceBody);
                            if (numberOfSelectedItems == 1)
                            {
                                _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, compid, entid);                                                                            
                            }
                            break;
                        case swSelectType_e.swSelEDGES:
                            Edge edge = (Edge)entity;
                            object edgeBody = edge.GetBody();
                            // The body's reference is the default. For a wire body it can be
                            // replaced by the reference of the curve feature that owns the edge.
                            compid = swModelDocExt.GetPersistReference3(edgeBody);
                            //handle hooks
                            if (((IBody2)edgeBody).GetType() == (int)swBodyType_e.swWireBody) {
                                bool foundCurve = false;
                                Feature swFeat;
                                // Walks the feature tree from the first feature and looks only at
                                // the four curve feature type names. For each of these, every
                                // segment edge is compared with the selected edge by reference
                                // using ==, and the first match puts the feature's reference into
                                // compid.
                                swFeat = myModel.FirstFeature();
                                while (swFeat != null)
                                {
                                    string featType;
                                    featType = swFeat.GetTypeName2();
                                    if (featType == "3DSplineCurve" || featType == "Helix" || featType == "CompositeCurve" || featType == "RefCurve")
                                    {
                                        IReferenceCurve curve = swFeat.GetSpecificFeature2();
                                        foreach (Edge thisEdge in curve.GetSegments())
                                        {
                                            if (edge == thisEdge)
                                            {
                                                compid = swModelDocExt.GetPersistReference3(swFeat);
                                                foundCurve = true;
                                                break;
                                            }   
                                        }
                                        
                                    }
                                    // The inner break only leaves the segment loop, so this flag
                                    // is what stops the feature walk at the first curve that owns
                                    // the edge.
                                    if (foundCurve)
                                    {
                                        break;
                                    }
                                    swFeat = swFeat.GetNextFeature();
                                    
                                }

                                // If no curve owns the edge, compid keeps the wire body's
                                // reference. Both branches then record the same argument order,
                                // compid then entid.
                                if (numberOfSelectedItems == 1)
                                {
                                    _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, compid, entid);
                                }
                             }
                            else
                            {
                                if (numberOfSelectedItems == 1)
                                {
                                    _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, compid, entid);
                                }
                            }
                            break;
                        case swSelectType_e.swSelVERTICES:
                            IVertex vertex = (IVertex)entity;
                            object[] edges = vertex.GetEdges() as object[];
                            // The vertex's body is reached through the first edge that meets the
                            // vertex.
                            object vertexBody = ((Edge)edges[0]).GetBody();
                            compid = swModelDocExt.GetPersistReference3(vertexBody);
                            // A null body reference leads to the component of the current selected
                            // object. Each of its bodies is visited in turn, so the reference of
                            // the last body is the one kept.
                            if (compid == null)
                            {
                                IComponent2 comp2 = swSelMgr.GetSelectedObjectsComponent3(iteratorA, /*mark*/-1);
                                if (comp2 != null)
                                {
                                    foreach (IBody2 body2 in comp2.GetBodies2((int)swBodyType_e.swAllBodies))
                                    {
                                        compid = swModelDocExt.GetPersistReference3(body2);
                                    }
                                }
                            }
                            // This is the same curve search as for edges, except that a segment
                            // matches when the selected vertex is its start or end vertex. The
                            // first matching curve in feature tree order wins.
                            if (((IBody2)vertexBody).GetType() == (int)swBodyType_e.swWireBody)
                            {
                                bool foundCurve = false;
                                Feature swFeat;
                                swFeat = myModel.FirstFeature();
                                while (swFeat != null)
                                {
                                    string featType;
                                    featType = swFeat.GetTypeName2();
                                    if (featType == "3DSplineCurve" || featType == "Helix" || featType == "CompositeCurve" || featType == "RefCurve")
                                    {
                                        IReferenceCurve curve = swFeat.GetSpecificFeature2();

                                        foreach (Edge thisEdge in curve.GetSegments())
                                        {
                                            var segmentedVertex = thisEdge.GetStartVertex();
                                            if (segmentedVertex == vertex || thisEdge.GetEndVertex() == vertex)
                                            {
                                                compid = swModelDocExt.GetPersistReference3(swFeat);
                                                foundCurve = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (foundCurve)
                                    {
                                        break;
                                    }
                                    swFeat = swFeat.GetNextFeature();
                                }
                                if (numberOfSelectedItems == 1)
                                {
                                    _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, compid, entid);
                                }
                            }
                            else
                            {
                                if (numberOfSelectedItems == 1)
                                {
                                    _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, compid, entid);
                                }
                            }
                            break;


                        case swSelectType_e.swSelREFCURVES:
                        case swSelectType_e.swSelHELIX:
                            // Reference curves and helixes are features. compid becomes the
                            // feature's reference, and it fills both record positions below.
                            Feature swFeature = (Feature)entity;

                            compid = swModelDocExt.GetPersistReference3(swFeature);
                            // Only the first child feature is checked. When it is a composite
                            // curve, the case ends with nothing recorded for this selection.
                            Feature child = swFeature.IGetChildren();

                            if (child != null && child.GetTypeName2() == "CompositeCurve" )
                            {
                                break;
                            }
                            var swRefCurveFeat = swFeature.GetSpecificFeature2();
                            swRefCurveFeat.GetSegmentCount();


                            // One record is added per segment, each with the curve feature's
                            // reference in both positions, so a curve of four segments adds four
                            // identical records.
                            var edges2 = swRefCurveFeat.GetSegments();
                            List<Edge> edgesList2 = new List<Edge>();
                            foreach (Edge myEdge in edges2 )
                            {
                                edgesList2.Add(myEdge);
                                // entid is worked out again for each segment. When the active
                                // document gives null, the edge is looked up in the document of
                                // the component the feature belongs to.
                                entid = swModelDocExt.GetPersistReference3(myEdge);
                                if (entid == null) {
                                    IComponent2 comp2 = ((IEntity)swFeature).IGetComponent2();
                                    IModelDoc2 model2 = (IModelDoc2)comp2.GetModelDoc2();
                                    entid = model2.Extension.GetPersistReference3(myEdge);
                                }
                                if (numberOfSelectedItems == 1)
                                {
                                    _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, compid, compid);
                                }

                            }

                            break;

                        case swSelectType_e.swSelBODYFOLDER:
                            // The folder's bodies are taken from its specific feature. Each body
                            // with a non-null reference is recorded right away, with entid first
                            // and the body reference second.
                            Feature swFeatBody = (Feature)entity;
                            var folder = swFeatBody.GetSpecificFeature2() as BodyFolder;
                            object[] allBodies = folder.GetBodies();
                            var foundAll = false;
                            foreach (IBody2 body3 in allBodies) 
                            {
                                compid = swModelDocExt.GetPersistReference3(body3);
                                if (compid != null)
                                {
                                    if (numberOfSelectedItems == 1)
                                    {
                                        _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, entid, compid);                                        
                                    }
                                }
                                else
                                {
                                    // foundAll becomes true when at least one folder body has a
                                    // null reference in the active document.
                                    foundAll = true;
                                }

                            }
                            // When no body reference was null, this selection is done and the loop
                            // moves on to the next selected object. For example, three bodies with
                            // three non-null references give three records and stop here.
                            if (!foundAll) 
                            {
                                continue;
                            }
                            object[] featureBodies;

                            // get the correct component
                            Component2 swBodyComp = ((IEntity)swFeatBody).GetComponent();

                            // List of all bodies visible and hidden
                            featureBodies = swBodyComp.GetBodies3((int)swBodyType_e.swAllBodies, out object tempBody);
                            // Otherwise, folder bodies are matched by Name against every body of
                            // the folder feature's component, visible or hidden, and each matching
                            // component body's reference is recorded with entid.
                            foreach (IBody2 body3 in allBodies)
                            {
                                foreach (Body2 bodyFeature in featureBodies)
                                {
                                    if (body3.Name == bodyFeature.Name)
                                    {
                                        compid = swModelDocExt.GetPersistReference3(bodyFeature);
                                        if (numberOfSelectedItems == 1)
                                    {
                                        _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, entid, compid);
                                    }
                                }                                   
                                }
                                
                                    
                            }
                            break;

                        case swSelectType_e.swSelBODYFEATURES:
                        case swSelectType_e.swSelREFSURFACES:
                            // Body features and reference surfaces work through the feature behind
                            // the entity. An entity that is not a feature ends the case with no
                            // record.
                            string modelName = myModel.GetTitle();
                            // For Bodies we need to use a Feature object because bodies are part of BodyFolders
                            var swFeatViaEntitySurface = entity as Feature;
                            if (swFeatViaEntitySurface == null)
                            {
                                break;
                            }
                            int numFaces = swFeatViaEntitySurface.GetFaceCount();

                            // Do null type check
                            if (swFeatViaEntitySurface.GetTypeName() != "")
                            {
                                // isBody decides how the faces are handled. Cut features are never
                                // treated as body selections, and other features are checked by
                                // swEntityUtil.
                                bool isBody = false;

                                object[] faces = swFeatViaEntitySurface.GetFaces();
                                byte[] uniqueBodyComp = null;
                                // A null face array ends the case with nothing recorded.
                                if (faces != null)
                                {
                                    if (swFeatViaEntitySurface.GetTypeName() != "Cut")
                                        isBody = swEntityUtil.IsFeatureOutputABodySelection(swFeatViaEntitySurface);

                                  
                                    // Special handling for bodies because they have many faces
                                    if (isBody)
                                    {
                                        foreach (Face2 face in faces)
                                        {
                                            object bodyComp = face.GetBody();

                                            // Only the previous face's body is compared, so a run
                                            // of faces on the same body gives one record. For
                                            // faces on bodies A, A and B, the first face records A
                                            // because uniqueBodyComp is still null, the second is
                                            // skipped, and the third records B, two records in
                                            // all.
                                            compid = swModelDocExt.GetPersistReference3(bodyComp);
                                            // Compare bytes to see if we're on the same body or not, as there are many faces per body
                                            if (!SwUtils.ByteArrayCompare(compid, uniqueBodyComp) && uniqueBodyComp != null && numberOfSelectedItems == 1)
                                            {
                                                _SelectionHandler.AddToSelectionList(modelName, selectionName, entid, compid);                                                    
                                            }
                                            if (uniqueBodyComp == null && numberOfSelectedItems == 1)
                                            {
                                                _SelectionHandler.AddToSelectionList(modelName, selectionName, entid, compid);                                                    
                                            }
                                            uniqueBodyComp = compid;
                                        }
                                    }
                                    else
                                    {
                                        // The feature behind each face is recorded at most once,
                                        // keyed by its Name in driversWritten. The record itself
                                        // carries entid in both positions.
                                        var driversWritten = new List<string>();

                                        // Gather all faces and report the unique subsequent feature driving those faces
                                        foreach (Face2 face in faces)
                                        {
                                            var nextFeat = face.GetFeature() as Feature;

                                            
                                                // A face's feature qualifies when its two type name
                                                // forms match, or when its type name equals that of
                                                // the selected feature.
                                                if (nextFeat.GetTypeName2() == nextFeat.GetTypeName() || swFeatViaEntitySurface.GetTypeName() == nextFeat.GetTypeName())
                                                {
                                                    if (!driversWritten.Contains(nextFeat.Name))
                                                    {
                                                        if (numberOfSelectedItems == 1) 
                                                    {
                                                        _SelectionHandler.AddToSelectionList(modelName, selectionName, entid, entid);
                                                    }
                                                    
                                                        driversWritten.Add(nextFeat.Name);
                                                    }
                                                }
                                            
                                        }
                                    }
                                }
                            }
                            break;
                        case swSelectType_e.swSelCOMPPATTERN:
                            // For component patterns, the pattern's type name picks the definition
                            // data that holds its seed or pattern components. Unknown type names
                            // leave an empty array.
                            var feature = entity as Feature;

                            // examine subfeatures for hidden components
                            var featureName = feature.GetTypeName2();
                            object[] components;
                            switch (featureName)
                            {
                                case "LocalLPattern":
                                    var linear = (LocalLinearPatternFeatureData)feature.GetDefinition();
                                    components = linear.SeedComponentArray;
                                    break;
                                case "LocalCirPattern":
                                    var circular = (LocalCircularPatternFeatureData)feature.GetDefinition();
                                    components = circular.SeedComponentArray;
                                    break;
                                case "DerivedLPattern":
                                case "DerivedCirPattern":
                                    var derived = (DerivedPatternFeatureData)feature.GetDefinition();
                                    components = derived.SeedComponentArray;
                                    break;
                                case "LocalChainPattern":
                                    // A chain pattern gathers both group components, plus every
                                    // parent feature whose specific feature is a component.
                                    var chain = (IChainPatternFeatureData)feature.GetDefinition();
                                    var comps = new List<IComponent2>();
                                    comps.Add(chain.Group1PatternComponent);
                                    comps.Add(chain.Group2PatternComponent);

                                    var features = (object[])feature.GetParents();
                                    foreach (IFeature feat in features)
                                    {
                                        if (feat.GetSpecificFeature2() is IComponent2)
                                        {
                                            comps.Add((IComponent2)feat.GetSpecificFeature2());
                                        }
                                    }
                                    components = comps.ToArray();
                                    break;
                                case "CurvePattern":
                                    var curve = (LocalCurvePatternFeatureData)feature.GetDefinition();
                                    components = curve.PatternComponentArray;
                                    break;
                                case "MirrorCompFeat":
                                    // For a mirror, components ends up holding the parent
                                    // components collected below, and that assignment replaces the
                                    // pattern feature array read here.
                                    var mirror = feature.GetDefinition() as IMirrorPatternFeatureData;
                                    if (mirror != null)
                                    {
                                        components = mirror.IGetPatternFeatureArray();
                                    }

                                    var mirrorParents = new List<IComponent2>();
                                    var featureParents = (object[])feature.GetParents();
                                    foreach (IFeature feat in featureParents)
                                    {
                                        if (feat.GetSpecificFeature2() is IComponent2)
                                        {
                                            mirrorParents.Add((IComponent2)feat.GetSpecificFeature2());
                                        }
                                    }
                                    components = mirrorParents.ToArray();
                                    break;
                                case "LocalSketchPattern":
                                    var sketch = (ILocalSketchPatternFeatureData)feature.GetDefinition();
                                    components = sketch.PatternComponentArray;
                                    break;
                                default:
                                    components = new object[0];
                                    break;
                            }

                            // gather up the features from their components
                            Feature subFeat = feature.GetFirstSubFeature();
                            while (subFeat != null)
                            {
                                var bodyList = new List<IBody2>();

                                var name = subFeat.Name;
                                var tempComp = subFeat.GetSpecificFeature2() as IComponent2;
                                var temp = new object();

                                // new feat version has subfeat that is not component
                                if (tempComp == null)
                                {
                                    // The next sub-feature must be fetched before continue.
                                    // Otherwise the loop would keep visiting the same sub-feature.
                                    subFeat = subFeat.GetNextSubFeature();
                                    continue;
                                }

                                // gather up visible bodies
                                foreach (IBody2 body3 in tempComp.GetBodies3((int)swBodyType_e.swAllBodies, out temp) ?? new object[0])
                                {
                                    // Hidden bodies are dropped, so a sub-component with two
                                    // visible bodies and one hidden body adds two records.
                                    if (body3.Visible)
                                    {
                                        bodyList.Add(body3);
                                    }
                                }

                                // add feature + bodies
                                foreach (IBody2 body4 in bodyList)
                                {
                                    compid = swModelDocExt.GetPersistReference3(body4);
                                    // The component's reference is the same for every body of that
                                    // component, so each of its records repeats it.
                                    byte[] features2 = swModelDocExt.GetPersistReference3(tempComp);
                                    if (numberOfSelectedItems == 1)
                                    {
                                        _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, features2, compid);
                                    }
                                }

                                subFeat = subFeat.GetNextSubFeature();                                
                               
                            }

                            // display visible only bodies
                            foreach (object featureOrComp in components)
                            {
                                var bodyList = new List<IBody2>();

                                IComponent2 tempComp = null;
                                if (featureOrComp is IFeature)
                                {
                                    tempComp = ((IFeature)featureOrComp).GetSpecificFeature2() as IComponent2;
                                }
                                else 
                                {
                                    tempComp = featureOrComp as IComponent2;
                                }

                                if (tempComp != null)
                                {
                                    var temp = new object();
                                    // As in the first pass, a null body array counts as empty and
                                    // only visible bodies are kept, each recorded after the
                                    // component's reference.
                                    foreach (IBody2 body in tempComp.GetBodies3((int)swBodyType_e.swAllBodies, out temp) ?? new object[0])
                                    {
                                        if (body.Visible)
                                        {
                                            bodyList.Add(body);
                                        }
                                    }

                                    foreach (IBody2 body3 in bodyList)
                                    {
                                        compid = swModelDocExt.GetPersistReference3(body3);
                                        byte[] features = swModelDocExt.GetPersistReference3(tempComp);
                                        if (numberOfSelectedItems == 1)
                                        {
                                            _SelectionHandler.AddToSelectionList(myModel.GetTitle(), selectionName, features, compid);
                                        }
                                    }                                    
                                }                                    
                            }
                            
                            break;
                           
                    }                   
                }
            }
            // After the walk, focus goes back to the page label and then to the selection box, so
            // the box is focused for further picks, as at the start.
            _SwPropertyManangerPage.SetFocus(_LabelID_Name);
            _SelectionEntityList_PM_Selectionbox.SetSelectionFocus();
        }
    }
}
