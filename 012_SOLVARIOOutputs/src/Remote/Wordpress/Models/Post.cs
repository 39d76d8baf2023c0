using CookComputing.XmlRpc;

namespace SOLVARIO.Outputs.Remote.Wordpress.Models
{
    /// <summary>
    /// A post as the server's post struct carries it; ids arrive as strings, "0" for no parent.
    /// </summary>
    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public class Post
    {
        [XmlRpcMember("post_id")]
        public string Id { get; set; }
        [XmlRpcMember("post_title")]
        public string Title { get; set; }
        [XmlRpcMember("post_name")]
        public string Name { get; set; }
        [XmlRpcMember("post_parent")]
        public string ParentId { get; set; }
        [XmlRpcMember("post_content")]
        public string Content { get; set; }
        [XmlRpcMember("post_type")]
        public string Type { get; set; }
        [XmlRpcMember("post_status")]
        public string Status { get; set; }
        [XmlRpcMember("link")]
        public string Link { get; set; }
    }
}
