/*
 * Keeps a table from command id strings to BridgeCommand handlers for calls coming from Java, and
 * passes outgoing calls straight to JavaBridge. AddCommand and ReplaceCommand create the table
 * when it does not exist yet, and Dispose empties it and sets it to null.
 */
using System;
using System.Collections.Generic;

namespace Rennetor.ComAddIn.AddIn
{
    public static class BridgeCmdMgr
    {
		private static Dictionary<string, BridgeCommand> commands;


        public static void Dispose()
        {
            commands.Clear();
            commands = null;
        }

		public static void AddCommand(string id, BridgeCommand Command)
		{
			if (commands == null)
			{
				commands = new Dictionary<string, BridgeCommand>();
			}
			// Dictionary.Add throws ArgumentException when the id is already registered; use
			// ReplaceCommand to swap a handler.
			commands.Add(id, Command);
		}

		public static void ReplaceCommand(string id, BridgeCommand Command)
		{
			// When no table exists, the id is simply added; the existence check applies only to a
			// table that already exists.
			if (commands == null)
			{
				commands = new Dictionary<string, BridgeCommand>();
			}
			else if (!commands.ContainsKey(id))
			{
				throw new ArgumentException("The command id '" + id + "' does not exist");
			}
			commands[id] = Command;
		}

		/// <summary>
		/// Failures come back as strings instead of exceptions: an unknown id "FOO" gives "ERROR:
		/// CallDotNet('FOO', ...): Unknown command".
		/// </summary>
		public static string CallDotNet(string CommandId, params string[] Arguments)
		{
			if (!commands.ContainsKey(CommandId))
			{
				return "ERROR: CallDotNet('" + CommandId + "', ...): Unknown command";
			}

            BridgeCommand Command = commands[CommandId];
			try
			{
				return Command.Execute(Arguments);
			}
			catch (Exception err)
			{
                return "ERROR: CallDotNet('" + CommandId + "', ...): " + err.Message;
			}
		}

		public static string CallJava(string CommandId, params string[] Arguments)
		{
			return Rennetor.ComAddIn.Bridge.JavaBridge.CallJava(CommandId, Arguments);
		}
	}
}
