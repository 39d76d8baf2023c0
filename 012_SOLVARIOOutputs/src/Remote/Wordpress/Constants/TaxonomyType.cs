namespace SOLVARIO.Outputs.Remote.Wordpress.Constants
{
    /// <summary>
    /// Taxonomy names sent to the API. Tags use "post_tag", not "tags".
    /// </summary>
    public static class TaxonomyType
    {
        /// <summary>
        /// Provides access to a core taxonomy type provided by the WordPress API.
        /// </summary>
        public static readonly string Category = "category";
        /// <summary>
        /// Provides access to a core taxonomy type provided by the WordPress API.
        /// </summary>
        public static readonly string Tags = "post_tag";
    }
}
