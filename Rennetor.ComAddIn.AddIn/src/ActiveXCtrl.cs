using System;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.ActiveX
{
    /// <summary>
    /// Host control into which the simulation desktop embeds one of its views; the view gets the
    /// control's window handle and is kept at the control's size.
    /// </summary>
    public class ActiveXCtrl : UserControl
    {
        public delegate string CallJavaHandler(string commandId, string[] arguments);

        /// <summary>
        /// Raised for calls that the embedded view makes into the desktop.
        /// </summary>
        public event CallJavaHandler CallJavaCalled;

        /// <summary>
        /// While true the control does not paint its background, so the embedded view is not
        /// overdrawn during a resize.
        /// </summary>
        public bool DelayRepaint { get; set; }

        /// <summary>
        /// When true the embedded views follow the control's size.
        /// </summary>
        public bool ResizeActivexOnEvent { get; set; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (!DelayRepaint)
            {
                base.OnPaintBackground(e);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (ResizeActivexOnEvent)
            {
                foreach (Control child in Controls)
                {
                    child.Bounds = ClientRectangle;
                }
            }
        }
    }
}
