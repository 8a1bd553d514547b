/*
 * Handles a change in the geometric-entities selection box of a SolidWorks property manager page
 * and keeps the stored named selection in step with it. It counts the entities stored for the
 * current selection name, using body IDs and entity IDs from _SwSelectionsHandler keyed by
 * document title and name, and compares that count with what the page shows. When the page shows
 * fewer, stored entities are removed. When it shows more, the last selected object is recorded
 * under the name, with a body key derived from its entity type. The fields persistentId and
 * persistentBodyId are overwritten along the way and keep their last values after the call. When
 * no body list is stored or the name is empty, the page just adds a new selection with that name.
 */
using Rennetor.ComAddIn.ZalviTia.Properties;
using zalvitia;
using zalvitia.SelectionTransfer;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
	public partial class SelectionsPropertyManagerPageHandler : IPropertyManagerPage2Handler9
	{
		public void OnSelectionboxListChanged(int Id, int Count)
		{
			// Nothing happens while the page's _UpdateEntityListFlag is set, or while the focused
			// list box is the new-selection-name text box, so list changes made in those states
			// are not treated as user edits.
			if (!_SelectionsPMPPage._UpdateEntityListFlag && (_ListBoxId != _SelectionsPMPPage.GetNewSelectionNameTextBoxID()))
			{
				// Only the geometric entities list is handled; change events from other selection
				// boxes on the page are ignored.
				if (Id == _SelectionsPMPPage.GetGeometricEntitiesListID())
				{
					// Running total of entities stored for this selection, built from the stored
					// IDs below and compared with the page's own count further down.
					int numSelectedEntities = 0;
					string selectionName = _SelectionsPMPPage.GetSelectionName();

					IModelDoc2 modelDoc = (IModelDoc2)SwApp.ActiveDoc;
					string modelDocTitle = modelDoc.GetTitle();
					IModelDocExtension modelDocExtension = modelDoc.Extension;

					// Stored body IDs for this document title and selection name; a null list
					// means nothing is stored yet, which sends control to AddNewSelection at the
					// end.
					List<byte[]> bodyIdList = _SwSelectionsHandler.GetBodyIdList(modelDocTitle, selectionName);
					int configError = 0;
					IComponent2 swSubComponent = null;
					Feature swFeat = null;

					// Built once here and only used in the body-feature case, to decide whether a
					// feature's output counts as a body selection.
					SelectionUtils swUtilsSelection = new SelectionUtils(_SwSelectionsHandler, (IModelDoc2)SwApp.ActiveDoc);

					// Both a stored body list and a non-empty name are required; otherwise the
					// selection is treated as new.
					if ((bodyIdList != null) && (selectionName != ""))
					{
						foreach (byte[] bodyId in bodyIdList)
						{
							// Each stored ID is resolved back to a live object so that components
							// and features can be told apart from plain bodies.
							object entity = modelDocExtension.GetObjectByPersistReference3(bodyId, out configError);
							swSubComponent = entity as IComponent2;
							// Check that the entity found is not a component and not a body folder to avoid getting
							// the old entities from previous configurations for these types.
							if ((bodyId.Length != 0) && (swSubComponent == null))
							{	// account for transparancy receiving extra entity
								// Body IDs that resolve to a feature are left out of the entity
								// count here and handled by the block after the loop.
								swFeat = entity as Feature;
								if (swFeat == null)
								{
									List<byte[]> entityIds = _SwSelectionsHandler.GetEntityIdList(modelDocTitle, selectionName, bodyId);
									if (bodyId.Length < 1)
									{
										numSelectedEntities--;
									}
									// Plain bodies add the number of entity IDs stored under them,
									// so two bodies holding 3 and 2 faces add 5.
									numSelectedEntities += entityIds.Count;
								}
							}
						}
						// swSubComponent reflects the last stored ID, and swFeat the last
						// non-empty, non-component one. If either is set, every non-empty body ID
						// counts as one entity: with 3 IDs of which one is empty, 3 - 1 = 2 is
						// added.
						if (swSubComponent != null || swFeat != null)
						{
							foreach (byte[] persistRef in bodyIdList)
							{
								if (persistRef.Length < 1)
								{
									numSelectedEntities--;
								}
							}

							numSelectedEntities += bodyIdList.Count;
						}

						// _NumberOfEntities is refreshed from the page before each comparison and
						// keeps the value the page reports.
						_NumberOfEntities = _SelectionsPMPPage.NumberOfEntities();
						// The page lists fewer entities than are stored, so an entity was removed
						// in the box; the stored selection is marked for saving and trimmed.
						if (_NumberOfEntities < numSelectedEntities)
						{
							_SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
							// Deleted geometry, 
							if (persistentBodyId != null)
							{
								// When the last entity is gone, the selection filters are reset so
								// that the box accepts every geometric type again.
								_SelectionsPMPPage.RemoveSelectionEntities();

								if (_SelectionsPMPPage.NumberOfEntities() == 0)
								{
									_SelectionsPMPPage.InitializeGeometricEntitiesSelectionFilters();
								}
							}
							else
							{
								_SelectionsPMPPage.RemoveSelectionEntities();

								if (_SelectionsPMPPage.NumberOfEntities() == 0)
								{
									_SelectionsPMPPage.InitializeGeometricEntitiesSelectionFilters();
								}
							}
						}
						else if (_NumberOfEntities > numSelectedEntities)
						{
							// Recorded Number of selections is less than what is reported as there for the needed file
							_SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);

							// Linked or migrated entities are not extended in place; a new
							// suffixed selection is created and the current picks are copied into
							// it.
							bool hasLinkedOrMigratedSelections = GetIfSelectionHasLinkedOrMigratedSelectionEntities(selectionName, modelDocTitle);
							SelectionMgr swSelMgr = (SelectionMgr)(modelDoc.SelectionManager);

							if (hasLinkedOrMigratedSelections)
							{
								List<string> selectedNames = _SelectionsPMPPage.GetSelectionNames();
								// Finds the first unused suffix from 1 upward: for "Sel" with
								// "Sel.1" already present, the result is "Sel.2". If all 32767 are
								// taken, the name stays unchanged.
								for (int i = 1; i <= 32767; i++)
								{ //Check for a name that doesn't already exist with exisiting selections
									if (!selectedNames.Contains(string.Format("{0}.{1}", selectionName, i)))
									{
										selectionName = selectionName + "." + i;
										selectedNames.Add(selectionName);
										break;
									}
								}
								// The new name is shown in the page and focused so that the
								// following entries are listed under it.
								_SelectionsPMPPage.AddSelectionNamesToSelectionGUI(new List<string> { selectionName });
								_SelectionsPMPPage.SetSelectionFocus(selectionName);

								// Add any new selections to the list
								for (int modSelObjCount = 1; modSelObjCount < swSelMgr.GetSelectedObjectCount2(-1); modSelObjCount++)
								{
									// SelectionManager indices are 1-based and the loop stops
									// before the count, so every selected object except the last
									// is copied. Only entities are kept, each keyed by its body's
									// reference and its own reference.
									object indSelectedObj = swSelMgr.GetSelectedObject6(modSelObjCount, -1);

									if (indSelectedObj is IEntity)
									{
										byte[] entityPersistentId = modelDocExtension.GetPersistReference3(indSelectedObj);
										byte[] entityBodyId = modelDocExtension.GetPersistReference3((EntityUtils.GetBodyFromIEntity(indSelectedObj as IEntity)));
										_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, entityBodyId, entityPersistentId);
									}
								}
							}

							//Adding selection to list and pushing to properties
							object modSelObj = swSelMgr.GetSelectedObject6(swSelMgr.GetSelectedObjectCount2(-1), -1);
							// The last selected object is the newly added pick. Its reference is
							// kept in the persistentId field and serves as the entity ID, or as
							// the body key, in the cases below.
							persistentId = modelDocExtension.GetPersistReference3(modSelObj);

							IEntity iEntity = modSelObj as IEntity;
							if (iEntity == null)
							{
								// For a component, each body is stored with the component's
								// reference in the body-key slot and the body's reference in the
								// entity slot, which is the reverse order to the face case.
								IComponent2 iComponent2 = modSelObj as IComponent2;
								if (iComponent2 != null)
								{
									object obj = new object();
									object[] componentBodies = (object[])iComponent2.GetBodies3((int)swBodyType_e.swAllBodies, out obj);
									// A null body array sends control to the child components, and
									// their bodies are recorded under the same component
									// reference.
									if (componentBodies != null)
									{
										foreach (IBody2 body in componentBodies)
										{
											persistentBodyId = modelDocExtension.GetPersistReference3(body);
											_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistentBodyId);
										}
									}
									else
									{
										_ListOfComponents = SwUtils.GetChildComponents(iComponent2);
										foreach (IComponent2 childComponent in _ListOfComponents)
										{
											// A child with no bodies contributes nothing, because
											// null is replaced by an empty array.
											foreach (IBody2 body in (object[])childComponent.GetBodies2((int)swBodyType_e.swAllBodies) ?? new object[0])
											{
												persistentBodyId = modelDocExtension.GetPersistReference3(body);
												_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistentBodyId);
											}
										}
									}
								}
								else
								{
									// Any other non-entity object is stored with its own reference
									// used as both the body key and the entity ID.
									persistentBodyId = persistentId;
									_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentBodyId, persistentId);
								}

							}
							else
							{
								// The entity type decides how the body key is derived; types not
								// listed in the switch record nothing.
								swSelectType_e selEntityType = (swSelectType_e)iEntity.GetType();


								switch (selEntityType)
								{
									// External sketch segments and points are not recorded.
									case swSelectType_e.swSelEXTSKETCHSEGS:
									case swSelectType_e.swSelEXTSKETCHPOINTS:
										break;
									case swSelectType_e.swSelFACES:
										// For a face, the body key is the reference of the body
										// that owns the face.
										object body0 = ((Face2)modSelObj).GetBody();
										persistentBodyId = modelDocExtension.GetPersistReference3(body0);
										_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentBodyId, persistentId);
										break;
									case swSelectType_e.swSelEDGES:
										Edge modEdge = (Edge)modSelObj;
										Body2 edgeBody = modEdge.GetBody();
										persistentBodyId = modelDocExtension.GetPersistReference3(edgeBody);
										byte[] tempEPersistentId = persistentId;
										byte[] tempEPersistentBodyId = persistentBodyId;
										// For an edge of a wire body, the feature tree is searched
										// from the first feature for a curve feature whose
										// segments include the edge. On the first match, that
										// feature's reference replaces the body reference as the
										// key; if none matches, the body reference is used.
										if (((IBody2)edgeBody).GetType() == (int)swBodyType_e.swWireBody)
										{
											Feature swFeat0 = (Feature)(modelDoc.FirstFeature());
											bool foundCurve = false;
											while (swFeat0 != null)
											{
												string swFeatType = swFeat0.GetTypeName2();
												if (swFeatType == "3DSplineCurve" || swFeatType == "Helix" || swFeatType == "CompositeCurve" || swFeatType == "RefCurve")
												{
													IReferenceCurve refCurve = swFeat0.GetSpecificFeature2();

													foreach (Edge innerEdge in refCurve.GetSegments())
													{
														if (modEdge == innerEdge)
														{
															persistentBodyId = modelDocExtension.GetPersistReference3(swFeat0);
															foundCurve = true;
															break;
														}
													}
												}

												if (foundCurve)
												{
													break;
												}
												// Reached only when this feature did not match, so
												// the walk ends either at the first matching curve
												// feature or at the end of the tree.
												swFeat0 = (Feature)(swFeat0.GetNextFeature());
											}
											_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentBodyId, tempEPersistentId);
										}
										else
										{
											// Edges of solid or surface bodies are keyed by the
											// body's reference.
											_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, tempEPersistentBodyId, tempEPersistentId);
										}
										break;
									case swSelectType_e.swSelVERTICES:
										IVertex modVert = modSelObj as IVertex;
										// The vertex's body is taken through its first edge, since
										// a vertex has no direct body link here.
										Edge anEdge = (Edge)((modVert.GetEdges() as object[])[0]);
										Body2 bodyV = anEdge.GetBody();
										persistentBodyId = modelDocExtension.GetPersistReference3(bodyV);
										byte[] tempVPersistentId, tempVPersistentBodyId;
										if (persistentBodyId == null)
										{
											// If the body gives no ID, the body ID is taken from
											// the component of the last selected object; with
											// several bodies the last one's ID is kept.
											IComponent2 aComp = swSelMgr.GetSelectedObjectsComponent3(swSelMgr.GetSelectedObjectCount2(-1), -1);
											if (aComp != null)
											{
												object[] aBody = (object[])aComp.GetBodies2((int)swBodyType_e.swAllBodies);
												foreach (Body2 eachBody in aBody)
												{
													persistentBodyId = modelDocExtension.GetPersistReference3(eachBody);
												}
											}
										}
										tempVPersistentId = persistentId;
										tempVPersistentBodyId = persistentBodyId;
										// Same curve-feature search as for edges, but a vertex
										// matches when it is the start or end vertex of a segment.
										if (((IBody2)bodyV).GetType() == (int)swBodyType_e.swWireBody)
										{
											Feature swFeat0 = (Feature)(modelDoc.FirstFeature());
											bool foundCurve = false;
											while (swFeat0 != null)
											{
												string swFeatType = swFeat0.GetTypeName2();
												if (swFeatType == "3DSplineCurve" || swFeatType == "Helix" || swFeatType == "CompositeCurve" || swFeatType == "RefCurve")
												{
													IReferenceCurve refCurve = swFeat0.GetSpecificFeature2();

													foreach (Edge edge in refCurve.GetSegments())
													{
														if (modVert == edge.GetStartVertex() || modVert == edge.GetEndVertex())
														{
															persistentBodyId = modelDocExtension.GetPersistReference3(swFeat0);
															foundCurve = true;
															break;
														}
													}
												}

												if (foundCurve)
												{
													break;
												}
												swFeat0 = (Feature)(swFeat0.GetNextFeature());
											}

											_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentBodyId, tempVPersistentId);
										}
										else
										{
											// Vertices on non-wire bodies use the body ID found
											// above, which may come from the component fallback.
											_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, tempVPersistentBodyId, tempVPersistentId);
										}

										break;
									case swSelectType_e.swSelREFCURVES:
									case swSelectType_e.swSelHELIX:
										Feature refCurveFeat = modSelObj as Feature;
										// Reference curves and helices use the feature's own
										// reference as the body key.
										persistentBodyId = modelDocExtension.GetPersistReference3(refCurveFeat);
										Feature swChild = refCurveFeat.IGetChildren();
										// When the feature's first child is a CompositeCurve,
										// nothing is recorded for this pick.
										if ((swChild == null) || (swChild.GetTypeName2() != "CompositeCurve"))
										{
											IReferenceCurve refCurve = refCurveFeat.GetSpecificFeature2();
											object[] edges = (object[])refCurve.GetSegments();
											List<Edge> converList = new List<Edge>();
											foreach (Edge anedge in edges)
											{
												converList.Add(anedge);
												// A segment's reference is looked up in the active
												// document first; if that yields null, it is looked
												// up in the model of the component that owns the
												// curve feature.
												persistentId = modelDocExtension.GetPersistReference3(anedge);
												if (persistentId == null)
												{
													IComponent2 swComp = (refCurveFeat as IEntity).IGetComponent2();
													IModelDoc2 swCompModel = swComp.GetModelDoc2();
													persistentId = swCompModel.Extension.GetPersistReference3(anedge);
												}

												_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentBodyId, persistentBodyId);
											}
										}
										break;
									case swSelectType_e.swSelBODYFOLDER:
										// For a body folder, each body with a reference is stored
										// with the folder's reference as the body key and the
										// body's reference as the entity ID.
										BodyFolder swBodyFolder = ((Feature)(modSelObj)).GetSpecificFeature2() as BodyFolder;
										object[] bodies = swBodyFolder.GetBodies();
										bool noVisible = false;
										foreach (IBody2 body in bodies)
										{
											persistentBodyId = modelDocExtension.GetPersistReference3(body);
											if (persistentBodyId != null)
											{
												_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistentBodyId);
											}
											else
											{//Set the global value to true to trigger a an alternate lookup for hidden and assigned as nonvisible bodies
												// A body with a null reference sets noVisible, which
												// triggers a second lookup through the owning
												// component.
												noVisible = true;
											}
										}
										if (noVisible == true)
										{
											// The second pass goes over every folder body,
											// including ones already recorded, and stores each
											// component body whose name matches one of them.
											IComponent2 aComp = (IComponent2)((IEntity)(modSelObj)).GetComponent();
											object[] aBody = (object[])aComp.GetBodies3((int)swBodyType_e.swAllBodies, out object obj);
											foreach (IBody2 body in bodies)
											{
												foreach (Body2 aBodyInner in aBody)
												{
													if (body.Name == aBodyInner.Name)
													{
														persistentBodyId = modelDocExtension.GetPersistReference3(aBodyInner);
														_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistentBodyId);
													}
												}
											}
										}
										break;
									case swSelectType_e.swSelSOLIDBODIES:
										Body2 solidModBody = (Body2)modSelObj;
										// Solid bodies are keyed by their own reference, which is
										// also the entity ID held in persistentId.
										persistentBodyId = modelDocExtension.GetPersistReference3(solidModBody);
										_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentBodyId, persistentId);
										break;
									case swSelectType_e.swSelSURFACEBODIES:
										Body2 surfaceBody = (Body2)modSelObj;
										persistentBodyId = modelDocExtension.GetPersistReference3(surfaceBody);
										_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentBodyId, persistentId);
										break;
									case swSelectType_e.swSelBODYFEATURES:
									case swSelectType_e.swSelREFSURFACES:
										Body2 aBody2;
										// Body features and reference surfaces are expanded either
										// into the bodies their faces lie on or into the faces
										// themselves, chosen by the flags below.
										Feature swBodyFeat = modSelObj as Feature;
										bool hasBodiesInList = false;
										if (swBodyFeat != null)
										{
											// hasBodiesInList becomes true when any stored entity
											// ID under any non-empty body ID resolves to a whole
											// Body2.
											foreach (var persist in bodyIdList)
											{
												if (persist.Length != 0)
												{
													List<byte[]> entityIds = _SwSelectionsHandler.GetEntityIdList(modelDocTitle, selectionName, persist);
													if ((entityIds.Count != 0) && (entityIds != null))
													{
														foreach (var persistId in entityIds)
														{
															object bodyObjCurve1 = modelDocExtension.GetObjectByPersistReference3(persistId, out int errors);
															if (bodyObjCurve1 is Body2)
															{
																hasBodiesInList = true;
															}
														}
													}
												}
											}

											bool swCutBody = false;
											byte[] swBodyIdLast;

											object[] swFaceObjs = (object[])swBodyFeat.GetFaces();

											// If no faces are found, deselect the feature
											if (swFaceObjs == null)
											{
												// A feature with no faces is removed from the
												// SolidWorks selection, and nothing is stored for
												// it.
												swSelMgr.DeSelect(swSelMgr.GetSelectedObjectCount2(-1));
												break;
											}

											swBodyIdLast = null;
											// For a "Cut" feature, swCutBody stays false and its
											// faces are expanded individually.
											if (swBodyFeat.GetTypeName() != "Cut")
											{
												swCutBody = swUtilsSelection.IsFeatureOutputABodySelection(swBodyFeat);
											}

											swBodyIdLast = null;
											// Each branch below ends with break, so the DeSelect
											// at the end runs only when none of the conditions
											// match.
											if ((swCutBody == true) && (hasBodiesInList == true) && (bodyIdList.Count != 0))
											{
												foreach (Face2 swFaceO in swFaceObjs)
												{
													aBody2 = (Body2)(swFaceO.GetBody());
													byte[] persistIdLast = modelDocExtension.GetPersistReference3(aBody2);

													if (SwUtils.ByteArrayCompare(persistIdLast, swBodyIdLast) == false && swBodyIdLast != null || swBodyIdLast == null)
													{
														_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistIdLast);
													}
													swBodyIdLast = persistIdLast;
												}

												break;
											}

											if ((swCutBody == false) && (hasBodiesInList == false) && (bodyIdList.Count != 0))
											{
												foreach (Face2 swFaceO in swFaceObjs)
												{
													Feature swFaceFeat = swFaceO.GetFeature() as Feature;

													// A face is kept when its feature's GetTypeName2
													// equals its GetTypeName, or when its feature has
													// the same type name as the selected feature.
													if (swFaceFeat.GetTypeName2() == swFaceFeat.GetTypeName() || swBodyFeat.GetTypeName() == swFaceFeat.GetTypeName())
													{
														byte[] persistIdLast = modelDocExtension.GetPersistReference3(swFaceO);
														_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistIdLast);
													}
												}
												break;
											}

											// With no stored bodies yet, the same two expansions
											// are chosen by swCutBody alone.
											if (bodyIdList.Count == 0 && swCutBody == true)
											{
												foreach (Face2 swFaceO in swFaceObjs)
												{
													aBody2 = (Body2)(swFaceO.GetBody());
													byte[] persistIdLast = modelDocExtension.GetPersistReference3(aBody2);

													if (SwUtils.ByteArrayCompare(persistIdLast, swBodyIdLast) == false && swBodyIdLast != null || swBodyIdLast == null)
													{
														_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistIdLast);
													}
													swBodyIdLast = persistIdLast;
												}
												break;
											}

											if (bodyIdList.Count == 0 && swCutBody == false)
											{
												foreach (Face2 swFaceO in swFaceObjs)
												{
													Feature swFaceFeat = swFaceO.GetFeature() as Feature;

													if (swFaceFeat.GetTypeName2() == swFaceFeat.GetTypeName() || swBodyFeat.GetTypeName() == swFaceFeat.GetTypeName())
													{
														byte[] persistIdLast = modelDocExtension.GetPersistReference3(swFaceO);
														_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistIdLast);
													}
												}
												break;
											}

											// This block is reached only when the list is
											// non-empty and the two flags disagree, and it is used
											// only when the single stored body ID is empty.
											if (bodyIdList.Count == 1 && bodyIdList[0].Length == 0)
											{
												if (swCutBody)
												{
													foreach (Face2 swFaceO in swFaceObjs)
													{
														aBody2 = swFaceO.GetBody() as Body2;
														byte[] persistIdLast = modelDocExtension.GetPersistReference3(aBody2);

														if (SwUtils.ByteArrayCompare(persistIdLast, swBodyIdLast) == false && swBodyIdLast != null || swBodyIdLast == null)
														{
															_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistIdLast);
														}
														swBodyIdLast = persistIdLast;
													}
													break;
												}
												else
												{
													foreach (Face2 swFaceO in swFaceObjs)
													{
														Feature swFaceFeat = swFaceO.GetFeature() as Feature;

														if (swFaceFeat.GetTypeName2() == swFaceFeat.GetTypeName() || swBodyFeat.GetTypeName() == swFaceFeat.GetTypeName())
														{
															byte[] persistIdLast = modelDocExtension.GetPersistReference3(swFaceO);
															_SwSelectionsHandler.AddToSelectionList(modelDocTitle, selectionName, persistentId, persistIdLast);
														}
													}
													break;
												}
											}
											// No branch applied, so the pick is removed from the
											// SolidWorks selection instead of being stored.
											swSelMgr.DeSelect(swSelMgr.GetSelectedObjectCount2(-1));
										}
										break;
									case swSelectType_e.swSelCOMPPATTERN:
										// For a component pattern, the seed or parent components
										// are collected according to the pattern feature's type
										// name.
										Feature hFeat = modSelObj as Feature;
										string compPatFeatType = hFeat.GetTypeName2();
										object[] parentComps;
										switch (compPatFeatType)
										{
											case "LocalLPattern":
												LocalLinearPatternFeatureData locPat = hFeat.GetDefinition() as LocalLinearPatternFeatureData;
												parentComps = (object[])locPat.SeedComponentArray;
												break;
											case "LocalCirPattern":
												LocalCircularPatternFeatureData locCircPat = hFeat.GetDefinition() as LocalCircularPatternFeatureData;
												parentComps = (object[])locCircPat.SeedComponentArray;
												break;
											case "DerivedLPattern":
											case "DerivedCirPattern":
												DerivedPatternFeatureData derPat = hFeat.GetDefinition() as DerivedPatternFeatureData;
												parentComps = (object[])derPat.SeedComponentArray;
												break;
											case "LocalChainPattern":
												IChainPatternFeatureData cpPat = hFeat.GetDefinition() as IChainPatternFeatureData;
												List<IComponent2> parentCompsList = new List<IComponent2>();
												parentCompsList.Add(cpPat.Group1PatternComponent);
												parentCompsList.Add(cpPat.Group2PatternComponent);
												// Components among the feature's parents are
												// gathered into parentCompsList, but parentComps is
												// set to an empty array for this type.
												foreach (IFeature swFeat0 in (object[])hFeat.GetParents())
												{
													if ((swFeat0.GetSpecificFeature2()) is IComponent2)
													{
														parentCompsList.Add(swFeat0.GetSpecificFeature2());
													}
												}
												parentComps = new object[0];
												break;
											case "CurvePattern":
												LocalCurvePatternFeatureData curvePat = hFeat.GetDefinition() as LocalCurvePatternFeatureData;
												parentComps = (object[])curvePat.PatternComponentArray;
												break;
											case "MirrorCompFeat":
												IMirrorPatternFeatureData mirrorCompFeat = hFeat.GetDefinition() as IMirrorPatternFeatureData;
												if (mirrorCompFeat != null)
												{
													parentComps = (object[])mirrorCompFeat.IGetPatternFeatureArray();
												}
												List<IComponent2> parentCompsM = new List<IComponent2>();
												foreach (IFeature aCompFeat in (object[])hFeat.GetParents())
												{
													if ((aCompFeat.GetSpecificFeature2()) is IComponent2)
													{
														parentCompsM.Add(aCompFeat.GetSpecificFeature2());
													}
												}
												// parentComps ends as the components found among the
												// feature's parents, replacing any value taken from
												// the pattern data above.
												parentComps = parentCompsM.ToArray();
												break;
											case "LocalSketchPattern":
												ILocalSketchPatternFeatureData locSketchPat = hFeat.GetDefinition() as ILocalSketchPatternFeatureData;
												parentComps = (object[])locSketchPat.PatternComponentArray;
												break;
											default:
												// Unknown pattern types contribute no parent
												// components, but their sub-features are still
												// walked below.
												parentComps = new object[0];
												break;
										}

										// Each sub-feature that is a component instance has its
										// visible bodies recorded, keyed by the component's
										// reference. Sub-features that are not components are
										// skipped.
										IFeature swChildFeat = hFeat.GetFirstSubFeature() as Feature;
										while (swChildFeat != null)
										{
											var visBodies = new List<IBody2>(); // Create list of bodies and find visible bodies
											var swFeatName = swChildFeat.Name;
											object obj = new object();
											IComponent2 aComp = swChildFeat.GetSpecificFeature2() as IComponent2;
											if (aComp == null)
											{
												swChildFeat = swChildFeat.GetNextSubFeature() as Feature;
												continue;
											}
											// GetBodies3 returning null is treated as no bodies.
											object[] aBody = (object[])aComp.GetBodies3((int)swBodyType_e.swAllBodies, out obj) ?? new object[0];
											foreach (IBody2 body in aBody)
											{
												if (body.Visible)
													visBodies.Add(body);
											}
											foreach (IBody2 body in visBodies)
											{
												persistentBodyId = modelDocExtension.GetPersistReference3(body);
												byte[] tempOSolidPersistentId = modelDocExtension.GetPersistReference3(aComp);
												_SwSelectionsHandler.AddToSelectionList(modelDoc.GetTitle(), selectionName, tempOSolidPersistentId, persistentBodyId);
											}
											swChildFeat = swChildFeat.GetNextSubFeature() as Feature;
										}

										// The seed or parent components are recorded the same way.
										// An entry may be a feature that wraps a component or the
										// component itself.
										foreach (object aParent in parentComps)
										{
											var visBodies = new List<IBody2>(); // Create list of bodies and find visible bodies
											IComponent2 aComp = null;
											if (aParent is IFeature)
											{
												aComp = ((IFeature)aParent).GetSpecificFeature2() as IComponent2;
											}
											else
											{
												aComp = aParent as IComponent2;
											}

											if (null != aComp)
											{
												object obj = new object();
												foreach (IBody2 body in ((object[])aComp.GetBodies3((int)swBodyType_e.swAllBodies, out obj) ?? new object[0]))
												{
													if (body.Visible)
														visBodies.Add(body);
												}
												foreach (IBody2 body in visBodies)
												{
													persistentBodyId = modelDocExtension.GetPersistReference3(body);
													byte[] tempOSolidPersistentId = modelDocExtension.GetPersistReference3(aComp);
													_SwSelectionsHandler.AddToSelectionList(modelDoc.GetTitle(), selectionName, tempOSolidPersistentId, persistentBodyId);
												}
											}
										}
										break;
								}
							}
						}
					}
					else
					{
						// With no stored body list or an empty name, the page starts a new
						// selection under that name instead of updating a stored one.
						_SelectionsPMPPage.AddNewSelection(selectionName);
					}
				}
			}
		}
	}
}
