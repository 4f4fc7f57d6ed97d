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

            string[] lines = File.ReadAllLines(path);
            Assert.Equal(513, lines.Length);
            Assert.Equal("line 512", lines[512]);
        }
    }
}
