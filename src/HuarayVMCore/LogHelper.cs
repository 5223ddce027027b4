/*
 * Formats each message with a timestamp and its level. Under one lock, it writes the line to the
 * console and, when file output is enabled, appends it to a file named for the day in a Logs
 * folder under the program's base directory. Messages below MinLogLevel are dropped before
 * formatting.
 */
using System;
using System.IO;
using System.Text;

namespace HuarayVMCore
{
    public enum LogLevel
    {
        Info,
        Error
    }

    /// <summary>
    /// Writes log lines to the console and to a dated file in the Logs folder beside the program.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _lock = new object();

        public static bool EnableConsoleOutput { get; set; } = true;
        /// <summary>
        /// Off by default, so at start only console output is on.
        /// </summary>
        public static bool EnableFileOutput { get; set; }
        public static LogLevel MinLogLevel { get; set; } = LogLevel.Info;

        public static void LogInfo(string message)
        {
            Write(LogLevel.Info, message);
        }

        public static void LogError(string message)
        {
            Write(LogLevel.Error, message);
        }

        public static void LogError(string message, Exception ex)
        {
            Write(LogLevel.Error, message + Environment.NewLine + ex);
        }

        private static void Write(LogLevel level, string message)
        {
            // Compares enum order: Info is below Error, so setting MinLogLevel to Error drops Info
            // lines.
            if (level < MinLogLevel) return;

            DateTime now = DateTime.Now;
            string line = string.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}] [{1}] {2}", now, level, message);
            // Lines come from the camera's thread as well as the UI's.
            lock (_lock)
            {
                if (EnableConsoleOutput)
                {
                    Console.WriteLine(line);
                }
                if (EnableFileOutput)
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                    // CreateDirectory does nothing when the folder already exists, so it can run
                    // for every line.
                    Directory.CreateDirectory(dir);
                    // The file name comes from the line's own timestamp, so a line written just
                    // after midnight goes into the new day's file.
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyy-MM-dd") + ".log"), line + Environment.NewLine, Encoding.UTF8);
                }
            }
        }
    }
}
