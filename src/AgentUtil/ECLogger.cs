/*
 * Every caller shares one static writer guarded by one lock. startECloggingEngine creates the
 * folder and opens the file for appending with autoflush, WriteLine formats and writes each line
 * under the lock, and stopECloggingEngine disposes the writer, after which writes are dropped
 * again. Failures go to the console and are not thrown to the caller.
 */
using System;
using System.IO;

namespace Uninstaller.AgentUtil
{
    /// <summary>
    /// Appends time-stamped lines to one log file. Level 1 writes info and error lines, 0 only
    /// errors. Until startECloggingEngine is called every call does nothing.
    /// </summary>
    public static class ECLogger
    {
        /// <summary>
        /// Start, stop and every write take this lock, so stop cannot dispose the writer while a
        /// line is being written.
        /// </summary>
        private static readonly object logLock = new object();
        private static StreamWriter logWriter;
        private static int logLevel;

        public static void startECloggingEngine(string fileName, string folder, int level)
        {
            try
            {
                lock (logLock)
                {
                    Directory.CreateDirectory(folder);
                    // Append keeps the lines of earlier runs, and FileShare.ReadWrite lets other
                    // processes open the file while this writer holds it.
                    logWriter = new StreamWriter(new FileStream(Path.Combine(folder, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    // Each line reaches the file as soon as it is written, without waiting for
                    // stop.
                    logWriter.AutoFlush = true;
                    logLevel = level;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("startECloggingEngine : Exception caught : {0}", ex.Message);
            }
        }

        public static void stopECloggingEngine()
        {
            lock (logLock)
            {
                if (logWriter != null)
                {
                    logWriter.Dispose();
                    logWriter = null;
                }
            }
        }

        public static void ErrorLog(string format, params object[] args)
        {
            WriteLine("ERROR", format, args);
        }

        public static void InfoLog(string format, params object[] args)
        {
            // Level 0 drops info lines, while ErrorLog writes at every level.
            if (logLevel >= 1)
                WriteLine("INFO", format, args);
        }

        private static void WriteLine(string level, string format, object[] args)
        {
            try
            {
                lock (logLock)
                {
                    if (logWriter == null)
                        return;
                    // Only calls with arguments go through string.Format, so "cleanup {DS} failed"
                    // is written as is instead of throwing a FormatException.
                    string message = (args != null && args.Length > 0) ? string.Format(format, args) : format;
                    logWriter.WriteLine("[{0:yyyy-MM-dd HH:mm:ss.fff}] [{1}] {2}", DateTime.Now, level, message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ECLogger : Exception caught : {0}", ex.Message);
            }
        }
    }
}
