using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.AddIn.UserControls
{
    /// <summary>
    /// Tabs that host the simulation desktop's views, one tab per view id. A view's host control
    /// is the tab page's panel, made on first request.
    /// </summary>
    public class ViewTabControl : TabControl
    {
        public ViewTabControl()
        {
            ImageList = new ImageList();
        }

        private TabPage GetPage(string viewId)
        {
            if (!TabPages.ContainsKey(viewId))
            {
                var page = new TabPage(viewId) { Name = viewId };
                page.Controls.Add(new Panel { Dock = DockStyle.Fill, Name = viewId });
                TabPages.Add(page);
            }
            return TabPages[viewId];
        }

        public Control GetControl(string viewId)
        {
            return GetPage(viewId).Controls[0];
        }

        /// <summary>
        /// Shows the image file icon on the view's tab; a missing file leaves the tab without one.
        /// </summary>
        public void SetIcon(string viewId, string icon)
        {
            TabPage page = GetPage(viewId);
            if (!string.IsNullOrEmpty(icon) && File.Exists(icon))
            {
                ImageList.Images.RemoveByKey(viewId);
                using (var image = Image.FromFile(icon))
                {
                    ImageList.Images.Add(viewId, new Bitmap(image));
                }
                page.ImageKey = viewId;
            }
        }

        public void SetTitle(string viewId, string title)
        {
            GetPage(viewId).Text = title;
        }

        public void ShowView(string viewId)
        {
            SelectedTab = GetPage(viewId);
        }
    }

    /// <summary>
    /// The model builder views (model tree).
    /// </summary>
    public class ModelBuilderControl : ViewTabControl
    {
    }

    /// <summary>
    /// The settings windows views.
    /// </summary>
    public class SettingsWindowsControl : ViewTabControl
    {
    }

    /// <summary>
    /// Model builder above, settings windows below.
    /// </summary>
    public class ModelBuilderAndSettingsControl : SplitContainer
    {
        public ModelBuilderAndSettingsControl()
        {
            Orientation = Orientation.Horizontal;
            ModelBuilderControl = new ModelBuilderControl { Dock = DockStyle.Fill };
            SettingsWindowsControl = new SettingsWindowsControl { Dock = DockStyle.Fill };
            Panel1.Controls.Add(ModelBuilderControl);
            Panel2.Controls.Add(SettingsWindowsControl);
        }

        public ModelBuilderControl ModelBuilderControl { get; private set; }
        public SettingsWindowsControl SettingsWindowsControl { get; private set; }
    }

    /// <summary>
    /// The log view: read-only text.
    /// </summary>
    public class LogControl : UserControl
    {
        public LogControl()
        {
            Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill });
        }
    }

    /// <summary>
    /// The progress view: the list of running operations.
    /// </summary>
    public class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            Controls.Add(new ListBox { Dock = DockStyle.Fill });
        }
    }

    /// <summary>
    /// Hosts the simulation desktop's progress view with a cancel button beside it.
    /// </summary>
    public class ProgressContainer : UserControl
    {
        private readonly ToolTip _toolTip = new ToolTip();

        public ProgressContainer()
        {
            OperationalCancelButton = new Button { Dock = DockStyle.Right, Width = 24, Visible = false };
            ProgressPanel = new Panel { Dock = DockStyle.Fill };
            Controls.Add(ProgressPanel);
            Controls.Add(OperationalCancelButton);
        }

        public Panel ProgressPanel { get; private set; }
        public Button OperationalCancelButton { get; private set; }

        /// <summary>
        /// Shows or hides the cancel button, enables it, sets its image (a file path, if it exists)
        /// and the tooltips of the button and of the progress view.
        /// </summary>
        public void SetCancel(bool visible, bool enabled, string icon, string cancelTooltip, string progressTooltip)
        {
            OperationalCancelButton.Visible = visible;
            OperationalCancelButton.Enabled = enabled;
            if (!string.IsNullOrEmpty(icon) && File.Exists(icon))
            {
                using (var image = Image.FromFile(icon))
                {
                    OperationalCancelButton.Image = new Bitmap(image);
                }
            }
            _toolTip.SetToolTip(OperationalCancelButton, cancelTooltip);
            _toolTip.SetToolTip(ProgressPanel, progressTooltip);
        }
    }
}
