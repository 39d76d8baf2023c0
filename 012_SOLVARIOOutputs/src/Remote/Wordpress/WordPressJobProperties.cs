/*
 * Holds the account, template and post for one WordPress job, and passes the post's link to the
 * RemoteJobOptions base. A null post therefore fails in the constructor. The setters are
 * protected, so only subclasses can change these values after construction.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Job;
using SOLVARIO.Outputs.Remote.Wordpress.Models;

namespace SOLVARIO.Outputs.Remote.Wordpress
{
    public class WordPressJobProperties : RemoteJobOptions
    {
        public WordPressJobProperties(WordPressAccount account, IWordPressTemplate template, Post post)
            : base(post.Link)
        {
            Account = account;
            Template = template;
            Post = post;
        }

        public WordPressAccount Account { get; protected set; }
        public IWordPressTemplate Template { get; protected set; }
        public Post Post { get; protected set; }
    }
}
