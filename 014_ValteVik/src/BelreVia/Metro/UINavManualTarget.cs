namespace BelreVia.Metro {
    /// <summary>
    /// Enumerates states of manual controls.
    /// </summary>
    public enum UINavManualTarget {
        /// <summary>
        /// Pages of the manual view. The underlying values depend on declaration order.
        /// </summary>
        Info, Articles, Export, Publish
    }
}
