/*
 * Defines the configuration section whose required "log" element is read and written as a
 * LogConfiguration through the ConfigurationSection indexer.
 */
using System.Configuration;

namespace Viking
{
    /// <summary>
    /// Framework configuration
    /// </summary>
    public class FrameworkConfiguration : ConfigurationSection
    {
        /// <summary>
        /// One constant serves both the attribute and the indexer, keeping their keys equal.
        /// </summary>
        internal static class PropertyNames
        {
            public const string Log = "log";
        }

        /// <summary>
        /// Log configuration
        /// </summary>
        [ConfigurationProperty(PropertyNames.Log, IsRequired = true)]
        public LogConfiguration Log
        {
            get { return (LogConfiguration)this[PropertyNames.Log]; }
            set { this[PropertyNames.Log] = value; }
        }
    }
}
