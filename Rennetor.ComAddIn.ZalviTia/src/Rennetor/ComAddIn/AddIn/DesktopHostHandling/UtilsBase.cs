using System;

namespace Rennetor.ComAddIn.AddIn.DesktopHostHandling
{
    /// <summary>
    /// Maps the view ids the simulation desktop uses to the views a CAD host places.
    /// </summary>
    public class UtilsBase
    {
        public enum RennetorView
        {
            Unknown = -1,
            CanvasView,
            RENNETORDocPropertiesView,
            RENNETORDocSketchView,
            ComponentSettingsView,
            RennetorGeomView,
            MessagesView,
            ResultsView,
            LogView,
            ExternalProcessView,
            ProgressView,
            ModelSettingsView,
            GraphicsView,
            SelectionListView,
            TableView,
            ModelLibraryView,
            AddinLibrariesView,
            HelpView
        }

        /// <summary>
        /// The view named by viewId (the enum name, case ignored); Unknown for any other id.
        /// </summary>
        public virtual RennetorView GetRennetorView(string viewId)
        {
            RennetorView view;
            if (!string.IsNullOrEmpty(viewId) && Enum.TryParse(viewId, true, out view) && Enum.IsDefined(typeof(RennetorView), view))
            {
                return view;
            }
            return RennetorView.Unknown;
        }
    }

    /// <summary>
    /// A CAD host that embeds the simulation desktop's views in its own window.
    /// </summary>
    public interface ICadEmbeddedDesktop
    {
        /// <summary>
        /// The control the view with this id is drawn into, placed where the CAD host shows that view.
        /// </summary>
        System.Windows.Forms.Control GetHostForView(string viewID);
        void SetTitle(string viewID, string title);
        void SetIcon(string viewID, string icon);
        void ShowView(string viewID);

        /// <summary>
        /// Size and place (left, top) of the desktop, from the CAD program's frame.
        /// </summary>
        int GetWidth();
        int GetHeight();
        int[] GetDesktopLocation();

        /// <summary>
        /// Progress of the desktop's operation in percent: 0 starts, 100 ends.
        /// </summary>
        void SetProgress(int work);
        void HideProgress(bool operationalCancelButton);
        void SetCancel(bool visible, bool enabled, string icon, string cancelTooltip, string progressTooltip);

        /// <summary>
        /// The desktop's main window is blocked (a modal operation runs) or free again.
        /// </summary>
        void MainWindowBlocked(bool newValue);
        void CloseRennetorDesktop();
    }
}

namespace Rennetor.ComAddIn.AddIn.DesktopHostHandling.ManagedRenderEvents
{
    /// <summary>
    /// Render commands of the simulation desktop that a CAD host forwards.
    /// </summary>
    public interface IManagedRenderCommands
    {
    }
}

namespace Rennetor.ComAddIn.AddIn.DesktopHostHandling.SessionStartHandling
{
    /// <summary>
    /// How a new modelling session is started.
    /// </summary>
    public interface INewModelSessionSelection
    {
    }
}

namespace Rennetor.ComAddIn.AddIn.ProgressHandling
{
    /// <summary>
    /// A CAD host's progress bar driven by the simulation desktop.
    /// </summary>
    public interface IProgressBarHandler
    {
    }
}
