/*
 * Passes each logging call, and the current log level, straight through to the static DebugMsgOut
 * class in the AddIn library, so code in this namespace can log without referring to that class
 * directly.
 */
using System;
using Rennetor.ComAddIn.AddIn;

namespace Rennetor.ComAddIn.ZalviTia.Common {
    public static class DebugMsgOutputer {

        /// <summary>
        /// The level is held only by DebugMsgOut, so setting it here changes it for all code that
        /// logs through that class.
        /// </summary>
        public static Rennetor.ComAddIn.AddIn.LogLevel CurrentLogLevel {
            get { return DebugMsgOut.CurrentLogLevel; }
            set { DebugMsgOut.CurrentLogLevel = value; }
        }   

        public static void writeToFile(string msg, Rennetor.ComAddIn.AddIn.LogLevel logLevel) {     
            DebugMsgOut.writeToFile(msg, logLevel);
        }

        public static void writeExceptionToFile(System.Exception ex, Rennetor.ComAddIn.AddIn.LogLevel logLevel) {
            DebugMsgOut.writeExceptionToFile(ex, logLevel);
        }

        /// <summary>
        /// The "2" variants go to the DebugMsgOut methods of the same name, and how they differ
        /// from the plain ones is decided there.
        /// </summary>
        public static void writeToFile2(string msg, Rennetor.ComAddIn.AddIn.LogLevel logLevel) {
            DebugMsgOut.writeToFile2(msg, logLevel);
        }

        public static void writeExceptionToFile2(System.Exception ex, Rennetor.ComAddIn.AddIn.LogLevel logLevel) {
            DebugMsgOut.writeExceptionToFile2(ex, logLevel);
        }

        /// <summary>
        /// The overloads without a level leave the choice of level to DebugMsgOut.
        /// </summary>
        public static void writeToFile(string msg) {
            DebugMsgOut.writeToFile(msg);
        }

        public static void writeExceptionToFile(System.Exception ex) {
            DebugMsgOut.writeExceptionToFile(ex);
        }

        public static void writeExceptionToFile2(System.Exception ex) {
            DebugMsgOut.writeExceptionToFile2(ex);
        }


    }

}
