/*
 * Helpers that tie a selection handler to one SolidWorks document. They look up entity ids for a
 * named selection, and replace selections that resolve to a feature with one face selection per
 * face of that feature. They also copy a selection list into new SelectionEntity objects.
 */
using System.Collections.Generic;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;

namespace zalvitia.SelectionTransfer
{
	public class SelectionUtils
	{
		Rennetor.ComAddIn.ZalviTia.SelectionTransfer.SwSelectionTransferHandler m_SelectionsTransferHandler;
		IModelDoc2 m_SOLIDWORKSDoc;

		/// <summary>
		/// GetEntityIdList reads the stored document's title on each call.
		/// </summary>
		public SelectionUtils(Rennetor.ComAddIn.ZalviTia.SelectionTransfer.SwSelectionTransferHandler selectionsTransferHandler, IModelDoc2 SOLIDWORKSDoc)
		{
			m_SelectionsTransferHandler = selectionsTransferHandler;
			m_SOLIDWORKSDoc = SOLIDWORKSDoc;
		}

		public List<byte[]> GetEntityIdList(string selectionName, byte[] bodyId)
		{
			// The transfer list is tried first, and the plain list only when that returns null; an
			// empty list is returned as it is.
			List<byte[]> entityIdList = m_SelectionsTransferHandler.GetEntityIdTransferList(m_SOLIDWORKSDoc.GetTitle(), selectionName, bodyId);
			if (entityIdList == null)
			{
				entityIdList = m_SelectionsTransferHandler.GetEntityIdList(m_SOLIDWORKSDoc.GetTitle(), selectionName, bodyId);
			}
			return entityIdList;
		}

		public bool IsFeatureOutputABodySelection(IFeature feature)
		{
			return false;
		}

		/// <summary>
		/// Works in place: each selection whose ParentBodyId resolves to a feature is replaced by
		/// face selections that copy its names, origin and flags, each with the face's own persist
		/// reference. Returns true only if at least one face selection was added.
		/// </summary>
		public bool UpdateSelectionListThatContainsFeatureSelections(ref List<SelectionEntity> selectionEntityList, ModelDocExtension modelDocExtension)
		{
			bool featureSelectionProcessed = false;
			Dictionary<IFeature, List<IFace2>> featureFaceListDic = new Dictionary<IFeature, List<IFace2>>();
			List<SelectionEntity> oldSelections = new List<SelectionEntity>();
			List<SelectionEntity> newSelections = new List<SelectionEntity>();
			foreach (SelectionEntity e in selectionEntityList)
			{
				if (e.ParentBodyId != null)
				{
					int errors = 0;
					object entityObject = modelDocExtension.GetObjectByPersistReference3(e.ParentBodyId, out errors);
					if (entityObject is IFeature)
					{
						// A feature with no faces ends the call at once; because removals and
						// additions happen after the loop, the list comes back unchanged and false
						// is returned.
						if (((IFeature)entityObject).GetFaceCount() == 0)
						{
							return featureSelectionProcessed;
						}
						// Every selection on a feature is removed, but faces are made once per
						// feature through featureFaceListDic, so two selections on the same
						// feature yield one set of faces carrying the first one's fields.
						oldSelections.Add(e);
						if (!featureFaceListDic.ContainsKey(entityObject as IFeature))
						{
							List<IFace2> faceList = new List<IFace2>();
							foreach (var item in ((IFeature)entityObject).GetFaces())
							{
								IFace2 face = (IFace2)item;
								faceList.Add(face);
								SelectionEntity tempE = new SelectionEntity(modelDocExtension.GetPersistReference3(face));
								tempE.SelectionEntityObjectCurrentLevel = face;
								tempE.ParentSelectionName = e.ParentSelectionName;
								tempE.ParentBodyId = e.ParentBodyId;
								tempE.DocumentName = e.DocumentName;
								tempE.EntityName = e.EntityName;
								tempE.FeatureName = e.FeatureName;
								tempE.FeatureOutputType = e.FeatureOutputType;
								tempE.IsMigratedOrMerged = e.IsMigratedOrMerged;
								tempE.IsLoadedFromComponent = e.IsLoadedFromComponent;
								tempE.LoadedSelectionName = e.LoadedSelectionName;
								tempE.ModelName = e.ModelName;
								tempE.SelectionEntityOrigin = e.SelectionEntityOrigin;
								tempE.SelectionEntityType = SelectionEntity.FACE;
								newSelections.Add(tempE);
							}
							featureFaceListDic.Add(entityObject as IFeature, faceList);
						}
					}
				}
			}
			// Removal and addition wait until here because a List cannot be changed while it is
			// being enumerated.
			foreach (SelectionEntity e in oldSelections)
			{
				selectionEntityList.Remove(e);
			}
			foreach (SelectionEntity e in newSelections)
			{
				selectionEntityList.Add(e);
				featureSelectionProcessed = true;
			}
			return featureSelectionProcessed;
		}

		/// <summary>
		/// Builds each new SelectionEntity from the source's EntityId and the fields set below, so
		/// changes to the copied list leave the source list unchanged. Linked selections and
		/// SelectionEntityObjectCurrentLevel are passed on as the same references.
		/// </summary>
		public List<SelectionEntity> GetACopyOfTheSelectionList(List<SelectionEntity> sourceSelectionList)
		{
			List<SelectionEntity> copyOfList = new List<SelectionEntity>();
			foreach (SelectionEntity e in sourceSelectionList)
			{
				SelectionEntity newSE = new SelectionEntity(e.EntityId);
				foreach (SelectionEntity linkedSelection in e.GetLinkedSelections)
				{
					newSE.AddLinkedSelection(linkedSelection);
				}
				newSE.DocumentName = e.DocumentName;
				newSE.EntityName = e.EntityName;
				newSE.FeatureName = e.FeatureName;
				newSE.FeatureOutputType = e.FeatureOutputType;
				newSE.IsLoadedFromComponent = e.IsLoadedFromComponent;
				newSE.IsMigratedOrMerged = e.IsMigratedOrMerged;
				newSE.LoadedSelectionName = e.LoadedSelectionName;
				newSE.ModelName = e.ModelName;
				newSE.ParentBodyId = e.ParentBodyId;
				newSE.ParentSelectionName = e.ParentSelectionName;
				newSE.SelectionEntityObjectCurrentLevel = e.SelectionEntityObjectCurrentLevel;
				newSE.SelectionEntityOrigin = e.SelectionEntityOrigin;
				newSE.SelectionEntityType = e.SelectionEntityType;
				copyOfList.Add(newSE);
			}
			return copyOfList;
		}
	}
}
