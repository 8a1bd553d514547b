/*
 * Keeps a document's stored parameter list in step when a dimension is renamed. It takes the first
 * selected object and gets its owning component. It then reads the parameter list for the active
 * document's path. Each entry that holds the old name is removed and added back with the new name.
 */
using System.Collections.Generic;
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using zalvitia.UIinitializer;
using SolidWorks.Interop.sldworks;

namespace zalvitia
{
    class RenameItemHandler
    {
        /// <summary>
        /// Only rename events whose entity type equals this value touch the parameter list; any
        /// other type returns at once.
        /// </summary>
        const int DimensionEntityType = 3;

        ParameterAndSelectionsInitializer _ParameterAndSelectionsUI;
        IModelDoc2 _ActiveDoc;

        int OnRenameItem(int EntityType, string oldName, string NewName)
        {
            if (EntityType == DimensionEntityType)
            {
                ISelectionMgr pSelMgr = (ISelectionMgr)_ActiveDoc.SelectionManager;
                IFeature pFeat = (IFeature)pSelMgr.GetSelectedObject6(1, -1);
                IComponent2 comp = (IComponent2)((IEntity)pFeat).GetComponent();
                
                // Looping over this separate copy keeps the enumerated collection unchanged while
                // entries are removed and added through the parameter handler.
                List<string> initialList = new List<string>();
                
                initialList.AddRange(_ParameterAndSelectionsUI.SwParameterHandler.RetrieveParameterList(_ActiveDoc.GetPathName()));
                
                foreach (string r in initialList)
                {
                    // The old name is matched and replaced only as whole '@'-separated parts.
                    string delimitedEntry = "@" + r + "@";
                    // With a component, an entry is renamed only if it also contains the
                    // component's name cut before its last '-', for example Name2 "Bracket-1"
                    // gives "Bracket".
                    if (comp != null)
		            {
			            if(delimitedEntry.Contains("@" + oldName + "@") && r.Contains(comp.Name2.Substring(0, comp.Name2.LastIndexOf('-'))))
					    {
						    _ParameterAndSelectionsUI.SwParameterHandler.RemoveFromParameterList(_ActiveDoc.GetPathName(), r);
                            // Every such part of the entry is replaced, not just the dimension part.
                            _ParameterAndSelectionsUI.SwParameterHandler.AddToParameterList(_ActiveDoc.GetPathName(), delimitedEntry.Replace("@" + oldName + "@", "@" + NewName + "@").Trim('@'));
					    }
                    }
		            else if(delimitedEntry.Contains("@" + oldName + "@"))
				    {
						// Without a component, any entry with the old name is renamed. Example:
						// oldName D1, NewName Width, entry D1@Sketch1 becomes @D1@Sketch1@, then
						// @Width@Sketch1@, and Trim gives Width@Sketch1.
						_ParameterAndSelectionsUI.SwParameterHandler.RemoveFromParameterList(_ActiveDoc.GetPathName(), r);
						_ParameterAndSelectionsUI.SwParameterHandler.AddToParameterList(_ActiveDoc.GetPathName(), delimitedEntry.Replace("@" + oldName + "@", "@" + NewName + "@").Trim('@'));   
				    }   
                }
            }
            //have to return 0, otherwise nothing is changed
            return 0;
        }
    }
}
