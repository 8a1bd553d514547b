using System;
using System.IO;
using System.Windows.Forms;
using Rennetor.ComAddIn.AddIn;

namespace Rennetor.LiveLink.ApplicationsLaunching
{
    /// <summary>
    /// Starts simulation applications (.mph files under the install's applications folder).
    /// </summary>
    public class ApplicationsUtil
    {
        /// <summary>
        /// Buttons of the application library task pane toolbar; values are the 1-based button positions.
        /// </summary>
        public enum SwPanelToolbarCommands
        {
            BACK = 1,
            FORWARD = 2,
            CLOSE = 3,
            HOST_NAME = 4
        }

        private readonly object _owner;

        public ApplicationsUtil(object owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Lets the user pick an application (.mph) under &lt;root&gt;/applications and loads it in the
        /// simulation desktop. Returns the chosen file, or null when the user cancelled.
        /// </summary>
        public static string RunMphApplication(string root, object owner)
        {
            using (var dialog = new OpenFileDialog())
            {
                string applications = Path.Combine(root, "applications");
                dialog.InitialDirectory = Directory.Exists(applications) ? applications : root;
                dialog.Filter = "Application (*.mph)|*.mph";
                if (dialog.ShowDialog(owner as IWin32Window) != DialogResult.OK)
                {
                    return null;
                }
                BridgeCommands.CallJava(BridgeCommands.CallJavaCmds.LOADMODEL, new string[] { "desktop1", dialog.FileName });
                return dialog.FileName;
            }
        }
    }

    /// <summary>
    /// Browser of the application library shown in a task pane.
    /// </summary>
    public class WpfBrowserControl : WebBrowser
    {
        /// <summary>
        /// Page that names the host the application library is served from.
        /// </summary>
        public Uri HostNameUri { get; set; }

        public void Back()
        {
            GoBack();
        }

        public void Forward()
        {
            GoForward();
        }

        public void ShowHostNameView()
        {
            if (HostNameUri != null)
            {
                Navigate(HostNameUri);
            }
        }
    }

    /// <summary>
    /// Panel that hosts the application library browser.
    /// </summary>
    public class ApplicationViewPanelHosted : UserControl
    {
        public ApplicationViewPanelHosted()
        {
            WpfBrowserControl = new WpfBrowserControl { Dock = DockStyle.Fill };
            Controls.Add(WpfBrowserControl);
        }

        public WpfBrowserControl WpfBrowserControl { get; private set; }
    }
}
