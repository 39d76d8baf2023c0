/*
 * Query options for listing terms, layered on FilterBase and mapped to XML-RPC keys by
 * XmlRpcMember.
 */
using CookComputing.XmlRpc;

using SOLVARIO.Outputs.Remote.Wordpress.Constants;

namespace SOLVARIO.Outputs.Remote.Wordpress.Models
{
    public class TermFilter : FilterBase
    {
        [XmlRpcMember("offset")]
        public int Offset { get; set; }
        [XmlRpcMember("orderby")]
        public string OrderBy { get; set; }
        [XmlRpcMember("order")]
        public string Order { get; set; }
        [XmlRpcMember("hide_empty")]
        public bool HideEmpty { get; set; }
        [XmlRpcMember("search")]
        public string Search { get; set; }

        /// <summary>
        /// Sets defaults: ascending order from Order.Ascending, OrderBy Title, and an empty rather
        /// than null Search.
        /// </summary>
        public TermFilter()
        {
            Order   = Constants.Order.Ascending;
            OrderBy = "Title";
            Search  = string.Empty;
        }
    }
}
