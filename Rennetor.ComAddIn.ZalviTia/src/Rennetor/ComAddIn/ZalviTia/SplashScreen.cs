/*
 * Two WinForms windows that stay on top and are centred on the screen, each with a 0 to 100
 * progress bar. The splash is borderless and shows a stretched background image. It exposes its
 * Hide button, but no click handler is attached here. The progress window is a fixed tool window
 * with a text label above its bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// Start-up splash: the background image, a progress bar and a Hide button.
    /// </summary>
    public class SplashScreen : Form
    {
        /// <summary>
        /// The range is fixed at 0 to 100 to match the clamp in ProgressbarPercentage, because
        /// ProgressBar.Value throws when set outside Minimum to Maximum.
        /// </summary>
        private readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Bottom, Minimum = 0, Maximum = 100 };

        public SplashScreen(Image backgroundImage)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackgroundImage = backgroundImage;
            BackgroundImageLayout = ImageLayout.Stretch;
            // The client area takes the image's pixel size, so a 600x300 image gives 600x300; with
            // no image it falls back to 400x250.
            ClientSize = backgroundImage != null ? backgroundImage.Size : new Size(400, 250);
            HideBtn = new Button { Text = "Hide", Dock = DockStyle.Bottom };
            // Both controls dock to the bottom; WinForms docks the later-added button first, so it
            // sits at the very bottom with the bar above it.
            Controls.Add(_progressBar);
            Controls.Add(HideBtn);
        }

        public Button HideBtn { get; private set; }

        /// <summary>
        /// 0 to 100; values outside are clamped.
        /// </summary>
        public int ProgressbarPercentage
        {
            get { return _progressBar.Value; }
            // For example, 130 becomes 100 and -5 becomes 0, so the bar never receives an
            // out-of-range value.
            set { _progressBar.Value = Math.Max(0, Math.Min(100, value)); }
        }
    }

    /// <summary>
    /// Small progress window: a label and a progress bar.
    /// </summary>
    public class ProgressWindow : Form
    {
        /// <summary>
        /// AutoSize is off so the label keeps a fixed height of 24, leaving the rest of the
        /// 60-pixel client height to the bar docked at the bottom.
        /// </summary>
        private readonly Label _label = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 24 };
        private readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Bottom, Minimum = 0, Maximum = 100 };

        public ProgressWindow()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(360, 60);
            Controls.Add(_label);
            Controls.Add(_progressBar);
        }

        public string Label
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        /// <summary>
        /// 0 to 100; values outside are clamped.
        /// </summary>
        public int ProgressbarPercentage
        {
            get { return _progressBar.Value; }
            // The same clamp as on the splash: 55 stays 55 and 250 becomes 100.
            set { _progressBar.Value = Math.Max(0, Math.Min(100, value)); }
        }
    }
}
