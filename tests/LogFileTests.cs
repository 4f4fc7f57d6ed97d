/*
 * Checks that LogFile lines reach the file in order, that 513 lines are written at once, and that
 * four threads, each with its own LogFile on one path, lose no lines. WaitForLines polls the file
 * because lines can be written later by a timer.
 */
using System;
using System.IO;
using System.Threading;
using Viking.Log;
using Xunit;

namespace Viking.Tests
{
    public class LogFileTests
    {
        public static string[] WaitForLines(string path, int count)
        {
            // Polls up to 100 times at 100 ms, about 10 s, then returns whatever the file holds,
            // or an empty array if it never appeared, so a short count fails in the assertion and
            // not here.
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(path) && File.ReadAllLines(path).Length >= count) break;
                Thread.Sleep(100);
            }
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void LinesReachTheFileInOrderByTheTimer()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            LogFile log = new LogFile(path);
            log.WriteLine("first");
            log.WriteLine("second");
            log.WriteLine("third");

            Assert.Equal(new[] { "first", "second", "third" }, WaitForLines(path, 3));
        }

        [Fact]
        public void MoreThan512LinesAreWrittenAtOnce()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            LogFile log = new LogFile(path);
            for (int i = 0; i < 513; i++) log.WriteLine("line " + i);

            // The file is read with no waiting: all 513 lines, one more than 512, must already be
            // on disk when the last WriteLine returns.
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(513, lines.Length);
            Assert.Equal("line 512", lines[512]);
        }

        [Fact]
        public void LinesFromSeveralThreadsAreAllWritten()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            Thread[] threads = new Thread[4];
            for (int t = 0; t < threads.Length; t++)
            {
                threads[t] = new Thread(() => { LogFile log = new LogFile(path); for (int i = 0; i < 5000; i++) log.WriteLine("line " + i); });
                threads[t].Start();
            }
            foreach (Thread thread in threads) thread.Join();

            // 4 threads times 5000 lines gives 20000; waiting covers lines still held for the
            // timer after the threads have ended.
            Assert.Equal(20000, WaitForLines(path, 20000).Length);
        }
    }
}
