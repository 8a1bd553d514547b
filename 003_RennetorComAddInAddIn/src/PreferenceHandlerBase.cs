namespace Rennetor.ComAddIn.AddIn
{
	/// <summary>
	/// A base class for defining a preference handler for Java.
	/// </summary>
	public class PreferenceHandlerBase
	{
		public static string SetPreference(string preferenceName, string preferenceType, string preferenceValue)
		{
			Bridge.BridgeCommands.CallJavaCmds commandId = Bridge.BridgeCommands.CallJavaCmds.SETPREF;

			string[] arguments = new string[3]{preferenceName, preferenceType, preferenceValue};
			
			return Bridge.BridgeCommands.CallJava(commandId, arguments);
		}
    }
}
