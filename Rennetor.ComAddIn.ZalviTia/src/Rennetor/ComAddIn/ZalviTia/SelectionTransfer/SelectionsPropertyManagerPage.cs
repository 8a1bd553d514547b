/*
 * Builds a SolidWorks PropertyManager page for named selections and keeps the page object, its
 * controls and its selection filters in fields shared by the partial class. The constructor stores
 * the three collaborators it is given and sets up the title and name table. It then runs the three
 * filter setup calls and, last, creates the page and adds its controls. Page callbacks go to the
 * page handler passed in, which SolidWorks receives as the handler object. Errors raised while
 * adding controls are logged and swallowed, so construction still finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Resources;
using System.Reflection;
using SolidWorksTools.File;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia.Common;
using static Rennetor.ComAddIn.ZalviTia.SelectionTransfer.CADSelectionHandler;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    [ComVisible(true)]
    public partial class SelectionsPropertyManagerPage : Form
    {
        #region Variables

        //Property Manager page variables
        private ModelDocExtension _ModelDocExtension;
        /// <summary>
        /// Passed to CreatePropertyManagerPage as the handler object, so SolidWorks delivers this
        /// page's events through it rather than through this form.
        /// </summary>
        private SelectionsPropertyManagerPageHandler _SelectionsPropertyManagerPageHandler;
        /// <summary>
        /// Holds the page returned by CreatePropertyManagerPage; it can be null if SolidWorks
        /// refused to create it, and no later check here guards against that.
        /// </summary>
        private IPropertyManagerPage2 _SwPropertyManangerPage;
        private zalvitia.UIinitializer.ParameterAndSelectionsInitializer _ParameterAndSelectionsUI;
        private SwSelectionTransferHandler _SelectionHandler;

        //Global variables
        public bool _UpdateEntityListFlag = false;  // clear list while updating selections. a bit a hack, but no other way round... SolidWorks recalls stuff otherwise.
        public bool _IsUpdatingSelectionEntities = false; // a second flag to make the _UpdateEntityListFlag work properly
        private List<IComponent2> _ListOfComponents;
        private List<SelectionsHandler> _SelectionTransferList;
        private Dictionary<string, int> _SelectionNames; //with a hidden ID
        private string _PageTitle;
        /// <summary>
        /// These localized words are resolved by field initializers, which run before the
        /// constructor body, so they are ready before any control is created.
        /// </summary>
        public string autoGenSelectionName = LocalizationHelper.Localize("Selection");
        public string autoGenSelectionFace = LocalizationHelper.Localize("Face");
        public string autoGenSelectionEdge = LocalizationHelper.Localize("Edge");
        public string autoGenSelectionVertex = LocalizationHelper.Localize("Vertex");
        //Bitmaps
        BitmapHandler iBmp = new BitmapHandler();
        /// <summary>
        /// Set once in the constructor from the runtime type, so a subclass would point this at the
        /// subclass's assembly.
        /// </summary>
        Assembly thisAssembly;
        
        //Group 0: Page title
        private bool _IsSelectionTypeSet;

        //Global variables for Group 2: Selections
        private IPropertyManagerPageButton _NewSelection_PM_Button;
        private IPropertyManagerPageBitmapButton _AddSelection_PM_Button;
        private IPropertyManagerPageBitmapButton _DeleteSelection_PM_Button;
        private IPropertyManagerPageBitmapButton _ClearSelections_PM_Button;
        private IPropertyManagerPageBitmapButton _MergeSelections_PM_Button;
        private IPropertyManagerPageBitmapButton _DeleteEntity_PM_Button;
        private IPropertyManagerPageBitmapButton _ClearEntities_PM_Button;
        private IPropertyManagerPageBitmapButton _FilterObject_PM_Button;
        private IPropertyManagerPageBitmapButton _FilterBoundary_PM_Button;
        private IPropertyManagerPageBitmapButton _FilterEdge_PM_Button;
        private IPropertyManagerPageBitmapButton _FilterVertex_PM_Button;
        private IPropertyManagerPageButton _RevertToSaved_PM_Button;
        private IPropertyManagerPageLabel _SelectionsList_PM_Label;
        private IPropertyManagerPageLabel _Name_PM_Label;
        private IPropertyManagerPageLabel _SelectionEntityList_PM_Label;
        public IPropertyManagerPageTextbox _SelectionName_PM_Textbox;

        //Global variables from and Group 3: Options
        private IPropertyManagerPageCheckbox _SaveSelectionListInFile_PM_CheckBox;
        public IPropertyManagerPageCheckbox _GenerateMaterialSelections_PM_CheckBox;

        //Global variables for Group 5: List of selections        
        public IPropertyManagerPageListbox _SelectionsList_PM_Listbox;
        private IPropertyManagerPageSelectionbox _SelectionEntityList_PM_Selectionbox;


        //Group area variables 
        private PropertyManagerPageGroup _Selections_PM_Group;
        private PropertyManagerPageGroup _Options_PM_Group;


        //Variables for selection filters
        private swSelectType_e[] _InitialFilters;
        private swSelectType_e[] _SolidSurfaceFilters;
        private swSelectType_e[] _CurveFeatureFilters;

        //Control IDs
        private const int _GroupID_Selections = 1;
        /// <summary>
        /// Each group, button, label, textbox, checkbox, listbox and selectionbox needs its own ID
        /// so event callbacks can tell controls apart. The shown values run from 1 to 25 with 11
        /// not used. The three internal IDs can be read by other classes in this assembly.
        /// </summary>
        private const int _GroupID_Options = 2;
        private const int _GroupID_Selections_list = 3;
        internal const int _SelectionTransferListID = 4;
        private const int _ButtonID_New = 5;
        private const int _SelectionEntityListID = 6;
        private const int _LabelID_Name = 7;
        private const int _LabelID_SelectionsList = 8;
        private const int _LabelID_SelectionEntityList = 9;
        private const int _TextboxID_Name = 10;
        internal const int _CheckBoxID_GenerateMaterialSelections = 12;
        private const int _CheckBoxID_SaveSelectionListInFile = 13;
        private const int _LabelID_ErrorMessage = 14;
        private const int _ButtonID_RevertToSaved = 15;
        private const int _ButtonID_Selections_Add = 16;
        private const int _ButtonID_Selections_Delete = 17;
        private const int _ButtonID_Selections_Clear = 18;
        private const int _ButtonID_Entities_Delete = 19;
        private const int _ButtonID_Entities_Clear = 20;
        private const int _ButtonID_Selections_Merge = 21;
        private const int _ButtonID_Filter_Object = 22;
        private const int _ButtonID_Filter_Boundary = 23;
        private const int _ButtonID_Filter_Edge = 24;
        private const int _ButtonID_Filter_Vertex = 25;

        #endregion

        #region Properties

        /// <summary>
        /// Reads the add-in's static application reference on every access instead of caching it,
        /// so it returns whatever SwAddin.SwApp holds at that moment.
        /// </summary>
        private ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        public bool IsSelectionTypeSet
        {
            get { return _IsSelectionTypeSet; }
            set { _IsSelectionTypeSet = value; }
        }
        #endregion
        #region Constructors and class instance methods
        /// <summary>
        /// Field assignments come first because the setup calls and CreatePropertyManagerPage read
        /// them. The page itself is created last, once the title and filters exist.
        /// </summary>
        public SelectionsPropertyManagerPage(SelectionsPropertyManagerPageHandler selectionsPMPHandler, SwSelectionTransferHandler swSelectionTransferHandler, 
                                             zalvitia.UIinitializer.ParameterAndSelectionsInitializer swSelectionTransferUI)
        {
            thisAssembly = System.Reflection.Assembly.GetAssembly(this.GetType());

            _SelectionsPropertyManagerPageHandler = selectionsPMPHandler;
            _ParameterAndSelectionsUI = swSelectionTransferUI;
            _SelectionHandler = swSelectionTransferHandler;
            _SelectionNames = new Dictionary<string, int>();
            // Becomes the caption passed to CreatePropertyManagerPage, so it must be set before
            // that call.
            _PageTitle = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_selections");
            _IsSelectionTypeSet = false;

            SetUpInitialSelectionFilters();
            SetUpSurfaceSolidSelectionFilter();
            SetUpCurveSelectionFilter();
            CreatePropertyManagerPage();
        }
        #endregion

        #region Property Manager Page Region

        private void CreatePropertyManagerPage()
        {
            // Starts at -1 so a value only counts as success if SolidWorks overwrites it through
            // the ref argument.
            int err = -1;

            // The option flags are combined by adding them. This equals a bitwise OR only while
            // each flag is added once; adding one twice would carry into another bit. Here the
            // page gets OK and Cancel buttons, Escape cancels, the page is locked, and keystrokes
            // are handled.
            int options = (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_OkayButton;
            options += (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_CancelButton;
            options += (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_CanEscapeCancel;
            options += (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_LockedPage;
            options += (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_HandleKeystrokes;

            // The returned object is cast to IPropertyManagerPage2, and err receives a
            // swPropertyManagerPageStatus_e code.
            this._SwPropertyManangerPage = (IPropertyManagerPage2)SwApp.CreatePropertyManagerPage(_PageTitle, options, _SelectionsPropertyManagerPageHandler, ref err);

            // Both a non-null page and an Okay status are required. On any other outcome no
            // controls are added and nothing is logged, leaving the page field as returned.
            if (_SwPropertyManangerPage != null && err == (int)swPropertyManagerPageStatus_e.swPropertyManagerPage_Okay)
            {
                // An exception in AddControls stops control creation partway through. Controls
                // added before it stay on the page, and the exception goes no further than this
                // catch.
                try
                {
                    AddControls();
                }
                catch (Exception exception)
                {
                    // The message and the exception details are written as two separate log
                    // entries at the DebugError level.
                    DebugMsgOut.writeToFile("Error creating the selection Property Manager page.", LogLevel.DebugError);
                    DebugMsgOut.writeExceptionToFile2(exception, LogLevel.DebugError);
                }
            }
        }
        #endregion

    }
}
