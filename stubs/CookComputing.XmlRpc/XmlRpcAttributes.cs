// Stand-in for the outside CookComputing.XmlRpc library: the mapping attributes that name XML-RPC struct
// members and say what to do with members missing from a reply.
using System;

namespace CookComputing.XmlRpc
{
    public enum MappingAction
    {
        Error,
        Ignore
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class XmlRpcMemberAttribute : Attribute
    {
        public XmlRpcMemberAttribute() { }
        public XmlRpcMemberAttribute(string member) { Member = member; }
        public string Member { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
    public class XmlRpcMissingMappingAttribute : Attribute
    {
        public XmlRpcMissingMappingAttribute() : this(MappingAction.Error) { }
        public XmlRpcMissingMappingAttribute(MappingAction action) { Action = action; }
        public MappingAction Action { get; private set; }
    }
}
