/*
 * Holds the XML-RPC login details for one WordPress site, copied from an account's login, password
 * and endpoint.
 */
using CookComputing.XmlRpc;
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.Wordpress
{
    [XmlRpcMissingMapping (MappingAction.Ignore)]
    public class WordPressSiteConfig
    {
        public WordPressSiteConfig ()
        {
        }

        public WordPressSiteConfig(WordPressAccount account)
        {
            Username = account.Login;
            Password = account.Password;
            BaseUrl = account.Endpoint;
        }

        [XmlRpcMember("blog_id")]
        public int BlogId { get; set; }
        [XmlRpcMember("username")]
        public string Username { get; set; }
        [XmlRpcMember("password")]
        public string Password { get; set; }

        public string BaseUrl { get; set; }
        /// <summary>
        /// Adds "/" only when BaseUrl lacks a trailing slash, so a base with or without one yields
        /// a single slash before xmlrpc.php. A null BaseUrl throws.
        /// </summary>
        public string FullUrl { get { return BaseUrl + (BaseUrl.EndsWith ("/") ? "xmlrpc.php" : "/xmlrpc.php"); } }
    }
}
