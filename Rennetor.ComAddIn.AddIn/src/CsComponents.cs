/*
 * Holds the BridgeCommand handlers that Java reaches through CallDotNet to show WinForms dialogs;
 * each returns its result as a string. Arguments are positional strings. A wrong count or an
 * unknown option throws ArgumentException, which CallDotNet turns into an "ERROR:" string. An
 * empty return means the dialog was closed without a choice or there is nothing to report.
 */
using System.Windows.Forms;

namespace Rennetor.ComAddIn.AddIn
{
    public class CreateDialogViewCmd : BridgeCommand
    {
        /// <summary>
        /// Expects desktop tag, view tag, title and icon path, plus an optional fifth argument
        /// "NOTMODAL" in any case. With fewer than four arguments, indexing throws. A modal dialog
        /// returns the DialogResult name, such as "OK" or "Cancel"; a non-modal dialog returns ""
        /// at once.
        /// </summary>
        public string Execute(params string[] Arguments)
        {
            string desktopTag = Arguments[0];
            string viewTag = Arguments[1];
            string title = Arguments[2];
            string iconPath = Arguments[3];

            MphDialog d = MphDialog.Create(desktopTag, viewTag, title, iconPath);

            if (Arguments.Length > 4 && Arguments[4].ToUpper().Equals("NOTMODAL"))
            {
                d.Show();
                return string.Empty;
            }

            DialogResult invokeResult = d.ShowDialog();
            return invokeResult.ToString();
        }
    }

    public class CloseModalDialogCmd : BridgeCommand
    {
        /// <summary>
        /// Needs exactly the desktop tag and the view tag that identify the dialog to close.
        /// </summary>
        public string Execute(params string[] Arguments)
        {
            if (Arguments.Length != 2)
            {
                throw new System.ArgumentException("Wrong number of arguments to 'CloseModalDialogCmd'");
            }

            string desktopTag = Arguments[0];
            string viewTag = Arguments[1];
            MphDialog.CloseOpenDialog(desktopTag, viewTag);

            return string.Empty;
        }
    }

    public class SelectFileCmd : BridgeCommand
    {
        /// <summary>
        /// Expects title, initial directory, operation code ("0" for open, "1" for save) and
        /// filter. An empty directory or filter keeps the dialog's defaults. Returns the chosen
        /// path, or "" when the dialog is cancelled.
        /// </summary>
        public string Execute(params string[] Arguments)
        {
            if (Arguments.Length != 4)
            {
                throw new System.ArgumentException("Wrong number of arguments to 'SelectFileCmd'");
            }

            string title = Arguments[0];
            string dir = Arguments[1];
            string opCode = Arguments[2];
            string filter = Arguments[3];

            FileDialog d;
            if (opCode == "0")
            {
                d = new OpenFileDialog();
            }
            else if (opCode == "1")
            {
                d = new SaveFileDialog();
            }
            else
            {
                throw new System.ArgumentException("SelectFileCmd received unknown operation parameter = " + opCode);
            }

			d.Title = title;
			
			if (dir.Length > 0)
			{
				d.InitialDirectory = dir;
			}

			if (filter.Length > 0)
			{
				d.Filter = filter;
			}

			if (d.ShowDialog() == DialogResult.OK)
			{
				return d.FileName;
			}
			else
			{
				return System.String.Empty;
			}

        }
    }

    public class SelectColorCmd : BridgeCommand
    {
        /// <summary>
        /// Expects red, green and blue as decimal strings. They are applied only when all three are
        /// non-empty. A parse failure, or a value outside 0–255 that makes FromArgb throw, is
        /// ignored and the default colour is kept. On OK it returns, for example, "255 128 0".
        /// </summary>
        public string Execute(params string[] Arguments)
        {
            if (Arguments.Length != 3)
            {
                throw new System.ArgumentException("Wrong number of arguments to 'SelectColorCmd'");
            }

            ColorDialog d = new ColorDialog();
			d.AllowFullOpen = true;
            d.AnyColor = true;
            d.SolidColorOnly = false;

            if (Arguments[0].Length > 0 && Arguments[1].Length > 0 && Arguments[2].Length > 0)
            {

                try
                {
                    int r = System.Int32.Parse(Arguments[0]);
                    int g = System.Int32.Parse(Arguments[1]);
                    int b = System.Int32.Parse(Arguments[2]);

                    d.Color = System.Drawing.Color.FromArgb(255, r, g, b);
                }
                catch (System.Exception)
                { }
			}
			
			DialogResult r1 = d.ShowDialog();
			
			if (r1 == DialogResult.OK)
			{
					return (d.Color.R + " " + d.Color.G + " " + d.Color.B);
			}
			else
			{
					return System.String.Empty;
			}
        }
    }

}
