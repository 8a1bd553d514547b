/*
 * A Windows Forms window with its border, control box, size grip and outer margin all removed.
 */
using System.Windows.Forms;

namespace zalvitia.Forms
{
    internal class FeatureTabForm : Form
    {
        public FeatureTabForm()
        {

            this.ControlBox = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Margin = new Padding(0);
            this.FormBorderStyle = FormBorderStyle.None;
        }
    }
}
