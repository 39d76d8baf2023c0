namespace SOLVARIO.Outputs.Remote.Wordpress.Constants
{
    /// <summary>
    /// Provides the sort directions used when ordering results.
    /// </summary>
    public static class Order
    {
        /// <summary>
        /// Provides access to a custom constant.
        /// </summary>
        public static readonly string Ascending = "ASC";
        /// <summary>
        /// Provides access to a custom constant.
        /// </summary>
        public static readonly string Descending = "DESC";
    }
}
