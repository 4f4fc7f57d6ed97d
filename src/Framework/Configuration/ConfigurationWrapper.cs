using System;
using System.Configuration;
using System.IO;

namespace Viking.Configuration
{
    /// <summary>
    /// Settings for a ConfigurationWrapper class
    /// </summary>
    public abstract class ConfigurationWrapperSettingsBase
    {
        /// <summary>
        /// AppSettings key to get the framework configuration file location (if the configuration is not into web.config file)
        /// </summary>
        public abstract string GlobalConfigurationAppSettingsKey { get; }
        /// <summary>
        /// Name of the section into framework configuration
        /// </summary>
        public abstract string SectionName { get; }
    }
    /// <summary>
    /// Represent and load the framework configuration
    /// </summary>
    /// <typeparam name="TSection">ConfigurationSection</typeparam>
    /// <typeparam name="TSettings">ConfigurationWrapperSettingsBase</typeparam>
    public class ConfigurationWrapper<TSection, TSettings>
        where TSection : ConfigurationSection
        where TSettings : ConfigurationWrapperSettingsBase, new()
    {
        #region Statics
        private static ConfigurationWrapper<TSection, TSettings> instance = null;
        private static string configurationFilePath = string.Empty;
        private static FileSystemWatcher watcher = null;
        private static object padLock = "For locking";
        /// <summary>
        /// Retreive the current configuration instance
        /// </summary>
        /// <returns>this instance</returns>
        public static ConfigurationWrapper<TSection, TSettings> GetCurrent()
        {
            TSettings settings = new TSettings();
            string tmpConfigurationFilePath = ConfigurationSettings.AppSettings[settings.GlobalConfigurationAppSettingsKey];
            if (instance == null || tmpConfigurationFilePath != configurationFilePath)
            {
                lock (padLock)
                {
                    if (instance == null || tmpConfigurationFilePath != configurationFilePath)
                    {
                        if (watcher == null)
                        {
                            watcher = new FileSystemWatcher();
                            watcher.NotifyFilter = NotifyFilters.LastWrite;
                            watcher.Changed += new FileSystemEventHandler(watcher_Changed);
                        }
                        if (!string.IsNullOrEmpty(tmpConfigurationFilePath))
                        {
                            watcher.Path = tmpConfigurationFilePath.Substring(0, tmpConfigurationFilePath.LastIndexOf('\\'));
                            watcher.Filter = tmpConfigurationFilePath.Substring(tmpConfigurationFilePath.LastIndexOf('\\') + 1);
                            watcher.EnableRaisingEvents = true;
                        }
                        else
                            watcher.EnableRaisingEvents = false;
                        configurationFilePath = tmpConfigurationFilePath;
                        instance = new ConfigurationWrapper<TSection, TSettings>(tmpConfigurationFilePath);
                    }
                }
            }
            return instance;
        }
        private static void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (instance != null && e.FullPath == configurationFilePath)
            {
                lock (padLock)
                {
                    if (instance != null && e.FullPath == configurationFilePath)
                    {
                        instance = null;
                    }
                }
            }
        }
        #endregion
        private TSection configuration;
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationWrapper{TSection, TSettings}"/> class.
        /// </summary>
        /// <param name="filePath">The file path of the configuration file</param>
        protected ConfigurationWrapper(string filePath)
        {
            TSettings settings = new TSettings();
            if (!string.IsNullOrEmpty(filePath))
            {
                // load configuration file
                if (!File.Exists(filePath))
                    throw new Exception(typeof(FrameworkConfiguration).Name + " section not found into config file : [" + filePath + "]");
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = filePath;
                System.Configuration.Configuration conf = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                // get section
                configuration = (TSection)conf.GetSection(settings.SectionName);
            }
            else
                // get section into web.config
                configuration = (TSection)ConfigurationManager.GetSection(settings.SectionName);
        }

        /// <summary>
        /// Gets the configuration section
        /// </summary>
        /// <value>The configuration</value>
        public TSection Configuration
        {
            get { return configuration; }
        }
    }
}
