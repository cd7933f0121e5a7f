/*
 * Opens the configuration file at FilePaths.WriteableConfig as an exe-style configuration. It
 * exposes that file's appSettings for reading and editing, and writes changes back only when Save
 * is called.
 */
namespace EVRONO {
    using System.Configuration;

    // Class that facilitates the reading and writing of the WriteableAppConfig.config file.
    public class WriteableAppConfig {
        // Member Variables
        private Configuration config;

        public WriteableAppConfig() {
            ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
            configFile.ExeConfigFilename = FilePaths.WriteableConfig;

            this.config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Returns the live collection: edits made through it stay in memory until Save.
        /// </summary>
        public KeyValueConfigurationCollection Settings {
            get {
                return this.config.AppSettings.Settings;
            }
        }

        public void Save() {
            this.config.Save();
        }
    }
}
