/*
 * Shows a browser-based application library inside a SOLIDWORKS task pane and routes the pane's
 * toolbar buttons to that browser. ShowApplicationLibraryView builds the pane, its buttons and a
 * WinForms panel around the hosted control. The button handler drives navigation and the Close
 * teardown. The two fields form the shared state: a non-null pane means the view is open, and both
 * fields are cleared together on Close. The panel's Paint handler sizes the panel to the task pane
 * window it is placed in.
 */
using Rennetor.LiveLink;
using Rennetor.ComAddIn.AddIn;
using Rennetor.LiveLink.ApplicationsLaunching;
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.ZalviTia
{
    class ApplicationsHandling
    {
        ApplicationsUtil applicationsUtil = new ApplicationsUtil(null);
        /// <summary>
        /// Set only when the pane is built and cleared on Close; the button handler does nothing
        /// while it is null.
        /// </summary>
        ApplicationViewPanelHosted _ApplicationViewPanelHosted;
        /// <summary>
        /// Acts as the "already shown" flag for ShowApplicationLibraryView, so it must be nulled
        /// whenever the pane is deleted.
        /// </summary>
        TaskpaneView _SwApplicationsViewTaskPaneWpf;

        /// <summary>
        /// Shows the application library in a SolidWorks task pane with the toolbar Back, Forward,
        /// Close and Host name (button order = ApplicationsUtil.SwPanelToolbarCommands). The pane is
        /// made once and kept until Close.
        /// </summary>
        public void ShowApplicationLibraryView()
        {
            // A second call while the pane is open returns here, so buttons and handlers are never
            // added twice.
            if (_SwApplicationsViewTaskPaneWpf != null)
            {
                return;
            }
            _SwApplicationsViewTaskPaneWpf = SwAddin.SwApp.CreateTaskpaneView2("", Common.LocalizationHelper.Localize("Application_libraries"));
            _SwApplicationsViewTaskPaneWpf.AddCustomButton("", Common.LocalizationHelper.Localize("Back"));
            _SwApplicationsViewTaskPaneWpf.AddCustomButton("", Common.LocalizationHelper.Localize("Forward"));
            _SwApplicationsViewTaskPaneWpf.AddCustomButton("", Common.LocalizationHelper.Localize("Close"));
            _SwApplicationsViewTaskPaneWpf.AddCustomButton("", Common.LocalizationHelper.Localize("Host_name"));
            // Subscribed before the window is displayed, so a click can never arrive before the
            // handler is attached.
            _SwApplicationsViewTaskPaneWpf.TaskPaneToolbarButtonClicked += SwTaskPane_TaskPaneToolbarButtonClickedWpf;

            _ApplicationViewPanelHosted = new ApplicationViewPanelHosted { Dock = DockStyle.Fill };
            var panel = new Panel();
            panel.Controls.Add(_ApplicationViewPanelHosted);
            panel.Paint += Panel_Paint;
            // The native handle of the wrapping panel, not the hosted control, is given to
            // SOLIDWORKS, so Panel_Paint sees the task pane window as the panel's parent.
            _SwApplicationsViewTaskPaneWpf.DisplayWindowFromHandlex64(panel.Handle.ToInt64());
        }

        private void Panel_Paint(object sender, PaintEventArgs e)
        {
            Panel panel = sender as Panel;
            if (panel != null)
            {
                IntPtr parent = Win32.GetParent(panel.Handle);
                // A zero handle means the panel has no parent window yet, so there is nothing to
                // size against.
                if (parent.ToInt32() > 0)
                {
                    Win32.RECT rct = new Win32.RECT();
                    Win32.GetWindowRect(parent, ref rct);
                    int width = rct.right - rct.left;
                    int height = rct.bottom - rct.top;
                    try
                    {
                        // The handler is detached during the resize so that any repaint the size
                        // change causes does not re-enter it; finally reattaches it even if
                        // setting Size throws.
                        panel.Paint -= Panel_Paint;
                        panel.SuspendLayout();
                        // The panel takes the parent's full height and its width less 5 pixels; a
                        // 300×600 parent window gives a 295×600 panel.
                        panel.Size = new Size(width - (5), height);
                    }
                    finally
                    {
                        panel.ResumeLayout();
                        panel.Paint += Panel_Paint;
                    }
                }
            }
        }

        private int SwTaskPane_TaskPaneToolbarButtonClickedWpf(int ButtonIndex)
        {
            // Clicks after Close, or before the browser control exists, are ignored but still
            // return 1.
            if (_ApplicationViewPanelHosted == null || _ApplicationViewPanelHosted.WpfBrowserControl == null)
            {
                return 1;
            }
            // ButtonIndex counts from zero in AddCustomButton order, so each
            // SwPanelToolbarCommands value must equal its button's position plus one; Back at
            // index 0 must match BACK.
            switch (ButtonIndex + 1)
            {
                case (int)ApplicationsUtil.SwPanelToolbarCommands.BACK:
                    _ApplicationViewPanelHosted.WpfBrowserControl.Back();
                    break;
                case (int)ApplicationsUtil.SwPanelToolbarCommands.FORWARD:
                    _ApplicationViewPanelHosted.WpfBrowserControl.Forward();
                    break;
                case (int)ApplicationsUtil.SwPanelToolbarCommands.CLOSE:
                    // Clearing both fields lets the next ShowApplicationLibraryView call build a
                    // fresh pane.
                    _ApplicationViewPanelHosted = null;
                    _SwApplicationsViewTaskPaneWpf.DeleteView();
                    _SwApplicationsViewTaskPaneWpf = null;
                    break;
                case (int)ApplicationsUtil.SwPanelToolbarCommands.HOST_NAME:
                    _ApplicationViewPanelHosted.WpfBrowserControl.ShowHostNameView();
                    break;
            }
            return 1;
        }
    }
}
