namespace BelreVia.Metro {
    /// <summary>
    /// Enumerates states of article controls.
    /// </summary>
    public enum UINavArticleTarget {
        /// <summary>
        /// Pages of the article view. The underlying values depend on declaration order.
        /// </summary>
        Info, SaveAs, Export, Publish
    }
}
