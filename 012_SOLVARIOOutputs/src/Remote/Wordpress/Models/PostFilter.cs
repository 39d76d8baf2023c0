/*
 * Query options for a post listing, sent as an XML-RPC struct whose keys come from XmlRpcMember.
 * MappingAction.Ignore lets unset members be skipped.
 */
using CookComputing.XmlRpc;

using SOLVARIO.Outputs.Remote.Wordpress.Constants;

namespace SOLVARIO.Outputs.Remote.Wordpress.Models
{
    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public class PostFilter
    {
        [XmlRpcMember("post_type")]
        public string PostType { get; set; }
        [XmlRpcMember("post_status")]
        public string PostStatus { get; set; }
        /// <summary>
        /// Offset and Number are ints, so they are never null and always have a value, 0 by
        /// default.
        /// </summary>
        [XmlRpcMember("offset")]
        public int Offset { get; set; }
        [XmlRpcMember("orderby")]
        public string OrderBy { get; set; }
        [XmlRpcMember("order")]
        public string Order { get; set; }
        [XmlRpcMember("number")]
        public int Number { get; set; }
    }
}
