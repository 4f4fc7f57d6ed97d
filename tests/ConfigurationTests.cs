/*
 * Checks that the log settings UseServer and Location come from the test run's own config file. It
 * also checks that when an appSettings entry names another file, the settings come from that file,
 * read inside a separate AppDomain whose configuration file is the app.config written here.
 */
using System;
using System.IO;
using Xunit;

namespace Viking.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void LogSectionIsReadFromTheAppConfig()
        {
            LogConfiguration log = ConfigurationFacade.GetCurrent().Configuration.Log;
            Assert.False(log.UseServer);
            Assert.Equal("tcp://localhost:5720/AppConfig", log.Location);
        }

        [Fact]
        public void LogSectionIsReadFromTheFileNamedByTheAppSetting()
        {
            // The framework splits the file's path on '\', as on Windows: the folder before it must exist
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string vikingFile = folder + "\\viking.config";
            File.WriteAllText(vikingFile, TestDomain.VikingConfig(true, "tcp://localhost:5721/External"));
            string appConfig = Path.Combine(folder, "app.config");
            // The appSettings key points the framework at viking.config, and the test domain reads
            // this app.config instead of the test run's own.
            File.WriteAllText(appConfig, "<configuration><appSettings><add key=\"viking/eap/configuration\" value=\"" + vikingFile + "\"/></appSettings></configuration>");

            // The expected text is the bool and the location joined by a space, as ReadLogSection
            // builds it; True comes from the useServer="true" written above.
            Assert.Equal("True tcp://localhost:5721/External", TestDomain.Run(appConfig, ReadLogSection));
        }

        private static void ReadLogSection()
        {
            LogConfiguration log = ConfigurationFacade.GetCurrent().Configuration.Log;
            TestDomain.Result = log.UseServer + " " + log.Location;
        }
    }
}
