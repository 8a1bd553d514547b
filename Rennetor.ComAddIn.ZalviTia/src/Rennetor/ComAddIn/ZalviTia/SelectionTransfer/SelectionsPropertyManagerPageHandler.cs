/*
 * Shows the selection PropertyManager page and fills its list of selection names from one of
 * several sources kept in the shared selections handler. When the storage flag is set, the stored
 * names are shown once and the flag is cleared. Otherwise the lists saved in the active document
 * are merged into the handler and its internal list is shown. For an assembly, its component
 * documents are then compared with the documents recorded for it: on a match the transfer list is
 * shown, and if not, each component's selections are rebound to assembly level before the stored
 * names are shown. At the end the page is marked open, the analyze flag and the RENNETOR transfer
 * setting are reset, and the GUI is recorded as shown for the active title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using SolidWorksTools;
using SolidWorksTools.File;
using SWSelectionTransferUI;

using static Rennetor.ComAddIn.ZalviTia.SelectionTransfer.CADSelectionHandler;

using Rennetor.AddIn.ZalviTiaForm;
using Rennetor.AddIn.ZalviTiaForm.Appearances;
using Rennetor.AddIn.ZalviTiaForm.Materials;
using Rennetor.AddIn.ZalviTiaForm.Selections;
using Rennetor.AddIn.ZalviTiaForm.Selections.Forms;
using Rennetor.AddIn.ZalviTia.Properties;

using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia;
using zalvitia.SelectionTransfer;

using Settings55;

using MeshUtils;

using MaterialUtils;

using SWSelectionTransferUI.Colors;

using Debug = System.Diagnostics.Debug;

using Application = System.Windows.Forms.Application;


namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// Summary description for SelectionsPropertyManagerPage.
    /// Example on how to use a PropertyManager PageHandler to create your own custom PropertyManagerPage
    /// </summary>
    public partial class SelectionsPropertyManagerPageHandler : IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// The page is shown first, so every later call fills a page that is already displayed.
        /// Every branch casts SwApp.ActiveDoc to IModelDoc2, so an active document is assumed, and
        /// its title is the key for all per-assembly state in the selections handler.
        /// </summary>
        public void Show(int options = 0)
        {
            //Display the UI.
            _SelectionsPMPPage.Show(options);
            // The checkbox is set from the persisted setting each time the page opens, so a value
            // saved earlier is shown here.
            _SelectionsPMPPage.SetGenerateMaterialSelectionsCheckBox(SettingsRW.GenerateMaterialSelections);

			// The storage flag is cleared inside this branch, so the next Show takes the rebuild
			// path below instead of showing the stored names again.
			if (_SelectionsLoadedFromStorage)
            {
                _SelectionsPMPPage.AddSelectionNamesToSelectionGUI(LoadTransferListFromStorage());
				_SelectionsLoadedFromStorage = false;
				// The active document is flagged in the handler with a save status of true; only
				// this storage branch sets that status here.
				_SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
            }
            else
            {
				// This list is taken before any component is processed and holds the visible open
				// documents. Component documents found in it are skipped later when parameters are
				// loaded from storage.
				List<IModelDoc2> AlreadyLoadedModelDocs = new List<IModelDoc2>();
				foreach (ModelDoc2 ModelDoc in SwApp.GetDocuments() as object[])
				{
					if (ModelDoc.Visible == true)
					{
						AlreadyLoadedModelDocs.Add((IModelDoc2)ModelDoc);
					}
				}

				List<SelectionsHandler> TransferLists = new List<SelectionsHandler>();

				// The stored lists for the active title are read twice, once for the null test and
				// once to copy them. Each list found is then registered with the handler under the
				// same title, so the internal list shown next includes them.
				if (_SwSelectionsHandler.LoadSelectionTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle()) != null)
				{
					TransferLists.AddRange(_SwSelectionsHandler.LoadSelectionTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle()));

					foreach (SelectionsHandler TransferList in TransferLists)
					{
						_SwSelectionsHandler.AddSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), TransferList);
					}
				}

                // The internal list is shown now, and the transfer list or stored names may be
                // added on top of it below.
                _SelectionsPMPPage.AddSelectionNamesToSelectionGUI(LoadTransferListFromInternal());


				// Components stays null for any document that is not an assembly, and then the
				// per-component rebinding below does not run.
				object[] Components = null;

				// ModelDocsInAssembly holds each distinct component document once, even when
				// several instances share it. Three instances of one part plus one of another give
				// two entries. LoadedModelTitles gets the same titles, and ComponentToTitleDict
				// maps each instance name to its document title.
				List<IModelDoc2> ModelDocsInAssembly = new List<IModelDoc2>();
				List<string> LoadedModelTitles = new List<string>();
				Dictionary<string, string> ComponentToTitleDict = new Dictionary<string, string>();

				if (((IModelDoc2)SwApp.ActiveDoc).GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
				{
					// Passing false to GetComponents returns components at every level, not only
					// top-level ones, so the children of subassemblies are included.
					Components = (object[])((IAssemblyDoc)(IModelDoc2)SwApp.ActiveDoc).GetComponents(false);

					if (Components != null && Components.Length > 0)
					{
						foreach (Component2 Component in Components)
						{
							// GetModelDoc2 can return null, for example for a component whose
							// document is not loaded. Such components are left out of all three
							// collections.
							var ModelDoc = (IModelDoc2)Component.GetModelDoc2();
							if (ModelDoc != null)
							{
								ComponentToTitleDict.Add(Component.Name2, ModelDoc.GetTitle());

								if (!ModelDocsInAssembly.Contains(ModelDoc))
								{
									ModelDocsInAssembly.Add(ModelDoc);
									LoadedModelTitles.Add(ModelDoc.GetTitle());
								}
							}
						}

					}
					// The assembly's own title is added so that selections stored under the
					// top-level document also count.
					LoadedModelTitles.Add(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
				}

				// ModelTitles collects distinct parent selection names from the active transfer
				// list, not document titles. It reads only entries whose outer key is a loaded
				// title and whose inner key is a known instance name or a loaded title. Its count
				// is compared with the transfer list count below.
				List<string> ModelTitles = new List<string>();

				if (((IModelDoc2)SwApp.ActiveDoc).GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && _SwSelectionsHandler.GetActiveTransferList != null)
				{
					// The active transfer list is nested: the outer key is a document title, the
					// inner key is an instance name or a title, and the value is the selections
					// for that pair.
					foreach (string Title in _SwSelectionsHandler.GetActiveTransferList.Keys)
					{
						if (LoadedModelTitles.Contains(Title))
						{
							foreach (string Title2 in _SwSelectionsHandler.GetActiveTransferList[Title].Keys)
							{
								if (ComponentToTitleDict.ContainsKey(Title2) || LoadedModelTitles.Contains(Title2))
								{
									foreach (SelectionEntity Selection in _SwSelectionsHandler.GetActiveTransferList[Title][Title2])
									{
                                      // Each name counts once however many entities carry it, so
                                      // two faces stored under one name add one to the count.
                                      if (!ModelTitles.Contains(Selection.ParentSelectionName))
                                          ModelTitles.Add(Selection.ParentSelectionName);
									}
								}
							}
						}
					}
				}

                // A bit simplified, we can simply check if the models in the assembly are the same and the amount of selections.
                // So you can change the list on first run and it still works.
                if (!isSelectionCanceled &&
                    _SwSelectionsHandler.LoadedModelDocs.ContainsKey(((ModelDoc2)SwApp.ActiveDoc).GetTitle()) &&
                    ModelDocsInAssembly.Count == _SwSelectionsHandler.LoadedModelDocs[((ModelDoc2)SwApp.ActiveDoc).GetTitle()].Count &&
                    LoadTransferListFromSelectionTransfer() != null &&
                    ModelTitles.Count == LoadTransferListFromSelectionTransfer().Count)
                {
                    // Reuse path. It is taken when no selection was cancelled, the recorded
                    // document count for the active title equals ModelDocsInAssembly.Count, and
                    // the distinct name count equals the transfer list count. For a non-assembly,
                    // ModelDocsInAssembly and ModelTitles are both empty, so a match needs a
                    // recorded list of zero documents and an empty transfer list.
                    _SelectionsPMPPage.AddSelectionNamesToSelectionGUI(LoadTransferListFromSelectionTransfer());
                }
                else if (!_SwSelectionsHandler.LoadedModelDocs.ContainsKey(((ModelDoc2)SwApp.ActiveDoc).GetTitle())
                    ||
                    (_SwSelectionsHandler.LoadedModelDocs.ContainsKey(((ModelDoc2)SwApp.ActiveDoc).GetTitle()) && 
					  ModelDocsInAssembly.Count != _SwSelectionsHandler.LoadedModelDocs[((ModelDoc2)SwApp.ActiveDoc).GetTitle()].Count)
                    ||
                    (isSelectionCanceled &&
                     _SwSelectionsHandler.LoadedModelDocs.ContainsKey(((ModelDoc2)SwApp.ActiveDoc).GetTitle()) &&
                     ModelDocsInAssembly.Count ==
                     _SwSelectionsHandler.LoadedModelDocs[((ModelDoc2)SwApp.ActiveDoc).GetTitle()].Count)
					|| (LoadTransferListFromSelectionTransfer() != null 
					&& ModelTitles.Count != LoadTransferListFromSelectionTransfer().Count))
				{
					// Rebuild path. It is taken when the active title has no recorded documents,
					// when the recorded count differs, when a cancelled selection left the same
					// count, or when the name count disagrees with the transfer list. The loader
					// created here is handed to the parameter load for each newly recorded
					// component document.
					LoadSelectionsFromCAD SwSelections = new LoadSelectionsFromCAD((ModelDoc2)SwApp.ActiveDoc, _SwSelectionsHandler, true);
					ComponentBodyHandler ComponentBodies = null;

                    if (((IModelDoc2)SwApp.ActiveDoc).GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && Components != null && Components.Length > 0)
					{
						// ComponentBodies is built from the full component array. The rebinding
						// loop below uses it to look up a document's instances and to find the
						// current-level body for an origin body.
						ComponentBodies = new ComponentBodyHandler(Components);

						foreach (Component2 Component in Components)
						{
							var ComponentModelDoc = (IModelDoc2)Component.GetModelDoc2();
							if (ComponentModelDoc != null)
							{
								// Documents already recorded for this assembly are skipped, so
								// only components whose documents are new since the last rebuild
								// get recorded and loaded. A document shared by several instances
								// is recorded once.
								if (_SwSelectionsHandler.LoadedModelDocs.ContainsKey(((ModelDoc2)SwApp.ActiveDoc).GetTitle()) 
									&& _SwSelectionsHandler.LoadedModelDocs[((ModelDoc2)SwApp.ActiveDoc).GetTitle()].Contains(ComponentModelDoc))
								{
										continue;
								}

								_SwSelectionsHandler.AddModelDocToLoadedModelDocList(((ModelDoc2)SwApp.ActiveDoc).GetTitle(), ComponentModelDoc);

								if (!AlreadyLoadedModelDocs.Contains(ComponentModelDoc))
								{
                                    // Parameters from storage are loaded only for documents that
                                    // were not visible when Show began.
                                    _SwSelectionsTransferUI.SwParameterHandler.LoadParameterListFromStorageStore(ComponentModelDoc, Components, SwSelections, ComponentBodies);
								}
							}
						}

						// This loop runs over every recorded document of the assembly, including
						// documents skipped above, so their selections are rebound each time this
						// path runs.
						if (_SwSelectionsHandler.LoadedModelDocs.ContainsKey(((ModelDoc2)SwApp.ActiveDoc).GetTitle()))
						foreach (ModelDoc2 ComponentModelDoc in _SwSelectionsHandler.LoadedModelDocs[((ModelDoc2)SwApp.ActiveDoc).GetTitle()])
						{
							var Name = string.Empty;
							// A failing GetTitle call is swallowed, so the loop continues with the
							// other documents.
							try
							{
								Name = ComponentModelDoc.GetTitle();
							}
							catch (Exception)
							{
							}

							// Only documents that own an entry in the active transfer list are
							// rebound.
							if (_SwSelectionsHandler.GetActiveTransferList != null &&
                                _SwSelectionsHandler.GetActiveTransferList.ContainsKey(Name))
							{
								List<IComponent2> ModelComponents = ComponentBodies.GetComponentsFromOriginDocument(ComponentModelDoc);

								// The selections read are the ones stored with the document's
								// title as both the outer and the inner key.
								List<SelectionEntity> ComponentSelectionList = _SwSelectionsHandler.GetActiveTransferList[ComponentModelDoc.GetTitle()][ComponentModelDoc.GetTitle()];

								List<SelectionEntity> SelectionListCopy = new List<SelectionEntity>();

								List<SelectionEntity> TempSelectionList = new List<SelectionEntity>();
								Dictionary<string, List<SelectionEntity>> NewTransferList = new Dictionary<string, List<SelectionEntity>>();

								SelectionUtils SwSelectionUtils = new SelectionUtils(_SwSelectionsHandler, (IModelDoc2)SwApp.ActiveDoc);

                                // Each instance of the document asks for its own copy of the
                                // selection list. The selections kept for an instance are stored
                                // in NewTransferList under that instance's name.
                                foreach (IComponent2 ModelComponent in ModelComponents)
								{
									// FinalizedBodies records which Solid Bodies folder bodies
									// have already gone to a selection for this instance, so
									// successive folder selections take successive bodies.
									List<IBody2> FinalizedBodies = new List<IBody2>();
									TempSelectionList = new List<SelectionEntity>();

									SelectionListCopy = SwSelectionUtils.GetACopyOfTheSelectionList((ComponentSelectionList));
									if (SelectionListCopy != null && SelectionListCopy.Count > 0)
									{
										// The entity cache is cleared before each instance is
										// processed.
										EntityUtils.ClearCachedEntities();

										foreach (SelectionEntity Selection in SelectionListCopy)
										{
											// Selections already loaded from a component are
											// skipped entirely and are not added to the temporary
											// list.
											if (!Selection.IsLoadedFromComponent)
											{
												if (Selection.SelectionEntityType == SelectionEntity.BODYFEATURE)
												{
                                                    // check if this ID relates to the model
                                                    if (((IModelDoc2)ModelComponent.GetModelDoc2()).GetTitle() == ComponentModelDoc.GetTitle())
                                                    {
                                                        // The current-level object moves to the origin and
                                                        // is cleared. If no feature of the same name exists
                                                        // in the instance, the selection is left with no
                                                        // current-level object.
                                                        Selection.SelectionEntityOrigin = Selection.SelectionEntityObjectCurrentLevel;
                                                        Selection.SelectionEntityObjectCurrentLevel = null;

                                                        string FeatureName = ((IFeature)Selection.SelectionEntityOrigin).Name;

                                                        IFeature CurrentFeature = ModelComponent.FirstFeature();
                                                        while (CurrentFeature != null)
                                                        {
                                                            // We compare names because this is the easiest way to compare them
                                                            if (CurrentFeature.Name == FeatureName)
                                                            {
                                                                // ParentBodyId becomes the persist reference of the
                                                                // matched feature, taken in the assembly document.
                                                                Selection.ParentBodyId =
                                                                    ((ModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(CurrentFeature);
                                                                Selection.SelectionEntityObjectCurrentLevel = CurrentFeature;
                                                                break;
                                                            }

                                                            CurrentFeature = CurrentFeature.GetNextFeature();
                                                        }
                                                    }
                                                }
												else if (Selection.SelectionEntityObjectCurrentLevel != null)
												{
													// The persist reference is requested in the
													// assembly. A null or empty result means the stored
													// object does not resolve there.
													byte[] id = ((ModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(Selection.SelectionEntityObjectCurrentLevel);

													if (id == null || id.Length == 0)
													{
                                                        // Such an object becomes the origin. Its parent is
                                                        // then resolved from ParentBodyId in the component
                                                        // document and matched by name in the instance.
                                                        Selection.SelectionEntityOrigin =
                                                            Selection.SelectionEntityObjectCurrentLevel;
                                                        Selection.SelectionEntityObjectCurrentLevel = null;


                                                        int state = 0;


                                                        var TempObject = ComponentModelDoc.Extension.GetObjectByPersistReference3(
                                                            Selection.ParentBodyId,
                                                            out state);

                                                        // Only a parent that resolves to a feature is
                                                        // matched again; for any other kind, ParentBodyId is
                                                        // left unchanged.
                                                        if (TempObject is IFeature)
                                                        {
                                                            string FeatureName = ((IFeature)TempObject).Name;

                                                            IFeature CurrentFeature = ModelComponent.FirstFeature();
                                                            while (CurrentFeature != null)
                                                            {
                                                                // We compare names because this is the easiest way to compare them
                                                                if (CurrentFeature.Name == FeatureName)
                                                                {
                                                                    Selection.ParentBodyId =
                                                                        ((ModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(
                                                                            CurrentFeature);
                                                                    break;
                                                                }

                                                                CurrentFeature = CurrentFeature.GetNextFeature();
                                                            }
                                                        }
                                                    }
												}
												else if (Selection.SelectionEntityType == SelectionEntity.SOLIDBODY)
												{
													// We need to get the SelectionEntityObject from the Reference ID in the file
													int state = 0;
													// A solid body with no current-level object gets its
													// origin from ParentBodyId in the component
													// document. The returned state is not checked.
													Selection.SelectionEntityOrigin = ComponentModelDoc.Extension.GetObjectByPersistReference3(Selection.ParentBodyId, out state);
												}

                                                // How the origin is resolved next depends on its
                                                // kind: a body, the Solid Bodies folder feature, or
                                                // anything that is not a feature.
                                                if (Selection.SelectionEntityOrigin is IBody2)
                                                {
                                                    Selection.SelectionEntityObjectCurrentLevel = ComponentBodies.GetCurrentLevelBodyFromOriginBody(Selection.SelectionEntityOrigin as IBody2, ModelComponent);

                                                    // If the body from ParentBodyId has no current-level
                                                    // match, EntityId is resolved in the instance's
                                                    // document as a fallback and the match is tried
                                                    // again.
                                                    if (Selection.SelectionEntityObjectCurrentLevel == null)
                                                    {
                                                        Selection.SelectionEntityOrigin = ((IModelDoc2)ModelComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(Selection.EntityId,
                                                            out int state);

                                                        Selection.SelectionEntityObjectCurrentLevel = ComponentBodies.GetCurrentLevelBodyFromOriginBody(Selection.SelectionEntityOrigin as IBody2, ModelComponent);

                                                    }
                                                    // EntityId is overwritten with the assembly-level
                                                    // persist reference, so from here on it refers to
                                                    // the assembly and not the part.
                                                    Selection.EntityId = ((ModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(
                                                        Selection.SelectionEntityObjectCurrentLevel);
                                                }
                                                else if (Selection.SelectionEntityOrigin is IFeature && ((IFeature)Selection.SelectionEntityOrigin).Name == "Solid Bodies")
												{
													// For a folder selection, the next folder body not
													// yet used for this instance is taken. With two
													// folder selections and bodies A and B, the first
													// gets A and the second gets B. Once every body is
													// used, the selection keeps the folder as its
													// origin.
													BodyFolder folder = ((IFeature)Selection.SelectionEntityOrigin).GetSpecificFeature2() as BodyFolder;

													object[] oSolidBodies = folder.GetBodies();
													if (FinalizedBodies.Count == 0)
													{
														Selection.SelectionEntityOrigin = oSolidBodies[0];
														FinalizedBodies.Add(oSolidBodies[0] as IBody2);
														Selection.SelectionEntityObjectCurrentLevel = ComponentBodies.GetCurrentLevelBodyFromOriginBody(Selection.SelectionEntityOrigin as IBody2, ModelComponent);
														Selection.EntityId =
															((ModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(Selection.SelectionEntityObjectCurrentLevel);
													}
													else
													{
														foreach (IBody2 SolidFolderBody in oSolidBodies)
														{
															if (!FinalizedBodies.Contains(SolidFolderBody))
															{
																Selection.SelectionEntityOrigin = SolidFolderBody;
																FinalizedBodies.Add(SolidFolderBody);
																Selection.SelectionEntityObjectCurrentLevel = ComponentBodies.GetCurrentLevelBodyFromOriginBody(Selection.SelectionEntityOrigin as IBody2, ModelComponent);
																Selection.EntityId =
																	((ModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(Selection.SelectionEntityObjectCurrentLevel);
																break;
															}
														}
													}


												}

                                                else if (!(Selection.SelectionEntityOrigin is IFeature &&
                                                    ((IFeature)Selection.SelectionEntityOrigin).Name != "Solid Bodies"))
                                                {
                                                    // This branch is reached for a null origin or any
                                                    // origin that is not a feature. The instance's
                                                    // bodies are searched in order and the first one
                                                    // that yields a current-level entity wins. With a
                                                    // null origin, the existing current-level object is
                                                    // taken as it is on the first body.
                                                    object ent = null;

                                                    // With swAllBodies, all body types of the instance
                                                    // are requested; the out argument is not used
                                                    // afterwards.
                                                    object[] oBodies = ModelComponent.GetBodies3((int)swBodyType_e.swAllBodies, out ent);

                                                    if (oBodies != null)
                                                    {
                                                        foreach (IBody2 body in oBodies)
                                                        {
                                                            object tempEntitiy = null;
                                                            if (Selection.SelectionEntityOrigin != null)
                                                            {
                                                                tempEntitiy = EntityUtils.GetCurrentLevelEntity(Selection.SelectionEntityOrigin, body, ModelComponent, (ModelDoc2)SwApp.ActiveDoc);
                                                            }
                                                            else
                                                            {
                                                                tempEntitiy = Selection.SelectionEntityObjectCurrentLevel;
                                                            }
                                                            if (tempEntitiy != null)
                                                            {
                                                                Selection.SelectionEntityObjectCurrentLevel = tempEntitiy;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    else if (Selection.SelectionEntityObjectCurrentLevel is IEntity &&
                                                        (((IEntity)Selection.SelectionEntityObjectCurrentLevel).GetType() == (int)swSelectType_e.swSelHELIX ||
                                                        ((IEntity)Selection.SelectionEntityObjectCurrentLevel).GetType() == (int)swSelectType_e.swSelREFCURVES))
                                                    {
                                                        // When the instance returns no bodies and the
                                                        // current object is a helix or a reference curve, it
                                                        // is matched by feature name and replaced by the
                                                        // instance's feature.
                                                        string FeatureName = ((IFeature)Selection.SelectionEntityObjectCurrentLevel).Name;

                                                        IFeature CurrentFeature = ModelComponent.FirstFeature();
                                                        while (CurrentFeature != null)
                                                        {
                                                            // We compare names because this is the easiest way to compare them
                                                            if (CurrentFeature.Name == FeatureName)
                                                            {
                                                                Selection.ParentBodyId =
                                                                    ((IModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(CurrentFeature);
                                                                Selection.SelectionEntityObjectCurrentLevel = CurrentFeature;
                                                                break;
                                                            }

                                                            CurrentFeature = CurrentFeature.GetNextFeature();
                                                        }
                                                    }
                                                }

                                                // Every processed selection is registered under the
                                                // assembly title, whichever branch ran. It is
                                                // registered with its name, ParentBodyId and the
                                                // assembly-level persist reference of its
                                                // current-level object.
                                                _SwSelectionsHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), Selection.ParentSelectionName, 
                                                    Selection.ParentBodyId, ((IModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3((Selection.SelectionEntityObjectCurrentLevel)));

												TempSelectionList.Add(Selection);
											}
										}
									}

									// Every instance gets an entry, which is an empty list when no
									// selection was kept for it.
									NewTransferList.Add(ModelComponent.Name2, TempSelectionList);
								}

								// The lists for all instances of the document are handed to the
								// handler together, once every instance has been processed.
								_SwSelectionsHandler.AddIModelDocSelectionsToTransferList(ComponentModelDoc.GetTitle(), NewTransferList, true);

							}
						}
                    }

                    // After the rebuild, the stored names are shown and the storage flag is
                    // cleared.
                    _SelectionsPMPPage.AddSelectionNamesToSelectionGUI(LoadTransferListFromStorage());
					_SelectionsLoadedFromStorage = false;
                }
            }

            // Fill in the default selection name
            _SelectionsPMPPage.FillInNewSelectionName(true);

            // The open flag is set only after the page has been filled.
            _PMPageIsOpen = true;

            // The analyze flag is reset to zero every time the page is shown.
            _SwSelectionsTransferUI.CallbackHandler.EnableFlagAnalyze = 0;

            // Returning the user to selection transfer ensures that the RENNETOR geometry will
            // not be updated accidentally.
            SettingsRW.TransferSelectionsToRENNETOR = false;
	
            // The handler records, under the active title, that the selections GUI is shown.
            _SwSelectionsHandler.SetSelectionsGUIShown(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), true);

        }

		
	}
}
