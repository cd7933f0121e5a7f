namespace EVRONO {
    /// <summary>
    /// The parts of a help topic that are styled separately.
    /// </summary>
    public enum HelpTopicStyles {
        TextSection,
        Header,
        SubHeader
    }
}
