using System;
using System.IO;

namespace Viking.Log
{
    /// <summary>
    /// Logging server: appends the lines sent by the clients to the files on the server's machine
    /// </summary>
    public class LoggingServer : MarshalByRefObject, ILoggingServer
    {
        private static object padLock = "For locking";

        /// <summary>
        /// Answers the time elapsed, in ticks, since the client sent the ping
        /// </summary>
        /// <param name="dateTimeTicks">The client's time when it sent the ping</param>
        public long Ping(long dateTimeTicks)
        {
            return DateTime.Now.Ticks - dateTimeTicks;
        }

        /// <summary>
        /// Appends lines into a file
        /// </summary>
        /// <param name="fullFileName">Full path of the file</param>
        /// <param name="lines">Lines to write</param>
        public void Add(string fullFileName, string[] lines)
        {
            lock (padLock)
            {
                using (StreamWriter sw = new StreamWriter(fullFileName, true))
                {
                    foreach (string str in lines)
                    {
                        sw.WriteLine(str);
                    }
                }
            }
        }
    }
}
