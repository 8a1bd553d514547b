using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using zalvitia;
using System.Linq;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPage : System.Windows.Forms.Form
    {

        /// <summary>
        /// Proposes and adds a selection name for the active document, then selects it in the
        /// Selections list box and refreshes the entity list. With openSelPMP true the name comes
        /// from what is picked in the graphics window; with it false a fresh "Selection N" entry is
        /// always added, using the smallest N not yet taken.
        /// </summary>
        public void FillInNewSelectionName(bool openSelPMP)
        {
            IModelDoc2 myModelDoc = SwApp.ActiveDoc;
            var mySelMgr = myModelDoc.SelectionManager;
            List<string> names = _SelectionHandler.GetSelectionsList(myModelDoc.GetTitle());

            // Determine automatically generated name
            int largestNum = 0;
            int num = 0;
            int nx = _SelectionsList_PM_Listbox.ItemCount;
            bool added = false;
            string newName = "";
            string selName = "";
            if (names != null)
            {
                foreach (string name in names)
                {
                    if (int.TryParse(Regex.Match(name, "(?<=" + autoGenSelectionName + " )(\\d+)").ToString(), out num))
                    {
                        if (num > largestNum)
                        {
                            largestNum = num;
                        }
                    }
                }
            }
            // The stored list is read first; the list box is scanned only when the stored list is
            // missing or empty, so stored names take priority over what the page currently shows.
            if (names == null || names.Count == 0)
            {
                // This is necessary for when the user closes out a part or assembly and then opens a new part or assembly
                // Now the locally saved List isn't accurate to for the new assembly/part
                // Here we search through the current PMP listbox to find the names used for automatically generated names
                for (int i = 0; i < nx; i++)
                {
                    if (int.TryParse(Regex.Match(_SelectionsList_PM_Listbox[(short)i], "(?<=" + autoGenSelectionName + " )(\\d+)").ToString(), out num))
                    {
                        if (num > largestNum)
                        {
                            largestNum = num;
                        }
                    }
                }
            }

            // Only this branch relies on what is picked in the graphics window. The later
            // smallest-free-number search runs only when openSelPMP is false, so the two numbering
            // schemes never both add an item in one call.
            if (openSelPMP)
            {
                // Deal with geometric entity selections first.  This is basically the "Select Object" case.
                var nextSelID = _SelectionEntityList_PM_Selectionbox.ItemCount;
                bool autoGenName = false;
                // A single picked item gets a descriptive name built from its type and owning
                // component. Several picked items instead share one "Selection N" entry, handled
                // further down.
                if (nextSelID == 1)
                {
                    selName = _SelectionEntityList_PM_Selectionbox.ItemText[0];
                    var selObj = mySelMgr.GetSelectedObject6(1, -1);
                    _SelectionEntityList_PM_Selectionbox.SetSelectedItem(
                        (short)(nextSelID - 1), true);

                    // The single item was selected just above, so this is normally non-null and
                    // the naming logic runs.
                    if (_SelectionEntityList_PM_Selectionbox.GetSelectedItems() != null)
                    {
                        // Deselect any items in the ListBox first, especially if the user decides to add the item
                        // in the Selections Listbox to the geometric entities selection
                        var highlightedListboxItem = (short[])_SelectionsList_PM_Listbox.GetSelectedItems();
                        if (highlightedListboxItem != null)
                        {
                            foreach (var listboxItem in highlightedListboxItem)
                            {
                                _SelectionsList_PM_Listbox.SetSelectedItem(listboxItem, false);
                            }
                        }
                        // Figure out what to name the selection
                        // Check what object was selected
                        if (selObj is IEntity)
                        {
                            IEntity selEntity = selObj as IEntity;
                            swSelectType_e type = (swSelectType_e)selEntity.GetType();
                            switch (type)
                            {
                                case swSelectType_e.swSelFACES:
                                    var autoGenNameF = zalvitia.SwUtils.AutoGeneratedEntityNumber(_SelectionsList_PM_Listbox, autoGenSelectionFace);
                                    autoGenNameF++; // Increment this number to obtain the new selection
                                    // Check to see if in an assembly
                                    if (selEntity.GetComponent() != null)
                                    {
                                        //Reverse the file name order so that the configuration comes before the file path
                                        var reverseName = selName.Split('@');
                                        // The component path is written with '/' separators and is
                                        // reversed here, so "Assem/Sub/Part" becomes
                                        // "Part@Sub@Assem". Only the part of the picked text after
                                        // the first '@' is used, so that text must contain at
                                        // least one '@' or indexing [1] throws.
                                        var parts = string.Join("@", reverseName[1].Split('/').Reverse());
                                        var reversedPartName = "@" + parts;
                                        newName = autoGenSelectionFace + autoGenNameF + reversedPartName + "@" + myModelDoc.GetTitle();
                                    }
                                    else
                                    {
                                        // In a part
                                        newName = autoGenSelectionFace + autoGenNameF + "@" + myModelDoc.GetTitle();
                                    }
                                    break;
                                case swSelectType_e.swSelEDGES:
                                    var autoGenNameE = zalvitia.SwUtils.AutoGeneratedEntityNumber(_SelectionsList_PM_Listbox, autoGenSelectionEdge);
                                    autoGenNameE++; // Increment this number to obtain the new selection
                                    if (selEntity.GetComponent() != null)
                                    {
                                        //Reverse the file name order so that the configuration comes before the file path
                                        var reverseName = selName.Split('@');
                                        var parts = string.Join("@", reverseName[1].Split('/').Reverse());
                                        var reversedPartName = "@" + parts;
                                        newName = autoGenSelectionEdge + autoGenNameE + reversedPartName + "@" + myModelDoc.GetTitle();
                                    }
                                    else
                                    {
                                        newName = autoGenSelectionEdge + autoGenNameE + "@" + myModelDoc.GetTitle();
                                    }
                                    break;
                                case swSelectType_e.swSelVERTICES:
                                    var autoGenNameV = zalvitia.SwUtils.AutoGeneratedEntityNumber(_SelectionsList_PM_Listbox, autoGenSelectionVertex);
                                    autoGenNameV++; // Increment this number to obtain the new selection
                                    if (selEntity.GetComponent() != null)
                                    {
                                        //Reverse the file name order so that the configuration comes before the file path
                                        var reverseName = selName.Split('@');
                                        var parts = string.Join("@", reverseName[1].Split('/').Reverse());
                                        var reversedPartName = "@" + parts;
                                        newName = autoGenSelectionVertex + autoGenNameV + reversedPartName + "@" + myModelDoc.GetTitle();
                                    }
                                    else
                                    {
                                        newName = autoGenSelectionVertex + autoGenNameV + "@" + myModelDoc.GetTitle();
                                    }
                                    break;
                                // This case and the three body cases below build the name from the
                                // picked text itself, with no number added. Two picks of the same
                                // body therefore give the same name, and the duplicate check
                                // further down stops the second one from being added.
                                case swSelectType_e.swSelBODYFOLDER:
                                    // Selecting swSelBODYFOLDER will always select > 1 item.  There will be another condition checking
                                    // for swSelBODYFOLDER.
                                    IComponent2 bodyFolder = selEntity.GetComponent();
                                    if (bodyFolder != null)
                                    {
                                        // We are in an assembly
                                        var parts = string.Join("@", bodyFolder.Name2.Split('/').Reverse());
                                        newName = selName + "@" + parts + "@" + myModelDoc.GetTitle();
                                    }
                                    else
                                    {
                                        // We are in a part, so assign name to be the name of the part
                                        newName = selName + "@" + myModelDoc.GetTitle();
                                    }

                                    break;
                                case swSelectType_e.swSelSOLIDBODIES:
                                    // Need to add "_body" to the naming of the selection
                                    IComponent2 solidBody = selEntity.GetComponent();
                                    if (solidBody != null)
                                    {
                                        // We are in an assembly
                                        newName = selName + "_body" + "@" + solidBody.Name2 + "@" + myModelDoc.GetTitle();
                                    }
                                    else
                                    {
                                        // We are in a part, so assign name to be the name of the part
                                        newName = selName + "@" + myModelDoc.GetTitle();
                                    }

                                    break;
                                case swSelectType_e.swSelSURFACEBODIES:
                                    // Need to add "_body" to the naming of the selection
                                    IComponent2 surfBody = selEntity.GetComponent();
                                    if (surfBody != null)
                                    {
                                        // We are in an assembly
                                        newName = selName + "_body" + "@" + surfBody.Name2 + "@" + myModelDoc.GetTitle();
                                    }
                                    else
                                    {
                                        // We are in a part, so assign name to be the name of the part
                                        newName = selName + "@" + myModelDoc.GetTitle();
                                    }

                                    break;
                                case swSelectType_e.swSelBODYFEATURES:
                                    IComponent2 feature = selEntity.GetComponent();
                                    if (feature != null)
                                    {
                                        // We are in an assembly
                                        var parts = string.Join("@", feature.Name2.Split('/').Reverse());
                                        newName = selName + "@" + parts + "@" + myModelDoc.GetTitle();
                                    }
                                    else
                                    {
                                        // We are in a part, so assign name to be the name of the part
                                        newName = selName + "@" + myModelDoc.GetTitle();
                                    }

                                    break;
                                default:
                                    break;
                            }
                        }
                        // FEMSelection or DimplePoint will have more than 1 part.
                        // The "@" will also be in the name of the selection, so need to remove this from the split array
                        else if (selObj is IBody2)
                        {
                            // DimplePoints will never be an IBody2
                            // FEMSelection is always an IBody2
                            var parts = selName.Split('@');
                            // Check to see if any naming convention has been used already
                            var sketchInfo = "";
                            var configOrPartName = "";
                            // Deal with the sketches
                            if (parts.Length > 1)
                            {
                                sketchInfo = "@" + parts[1];
                                configOrPartName = "";
                                // If the file is in an assembly
                                if (parts.Length > 2 && parts[2].LastIndexOf('/') > -1)
                                {
                                    configOrPartName = "@" + parts[2].Substring(0, parts[2].LastIndexOf('/'));
                                }
                                else if (parts.Length > 2)
                                {
                                    configOrPartName = "@" + parts[2];
                                }
                            }
                            var firstName = parts[0];
                            var additionalInfo = "";
                            // Check to see if this is an assembly
                            for (int i = parts.Length - 1; i >= 2; i--)
                            {
                                if (parts[i].LastIndexOf('/') > -1)
                                {
                                    additionalInfo += "@" + parts[i].Substring(parts[i].LastIndexOf('/') + 1);
                                }
                            }
                            // Only the file extension of the document title is appended, such as
                            // ".SLDASM", and not the whole title as in the entity cases.
                            var fileType = myModelDoc.GetTitle().LastIndexOf('.');
                            if (fileType != -1)
                            {
                                newName = firstName + additionalInfo + sketchInfo + configOrPartName + myModelDoc.GetTitle().Substring(fileType);
                            }
                            else
                            {
                                newName = firstName + additionalInfo + sketchInfo + configOrPartName;
                            }

                        }
                        // This is a separate if and not an else-if, but because an IEntity is
                        // excluded it only applies to whole components picked in the graphics
                        // window.
                        if (!(selObj is IEntity) && selObj is IComponent2)
                        {
                            var parts = selName.Split('@');
                            var firstName = "@" + parts[0];
                            var additionalInfo = "";
                            // This walks segments from the last to index 1 and keeps the last
                            // piece of each '/' path. The result puts the outer path pieces first,
                            // and the first segment goes after them, prefixed with '@'.
                            for (int i = parts.Length - 1; i >= 1; i--)
                            {
                                if (parts[i].LastIndexOf('/') > -1)
                                {
                                    if (additionalInfo == "")
                                    {
                                        additionalInfo = parts[i].Substring(parts[i].LastIndexOf('/') + 1);
                                    }
                                    else
                                    {
                                        additionalInfo += "@" + parts[i].Substring(parts[i].LastIndexOf('/') + 1);
                                    }
                                }
                            }
                            if (additionalInfo != "")
                            {
                                newName = additionalInfo + firstName + "@" + myModelDoc.GetTitle();
                            }
                            else
                            {
                                // If no segment holds a '/', the picked text is used unchanged and
                                // the title is not added.
                                newName = selName;
                            }
                        }
                    }
                    // Types that no case handles leave newName empty, so the raw picked text is
                    // used as the name instead.
                    if (newName.Length != 0)
                    {
                        selName = newName;
                    }
                    else
                    {
                        selName = _SelectionEntityList_PM_Selectionbox.ItemText[0];
                    }
                    // Check to see if the newly selected item in the Selections PMP GUI is a duplicate before adding item
                    //We don't want to add a Selection that already exists.
                    if (_SelectionsList_PM_Listbox.ItemCount != 0)
                    {
                        for (int j = 0; j < _SelectionsList_PM_Listbox.ItemCount; j++)
                        {
                            if (_SelectionsList_PM_Listbox[(short)j] == selName)
                            {
                                autoGenName = true;
                            }
                        }
                    }
                    if (!autoGenName)
                    {
                        // The list box, the name text box and the stored list are all updated
                        // together, so the per-document store stays in step with what the page
                        // shows.
                        _SelectionsList_PM_Listbox.AddItems(selName);
                        _SelectionsList_PM_Listbox.SetSelectedItem(
                            (short)(_SelectionsList_PM_Listbox.ItemCount - 1), true);
                        _SelectionName_PM_Textbox.Text = _SelectionsList_PM_Listbox[
                            ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0]];
                        AddNewSelection(selName);
                        added = true;
                    }

                }
                // Highlight in Selections box the > 1 entity that the user has selected
                // That way if another part of the assembly is highlighted, the user still has > 1 entity selected here
                // Only set selections if the user has selected > 1 item in the graphics window
                else if (nextSelID > 1)
                {
                    // Picking several items uses one past the highest auto number found earlier.
                    // This can leave gaps, unlike the smallest-free-number search used when
                    // openSelPMP is false.
                    largestNum++;
                    _SelectionsList_PM_Listbox.AddItems(autoGenSelectionName + " " + largestNum);
                    _SelectionsList_PM_Listbox.SetSelectedItem(
                       (short)(_SelectionsList_PM_Listbox.ItemCount - 1), true);
                    _SelectionName_PM_Textbox.Text = _SelectionsList_PM_Listbox[
                        ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0]];
                    AddNewSelection(autoGenSelectionName + " " + largestNum);
                    selName = autoGenSelectionName + " " + largestNum;
                    added = true;
                }
                else if (nx == 0)
                {
                    largestNum++;
                    _SelectionsList_PM_Listbox.AddItems(autoGenSelectionName + " " + largestNum);
                    selName = autoGenSelectionName + " " + largestNum;
                    _SelectionsList_PM_Listbox.SetSelectedItem(
                        (short)(_SelectionsList_PM_Listbox.ItemCount - 1), true);
                    _SelectionName_PM_Textbox.Text = _SelectionsList_PM_Listbox[
                        ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0]];

                }
            }
            // Figure out largest specific number that names can have
            // i.e. Selection_##; what is the largest number ##?
            var nm = _SelectionsList_PM_Listbox.ItemCount;
            var numbers = new List<int>();
            for (int i = 0; i < nm; i++)
            {
                var item = _SelectionsList_PM_Listbox[(short)i];
                if (item.StartsWith("Selection "))
                {
                    var sub = item.Substring("Selection ".Length);
                    try
                    {
                        int value = int.Parse(sub);
                        numbers.Add(value);
                    }
                    catch (Exception)
                    {
                        // Do nothing, if the user has added an item that starts with the same autoGenSelectionName that we use, then exclude it from this
                        continue;
                    }
                }
            }

            // Determine if the newly selected item is not already in the Selections box
            // Find smallest number not yet in use
            if (!openSelPMP)
            {
                // The search looks for the smallest positive number not in use, so freed numbers
                // get reused. With 1, 2 and 4 taken, the new name is "Selection 3".
                for (int k = 1; k < int.MaxValue; k++)
                {
                    if (!numbers.Contains(k))
                    {
                        largestNum = k;
                        break;
                    }
                }
                _SelectionsList_PM_Listbox.AddItems(autoGenSelectionName + " " + largestNum);
                selName = autoGenSelectionName + " " + largestNum;
                // Deselect all items in the Selections list box since the user has not selected these geometric entitites
                // We only want the just added automatically generated entity name selected
                for (int k = 0; k < _SelectionsList_PM_Listbox.ItemCount; k++)
                {
                    // Everything is cleared first so that only the newly added entry ends up
                    // selected, and the text box and the code below read that entry.
                    _SelectionsList_PM_Listbox.SetSelectedItem((short)k, false);
                }
                _SelectionsList_PM_Listbox.SetSelectedItem(
                    (short)(_SelectionsList_PM_Listbox.ItemCount - 1), true);
                _SelectionName_PM_Textbox.Text = _SelectionsList_PM_Listbox[
                    ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0]];
            }

            InitializeGeometricEntitiesSelectionFilters();
            // Update Selection Name Textbox and populate the Entity ListBox
            largestNum++;
            // Every branch above selects one list item, except openSelPMP true with exactly one
            // pick that turns out to be a duplicate, or with no picks and a list that is not empty.
            var selectedItem = (short[])_SelectionsList_PM_Listbox.GetSelectedItems();
            // Names not yet stored are stored here. When something was already added above, this
            // is skipped so the store does not get a second copy.
            if (selectedItem != null && _SelectionsList_PM_Listbox[selectedItem[0]] != "" && added == false)
            {
                AddNewSelectionName(_SelectionsList_PM_Listbox[selectedItem[0]]);
                _SelectionName_PM_Textbox.Text = _SelectionsList_PM_Listbox[selectedItem[0]];
                PopulateEntityListBox(selectedItem);
            }
            // When the user opens up a Selection stored in the XML, each time the PMP is opened, Update Selection Name Textbox
            // and populate the Entity ListBox
            nx = _SelectionsList_PM_Listbox.ItemCount;
            for (int i = 0; i < nx; i++)
            {
                // Every list entry that matches the current name is selected and its entities are
                // loaded into the entity list box. The model selection is cleared first so that
                // only the stored entities are shown.
                if (selName == _SelectionsList_PM_Listbox[(short)i])
                {
                    _SelectionsList_PM_Listbox.SetSelectedItem((short)i, true);
                    myModelDoc.ClearSelection2(true);
                    PopulateEntityListBox(new[] { (short)i });
                    RemoveSelectionEntities();
                }
            }
        }

        /// <summary>
        /// Stores the name for the active document under its title, using empty byte arrays because
        /// no geometry data has been captured yet for this name.
        /// </summary>
        public void AddNewSelectionName(string newSelectionName)
        {
            IModelDoc2 myModelDoc = SwApp.ActiveDoc;
            var emptyByteArray = new byte[0];
            _SelectionHandler.AddToSelectionList(myModelDoc.GetTitle(), newSelectionName, emptyByteArray, emptyByteArray);
        }

    }
}
