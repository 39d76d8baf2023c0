/*
 * XML-RPC struct describing a WordPress taxonomy, with wire keys given by XmlRpcMember.
 */
using System;

using CookComputing.XmlRpc;

namespace SOLVARIO.Outputs.Remote.Wordpress.Models
{
    /// <summary>
    /// Has no XmlRpcMissingMapping attribute, so the library's default rule applies to absent
    /// members.
    /// </summary>
    public class Taxonomy
    {
        [XmlRpcMember("name")]
        public string Name { get; set; }
        [XmlRpcMember("label")]
        public string Label { get; set; }
        [XmlRpcMember("hierarchical")]
        public Boolean Hierarchical { get; set; }
        [XmlRpcMember("show_ui")]
        public Boolean ShowUi { get; set; }
        [XmlRpcMember("_builtin")]
        public Boolean BuiltIn { get; set; }
    }
}
