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
