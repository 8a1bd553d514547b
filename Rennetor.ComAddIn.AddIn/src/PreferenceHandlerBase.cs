/*
 * Sends one preference to Java as a SETPREF bridge command with name, type and value in that
 * order, and returns Java's reply unchanged.
 */
namespace Rennetor.ComAddIn.AddIn
{
	/// <summary>
	/// A base class for defining a preference handler for Java.
	/// </summary>
	public class PreferenceHandlerBase
	{
		public static string SetPreference(string preferenceName, string preferenceType, string preferenceValue)
		{
			BridgeCommands.CallJavaCmds commandId = BridgeCommands.CallJavaCmds.SETPREF;

			string[] arguments = new string[3]{preferenceName, preferenceType, preferenceValue};
			
			return BridgeCommands.CallJava(commandId, arguments);
		}
    }
}
