/*
 * Supplies help topics from XML strings compiled into the application resources, under a fixed set
 * of topic ids.
 */
namespace EVRONO {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;

    public class ResourceHelpTopicManager : IHelpTopicManager {
        private readonly Dictionary<string, string> mappings = new Dictionary<string, string>();

        public ResourceHelpTopicManager() {
            this.mappings.Add("help_tuningsettings", EVRONO.Windows.Resource.help_tuningsettings);
            this.mappings.Add("help_registertypes", EVRONO.Windows.Resource.help_registertypes);
            this.mappings.Add("help_countmodes", EVRONO.Windows.Resource.help_countmodes);
            this.mappings.Add("help_canio", EVRONO.Windows.Resource.help_canio);
            this.mappings.Add("help_backuprestore", EVRONO.Windows.Resource.help_backuprestore);
            this.mappings.Add("help_bluetooth", EVRONO.Windows.Resource.help_bluetooth);
        }

        /// <summary>
        /// Parses a new XDocument from the stored string on each call. An id that is not in the
        /// table throws InvalidOperationException.
        /// </summary>
        public XDocument GetHelpTopic(string topic) {
            if (this.mappings.ContainsKey(topic)) {
                using (TextReader reader = new StringReader(this.mappings[topic])) {
                    return XDocument.Load(reader);
                }
            } else {
                throw new InvalidOperationException("topicXML does not exist");
            }
        }

        /// <summary>
        /// Returns a new list, so callers can change it without affecting the mapping table.
        /// </summary>
        public List<string> GetAllTopicNames() {
            List<string> topicNames = new List<string>();
            topicNames.AddRange(this.mappings.Keys);

            return topicNames;
        }
    }
}
