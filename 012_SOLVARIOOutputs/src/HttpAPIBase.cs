/*
 * Wraps an HttpClient fixed to one base address, with optional credentials and a five-minute
 * timeout.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
namespace SOLVARIO.Outputs
{
    public class HttpAPIBase: RemoteAPIBase<HttpClient>
    {
        private readonly NetworkCredential _credential;
        private readonly string _baseAddress;
        public HttpAPIBase(string baseAddress, CancellationToken cancellationToken)
            : this(baseAddress, null, cancellationToken)
        {
        }
        public HttpAPIBase(string baseAddress, NetworkCredential credential, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            _baseAddress = baseAddress;
            // The credential must be set before GetHttpClient runs, because that method reads it
            // to configure the handler.
            _credential = credential;
            _client = GetHttpClient(_baseAddress);
        }
        protected HttpClient GetHttpClient(string baseAddress)
        {
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.Credentials = _credential;

            // The base address is parsed into a Uri here, so a malformed address fails during
            // construction.
            return new HttpClient(httpClientHandler)
            {
                BaseAddress = new Uri(baseAddress),
                Timeout = TimeSpan.FromMinutes(5)
            };
        }
    }
}
