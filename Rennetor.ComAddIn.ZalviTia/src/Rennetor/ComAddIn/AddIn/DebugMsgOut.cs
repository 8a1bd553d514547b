using System;
using System.IO;

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Importance of a log message; a message is written when its level is not above
    /// DebugMsgOut.CurrentLogLevel. Lower values are more important.
    /// </summary>
    public enum LogLevel
    {
        Always, ExceptionsOnly, LOG_ERROR_CRITICAL, ERROR, Error, DebugError, Warning,
        RELEASE, NORMAL, Normal, INFO, Info, Verbose, DEBUG, DEBUGGING
    }

    /// <summary>
    /// Target processor architecture of the build.
    /// </summary>
    public enum CompiledPlatform
    {
        x86,
        x64
    }

    /// <summary>
    /// Log sink of the add-in: appends messages and exceptions to a log file in the temp folder.
    /// </summary>
    public static class DebugMsgOut
    {
        private static readonly object _lock = new object();

        public static LogLevel CurrentLogLevel { get; set; } = LogLevel.Normal;

        public static string LogFile { get; set; } = Path.Combine(Path.GetTempPath(), "rennetor_livelink_sw.log");

        public static void writeToFile(string msg)
        {
            writeToFile(msg, LogLevel.Normal);
        }

        public static void writeToFile(string msg, LogLevel logLevel)
        {
            if (logLevel > CurrentLogLevel)
            {
                return;
            }
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + logLevel + "] " + msg + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // A log that cannot be written must not stop the add-in.
            }
        }

        public static void writeToFile2(string msg)
        {
            writeToFile(msg, LogLevel.Normal);
        }

        public static void writeToFile2(string msg, LogLevel logLevel)
        {
            writeToFile(msg, logLevel);
        }

        public static void writeExceptionToFile(Exception ex)
        {
            writeExceptionToFile(ex, LogLevel.ExceptionsOnly);
        }

        public static void writeExceptionToFile(Exception ex, LogLevel logLevel)
        {
            writeToFile(ex == null ? "(null exception)" : ex.ToString(), logLevel);
        }

        public static void writeExceptionToFile2(Exception ex)
        {
            writeExceptionToFile(ex, LogLevel.ExceptionsOnly);
        }

        public static void writeExceptionToFile2(Exception ex, LogLevel logLevel)
        {
            writeExceptionToFile(ex, logLevel);
        }
    }

    /// <summary>
    /// Platform of the running process and the debug switch kept in the registry.
    /// </summary>
    public static class PlatformHelperBase
    {
        public static CompiledPlatform getPlatform()
        {
            return Environment.Is64BitProcess ? CompiledPlatform.x64 : CompiledPlatform.x86;
        }

        /// <summary>
        /// True when HKCU\SOFTWARE\Rennetor\RENNETOR40\COMADDINJAVADEBUG is "1".
        /// </summary>
        public static bool GetDebugRegistrySetting()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Rennetor\RENNETOR40"))
                {
                    return key != null && "1".Equals(key.GetValue("COMADDINJAVADEBUG") as string);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
