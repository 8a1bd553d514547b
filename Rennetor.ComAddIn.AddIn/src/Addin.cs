/*
 * Sets up a desktop add-in that runs a Java side through a bridge. The constructor stores the
 * product name and itself in statics, finds the folder of its own assembly, and points a license
 * environment variable at a file under CsRoot. Activate starts the bridge: it registers the dialog
 * commands, routes calls from Java to BridgeCmdMgr.CallDotNet, reads a debug flag from the
 * registry, deletes the product's configuration folder, then initializes JavaBridge. DeActivate
 * undoes this in reverse: it asks Java to shut down its server, disposes the commands and timer,
 * and destroys the bridge.
 */
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using System;


namespace Rennetor.ComAddIn.AddIn
{
	
	public class Addin
	{
		
		public const string VersionName = "v42a";
		private static string _productName;
		/// <summary>
		/// Holds the most recently constructed instance, so Instance returns null until a
		/// constructor has run.
		/// </summary>
		private static Addin _addInInstance;
		private string _assyRoot;
		private string settingsDir;
		
		
		
		public Addin(string productName)
		{
			Addin._productName = productName;
			Addin._addInInstance = this;
			System.Reflection.Assembly assy = System.Reflection.Assembly.GetAssembly(this.GetType());
			if ((assy != null))
			{
				// If the assembly cannot be found, _assyRoot stays null and is passed to
				// JavaBridge.Initialize as null.
				_assyRoot = System.IO.Path.GetDirectoryName(assy.Location);
			}
			// The path is joined with a backslash: a CsRoot of "C:\X" gives
			// "C:\X\license\license.dat".
			System.Environment.SetEnvironmentVariable("LMCOMSOL_LICENSE_FILE", (CsRoot + "\\license\\license.dat"));
		}
		
        /// <summary>
        /// Developer mode: the add-in shows its development menus. Off unless a host sets it.
        /// </summary>
        public static bool DevelopMode { get; set; }

        public static Addin Instance
        {
            get
            {
                return _addInInstance;
            }
        }

        public static string ProductName
        {
            get
            {
                return Addin._productName;
            }
        }
		
		public string CsRoot
		{
			get
			{
				return CsPaths.CsRoot;
			}
		}
		
		public string CsSettingsDir
		{
			get
			{
				return CsPaths.CsSettingsFolder;
			}
		}
		
		
		
		public virtual void Activate()
		{
			InitializeJavaBridge(CsRoot);
		}
		
		public virtual void DeActivate()
		{
			// Java is told to shut down while the bridge still exists; disposing the commands
			// afterwards sets the command table to null.
			BridgeCommands.CallJava(BridgeCommands.CallJavaCmds.SHUTDOWNSERVER, "desktop1");
			BridgeCommands.Dispose();
			Rennetor.ComAddIn.Bridge.JavaBridge.Destroy();
		}
		
		public void InitializeJavaBridge(string csRoot)
		{
			BridgeCommands.Initialize();
			// Calls from Java reach the handlers registered by BridgeCommands.Initialize through
			// this handler, so registration comes first.
			Rennetor.ComAddIn.Bridge.JavaBridge.CallDotNetFunc += new Rennetor.ComAddIn.Bridge.CallDotNetDelegate(BridgeCmdMgr.CallDotNet);
			bool debug = GetDebugRegistrySetting();
			
			//delete configuration folder before swt application
			System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(CsSettingsDir + "/configuration/" + ProductName);
			// The configuration folder is removed before the bridge starts; a failed delete is
			// ignored so that startup continues.
			if (info.Exists)
			{
				try
				{
					info.Delete(true);
				}
				catch (System.Exception)
				{ }
			}
			
			Rennetor.ComAddIn.Bridge.JavaBridge.Initialize(csRoot, _assyRoot, ProductName, debug);
		}
		
        /// <summary>
        /// Returns true only when the HKCU key exists and its string value is exactly "1"; a
        /// missing key or value gives false.
        /// </summary>
        private bool GetDebugRegistrySetting()
        {
            string subkey = "SOFTWARE\\Rennetor\\RENNETOR40";
            RegistryKey diagnosticKey = Registry.CurrentUser.OpenSubKey(subkey);
            if (diagnosticKey != null)
            {
                string val = (string)diagnosticKey.GetValue("COMADDINJAVADEBUG");
                if (val != null && val.Equals("1"))
                {
                    return true;
                }
            }
            return false;
        }
	}
}
