/*
 * Builds in code a fixed-border message form that shows a localized message followed by the
 * selection name, with an OK button below it.
 */
using System.Windows.Forms;

namespace zalvitia.UserControls
{
    /// <summary>
    /// Tells the user that a selection name is already used or not valid.
    /// </summary>
    public class NameErrorDialog : Form
    {
        public NameErrorDialog(string selectionName)
        {
            Text = "RENNETOR";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // AutoSize with GrowAndShrink sizes the form to the panel, so a long selection name
            // widens the dialog instead of being cut off.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var layout = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            layout.Controls.Add(new Label { Text = Rennetor.ComAddIn.ZalviTia.Common.LocalizationHelper.Localize("The_name_already_exists_or_is_invalid") + ": " + selectionName, AutoSize = true });
            layout.Controls.Add(ok);
            Controls.Add(layout);
            // Enter presses OK. Because OK's DialogResult is set, a form shown with ShowDialog
            // closes and returns OK.
            AcceptButton = ok;
        }
    }
}
