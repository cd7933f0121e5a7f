namespace EVRONO {
    using System.Windows;

    /// <summary>
    /// Supplies the style each part of a help topic is drawn with.
    /// </summary>
    public interface IHelpTopicStyleManager {
        /// <summary>
        /// Gets the style for a part of a help topic.
        /// </summary>
        Style GetStyle(HelpTopicStyles id);
    }
}
