namespace BelreVia.Metro {
    /// <summary>
    /// Enumerates states of document controls.
    /// </summary>
    public enum UINavWorkspaceTarget {
        /// <summary>
        /// Guides comes first and so has the value 0, making it the default for an unset field.
        /// </summary>
        Guides,
        Manuals,
        SettingsGeneral,
        SettingsIntegrations,
        SettingsWorkspace,
        License,
    }
}
