/*
 * Buffers log lines per target file and flushes them every five seconds from a timer, when a
 * file's buffer passes 512 lines, and from the finalizer. A flush passes the lines to
 * ServerProxy.GetCurrent() when that returns an object, otherwise appends them to the file.
 * AddTrace and both SendEvents overloads are Synchronized, so they share one lock on the instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Timers;

namespace Viking.Log
{
    internal class LogFileManager
    {
        private class FileBuffer
        {
            public List<string> lines = new List<string>();
            public List<string> tempLines = new List<string>();
            /// <summary>
            /// Set while a flush runs; lines added meanwhile go to tempLines and move into lines
            /// when the flush ends.
            /// </summary>
            public bool sendingData = false;
        }

        private Dictionary<string, FileBuffer> buffer = new Dictionary<string, FileBuffer>();
        private Timer timer = null;

        public LogFileManager()
        {
            timer = new Timer(5000);
            timer.Enabled = true;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }
        ~LogFileManager()
        {
            timer.Enabled = false;
            SendEvents();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddTrace(string filePath, string message)
        {
            if (!buffer.ContainsKey(filePath))
                buffer.Add(filePath, new FileBuffer());
            // The lock is reentrant, so sendingData can only be seen set here when a flush on the
            // same thread calls back into AddTrace.
            if (buffer[filePath].sendingData)
                buffer[filePath].tempLines.Add(message);
            else
            {
                buffer[filePath].lines.Add(message);
                // The flush happens on the 513th buffered line.
                if (buffer[filePath].lines.Count > 512)
                {
                    // Send events into file
                    SendEvents(filePath);
                }
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SendEvents()
        {
            foreach (string filePath in buffer.Keys)
            {
                SendEvents(filePath);
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SendEvents(string filePath)
        {
            FileBuffer fb = buffer[filePath];
            if (fb.sendingData) return;
            fb.sendingData = true;
            try
            {
                if (ServerProxy.GetCurrent() == null)
                {
                    using (StreamWriter sw = new StreamWriter(filePath, true))
                    {
                        foreach (string str in fb.lines)
                        {
                            sw.WriteLine(str);
                        }
                    }
                }
                else
                {
                    ServerProxy.GetCurrent().Add(filePath, fb.lines.ToArray());
                }
            }
            finally
            {
                // Runs even if the write threw, so a failed flush discards its lines.
                fb.lines.Clear();
                fb.sendingData = false;

                fb.lines.AddRange(fb.tempLines.ToArray());
                fb.tempLines.Clear();
            }
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stopping the timer keeps a second tick from starting during this flush; finally
                // restarts it even if the flush throws.
                timer.Stop();
                SendEvents();
            }
            finally
            {
                timer.Start();
            }
        }
    }
}
