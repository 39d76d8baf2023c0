using CookComputing.XmlRpc;

namespace SOLVARIO.Outputs.Remote.Wordpress.Models
{
    /// <summary>
    /// Base of the query filters; members left unset are not sent.
    /// </summary>
    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public abstract class FilterBase
    {
    }
}
