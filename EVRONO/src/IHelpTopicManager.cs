namespace EVRONO {
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Supplies help topic documents by topic name.
    /// </summary>
    public interface IHelpTopicManager {
        /// <summary>
        /// Gets the XML document of a topic.
        /// </summary>
        XDocument GetHelpTopic(string topic);

        /// <summary>
        /// Gets the names of every topic.
        /// </summary>
        List<string> GetAllTopicNames();
    }
}
