/*
 * A single-method contract for bridge command handlers. The signature fixes only string arguments
 * in and one string out, so each implementation checks its own argument count.
 */
namespace Rennetor.ComAddIn.AddIn
{
	/// <summary>
	/// Represents a command handler for requests sent from Java.
	/// 
	/// The command is executed from the Execute method. Return a string or null from
	/// the method to signal the execution state to the caller in the Java application.
	/// 
	/// The arguments array must have a size matching the count of arguments expected by
	/// the corresponding Java method call.
	/// </summary>
	public interface BridgeCommand
	{
		string Execute(params string[] Arguments);
	}
}
