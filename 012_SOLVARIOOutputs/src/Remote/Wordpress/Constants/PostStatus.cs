namespace SOLVARIO.Outputs.Remote.Wordpress.Constants
{
    /// <summary>
    /// Provides the categories a post can be placed under when letting WordPress configure the status of a post.
    /// </summary>
    public static class PostStatus
    {
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string Any = "any";
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string Published = "publish";
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string Pending = "pending";
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string Draft = "draft";
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string AutoDraft = "autodraft";
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string Future = "future";
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string Private = "private";
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string Inherit = "inherit";
        /// <summary>
        /// Provides access to a core status type provided by the WordPress API.
        /// </summary>
        public static readonly string Trash = "trash";
    }
}
