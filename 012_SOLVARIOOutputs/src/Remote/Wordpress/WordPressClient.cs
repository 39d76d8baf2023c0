using System.Collections.Generic;
using CookComputing.XmlRpc;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.Wordpress.Models;

namespace SOLVARIO.Outputs.Remote.Wordpress
{
    /// <summary>
    /// XML-RPC client of one blog (its xmlrpc.php), signed in with the account's login on every call.
    /// </summary>
    public class WordPressClient : XmlRpcClientProtocol
    {
        private readonly WordPressSiteConfig _config;

        public WordPressClient(WordPressAccount account)
        {
            _config = new WordPressSiteConfig(account);
            Url = _config.FullUrl;
        }

        /// <summary>
        /// Checks the url and login by listing the user's blogs; false when the call fails.
        /// </summary>
        public bool TryConnect()
        {
            try
            {
                Invoke("wp.getUsersBlogs", typeof(object), _config.Username, _config.Password);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public Post[] GetPosts(PostFilter filter)
        {
            return (Post[])Invoke("wp.getPosts", typeof(Post[]), _config.BlogId, _config.Username, _config.Password, filter);
        }

        public Post GetPost(int postId)
        {
            return (Post)Invoke("wp.getPost", typeof(Post), _config.BlogId, _config.Username, _config.Password, postId);
        }

        /// <summary>
        /// Returns the new post's id.
        /// </summary>
        public string NewPost(Post post)
        {
            return (string)Invoke("wp.newPost", typeof(string), _config.BlogId, _config.Username, _config.Password, post);
        }

        public bool EditPost(int postId, Post post)
        {
            return (bool)Invoke("wp.editPost", typeof(bool), _config.BlogId, _config.Username, _config.Password, postId, post);
        }

        /// <summary>
        /// Uploads a file to the media library, attached to the post; returns its URL.
        /// </summary>
        public string UploadFile(string name, string mimeType, byte[] bits, string postId)
        {
            var data = new Dictionary<string, object> { { "name", name }, { "type", mimeType }, { "bits", bits }, { "overwrite", true } };
            if (postId != null)
                data.Add("post_id", int.Parse(postId));
            var result = (Dictionary<string, object>)Invoke("wp.uploadFile", typeof(object), _config.BlogId, _config.Username, _config.Password, data);
            return (string)result["url"];
        }
    }
}
