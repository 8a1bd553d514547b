/*
 * Creates a new named selection set for the active SolidWorks document and fills it with
 * persist-reference ids built from the objects currently selected in the model. AddNewSelection
 * takes the set name from its argument or from the name text box. It rejects a name that is empty
 * or already stored for the document title. It then walks the selection manager's objects in order
 * and sends pairs of persist references to _SelectionHandler.AddToSelectionList, using a rule
 * chosen by the kind of the first selected object. Components, body folders, bodies, faces, edges,
 * vertices, curve features, body-producing features and component patterns each decide differently
 * which two references make up an entry. After the walk the document is flagged for saving, and
 * focus returns to the page's name label and entity box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using zalvitia.SelectionTransfer;
using Rennetor.ComAddIn.ZalviTia;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.sldworks;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPage : Form
    {
        #region Events

        /// <summary>
        /// Adds a new defintion to the selections list.
        /// </summary>
        public void AddNewSelection(string selectionName)
        {
            // An empty argument means the name is read from the page's name text box, with
            // surrounding white space removed. On both paths item and selectionName end up holding
            // the same text, so the calls below that pass item and those that pass selectionName
            // add to the same set.
            string item = "";

            if (selectionName == "")
            {
                item = _SelectionName_PM_Textbox.Text.Trim();   
                selectionName = item;
            }
            else
            {
                item = selectionName;
            }

            List<string> tempSelectionList = new List<string>();

            // Collects the set names already stored under the active document's title. A null
            // result from the handler leaves the list empty, so a document with no stored sets
            // accepts any non-empty name.
            if (_SelectionHandler.GetSelectionsFromDictionary(((IModelDoc2) SwApp
                             .ActiveDoc).GetTitle()) != null)
            {
                tempSelectionList.AddRange(_SelectionHandler.GetSelectionsFromDictionary(((IModelDoc2) SwApp
                    .ActiveDoc).GetTitle()));
            }

            // The build runs only for a non-empty name that is not yet among the document's sets.
            // A duplicate or blank name skips straight to the focus calls at the end, so nothing
            // is added and the save flag is not touched.
            if (tempSelectionList!=null && !tempSelectionList.Contains(item) &&
                    item!="")
            {
                // Clears every highlighted row of the PropertyManager list box before one row is
                // highlighted below. When GetSelectedItems returns null, the clearing is skipped.
                short[]
                    selectedIndicies = (short[]) _SelectionsList_PM_Listbox.GetSelectedItems();

                if (selectedIndicies != null)
                {
                    foreach (int id in selectedIndicies)
                    {
                         _SelectionsList_PM_Listbox.SetSelectedItem((short) id, false);

                    }
                   
                }

                // Highlights the last row of the list box; the index is ItemCount minus one, so
                // with five rows, row 4 is chosen.
                _SelectionsList_PM_Listbox.SetSelectedItem(
                    (short) (_SelectionsList_PM_Listbox.ItemCount - 1), true);

                _SelectionEntityList_PM_Selectionbox.SetSelectionFocus();

                ((SelectionMgr) _ModelDocExtension.Document.SelectionManager).CreateSelectData();

                // The active document is read again together with its extension and selection
                // manager. The extension produces every persist reference below, and the selection
                // manager supplies the objects to walk.
                IModelDoc2 swModel = (IModelDoc2) SwApp.ActiveDoc;
                ModelDocExtension swModelDocExt;
                SelectionMgr swSelMgr;

                swModelDocExt = swModel.Extension;
                swSelMgr     = (SelectionMgr) swModel.SelectionManager;

                // These two arrays carry the pair of persist references that each
                // AddToSelectionList call receives. The first is set to the current pick's own
                // reference at the start of each pass. The second is set by the branch handling
                // the pick, to the reference of the body, face, feature or component that the pick
                // resolves to, before it is passed on.
                byte[] brepParentCompPersistData = null;
                byte[] brepCompPersistData       = null;

               short[]   selectedItems = (short[]) _SelectionEntityList_PM_Selectionbox.GetSelectedItems();
                
                // Holds the label for the kind of the first selected object. It stays empty when
                // that object matches none of the tests below; every entity case in the switch
                // then rejects its pick, while non-entity picks still take the path that stores
                // their own reference.
                string selType = "";


                // Nothing is built when the selection manager reports no selected objects. The set
                // name is still accepted, and the save flag below is still set.
                if (swSelMgr.GetSelectedObjectCount2(-1) != 0)
                {
                    // One SelectionUtils instance serves the whole walk; it is used only to ask
                    // whether a feature's output counts as a body selection.
                    var utils = new SelectionUtils(_SelectionHandler, swModel);

                    // Selection indices start at 1. The upper bound is read again on every pass,
                    // so a case that deselects an entry shortens the walk: with three picks, a
                    // deselection during pass 2 leaves a count of 2, and the loop stops after that
                    // pass.
                    for (int i = 1; i <= swSelMgr.GetSelectedObjectCount2(-1); i++)
                    {
                        // Reads what is already stored under the set name.
                        List<byte[]> entityList = _SelectionHandler.GetBodyIdList(swModel.GetTitle(), 
                            selectionName);

                        // The i-th selected object. The switch below branches on its actual type,
                        // while selType decides which of those types are accepted.
                        object selectedObject = swSelMgr.GetSelectedObject6(i, -1);

                        // The type of the first selected object decides which objects are taken.
                        if (i == 1)
                        {
                            // Feature, IComponent2 and Body2 are tested first. A pick that is also
                            // an IEntity has its label replaced by the entity's select type. An
                            // entity whose select type is not listed keeps the earlier label, or
                            // an empty one.
                            if (selectedObject is Feature)
                            {
                                selType = "Feature";
                            }
                            else if (selectedObject is IComponent2)
                            {
                                selType = "IComponent2";
                            }
                            else if (selectedObject is Body2)
                            {
                                selType = "Body2";
                            }

                            if (selectedObject is IEntity)
                            {
                                // Maps the entity's select type to the label that the cases below
                                // compare against. For example, when the first pick is a face,
                                // Faces is set; after that only face picks are stored, and edges
                                // or vertices in the same selection are passed over.
                                switch (((IEntity) selectedObject).GetType())
                                {
                                    case (int) swSelectType_e.swSelFACES:
                                        selType = "Faces";
                                        break;
                                    case (int) swSelectType_e.swSelEDGES:
                                        selType = "Edges";
                                        break;
                                    case (int) swSelectType_e.swSelVERTICES:
                                        selType = "Vertices";
                                        break;
                                    case (int) swSelectType_e.swSelBODYFOLDER:
                                        selType = "BodyFolder";
                                        break;
                                    case (int) swSelectType_e.swSelSOLIDBODIES:
                                        selType = "SolidBodies";
                                        break;
                                    case (int) swSelectType_e.swSelSURFACEBODIES:
                                        selType = "SurfaceBodies";
                                        break;
                                    case (int) swSelectType_e.swSelBODYFEATURES:
                                        selType = "BodyFeature";
                                        break;
                                    case (int) swSelectType_e.swSelCOMPPATTERN:
                                        selType = "CompPattern";
                                        break;
                                }
                            }
                        }

                        // Every pick's own persist reference is taken before any branching and
                        // becomes the parent id of most entries. For a picked face, for instance,
                        // this is the face's reference, and the body's reference is worked out
                        // later.
                        brepParentCompPersistData =
                            (byte[]) swModelDocExt.GetPersistReference3(selectedObject);

                        // Picks that are not IEntity objects are handled in this block and never
                        // reach the switch.
                        IEntity entity = selectedObject as IEntity;

                        if (entity == null)
                        {
                            // A component pick is expanded into bodies only when the first pick
                            // was also a component. Otherwise it falls to the branch below that
                            // stores its own reference.
                            IComponent2 component = selectedObject as IComponent2;

                            if (component != null && selType == "IComponent2")
                            {
                                object configName = new object();
                                object[] componentBodies =
                                    (object[]) component.GetBodies3(-1, out configName);

                                // A non-null body array gives one entry per body, each pairing the
                                // component's reference with that body's reference. A component
                                // with two bodies adds two entries.
                                if (componentBodies != null)
                                {
                                    foreach (IBody2 body in componentBodies)
                                    {
                                        brepCompPersistData =
                                            (byte[]) swModelDocExt.GetPersistReference3(body);

                                        _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                            selectionName,
                                            brepParentCompPersistData,
                                            brepCompPersistData);
                                    }
                                }
                                else
                                {
                                    // When the component returns no body array, its child
                                    // components from GetChildComponents are scanned instead. The
                                    // child list replaces whatever _ListOfComponents held before.
                                    // Every body of every child is stored with the picked
                                    // component's reference as the parent id, so nested bodies are
                                    // grouped under the picked component.
                                    _ListOfComponents = new List<IComponent2>();
                                    _ListOfComponents = zalvitia.SwUtils.GetChildComponents(component);

                                    foreach (IComponent2 childComponent in _ListOfComponents)
                                    {
                                        swModelDocExt.GetPersistReference3(childComponent);

                                        // A child with no bodies returns no body array and adds
                                        // nothing.
                                        foreach (IBody2 body in (object[]) childComponent.GetBodies2(-1) ?? new object[0])
                                        {
                                            brepCompPersistData =
                                                (byte[]) swModelDocExt.GetPersistReference3(body);

                                            _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                                selectionName,
                                                brepParentCompPersistData,
                                                brepCompPersistData);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Any other non-entity pick is stored with its own reference in
                                // both id positions. This includes a component picked after a
                                // first pick of another kind.
                                brepCompPersistData = brepParentCompPersistData;

                                _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                    item, brepCompPersistData, brepParentCompPersistData);
                            }

                            // Moves to the next selected object without entering the switch, which
                            // handles only IEntity picks.
                            continue;
                        }

                        // Holds the body, or another object, whose reference becomes the child id
                        // in several cases below.
                        object b3 = null;

                        // Each case first compares the label from the first pick and breaks out
                        // when it differs, so a mixed selection keeps only picks of the first
                        // pick's kind.
                        switch (entity.GetType())
                        {
                            case (int) swSelectType_e.swSelBODYFOLDER:
                                if (selType != "BodyFolder")
                                {
                                    break;
                                }

                                // The folder feature's bodies are stored one by one. A body with
                                // no persist reference in this document is not stored; instead it
                                // flags the folder for the name-matching pass below.
                                BodyFolder bodyFolder =
                                    ((Feature) selectedObject).GetSpecificFeature2() as BodyFolder;

                                object[] BodyFolderChildrenBodies = (object[]) bodyFolder.GetBodies();
                                bool childBodyIsConsumed = false;

                                if (BodyFolderChildrenBodies != null)
                                {
                                    foreach (IBody2 tempBody in BodyFolderChildrenBodies)
                                    {
                                        brepCompPersistData =
                                            (byte[]) swModelDocExt.GetPersistReference3(tempBody);

                                        if (brepCompPersistData != null)
                                        {
                                            _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                                item,
                                                brepParentCompPersistData,
                                                brepCompPersistData);
                                        }
                                        else
                                        {
                                            // If there are child bodies that do not have VG equivalents, skip
                                            // the BodyFolder and go to the consumed child bodies.
                                            childBodyIsConsumed = true;                                            
                                        }
                                    }

                                    // When every folder body had a reference, the pick is complete
                                    // and the loop moves on to the next selected object.
                                    if (!childBodyIsConsumed)
                                    {
                                        continue;
                                    }

                                    // Get the child parts, if any.
                                    IComponent2 childFeature =
                                        ((IEntity) selectedObject).GetComponent();
                                    
                                    // Otherwise the bodies of the pick's component are matched to
                                    // the folder bodies by name, and each match is stored with the
                                    // component body's reference. Example: folder bodies A and B,
                                    // where only A has a reference. A is stored in the first loop,
                                    // then both A and B are found among the component's bodies and
                                    // stored with those references.
                                    object objectOut;
                                    var  ch = (Object[]) childFeature.GetBodies3(-1, out objectOut);

                                    foreach (IBody2 b1 in BodyFolderChildrenBodies)
                                    {
                                        foreach (Body2 b2 in ch)
                                        {
                                            if (b1.Name == b2.Name)
                                            {
                                                brepCompPersistData =
                                                    (byte[]) swModelDocExt.GetPersistReference3(b2);
                                                _SelectionHandler.AddToSelectionList(
                                                    swModel.GetTitle(), item,
                                                    brepParentCompPersistData,
                                                    brepCompPersistData);
                                            }
                                        }
                                    }
                                }

                                break;
                            case (int) swSelectType_e.swSelSOLIDBODIES:
                                if (selType != "SolidBodies")
                                {
                                    break;
                                }

                                // A solid body pick is itself the body, so the child id here
                                // equals the parent id taken before the switch. In this call the
                                // child reference goes in the first of the two id positions.
                                Body2 solidBody = (Body2) selectedObject;
                                brepCompPersistData =
                                    (byte[]) swModelDocExt.GetPersistReference3(solidBody);
   
                                _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                    selectionName, brepCompPersistData,
                                    brepParentCompPersistData);
                                break;
                            case (int) swSelectType_e.swSelSURFACEBODIES:
                                if (selType != "SurfaceBodies")
                                {
                                    break;
                                }

                              // The pick is a body; the reference taken is the pick's own.
                              var   SurfaceBody = (Body2) selectedObject;

                                // Both ids passed are therefore the same body reference, in the
                                // same order as for solid bodies.
                                brepCompPersistData =
                                    (byte[]) swModelDocExt.GetPersistReference3(SurfaceBody);

                                _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                    selectionName, brepCompPersistData, brepParentCompPersistData);
                                break;
                            case (int) swSelectType_e.swSelBODYFEATURES:
                            case (int) swSelectType_e.swSelREFSURFACES:
                                // Body features and reference surfaces are accepted when the first
                                // pick was a feature or a body feature. A pick that is not a
                                // Feature object ends the case without storing anything.
                                if (selType != "Feature" && selType != "BodyFeature")
                                {
                                    break;
                                }

                                b3 = selectedObject as Body2;
                                var    ft      = selectedObject as Feature;
                                
                                // Are any of the entities in the defition a bodyfeature?
                                bool  selectionHasBodyFeature = false;
                                if (ft == null)
                                {
                                   break;
                                }

                                // Sets selectionHasBodyFeature when any entity already stored
                                // under this set resolves back to a body. Each non-empty id in
                                // entityList is looked up with GetEntityIdList, each returned
                                // reference is resolved through the document, and a single Body2
                                // result is enough. Empty ids are skipped, so a list holding only
                                // an empty id leaves the flag false.
                                if (entityList!=null)
                                {
                                    foreach (byte[] p in entityList)
                                    {
                                        if (p.Length != 0)
                                        {
                                            List<byte[]>
                                                definitionEntityList =
                                                _SelectionHandler.GetEntityIdList(swModel.GetTitle(), selectionName, p);


                                            if (definitionEntityList != null)
                                            {
                                                foreach (byte[] defPersistData in definitionEntityList)
                                                {
                                                    int code = 0;
                                                    // A reference that resolves to null is not a Body2,
                                                    // so it leaves the flag as it was.
                                                    object defObject = swModelDocExt.
                                                        GetObjectByPersistReference3(defPersistData,
                                                                                     out code);

                                                    if (defObject is Body2)
                                                    {
                                                        selectionHasBodyFeature = true;
                                                    }
                                                }
                                            }
                                        }
                                       
                                    }
                                }
                                      
                                // A feature with an empty type name is not stored, and the
                                // selection entry at the current count is deselected.
                                if (ft.GetTypeName() != "")
                                {
                                    var selectionIsABodyType = false;
                                    
                                    object[] facesTemp = ft.GetFaces();

                                    //This will move to the next selected object in the Selection Manager
                                    //if the body was deleted.
                                    if (facesTemp == null)
                                    {
                                        
                                        swSelMgr.DeSelect(swSelMgr.GetSelectedObjectCount2(-1));
                                        break;
                                    }


                                    // A Cut feature is never passed to SelectionUtils and so
                                    // always counts as a face selection. Other features ask
                                    // IsFeatureOutputABodySelection whether their output is a
                                    // body.
                                    if (ft.GetTypeName() != "Cut")
                                    {
                                        selectionIsABodyType =
                                            utils.IsFeatureOutputABodySelection(ft);
                                    }
                        
                                    // Add the Body Entity, otherwise just add the listed face.
                                    byte[] checkDuplicates = null;

                                    // With a stored list, the branch depends on the number of
                                    // stored ids, the body-output test and whether the set already
                                    // holds a body. Body output with existing bodies stores
                                    // bodies, face output with no bodies stores faces, and an
                                    // empty list accepts either kind. A mismatch drops the
                                    // selection entry and stores nothing: for example, body output
                                    // when the set holds two ids, neither of which resolves to a
                                    // body.
                                    if (entityList != null)
                                    {
                                        if (selectionIsABodyType && selectionHasBodyFeature &&
                                            entityList.Count != 0)
                                        {
                                            // Stores each face's body, skipping a face whose body
                                            // reference ByteArrayCompare matches with the previous
                                            // face's. Only neighbours are compared, so faces lying
                                            // on bodies X, X, Y, X store X, Y, X.
                                            for (int j = 0; j < facesTemp.Length; j++)
                                            {
                                                Face2 face = (Face2) facesTemp[j];
                                                b3 = face.GetBody();

                                                brepCompPersistData =
                                                    (byte[]) swModelDocExt.GetPersistReference3(b3);

                                                if ((checkDuplicates != null &&
                                                     !zalvitia.SwUtils.ByteArrayCompare(
                                                         brepCompPersistData,
                                                         checkDuplicates)) ||
                                                    (checkDuplicates == null))
                                                {
                                                    _SelectionHandler.
                                                        AddToSelectionList(
                                                            swModel.GetTitle(),
                                                            selectionName,
                                                            brepParentCompPersistData,
                                                            brepCompPersistData);
                                                }
                                                // Keeps this face's body reference, whether it was
                                                // stored or not, for the next face's comparison.
                                                checkDuplicates = brepCompPersistData;
                                            }
                                        }
                                        else if (!selectionIsABodyType && !selectionHasBodyFeature
                                         && entityList.Count != 0)
                                        {
                                            // Stores each face whose owning feature passes the
                                            // type-name test: that feature's GetTypeName2 equals
                                            // its GetTypeName, or its GetTypeName equals the
                                            // picked feature's. A face failing both tests is left
                                            // out.
                                            for (int j = 0; j < facesTemp.Length; j++)
                                            {
                                                Face2 face = (Face2) facesTemp[j];

                                                var featureParent = face.GetFeature() as Feature;
                                                
                                                if (featureParent.GetTypeName2() ==
                                                    featureParent.GetTypeName()  ||
                                                    ft.GetTypeName() == featureParent.GetTypeName())
                                                {
                                                    brepCompPersistData =
                                                        (byte[]) swModelDocExt.GetPersistReference3(
                                                            face);

                                                    _SelectionHandler.AddToSelectionList(
                                                        swModel.GetTitle(),
                                                        selectionName,
                                                        brepParentCompPersistData,
                                                        brepCompPersistData);

                                                }
                                            }
                                        }
                                        else if (entityList.Count == 0 && selectionIsABodyType)
                                        {
                                            // An empty stored list with body output stores bodies
                                            // with the same neighbour-skipping comparison.
                                            for (int j = 0; j < facesTemp.Length; j++)
                                            {
                                                Face2 face = (Face2) facesTemp[j];
                                                b3 = face.GetBody();
                                                brepCompPersistData =
                                                    (byte[]) swModelDocExt.GetPersistReference3(b3);

                                                if ((!zalvitia.SwUtils.
                                                        ByteArrayCompare(
                                                            brepCompPersistData,
                                                            checkDuplicates) &&
                                                     checkDuplicates != null) ||
                                                    checkDuplicates == null)
                                                {
                                                    _SelectionHandler.AddToSelectionList(
                                                            swModel.GetTitle(),
                                                            selectionName,
                                                            brepParentCompPersistData,
                                                            brepCompPersistData);
                                                }
                                                checkDuplicates = brepCompPersistData;
                                            }
                                        }

                                        else if (entityList.Count == 0 && !selectionIsABodyType)
                                        {
                                            // An empty stored list with face output stores faces
                                            // that pass the same type-name test against the picked
                                            // feature.
                                            object[] tempFaces = null;
                                            tempFaces = facesTemp;
                                            if (tempFaces != null)
                                            {
                                                for (int j = 0; j < tempFaces.Length; j++)
                                                {
                                                    Face2 face = (Face2) tempFaces[j];
                                                    var featureParent =
                                                        face.GetFeature() as Feature;

                                                    if (featureParent.GetTypeName2() ==
                                                        featureParent.GetTypeName() ||
                                                        ft.GetTypeName() ==
                                                        featureParent.GetTypeName())
                                                    {
                                                        brepCompPersistData =
                                                            (byte[]) swModelDocExt
                                                                .GetPersistReference3(face);

                                                        _SelectionHandler.
                                                            AddToSelectionList(swModel.
                                                                               GetTitle(),
                                                                               selectionName,
                                                                               brepParentCompPersistData,
                                                                               brepCompPersistData);
                                            
                                                    }
                                                }
                                            }
                                        }
                                        else if (entityList.Count == 1 && entityList[0].Length ==
                                                 0)
                                        {
                                            // There are 4 types of possible selections 
                                            // - a full body, a sub BRep, a whole face, and 
                                            // a sub face.
                                            if (selectionIsABodyType)
                                            {
                                                // The single stored id is empty here, so the body
                                                // check above found nothing. Body output stores
                                                // neighbour-skipped bodies, and face output stores
                                                // type-name-filtered faces.
                                                foreach (Face2 face in facesTemp)
                                                {
                                                    b3 = face.GetBody();

                                                    brepCompPersistData =
                                                        (byte[]) swModelDocExt
                                                            .GetPersistReference3(
                                                                b3);

                                                    if ((!zalvitia.SwUtils.
                                                            ByteArrayCompare(
                                                                brepCompPersistData,
                                                                checkDuplicates) &&
                                                         checkDuplicates != null) ||
                                                        checkDuplicates == null)
                                                    {
                                                        _SelectionHandler.
                                                            AddToSelectionList(swModel.
                                                                               GetTitle(),
                                                                               selectionName,
                                                                               brepParentCompPersistData,
                                                                               brepCompPersistData);
                                                    }
                                                    checkDuplicates = brepCompPersistData;
                                                }
                                            }
                                            else
                                            {
                                                for (int j = 0; j < facesTemp.Length; j++)
                                                {
                                                    Face2 face = (Face2) facesTemp[j];
                                                    var featureParent =
                                                        face.GetFeature() as Feature;

                                                    if (featureParent.GetTypeName2() ==
                                                        featureParent.GetTypeName() ||
                                                        ft.GetTypeName() ==
                                                        featureParent.GetTypeName())
                                                    {
                                                        brepCompPersistData =
                                                            (byte[]) swModelDocExt
                                                                .GetPersistReference3(face);

                                                        _SelectionHandler.
                                                            AddToSelectionList(swModel.
                                                                               GetTitle(),
                                                                               selectionName,
                                                                               brepParentCompPersistData,
                                                                               brepCompPersistData);

                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other combination deselects the entry at the
                                            // current count and stores nothing for this pick,
                                            // which also shortens the outer loop by one.
                                            swSelMgr.DeSelect(swSelMgr.GetSelectedObjectCount2(-1));

                                            break;
                                        }
                                    }
                                    else if (selectionIsABodyType)
                                    {
                                        // Without a stored list there is no existing content to
                                        // match, so body output stores neighbour-skipped bodies
                                        // and any other output stores filtered faces.
                                        for (int j = 0; j < facesTemp.Length; j++)
                                        {
                                            Face2 face = (Face2) facesTemp[j];
                                            b3 = face.GetBody();
                                            brepCompPersistData =
                                                (byte[]) swModelDocExt.GetPersistReference3(b3);

                                            if ((!zalvitia.SwUtils.
                                                    ByteArrayCompare(
                                                        brepCompPersistData,
                                                        checkDuplicates) &&
                                                 checkDuplicates != null) ||
                                                checkDuplicates == null)
                                            {
                                                _SelectionHandler.AddToSelectionList(
                                                        swModel.GetTitle(),
                                                        selectionName,
                                                        brepParentCompPersistData,
                                                        brepCompPersistData);
                                            }
                                            checkDuplicates = brepCompPersistData;
                                        }
                                    }
                                    else
                                    {
                                        for (int j = 0; j < facesTemp.Length; j++)
                                        {
                                            Face2 face = (Face2) facesTemp[j];
                                            var featureParent =
                                                face.GetFeature() as Feature;

                                            if (featureParent.GetTypeName2() ==
                                                featureParent.GetTypeName() ||
                                                ft.GetTypeName() ==
                                                featureParent.GetTypeName())
                                            {
                                                brepCompPersistData =
                                                    (byte[]) swModelDocExt
                                                        .GetPersistReference3(face);

                                                _SelectionHandler.
                                                    AddToSelectionList(swModel.
                                                                       GetTitle(),
                                                                       selectionName,
                                                                       brepParentCompPersistData,
                                                                       brepCompPersistData);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    swSelMgr.DeSelect(swSelMgr.GetSelectedObjectCount2(-1));
                                }
                                break;
                            case (int) swSelectType_e.swSelREFCURVES:
                            case (int) swSelectType_e.swSelHELIX:
                                // Reference curves and helices are accepted only when the first
                                // pick was a feature. The feature's own reference becomes the id.
                                // If the child returned by IGetChildren is a CompositeCurve
                                // feature, the pick is skipped and nothing is stored.
                                if (selType != "Feature")
                                {
                                    break;
                                }

                                Feature featureSel1 = selectedObject as Feature;

                                brepCompPersistData = (byte[]) swModelDocExt.GetPersistReference3(
                                    featureSel1);
                                   
                                var children = featureSel1.IGetChildren();

                                if (children != null && children.GetTypeName2() == "CompositeCurve")
                                {
                                    continue;
                                }

                                IReferenceCurve swRefCurve          =
                                    (IReferenceCurve) featureSel1.GetSpecificFeature2();
                                int             numberOfCurvePieces = swRefCurve.GetSegmentCount();
                                object[]        curveFitSegments    =
                                    (Object[]) swRefCurve.GetSegments();

                                // Each segment edge of the curve adds one entry, with the curve
                                // feature's reference in both id positions. The edge's own
                                // reference is also computed and left in
                                // brepParentCompPersistData.
                                List<Edge> edgeObjectList = new List<Edge>();

                                foreach (Edge edge in curveFitSegments)
                                {
                                    edgeObjectList.Add(edge);

                                    brepParentCompPersistData =
                                        (byte[]) swModelDocExt.GetPersistReference3(edge);

                                    // When the edge has no reference in the active document, its
                                    // reference is taken through the model of the component that
                                    // owns the curve feature.
                                    if (brepParentCompPersistData == null)
                                    {
                                        IComponent2 curveComponent =
                                            ((IEntity) featureSel1).IGetComponent2();
                                        IModelDoc2 curveComponentModel = curveComponent.GetModelDoc2();

                                        brepParentCompPersistData =
                                            (byte[]) curveComponentModel.Extension.GetPersistReference3(edge);
                                    }

                                    _SelectionHandler.AddToSelectionList(
                                            swModel.GetTitle(), selectionName,
                                            brepCompPersistData, brepCompPersistData);
                                }

                                break;
                            case (int) swSelectType_e.swSelEDGES:
                            {
                                // Edges are accepted only when the first pick was an edge. The
                                // child id is the reference of the edge's body, and the parent id
                                // is the edge's own reference.
                                if (selType != "Edges")
                                {
                                    break;
                                }

                                Edge tempEdge     = selectedObject as Edge;
                                b3 = tempEdge.GetBody();

                                brepCompPersistData =
                                    (byte[]) swModelDocExt.GetPersistReference3(b3);

                                // The cast assumes GetBody returned a body. A wire body's edges
                                // may come from a curve feature.
                                if (((IBody2) b3).GetType() == (int)swBodyType_e.swWireBody)
                                {
                                    //Check if 3DSpline Curve or Other exist and are consumed. 
                                    Feature swFeat =
                                        (Feature) swModel.FirstFeature();

                                    // Walks the whole feature tree from the first feature until a
                                    // curve feature owning this edge is found.
                                    bool foundCurve = false;
                                    // A break inside the switch leaves only the switch, and the
                                    // one inside the segment loop leaves only that loop, so
                                    // foundCurve carries a match out and stops the tree walk. When
                                    // no curve feature owns the edge, the body reference stays as
                                    // the child id.
                                    while (swFeat != null)
                                    {
                                        string fTypeName = swFeat.GetTypeName2();

                                        switch (fTypeName)
                                        {
                                            case "3DSplineCurve":
                                            case "Helix":
                                            case "CompositeCurve":
                                            case "RefCurve":
                                                // Only these four curve feature types are searched;
                                                // every other feature in the tree is passed over.
                                                object curveSpecificFeature = (IReferenceCurve) swFeat.GetSpecificFeature2();

                                                foreach (Edge edge in ((IReferenceCurve) curveSpecificFeature).GetSegments())
                                                {
                                                    if (tempEdge == edge)
                                                    {
                                                        brepCompPersistData =
                                                            (byte[]) swModelDocExt
                                                                .GetPersistReference3(
                                                                    swFeat);
                                                        foundCurve = true;

                                                        break;
                                                    }
                                                }

                                                break;
                                        }

                                        if (foundCurve)
                                        {
                                            break;
                                        }

                                        swFeat = swFeat.GetNextFeature();
                                    }

                                    // On the wire-body path the edge's own reference is taken
                                    // again as the parent id. The child id is the owning curve
                                    // feature's reference when one was found.
                                    brepParentCompPersistData =
                                        (byte[]) swModelDocExt.GetPersistReference3(tempEdge);
                                    
                                    _SelectionHandler.AddToSelectionList(
                                        swModel.GetTitle(), selectionName, brepCompPersistData,
                                                    brepParentCompPersistData);
                                    
                                }
                                else
                                {
                                    // An edge on any other kind of body is stored as its body's
                                    // reference plus the edge reference taken before the switch.
                                    _SelectionHandler.AddToSelectionList(
                                                    swModel.GetTitle(), item, brepCompPersistData,
                                                    brepParentCompPersistData);
                                }

                                break;
                            }
                            case (int) swSelectType_e.swSelVERTICES:
                            {
                                // Vertices are accepted only when the first pick was a vertex. The
                                // body is taken from the first edge in the vertex's edge array.
                                if (selType != "Vertices")
                                {
                                    break;
                                }

                                var vertex                      =
                                    selectedObject as IVertex;
                                var boundlingEdges                  = vertex.GetEdges() as object[];
                                b3 = ((Edge) boundlingEdges[0]).GetBody();

                                brepCompPersistData = (byte[]) swModelDocExt.GetPersistReference3(b3);

                                // When the body has no reference in this document, falls back to
                                // the last body of the current selected object's component.
                                if (brepCompPersistData == null)
                                {
                                    var tempComponent =
                                        swSelMgr.GetSelectedObjectsComponent3(i,
                                                                              -1) as Component2;
                                    // A null component leaves the child id null.
                                    if (tempComponent != null)
                                    {
                                        object[] legacyBodyList =
                                            (Object[]) tempComponent.GetBodies2(-1);
                                        brepCompPersistData
                                            = (byte[]) swModelDocExt.GetPersistReference3(
                                                legacyBodyList[legacyBodyList.Length - 1]);
                                    }
                                }


                                // For a wire body, the owning curve feature is searched by the
                                // vertex's first edge and by whether the vertex is one of that
                                // edge's ends.
                                if (((IBody2) b3).GetType() == (int)swBodyType_e.swWireBody)
                                {
                                    Feature swFeat =
                                        (Feature) swModel.FirstFeature();
                                    bool foundCurve = false;

                                    // As with edges, the walk stops at the first curve feature
                                    // that has a segment equal to the vertex's first edge and
                                    // whose start or end vertex is the picked vertex. That
                                    // feature's reference then replaces the body reference as the
                                    // child id.
                                    while (swFeat != null)
                                    {
                                        string fTypeName = swFeat.GetTypeName2();

                                        switch (fTypeName)
                                        {
                                            case "3DSplineCurve":
                                            case "Helix":
                                            case "CompositeCurve":
                                            case "RefCurve":
                                                object curveSpecificFeature = (IReferenceCurve)swFeat.GetSpecificFeature2();

                                                foreach (Edge edge in ((IReferenceCurve)curveSpecificFeature).GetSegments())
                                                {
                                                    if (((Edge)boundlingEdges[0]) == edge)
                                                    {
                                                        if (edge.GetStartVertex() == vertex
                                                            ||
                                                            edge.GetEndVertex() == vertex)
                                                        {
                                                            brepCompPersistData =
                                                                (byte[]) swModelDocExt
                                                                    .GetPersistReference3(
                                                                        swFeat);
                                                            foundCurve = true;

                                                            break;
                                                        }
                                                        
                                                    }
                                                }

                                                break;
                                        }

                                        if (foundCurve)
                                        {
                                            break;
                                        }

                                        swFeat = swFeat.GetNextFeature();
                                    }

                                    // Both branches store the same pair: the child id found above
                                    // and the vertex's own reference taken before the switch.
                                    _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                        selectionName, brepCompPersistData,
                                        brepParentCompPersistData);
                                    }
                                else
                                {
                                    _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                                                         selectionName,
                                                                         brepCompPersistData,
                                                                         brepParentCompPersistData);
                                }

                                break;
                            }
                            case (int) swSelectType_e.swSelFACES:
                                // Faces are accepted only when the first pick was a face. Each
                                // face is stored as its body's reference plus the face's own
                                // reference, so two faces of one body give two entries with the
                                // same child id.
                                if (selType != "Faces")
                                {
                                    break;
                                }

                                var selFace = selectedObject as Face2;

                                b3 = selFace.GetBody();

                                brepCompPersistData =
                                    (byte[]) swModelDocExt.GetPersistReference3(b3);

                                  _SelectionHandler.AddToSelectionList(swModel.GetTitle(),
                                    item, brepCompPersistData,
                                    brepParentCompPersistData);

                                
                                break;
                            case (int) swSelectType_e.swSelCOMPPATTERN:
                                // Component patterns are accepted only when the first pick was a
                                // pattern. The pattern feature's type name decides how its source
                                // components are read from the definition.
                                if (selType != "CompPattern")
                                {
                                    break;
                                }

                                var patternFeature = selectedObject as Feature;
                                string swFeatureType   = patternFeature.GetTypeName2();
                                Object[] PatternedComponents = null;

                                switch (swFeatureType)
                                {
                                    // Linear, circular and derived patterns take their seed
                                    // components. Curve and sketch-driven patterns take their
                                    // pattern component arrays.
                                    case "LocalLPattern":
                                        var defination1 = (LocalLinearPatternFeatureData) patternFeature.GetDefinition();
                                        PatternedComponents = defination1.SeedComponentArray;
                                        break;
                                    case "LocalCirPattern":
                                        var defination2 = (LocalCircularPatternFeatureData) patternFeature.GetDefinition();
                                        PatternedComponents = defination2.SeedComponentArray;
                                        break;
                                    case "DerivedLPattern":
                                    case "DerivedCirPattern":
                                        var defination3 = (DerivedPatternFeatureData) patternFeature.GetDefinition();
                                        PatternedComponents = defination3.SeedComponentArray;
                                        break;
                                    // A chain pattern's source is its two group components plus
                                    // every parent feature that resolves to a component.
                                    case "LocalChainPattern":
                                        var definition4   = patternFeature.GetDefinition();
                                        var defination4   = (IChainPatternFeatureData) definition4;
                                        var chainComponents = new List<IComponent2>();
                                        chainComponents.Add((IComponent2) defination4.Group1PatternComponent);
                                        chainComponents.Add((IComponent2) defination4.Group2PatternComponent);

                                        object[] featParent     = patternFeature.GetParents();

                                        for (int j = 0; j < featParent.Length; j++)
                                        {
                                            IFeature tempFeature2 = (IFeature) featParent[j];
                                            if (tempFeature2.GetSpecificFeature2() is IComponent2)
                                            {
                                                chainComponents.Add(
                                                    (IComponent2) tempFeature2.GetSpecificFeature2());
                                            }
                                        }

                                        PatternedComponents = chainComponents.ToArray();
                                        break;
                                    case "CurvePattern":
                                        var defination5 = (LocalCurvePatternFeatureData) patternFeature.GetDefinition();
                                        PatternedComponents = defination5.PatternComponentArray;
                                        break;
                                    // For a mirror feature, the array taken from the definition is
                                    // replaced afterwards by the components found among the
                                    // feature's parents, so the parents decide what is stored.
                                    case "MirrorCompFeat":
                                        var defination6 = patternFeature.GetDefinition() as IMirrorPatternFeatureData;

                                        if (defination6 is IMirrorPatternFeatureData)
                                        {
                                           PatternedComponents = defination6.IGetPatternFeatureArray();
                                        }

                                        var mirrorPatternComponents1 = new List<IComponent2>();

                                        object[] mirrorPatternParents1 =
                                            patternFeature.GetParents();

                                        for (int j = 0; j < mirrorPatternParents1.Length; j++)
                                        {
                                            IFeature tempFeature3 = (IFeature) mirrorPatternParents1[j];
                                            if (tempFeature3.GetSpecificFeature2() is IComponent2)
                                            {
                                                mirrorPatternComponents1.Add(
                                                    (IComponent2) tempFeature3.GetSpecificFeature2());
                                            }
                                        }

                                        PatternedComponents = mirrorPatternComponents1.ToArray();

                                        break;
                                    case "LocalSketchPattern":
                                        var defination7 = (ILocalSketchPatternFeatureData) patternFeature.GetDefinition();

                                        PatternedComponents = defination7.PatternComponentArray;


                                        break;
                                    // Any unlisted pattern type gets an empty array, so only the
                                    // instance sub-features walked below add entries for it.
                                    default:
                                        PatternedComponents = new object[0];
                                        break;

                                }

                                // Walks the pattern's sub-features. Each one that resolves to a
                                // component stores its visible bodies, each paired with that
                                // component's reference, and sub-features that are not components
                                // are stepped over.
                                Feature swFeat1 = patternFeature.GetFirstSubFeature();
                                while (swFeat1 != null)
                                {
                                    var visibleBodyObjects = new List<IBody2>();
                                    string featureFirstName  = swFeat1.Name;
                                    IComponent2 tempComponent = swFeat1.GetSpecificFeature2() as
                                        IComponent2;

                                    object configName = new object();
                                    if (tempComponent == null)
                                    {
                                        swFeat1 = swFeat1.GetNextSubFeature();
                                    }
                                    else
                                    {
                                        // An instance component with no bodies of its own, such as
                                        // a subassembly, returns no body array and adds nothing.
                                        var childBodies = (Object[]) tempComponent.GetBodies3(-1, out
                                                                                          configName) ?? new Object[0];

                                        foreach (IBody2 body in childBodies)
                                        {
                                            // Only visible bodies are stored, so a hidden body of
                                            // an instance adds nothing.
                                            if (body.Visible)
                                            {
                                                visibleBodyObjects.Add(body);
                                            }
                                        }

                                        foreach (IBody2 body in visibleBodyObjects)
                                        {
                                            brepCompPersistData = (byte[]) swModelDocExt.
                                                GetPersistReference3(body);

                                            // The component's reference goes in the first id
                                            // position and the body's reference in the second.
                                            var swBodyModifiedDefCompPersistData
                                                = (byte[]) swModelDocExt.
                                            GetPersistReference3(tempComponent);

                                            _SelectionHandler.AddToSelectionList(
                                                swModel.GetTitle(),
                                                selectionName, swBodyModifiedDefCompPersistData,
                                                brepCompPersistData);
                                        }


                                        swFeat1 = swFeat1.GetNextSubFeature();
                                    }
                                }

                                // The source components are then stored the same way. An element
                                // may be a feature, which is resolved to its component, or a
                                // component itself; an element that is neither is skipped.
                                foreach (var e in PatternedComponents)
                                {
                                    var visibleBodyObjects1 = new List<IBody2>();

                                    //Process either as a Feature or as an IComponent2
                                    IComponent2 tempComponent1 = null;
                                    if (e is IFeature)
                                    {
                                        tempComponent1 = ((e as IFeature).GetSpecificFeature2() as
                                            IComponent2);
                                    }
                                    else
                                    {
                                        tempComponent1 = e as IComponent2;
                                    }
                                    
                                    if (tempComponent1 != null)
                                    {
                                        object configName = new object();

                                        foreach (IBody2 body in (Object[]) tempComponent1.GetBodies3(-1,
                                                                                                   out
                                                                                                   configName) ?? new Object[0])
                                        {
                                            if (body.Visible)
                                            {
                                                visibleBodyObjects1.Add(body);
                                            }
                                        }

                                        foreach (IBody2 body in visibleBodyObjects1)
                                        {
                                            brepCompPersistData = (byte[]) swModelDocExt.
                                                GetPersistReference3(body);

                                            var componentPersistData = (byte[]) swModelDocExt.
                                                GetPersistReference3(tempComponent1);

                                            _SelectionHandler.AddToSelectionList(
                                                swModel.GetTitle(),
                                                selectionName, componentPersistData,
                                                brepCompPersistData);
                                        }
                                    }
                                }
        
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Marks the active document's selections as needing to be saved. This runs for
                // every accepted new name, even when no pick added an entry.
                _SelectionHandler.SetSaveSelectionsStatus((IModelDoc2) SwApp.ActiveDoc, true);

            }

            // Returns focus to the Name label and to the entity box, whether or not a
            // set was added.
            _SwPropertyManangerPage.SetFocus(_LabelID_Name);
            _SelectionEntityList_PM_Selectionbox.SetSelectionFocus();
        }
        #endregion
    }
}
