/*
 * Hosts an ActiveX control in a WinForms dialog whose size and lifetime are kept in step with the
 * Java side over the bridge. Create builds a dialog and registers it in a static table under its
 * desktop and view tags, and CloseOpenDialog looks a dialog up there to close it when Java asks.
 * On load, the control's window handle is sent to Java, which answers with the preferred size. On
 * closing, the control is disposed, the table entry is dropped and Java is told the dialog was
 * cancelled. Calls the control makes toward Java are forwarded through JavaBridge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Rennetor.ComAddIn.ActiveX;
using Rennetor.ComAddIn.Bridge;

namespace Rennetor.ComAddIn.AddIn
{
    public class MphDialog : Form
    {
        #region member vars
        /// <summary>
        /// Keyed by the desktop tag followed directly by the view tag, so the pairs "ab","c" and
        /// "a","bc" share the key "abc". A second Create for a key already present throws from
        /// Dictionary.Add after the dialog has been constructed.
        /// </summary>
        private static Dictionary<string, MphDialog> currentOpenModalDialogs 
            = new Dictionary<string, MphDialog>();

        private string desktopTag, viewTag;

        // flag to know if the Java gets informed on closing the forms
        private static bool onClosingInformsJava = true;
        #endregion

        #region static
        internal static MphDialog Create(
            string tag, 
            string viewTag, 
            string title, 
            string iconPath)
        {
            MphDialog mphDlg = new MphDialog(tag, viewTag, title, iconPath);
            currentOpenModalDialogs.Add(tag + viewTag, mphDlg);
            return mphDlg;
        }

        internal static void CloseOpenDialog(string desktopTag, string viewTag)
        {
            // used to close a dialog triggered from Java
            String key = desktopTag + viewTag;
            // FormClosing, which Close raises, already removes the key, so the Remove below finds
            // nothing and returns false.
            if (currentOpenModalDialogs.ContainsKey(key))
            {
                MphDialog dlg = currentOpenModalDialogs[key];
                dlg.Close();
                currentOpenModalDialogs.Remove(key);
            }
        }
        #endregion

        #region interface
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="DocumentTag">Java tag for the Mph desktop</param>
        /// <param name="ViewTag">Java tag for the view of the Mph desktop</param>
        /// <param name="Title">dialog title</param>
        /// <param name="IconPath">dialog icon</param>
        protected MphDialog(
            string DocumentTag,
            string ViewTag,
            string Title, 
            string IconPath)
        {
            desktopTag = DocumentTag;
            viewTag = ViewTag;
            this.Text = Title;
            // A null IconPath throws here, and an empty one keeps the default icon.
            if(IconPath.Length > 0)
            {
                this.Icon = GetIconFromImage(IconPath);
            }

            InitializeComponent();
        }

        /// <summary>
        /// Returns an <a>Icon</a> object from a image file
        /// </summary>
        /// <param name="SourceFile">image file</param>
        /// <returns></returns>
        public static Icon GetIconFromImage (string SourceFile) 
        {  
            // A file that loads as something other than a Bitmap fails the cast and, like any load
            // error, yields null.
            try
            { 
                Image MyImage = Image.FromFile(SourceFile); 
                Bitmap MyBitmap = (Bitmap)MyImage; 
                return Icon.FromHandle(MyBitmap.GetHicon()); 
            } 
            
            catch(Exception)
            {}  

            return null; 
        } 

        #endregion

        #region ui
        private void MphDialog_Load(object sender, EventArgs e)
        {
            // Reading Handle creates the control's window if it does not exist yet, so Java
            // receives a live handle.
            IntPtr handle = activeXCtrl.Handle;

            // Set new size    
            string[] sizeString 
                = BridgeCommands.CallJava(BridgeCommands.CallJavaCmds.GETPREFSIZE, 
                                          new string[] { desktopTag, viewTag, handle.ToString() })
                                .Split(new char[] { ',' });
            // Java replies "width,height" for the client area, and adding the frame size gives the
            // outer size. For example, the reply "400,300" with a 16 by 39 frame gives 416 by 339.
            // A reply without a comma or with non-numeric parts throws.
            Size sizeDiff = this.Size - this.ClientSize;
            this.Width = int.Parse(sizeString[0]) + sizeDiff.Width;
            this.Height = int.Parse(sizeString[1]) + sizeDiff.Height;

            BridgeCommands.SWTEvents = true;
        }

        private void MphDialog_Resize(object sender, EventArgs e)
        {
            activeXCtrl.Width = this.ClientSize.Width;
            activeXCtrl.Height = this.ClientSize.Height;
        }

        private void MphDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Remove the desktop from the list of current open windows
            string key = desktopTag + viewTag;
            activeXCtrl.Dispose();
            currentOpenModalDialogs.Remove(key);

            // While the flag is set, every close, including one from CloseOpenDialog, reports
            // "cancel" to Java.
            if (onClosingInformsJava)
            {
                BridgeCommands.CallJava(BridgeCommands.CallJavaCmds.CLOSEPREFWINDOW,
                                        new string[] { desktopTag, viewTag, "cancel" });
            }
        }

        private string activeXCtrl_CallJavaCalled(string commandId, string[] arguments)
        {
            // Any exception from the bridge becomes an empty reply for the control.
            string jRet = string.Empty;

            try
            {
                jRet = JavaBridge.CallJava(commandId, arguments);
            }
            catch (Exception)
            {
            }

            return jRet;
        }

        #endregion

        #region designer
        private System.ComponentModel.IContainer components;
        private ActiveXCtrl activeXCtrl;

        private void InitializeComponent()
        {
            this.activeXCtrl = new ActiveXCtrl();
            this.SuspendLayout();
            // 
            // activeXCtrl
            // 
            this.activeXCtrl.AutoValidate = AutoValidate.EnablePreventFocusChange;
            this.activeXCtrl.DelayRepaint = false;
            this.activeXCtrl.Location = new Point(0, 1);
            this.activeXCtrl.Margin = new Padding(0);
            this.activeXCtrl.Name = "activeXCtrl";
            this.activeXCtrl.ResizeActivexOnEvent = true;
            this.activeXCtrl.Size = new Size(284, 261);
            this.activeXCtrl.TabIndex = 1;
            this.activeXCtrl.CallJavaCalled += new ActiveXCtrl.CallJavaHandler(this.activeXCtrl_CallJavaCalled);
            // 
            // MphDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 264);
            this.Controls.Add(this.activeXCtrl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(100, 100);
            this.Name = "MphDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Show;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.MphDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.MphDialog_FormClosing);
            this.Resize += new EventHandler(this.MphDialog_Resize);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
