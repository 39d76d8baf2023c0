namespace SOLVARIO.Outputs.Remote.Wordpress.Constants
{
    /// <summary>
    /// Provides the categories a post can be placed under when controlling the structure of a post.
    /// </summary>
    public static class PostType
    {
        /// <summary>
        /// Provides access to a core post type provided by the WordPress API.
        /// </summary>
        public static readonly string Page = "page";

        /// <summary>
        /// Provides access to a core post type provided by the WordPress API.
        /// </summary>
        public static readonly string Post = "post";
    }
}
