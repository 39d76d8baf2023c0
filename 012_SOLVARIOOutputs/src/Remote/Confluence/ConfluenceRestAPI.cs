/*
 * HTTP API class for Confluence that passes a base address, network credentials and a cancellation
 * token to HttpAPIBase.
 */
using System.Net;
using System.Threading;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceRestAPI : HttpAPIBase
    {
        public ConfluenceRestAPI(string baseAddress, NetworkCredential credential, CancellationToken cancellationToken)
            : base(baseAddress, credential, cancellationToken)
        {
            throw new System.NotImplementedException();
        }

    }
}
