/*
 * Gives enum names to the bridge command ids. Each member's ToString text is the string sent or
 * looked up, so renaming a member changes the id. Initialize registers the four dialog handlers
 * and creates a disabled 100 ms WinForms timer. Once SWTEvents turns the timer on, each tick sends
 * UPDATESWT to Java and pumps pending window messages. Dispose stops the timer and clears the
 * command table.
 */
using System.Windows.Forms;
using System;

namespace Rennetor.ComAddIn.AddIn
{
    public static class BridgeCommands
    {
		
		/// <summary>
		/// Initialize registers handlers for four of these ids; CallDotNet answers any other id
		/// with an "Unknown command" error unless a handler has been added through AddCommand.
		/// </summary>
		public enum CallDotnetCmds
		{
			CREATEMPHTREE,
			CREATEFEATUREGROUP,
			ADDMENU,
			CREATEDIALOGVIEW,
			CLOSEMODALDIALOG,
			SELECTFILE,
			SELECTCOLOR,
			REDRAWACTIVEVIEW,
			SETRENDERMODE,
			CREATEMENUCMDCROUP,
			ADDMENUCMD,
			UPDATETOOLBARS,
			CREATEMESSAGEAREA,
			ISGEOMPRESENTINHOST,
			SENDGEOMTOHOST,
			CHANGESELECTIONFILTER,
			HIGHLIGHTSELECTED,	
			PROMPTFORSTORAGE,
			SETUPCOMSOLDOC,
			ISSETTINGSPANEENABLED,
			SELECTPROPERTYPAGETAB,
			GETEXTERNALSAVEDATA,
			PREFERENCECHANGED,
			TESTCALL,
			PROGRESSCHANGE,
			CREATERESULTSAREA,
			SHOWRESULTS,
			SHOWMESSAGES,
			CREATETOOLBARS,
			SETTOGGLESTATE,
			CHANGEMOUSELISTENER,
			OPENLIBRARYMODEL,
			SAVECHANGES,
			GETRENDERCANVASSIZE,
			SHOWTESTRUNNER,
			CREATETESTRUNNERAREA,
			DIALOGBUTTONCLICKED,
			GETEXTERNALRESOURCESTRING
		}
		
		/// <summary>
		/// ToString yields the member name exactly as written, including the mixed-case last two
		/// members.
		/// </summary>
		public enum CallJavaCmds
		{
			SIZECHANGED,
			UPDATESWT,
			VIEWCLOSING,
			TRIGGERACTION,
			GETFLVERSION,
			GETALLICONPATHS,
			DIALOGCREATED,
			FILTERMESSAGE,
			ACTIVEXGOTFOCUS,
			ACTIVEXNAVIGATIONKEYEVENT,
			SELECTIONCHANGED,
			TRANSFERGEOM,
			INVOKEBIDIRANDTRANSFERGEOM,
			CHANGEMESHVIEWSTATE,
			STARTNEWANALYSIS,
			ADDSAVEDATA,
			RESETSAVEDATA,
			LOADMODEL,
			SETPREFERENCE,
			GETSTOREDFILES,
			POSTPROCCLICK,
			SAVEPREFERENCES,
			SHUTDOWNSERVER,
			CONVERTTOPARASOLID,
			GETUNITSINCOMSOL,
			SAVEMPHCMD,
			SETPREF,
			GETPREFSIZE,
			CLOSEPREFWINDOW,
			GetResourceLocationVersion,
			GetResourceLocationIcons
		}
		
		private static System.Windows.Forms.Timer swtTimer;
		
		/// <summary>
		/// Works only between Initialize and Dispose, because swtTimer is null outside that span.
		/// </summary>
		public static bool SWTEvents
		{
			get
			{
					return swtTimer.Enabled;
			}
			set
			{
					swtTimer.Enabled = value;
			}
		}

		public static void Initialize()
		{
			AddCommand(CallDotnetCmds.CREATEDIALOGVIEW, new CreateDialogViewCmd());
			AddCommand(CallDotnetCmds.CLOSEMODALDIALOG, new CloseModalDialogCmd());
			AddCommand(CallDotnetCmds.SELECTFILE, new SelectFileCmd());
			AddCommand(CallDotnetCmds.SELECTCOLOR, new SelectColorCmd());
			
			swtTimer = new System.Windows.Forms.Timer();
			// An interval of 100 ms gives about ten UPDATESWT calls per second while the timer is
			// enabled.
			swtTimer.Interval = 100;
			swtTimer.Enabled = false;
			swtTimer.Tick += new System.EventHandler(swtTimer_Tick);
		}

        public static void Dispose()
        {
            if (swtTimer != null)
            {
                swtTimer.Enabled = false;
                swtTimer = null;
            }

            BridgeCmdMgr.Dispose();
        }
		
		public static void AddCommand(CallDotnetCmds id, BridgeCommand Command)
		{
            BridgeCmdMgr.AddCommand(id.ToString(), Command);
		}
		
		public static void ReplaceCommand(CallDotnetCmds id, BridgeCommand Command)
		{
            BridgeCmdMgr.ReplaceCommand(id.ToString(), Command);
		}
		
		public static string CallJava(CallJavaCmds CommandId, params string[] Arguments)
		{
            return BridgeCmdMgr.CallJava(CommandId.ToString(), Arguments);
		}
		
		private static void swtTimer_Tick(System.Object sender, System.EventArgs e)
		{
			try
			{
				if (swtTimer.Enabled)
				{
					BridgeCommands.CallJava(CallJavaCmds.UPDATESWT);
					// Exceptions from the bridge call or from message pumping are swallowed so
					// that they do not escape the timer event.
					System.Windows.Forms.Application.DoEvents();
				}
			}
			catch(Exception)
			{}
		}
    }
}
