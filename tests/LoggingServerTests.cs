/*
 * Starts the logging server program under mono and checks that lines written by a client end up in
 * the file the client named. The client runs in an AppDomain whose config sets useServer to true
 * and points at the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using Viking.Log;
using Xunit;

namespace Viking.Tests
{
    public class LoggingServerTests
    {
        [Fact]
        public void LinesOfAClientReachTheFileThroughTheServer()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            string clientConfig = Path.GetTempFileName();
            File.WriteAllText(clientConfig, TestDomain.VikingConfig(true, "tcp://localhost:5720/LoggingServer"));

            // The using only disposes the Process object, so the finally below Kills the server
            // itself.
            using (Process server = Programs.Start("mono", "LoggingServer", "net48", "LoggingServer.exe", ""))
            {
                try
                {
                    // Not unloaded: Mono 6.8 crashes when it unloads a domain that used remoting.
                    // The lines arrive by the 5 s timer.
                    TestDomain.Create(clientConfig, path).DoCallBack(WriteLines);
                    Assert.Equal(new[] { "from", "client" }, LogFileTests.WaitForLines(path, 2));
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        private static void WriteLines()
        {
            // TestDomain.Argument is the log path passed to Create, read inside the client domain.
            LogFile log = new LogFile(TestDomain.Argument);
            log.WriteLine("from");
            log.WriteLine("client");
        }
    }
}
