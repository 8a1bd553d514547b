/*
 * Turns the selection handler's material selections into BodyMin-conditioned selections on a
 * CADProperty, for a part document or for one assembly component. Both methods call
 * GenerateMaterialSelections first and then walk MaterialSelections, whose keys are selection
 * names and whose values are lists of byte ids. Each id is compared byte by byte with ids taken
 * from the association map, for the entity dictionary keys and for the bodies of the part or
 * component. A match whose BodyMin label is not -1 adds a selection, plus a material property when
 * sendMaterialProps is 1. The CADProperty passed in is the one returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.ComAddIn.ZalviTia;
using zalvitia.Associativity;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using Rennetor.LiveLink.Core;
using zalvitia.SelectionTransfer;
using Settings55;

namespace zalvitia.SelectionTransfer
{
	class MaterialSelections
	{
		/// <summary>
		/// Part version: returns cadProperty unchanged unless the material-selection setting is on
		/// or sendMaterialProps is 1.
		/// </summary>
		public static CADProperty GetMaterialSelectionPart(IModelDoc2 _solidWorksDoc, PartDoc parDoc, SwSelectionTransferHandler _SwSelectionTransferHandler, AssocGlobalMap assocGlobalMap, WireFrameEntityDictionary<object> objectEdgeDictionary, CADProperty cadProperty, int sendMaterialProps)
		{
			bool _isBodyMinApplied = false;
			// A sendMaterialProps of 1 runs this even with the global setting off.
			if(SettingsRW.GenerateMaterialSelections || sendMaterialProps == 1)
			{
			_SwSelectionTransferHandler.GenerateMaterialSelections(null, _solidWorksDoc, objectEdgeDictionary, sendMaterialProps);
			ModelDocExtension modelDocExtension = _solidWorksDoc.Extension;
			// Read only after GenerateMaterialSelections has run for this document; a null map
			// adds nothing.
			Dictionary<string, List<byte[]>> _tempMaterialSelections = _SwSelectionTransferHandler.MaterialSelections;
			if (_tempMaterialSelections != null)
			{
			foreach(string eachSelection in _tempMaterialSelections.Keys)
				{
					// Takes the first run of characters after a pipe: the key "A|B.surface" yields
					// "B.surface".
					string pureSelectionName = System.Text.RegularExpressions.Regex.Match(eachSelection, @"(?<=\|)([^\|]+)").ToString();
					string selectionFormat = string.Empty;
					// The suffix is added back only when the extracted name lost it: "A|B.curve"
					// keeps "B.curve", while "A|B|C.curve" extracts "B" and becomes "B.curve".
					if (eachSelection.EndsWith(".curve") && !pureSelectionName.EndsWith(".curve"))
					{
						selectionFormat = pureSelectionName + ".curve";
					}
					else if (eachSelection.EndsWith(".surface") && !pureSelectionName.EndsWith(".surface"))
					{
						selectionFormat = pureSelectionName + ".surface";
					}
					else selectionFormat = pureSelectionName;
					foreach(byte[] eachMaterialSelection in _tempMaterialSelections[eachSelection])
					{
						object[] _tempReturnBodies;
						// The false argument asks for hidden bodies too, and the list is fetched
						// again for every id.
						_tempReturnBodies = (object[])parDoc.GetBodies2((int)swBodyType_e.swAllBodies, false);
						// First pass: ids from the entity dictionary keys, looked up in the
						// association map by id alone.
						if (objectEdgeDictionary.EntityDictionary.Keys.Count != 0)
						{
							foreach (byte[] item in objectEdgeDictionary.EntityDictionary.Keys)
							{
								AssocBodyMap wbb = assocGlobalMap.getBodyAssocMap(null, null, item, false);
								if (wbb.BodyMinLabelType != "Dummy")
								{
									byte[] temp_tagArray = wbb.GetPersistentId();
									if (SwUtils.ByteArrayCompare(eachMaterialSelection, temp_tagArray))
									{
										string Body_Mincond="";
										// Matches with label -1 add nothing; otherwise, for type T
										// and label 2, the condition reads "BodyMinT$2".
										if (wbb.BodyMinLabel != -1)
										{
											_isBodyMinApplied = true;
											Body_Mincond = String.Format("BodyMin{0}${1}", wbb.BodyMinLabelType, wbb.BodyMinLabel);
											cadProperty.AddSelection(eachSelection, selectionFormat, -1, Body_Mincond);
											if (sendMaterialProps == 1)
											{
												// With sendMaterialProps at 1, MaterialPropIds,
												// MaterialPropValues and MaterialPropUnits must all
												// hold eachSelection as a key, or the indexer throws
												// KeyNotFoundException.
												cadProperty.AddMaterialProp(selectionFormat, _SwSelectionTransferHandler.MaterialPropIds[eachSelection], _SwSelectionTransferHandler.MaterialPropValues[eachSelection], _SwSelectionTransferHandler.MaterialPropUnits[eachSelection], new List<string> { eachSelection });
											}
										}
									}
								}
							}
						}
						// Second pass: the part's bodies, looked up by body object and document
						// extension with an empty id.
						if (_tempReturnBodies != null)
						{
							foreach (IBody2 eachVisiblebody in _tempReturnBodies)
							{
								AssocBodyMap wbb = assocGlobalMap.getBodyAssocMap(eachVisiblebody, modelDocExtension, (new byte[] { }), false);
								if (wbb.BodyMinLabelType != "Dummy")
								{
									byte[] temp_bodyArray = wbb.GetPersistentId();
									if (SwUtils.ByteArrayCompare(eachMaterialSelection, temp_bodyArray))
									{
										string Body_Mincond="";
										if (wbb.BodyMinLabel != -1)
										{
											_isBodyMinApplied = true;
											Body_Mincond = String.Format("BodyMin{0}${1}", wbb.BodyMinLabelType, wbb.BodyMinLabel);
											cadProperty.AddSelection(eachSelection, selectionFormat, -1, Body_Mincond);
											if (sendMaterialProps == 1)
											{
												cadProperty.AddMaterialProp(selectionFormat, _SwSelectionTransferHandler.MaterialPropIds[eachSelection], _SwSelectionTransferHandler.MaterialPropValues[eachSelection], _SwSelectionTransferHandler.MaterialPropUnits[eachSelection], new List<string> { eachSelection });
											}
										}
									}
								}
							}
						}
					}
					if (_isBodyMinApplied)
					{
						_isBodyMinApplied = false;
					}
				}
			}
			}
			return cadProperty;
		}

		/// <summary>
		/// Assembly version for one component; tempReturnBodies only decides the early exit, and
		/// the bodies compared later come from component.GetBodies2.
		/// </summary>
		public static CADProperty GetMaterialSelectionAssembly(IModelDoc2 _solidWorksDoc, IComponent2 component, SwSelectionTransferHandler _SwSelectionTransferHandler, AssocGlobalMap assocGlobalMap, object[] tempReturnBodies, WireFrameEntityDictionary<object> objectEdgeDictionary, CADProperty cadProperty, int sendMaterialProps)
		{
			// Exits early only when both the passed bodies and the entity dictionary are empty;
			// either one being non-empty lets the work go on.
			if (tempReturnBodies == null || tempReturnBodies.Count() == 0)
			{
				if (objectEdgeDictionary.EntityDictionary.Count == 0)
				{
					return cadProperty;
				}
			}
			bool _isBodyMinApplied = false;
			bool _isAssyFeaturesApplied= false;
			// Label last added in the component-body pass; it starts at 0 and is reset for every
			// selection key.
			int _BodyMinLabel = 0;
			if (SettingsRW.GenerateMaterialSelections || sendMaterialProps == 1)
			{
				_SwSelectionTransferHandler.GenerateMaterialSelections(component, _solidWorksDoc, objectEdgeDictionary, sendMaterialProps);
				ModelDocExtension modelDocExtension = _solidWorksDoc.Extension;
				Dictionary<string, List<byte[]>> _tempMaterialSelections = _SwSelectionTransferHandler.MaterialSelections;
				if (_tempMaterialSelections!=null)
				{
					foreach (string eachSelection in _tempMaterialSelections.Keys)
					{
						// Same extraction as the part method, but a key with no pipe falls back to
						// the whole key instead of an empty name.
						string pureSelectionName = System.Text.RegularExpressions.Regex.Match(eachSelection, @"(?<=\|)([^\|]+)").ToString();
						if (pureSelectionName == string.Empty)
						{
							pureSelectionName = eachSelection;
						}
						string selectionFormat = string.Empty;
						if (eachSelection.EndsWith(".curve") && !pureSelectionName.EndsWith(".curve"))
						{
							selectionFormat = pureSelectionName + ".curve";
						}
						else if (eachSelection.EndsWith(".surface") && !pureSelectionName.EndsWith(".surface"))
						{
							selectionFormat = pureSelectionName + ".surface";
						}
						else selectionFormat = pureSelectionName;
						foreach (byte[] eachMaterialSelection in _tempMaterialSelections[eachSelection])
						{
							// For each id, the helper reports whether assembly features apply and,
							// through the out value, whether BodyMin applies; these two flags pick
							// one of the branches below, and with features but no BodyMin nothing
							// is added.
							_isAssyFeaturesApplied = SwUtils.AssyFeaturesApplied(assocGlobalMap, eachMaterialSelection, component, modelDocExtension, out _isBodyMinApplied);
							if (!_isAssyFeaturesApplied)
							{
								// Without assembly features, the id is matched only if BodyMin
								// applies or the entity dictionary is non-empty.
								if (_isBodyMinApplied || objectEdgeDictionary.EntityDictionary.Count != 0)
								{
									object[] _tempReturnBodies;
									_tempReturnBodies = (object[])component.GetBodies2((int)swBodyType_e.swAllBodies);
									if (objectEdgeDictionary.EntityDictionary.Keys.Count != 0)
									{
										foreach (byte[] item in objectEdgeDictionary.EntityDictionary.Keys)
										{
											AssocBodyMap wbb = assocGlobalMap.getBodyAssocMap(null, null, item, false);
											if (wbb.BodyMinLabelType != "Dummy")
											{
												byte[] temp_tagArray = wbb.GetPersistentId();
												if (SwUtils.ByteArrayCompare(eachMaterialSelection, temp_tagArray))
												{
													string Body_Mincond="";
													if (wbb.BodyMinLabel != -1)
													{
														Body_Mincond = String.Format("BodyMin{0}${1}", wbb.BodyMinLabelType, wbb.BodyMinLabel);
														cadProperty.AddSelection(eachSelection, selectionFormat, -1, Body_Mincond);
														if (sendMaterialProps == 1)
														{
															cadProperty.AddMaterialProp(selectionFormat, _SwSelectionTransferHandler.MaterialPropIds[eachSelection], _SwSelectionTransferHandler.MaterialPropValues[eachSelection], _SwSelectionTransferHandler.MaterialPropUnits[eachSelection], new List<string> { eachSelection });
														}
														_isBodyMinApplied = true;
													}
												}
											}
										}
									}
									if (_tempReturnBodies != null)
									{
										foreach (IBody2 eachVisiblebody in _tempReturnBodies)
										{
											AssocBodyMap wbb = assocGlobalMap.getBodyAssocMap(eachVisiblebody, modelDocExtension, (new byte[] { }), false);
											if (wbb.BodyMinLabelType != "Dummy")
											{
												byte[] temp_bodyArray = wbb.GetPersistentId();
												if (SwUtils.ByteArrayCompare(eachMaterialSelection, temp_bodyArray))
												{
													// Consecutive matched bodies sharing a label add one
													// entry: with labels 3, 3, 5 only the first 3 and
													// the 5 are added.
													if (wbb.BodyMinLabel != _BodyMinLabel)
													{
														string Body_Mincond="";
														if (wbb.BodyMinLabel != -1)
														{
															Body_Mincond = String.Format("BodyMin{0}${1}", wbb.BodyMinLabelType, wbb.BodyMinLabel);
															cadProperty.AddSelection(eachSelection, selectionFormat, -1, Body_Mincond);
															if (sendMaterialProps == 1)
															{
																cadProperty.AddMaterialProp(selectionFormat, _SwSelectionTransferHandler.MaterialPropIds[eachSelection], _SwSelectionTransferHandler.MaterialPropValues[eachSelection], _SwSelectionTransferHandler.MaterialPropUnits[eachSelection], new List<string> { eachSelection });
															}
															_BodyMinLabel = wbb.BodyMinLabel;
															_isBodyMinApplied = true;
														}
													}
												}
											}
										}
									}
								}
							}
							else if (_isAssyFeaturesApplied && _isBodyMinApplied)
							{
								// With assembly features and BodyMin, the conditions come from
								// GetBodyMinValue for the whole component rather than per body:
								// each merged-result string s adds one selection under "BodyMin" +
								// s.
								Dictionary<int, List<int>> _CompDict;
								Dictionary<int, List<int>> _MergedResultDict;
								Dictionary<int, List<int>> _CutBodyDict;
								Dictionary<int, string> _MergedResultStringDict;
								Dictionary<int, string> _CutBodyStringDict;
								SwUtils.GetBodyMinValue(component, modelDocExtension, out _CompDict, out _MergedResultDict, out _CutBodyDict, out _MergedResultStringDict, out _CutBodyStringDict);
								string Body_Mincond = "";
								foreach (string res in _MergedResultStringDict.Values)
								{
									Body_Mincond = "BodyMin" + res;
									cadProperty.AddSelection(eachSelection, selectionFormat, -1, Body_Mincond);
									if (sendMaterialProps == 1)
									{
										cadProperty.AddMaterialProp(selectionFormat, _SwSelectionTransferHandler.MaterialPropIds[eachSelection], _SwSelectionTransferHandler.MaterialPropValues[eachSelection], _SwSelectionTransferHandler.MaterialPropUnits[eachSelection], new List<string> { eachSelection });
									}
								}
							}
						}
						// Resets the per-key state so the next selection key starts with label 0.
						if(_isBodyMinApplied)
						{
							_isBodyMinApplied = false;
							_BodyMinLabel = 0;
						}
						else
							_BodyMinLabel = 0;
					}
				}
			}
			return cadProperty;
		}
	}
}
