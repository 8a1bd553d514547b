/*
 * Connects the embedded desktop interface to the SolidWorks host. View, title and icon calls go to
 * EmbeddedControlsHandler, window size and position come from the SolidWorks frame, and progress
 * values drive _swProgressBarHandler. Startup, closing, lost-connection and model-initialized
 * events are passed to Action properties that callers assign, and each is skipped when null.
 * MainWindowBlocked uses changes in a static Blocked flag to suspend redraw while the window is
 * blocked, and to resume it and notify when it is unblocked. EmbeddedControlsHandler must be
 * assigned before any view or progress call, since those calls use it without a null check.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.AddIn.DesktopHostHandling;
using Rennetor.ComAddIn.AddIn.DesktopHostHandling.ManagedRenderEvents;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.ComAddIn.ZalviTia.SketchPickup;

namespace zalvitia
{
    internal class RennetorDesktopHandler : ICadEmbeddedDesktop
    {
        public EmbeddedControlsHandler EmbeddedControlsHandler { get; set; }
        public GeomHandler GeometryHandler { get; set; }
        /// <summary>
        /// Holds the progress bar state across SetProgress and HideProgress; it is created once in
        /// the constructor.
        /// </summary>
        private SwProgressBarHandler _swProgressBarHandler;
        public string Title { get; set; }

        /// <summary>
        /// Static, so every handler instance shares one blocked state, and MainWindowBlocked
        /// compares each new value against it.
        /// </summary>
        internal static bool Blocked { get; set; }

        public bool ModelBuilderEnabled
        {
            get { return modelBuilderEnabled; }
            private set { modelBuilderEnabled = value; }
        }

        /// <summary>
        /// Starts true, so the model builder counts as enabled until MainWindowBlocked reports a
        /// block.
        /// </summary>
        private bool modelBuilderEnabled = true;

        private SolidWorks.Interop.sldworks.ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        public RennetorDesktopHandler()
        {
            // Managed events are off by default, and callers must set HandleManagedEvents to turn
            // them on.
            HandleManagedEvents = false;
            _swProgressBarHandler = new SwProgressBarHandler();
        }

        #region IVerticalDesktop Members

        public Action PostApplicationStartupAction { get; set; }
        public IManagedRenderCommands ManagedCommandsHandler { get; set; }
        public bool HandleManagedEvents { get; set; }
        public Action ClosingAction { get; set; }
        public Action ModelInitialized { get; set; }
        public Action<string, bool> CloseDesktopViewAction { get; set; }
        public Action OnLostConnectionToServer { get; set; }

        /// <summary>
        /// The lost-connection callback runs only if one has been assigned.
        /// </summary>
        public void ServerConnectionIsLost()
        {
            if (OnLostConnectionToServer != null)
            {
                OnLostConnectionToServer();
            }
        }

        /// <summary>
        /// Forwards to EmbeddedControlsHandler by view id, while the one-argument SetTitle below
        /// only stores the desktop title.
        /// </summary>
        public void SetTitle(string viewID, string title)
        {
            EmbeddedControlsHandler.SetTitle(viewID, title);
        }

        public void SetIcon(string viewID, string icon)
        {
            EmbeddedControlsHandler.SetIcon(viewID, icon);
        }

        public Control GetHostForView(string viewID)
        {
            return EmbeddedControlsHandler.GetHostForView(viewID);
        }

        public void ShowView(string viewID)
        {
            EmbeddedControlsHandler.ShowView(viewID);
        }

        public ISynchronizeInvoke SynchronizationControl { get; set; }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetStatusBar(string statusbarText, string serverMemoryToolTip)
        {
        }

        public int GetWidth()
        {
            try
            {
                // While the frame is minimized, this returns the working-area width of the screen
                // that shows the model builder control instead of the frame width. A logged
                // exception falls through to the frame width.
                if (SwApp.FrameState == (int)SolidWorks.Interop.swconst.swWindowState_e.swWindowMinimized)
                {
                    return Screen.FromControl(EmbeddedControlsHandler.ModelBuilderAndSettingsControl).WorkingArea.Width;
                }
            }
            catch (Exception e)
            {
                DebugMsgOutputer.writeExceptionToFile(e, LogLevel.Always);
            }
            // This read is outside the try, so an exception thrown by the host here reaches the
            // caller.
            return SwApp.FrameWidth;
        }

        public int GetHeight()
        {
            try
            {
                // Follows the same rule as GetWidth, using height instead of width.
                if (SwApp.FrameState == (int)SolidWorks.Interop.swconst.swWindowState_e.swWindowMinimized)
                {
                    return Screen.FromControl(EmbeddedControlsHandler.ModelBuilderAndSettingsControl).WorkingArea.Height;
                }
            }
            catch (Exception e)
            {
                DebugMsgOutputer.writeExceptionToFile(e, LogLevel.Always);
            }
            return SwApp.FrameHeight;
        }

        public int[] GetDesktopLocation()
        {
            try
            {
                // Returns two elements, left then top, taken from the screen working area when the
                // frame is minimized and from the frame otherwise.
                if (SwApp.FrameState == (int)SolidWorks.Interop.swconst.swWindowState_e.swWindowMinimized)
                {
                    var screen = Screen.FromControl(EmbeddedControlsHandler.ModelBuilderAndSettingsControl);
                    return new int[] { screen.WorkingArea.Left, screen.WorkingArea.Top };
                }
            }
            catch (Exception e)
            {
                DebugMsgOutputer.writeExceptionToFile(e, LogLevel.Always);
            }
            return new int[] { SwApp.FrameLeft, SwApp.FrameTop };
        }

        public void PostApplicationStartup()
        {
            if (PostApplicationStartupAction != null)
            {
                PostApplicationStartupAction();
            }
        }

        public void SetBlockingClose(string viewId, bool blockingClose)
        {
        }

        #endregion IVerticalDesktop Members

        #region IVerticalDesktop Members

        public void ModelBuilderEnableChanged(bool oldValue, bool newValue)
        {
        }

        #endregion IVerticalDesktop Members

        #region IVerticalDesktop Members

        public void MainWindowBlocked(bool newValue)
        {
            ModelBuilderEnabled = !newValue;

            // Blocked still holds the previous value here, so this branch runs only when the
            // window goes from blocked to unblocked. It fires ModelInitialized, lifts redraw
            // suspension and redraws the active view, while a repeated unblock only updates
            // ModelBuilderEnabled.
            if (Blocked && !newValue)
            {
                if (ModelInitialized != null)
                {
                    Trace.WriteLine("ModelInitialized()");
                    ModelInitialized();
                }

                RenderingHandler._SuspendRedraw = false;

                if (GeometryHandler != null)
                {
                    GeometryHandler.RedrawActiveView();
                }
            }
            // Redraw is suspended only when the window goes from unblocked to blocked, and a
            // second block call leaves the flag as it is.
            if (!Blocked && newValue)
            {
                RenderingHandler._SuspendRedraw = true;
            }
            // Updated last, because both checks above need the previous value.
            Blocked = newValue;
        }

        #endregion IVerticalDesktop Members

        #region IVerticalDesktop Members

        /// <summary>
        /// Closing runs only through the assigned callback, so without one this call does nothing.
        /// </summary>
        public void CloseRennetorDesktop()
        {
            if (ClosingAction != null)
            {
                ClosingAction();
            }
        }

        public void CloseDesktopView(string viewID, bool silent)
        {
            if (CloseDesktopViewAction != null)
            {
                CloseDesktopViewAction(viewID, silent);
            }
        }

        #endregion IVerticalDesktop Members

        #region ICadEmbeddedDesktop Members

        public void HideProgress(bool operationalCancelButton)
        {
            // The progress bar is ended every time, and the cancel button is then shown or hidden
            // to match the argument when a progress container exists.
            _swProgressBarHandler.EndProgressBar();
            if (EmbeddedControlsHandler.ProgressContainer != null)
            {
                EmbeddedControlsHandler.ProgressContainer.OperationalCancelButton.Visible = operationalCancelButton;
            }
        }

        public void SetCancel(bool visible, bool enabled, string icon, string cancelTooltip, string progressTooltip)
        {
            // When there is no progress container, the cancel settings are dropped without any
            // error.
            if (EmbeddedControlsHandler.ProgressContainer != null)
            {
                EmbeddedControlsHandler.ProgressContainer.SetCancel(visible, enabled, icon, cancelTooltip, progressTooltip);
            }
        }

        /// <summary>
        /// Treats work as a percentage: 0 starts a 0 to 100 bar, 100 ends it, and any other value
        /// moves it. For example, the sequence 0, 40, 100 starts the bar, moves it to 40 and then
        /// ends it.
        /// </summary>
        public void SetProgress(int work)
        {
            if (work == 0)
            {
                // A repeated 0 while a bar is running does not restart it, so the bar keeps its
                // current value.
                if (!_swProgressBarHandler.IsProgressBarStarted())
                {
                    _swProgressBarHandler.StartProgressBar(0, 100, "");
                }
            }
            else if (work == 100)
            {
                _swProgressBarHandler.EndProgressBar();
            }
            else
            {
                _swProgressBarHandler.UpdateProgressValue(work);
            }
        }

        #endregion ICadEmbeddedDesktop Members
    }
}
