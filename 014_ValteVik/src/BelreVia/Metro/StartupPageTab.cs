namespace BelreVia.Metro {
    /// <summary>
    /// Enumerates available tabs for startup form.
    /// </summary>
    public enum StartupPageTab {
        /// <summary>
        /// QuickStart has the value 0 and is the default for an unset field.
        /// </summary>
        QuickStart, Library, Settings, License
    }
}
