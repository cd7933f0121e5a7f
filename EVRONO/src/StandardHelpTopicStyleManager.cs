/*
 * Maps each help-topic style id to a named Style in the application resources.
 */
namespace EVRONO {
    using System.Collections.Generic;
    using System.Windows;

    public class StandardHelpTopicStyleManager : IHelpTopicStyleManager {
        private readonly Dictionary<HelpTopicStyles, string> mappings = new Dictionary<HelpTopicStyles, string>();

        public StandardHelpTopicStyleManager() {
            this.mappings.Add(HelpTopicStyles.TextSection, "i2_TextBlock");
            this.mappings.Add(HelpTopicStyles.Header, "i2_SubTitleTextBlock");
            this.mappings.Add(HelpTopicStyles.SubHeader, "i2_SubTitleSmallTextBlock");
        }

        /// <summary>
        /// An id without a mapping throws KeyNotFoundException. A missing resource, or one that is
        /// not a Style, yields null.
        /// </summary>
        public Style GetStyle(HelpTopicStyles id) {
            return Application.Current.Resources[this.mappings[id]] as Style;
        }
    }
}
