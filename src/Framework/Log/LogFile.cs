/*
 * Passes log messages to one LogFileManager, which is created on first use, held in a static field
 * and shared by every LogFile instance; each LogFile only supplies its file's absolute path with
 * each message.
 */
using System.IO;

namespace Viking.Log
{
    /// <summary>
    /// Write trace into a file
    /// </summary>
    public class LogFile
    {
        #region Statics
        private static LogFileManager logManager = null;
        private static object padLock = "For locking";

        private LogFileManager GetLogManager()
        {
            if (logManager == null)
            {
                lock (padLock)
                {
                    // Checked again inside the lock so two threads that both saw null create only
                    // one manager.
                    if (logManager == null)
                    {
                        logManager = new LogFileManager();
                    }
                }
            }
            return logManager;
        }
        #endregion

        private string fileName;

        public LogFile(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            this.fileName = fi.FullName;
        }

        /// <summary>
        /// Write a message into the log file
        /// </summary>
        /// <param name="message">Message to write</param>
        public void WriteLine(string message)
        {
            GetLogManager().AddTrace(fileName, message);
        }
    }
}
