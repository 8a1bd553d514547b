/*
 * Holds the shared state of the selections page handler and wires it up once in the constructor.
 * The constructor stores the add-in, the transfer handler and the initializer, and starts with an
 * empty selection list and an empty name map. It then builds the four-item context menu and
 * subscribes its click handler. It creates the page last, handing it this handler. The page, the
 * transfer handler and the menu are read-only after that; the counters, IDs and flags are
 * rewritten by the page event handlers.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using SolidWorks.Interop.sldworks;

using Rennetor.ComAddIn.ZalviTia.Common;
using zalvitia.UIinitializer;
using static Rennetor.ComAddIn.ZalviTia.SelectionTransfer.CADSelectionHandler;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// State and construction of the selections page handler: the page, the selection store, the
    /// initializer and add-in it reports to, and the list's context menu (Add, Delete, Clear,
    /// Merge; handled by contextMenuStrip1_ItemClicked).
    /// </summary>
    public partial class SelectionsPropertyManagerPageHandler
    {
        private readonly SelectionsPropertyManagerPage _SelectionsPMPPage;
        private readonly SwSelectionTransferHandler _SwSelectionsHandler;
        private readonly ParameterAndSelectionsInitializer _SwSelectionsTransferUI;
        private readonly SwAddin _UserAddin;
        private readonly int _addinId;

        private bool _SelectionsLoadedFromStorage;
        private bool isSelectionCanceled;
        private List<SelectionsHandler> _Selections;
        private Dictionary<string, int> _SelectionNames;
        /// <summary>
        /// Holds the ID of the control that currently owns picks. List changes are ignored while it
        /// equals the name text box ID, and losing focus sets it back to the selection list ID.
        /// </summary>
        private int _ListBoxId;
        /// <summary>
        /// Entity count read from the page, compared with the stored count to tell removed picks
        /// from added ones.
        /// </summary>
        private int _NumberOfEntities;
        private string _FirstSelectedSelection;
        private zalvitia.UserControls.NameErrorDialog _NameErrorDialog;

        /// <summary>
        /// Persist references of the last picked entity and of its body.
        /// </summary>
        private byte[] persistentId;
        /// <summary>
        /// Overwritten with every stored entry, so it holds only the last body key.
        /// </summary>
        private byte[] persistentBodyId;

        private readonly ContextMenuStrip contextMenuStrip1;
        private readonly ToolStripMenuItem deleteToolStripMenuItem;
        /// <summary>
        /// Field initializers run before the constructor body, so these labels exist when the menu
        /// is built.
        /// </summary>
        private readonly string addVar = LocalizationHelper.Localize("Add");
        private readonly string deleteVar = LocalizationHelper.Localize("Delete");
        private readonly string clearVar = LocalizationHelper.Localize("Clear");
        private readonly string mergeVar = LocalizationHelper.Localize("Merge");

        public SelectionsPropertyManagerPageHandler(SwAddin addin, SwSelectionTransferHandler swSelectionTransferHandler,
                                                    ParameterAndSelectionsInitializer parameterAndSelectionsUI, int addinId)
        {
            _UserAddin = addin;
            _SwSelectionsHandler = swSelectionTransferHandler;
            _SwSelectionsTransferUI = parameterAndSelectionsUI;
            _addinId = addinId;
            _Selections = new List<SelectionsHandler>();
            _SelectionNames = new Dictionary<string, int>();

            contextMenuStrip1 = new ContextMenuStrip();
            contextMenuStrip1.Items.Add(addVar);
            // Only Delete is kept as a field; the other items are created from their text alone.
            deleteToolStripMenuItem = new ToolStripMenuItem(deleteVar);
            contextMenuStrip1.Items.Add(deleteToolStripMenuItem);
            contextMenuStrip1.Items.Add(clearVar);
            contextMenuStrip1.Items.Add(mergeVar);
            contextMenuStrip1.ItemClicked += contextMenuStrip1_ItemClicked;

            // The page is created after the collections and the menu exist, since it receives this
            // handler.
            _SelectionsPMPPage = new SelectionsPropertyManagerPage(this, swSelectionTransferHandler, parameterAndSelectionsUI);
        }

        private ISldWorks SwApp
        {
            // Reads the static application object on SwAddin, not the stored _UserAddin instance.
            get { return SwAddin.SwApp; }
        }

        /// <summary>
        /// Set when selections were read from a document's storage; the next Show lists them.
        /// </summary>
        public bool SelectionsLoadedFromStorage
        {
            get { return _SelectionsLoadedFromStorage; }
            set { _SelectionsLoadedFromStorage = value; }
        }
    }
}
