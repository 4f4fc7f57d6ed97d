using System.Configuration;
using Viking.Configuration;

namespace Viking
{
    /// <summary>
    /// Configuration root facade
    /// </summary>
    public sealed class ConfigurationFacade : ConfigurationWrapper<FrameworkConfiguration, ConfigurationFacade.Settings>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFacade"/> class
        /// </summary>
        /// <param name="filePath">The file path of the configuration file</param>
        protected ConfigurationFacade(string filePath)
            : base(filePath)
        {
        }
        /// <summary>
        /// Gets if we use a logging server
        /// </summary>
        /// <value>true : use a server / false : use local files</value>
        public bool UseLogServer
        {
            // Read from the required "log" element of the framework section.
            get { return this.Configuration.Log.UseServer; }
        }
        /// <summary>
        /// Gets a value indicating the logging server parameters
        /// </summary>
        /// <value>uri</value>
        public string LogServerLocation{
            get { return this.Configuration.Log.Location; }
        }
        /// <summary>
        /// Settings for the configuration wrapper
        /// </summary>
        public class Settings : ConfigurationWrapperSettingsBase
        {
            /// <summary>
            /// AppSettings key to get the framework configuration file location (if the configuration is not into web.config file)
            /// </summary>
            public override string GlobalConfigurationAppSettingsKey
            {
                // Name of the appSettings key. It is used only when the framework configuration
                // lives outside web.config.
                get { return "viking/eap/configuration"; }
            }
            /// <summary>
            /// Name of the section into framework configuration
            /// </summary>
            public override string SectionName
            {
                // Must match the element name of the section in the configuration file.
                get { return "viking"; }
            }
        }
    }
}
