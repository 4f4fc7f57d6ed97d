/*
 * Exposes the configuration attributes that say where a logging service lives and whether to use
 * it. Both attributes are optional, so defaults apply when the config file omits them.
 */
using System.Configuration;

namespace Viking
{
    public class LogConfiguration : ConfigurationElement
    {
        [ConfigurationProperty(PropertyNames.ServiceLocation, IsRequired = false, DefaultValue="tcp://localhost:572/LoggingServer")]
        public string Location
        {
            get
            {
                return (string)this[PropertyNames.ServiceLocation];
            }
            set
            {
                this[PropertyNames.ServiceLocation] = value;
            }
        }

        /// <summary>
        /// When the attribute is absent, this false default keeps server logging off.
        /// </summary>
        [ConfigurationProperty(PropertyNames.UseServer, IsRequired = false, DefaultValue=false)]
        public bool UseServer
        {
            get
            {
                return (bool)this[PropertyNames.UseServer];
            }
            set
            {
                this[PropertyNames.UseServer] = value;
            }
        }

        /// <summary>
        /// These are the XML attribute names. The attribute declarations and the indexer lookups
        /// share them, so renaming one changes both.
        /// </summary>
        internal static class PropertyNames
        {
            public const string ServiceLocation = "location";
            public const string UseServer = "useServer";
        }
    }
}
