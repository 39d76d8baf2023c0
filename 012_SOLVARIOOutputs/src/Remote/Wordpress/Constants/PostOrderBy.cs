namespace SOLVARIO.Outputs.Remote.Wordpress.Constants
{
    /// <summary>
    /// Provides the categories a post can use when generating the response.
    /// </summary>
    public static class PostOrderBy
    {
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string None = "none";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string ID = "id";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string Author = "author";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string Title = "title";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string Name = "name";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string Date = "date";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string Modified = "modified";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string Parent = "parent";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string Random = "random";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string CommentCount = "commentcount";
        /// <summary>
        /// Provides access to a core filtering type provided by the WordPress API.
        /// </summary>
        public static readonly string MenuOrder = "menuorder";
    }
}
