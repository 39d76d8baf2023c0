using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace ValteVik.Tests.Integrations;

/// <summary>
/// An HTTP listener on 127.0.0.1 that answers with the test's function and records each request.
/// Client() sends every request here whatever host the code names.
/// </summary>
internal sealed class LocalServer : IDisposable
{
    internal sealed record Request(string Method, string Path, WebHeaderCollection Headers, byte[] Body)
    {
        public string Text => Encoding.UTF8.GetString(Body);
        public JsonElement Json => JsonDocument.Parse(Body).RootElement;
    }

    internal sealed record Reply(int Status, object? Json = null, string? Location = null);

    readonly HttpListener _listener = new();
    readonly Func<Request, Reply> _respond;
    public readonly List<Request> Requests = [];

    public LocalServer(Func<Request, Reply> respond)
    {
        // Binding port 0 lets the OS pick a free port, which is then released for HttpListener,
        // since its prefixes need a concrete port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        _respond = respond;
        // Discarded so the constructor returns while the loop keeps serving; the loop ends when
        // Dispose closes the listener and GetContextAsync throws.
        _ = ServeAsync();
    }

    public int Port { get; }

    /// <summary>
    /// Redirects and cookies are off, so every 3xx reaches the test with its Location and each
    /// request arrives exactly as sent.
    /// </summary>
    public HttpClient Client() => new(new Redirect(Port)
    {
        InnerHandler = new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false }
    });

    async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            using var body = new MemoryStream();
            await context.Request.InputStream.CopyToAsync(body);
            var request = new Request(context.Request.HttpMethod, context.Request.Url!.PathAndQuery,
                (WebHeaderCollection)context.Request.Headers, body.ToArray());
            // Recorded before the handler runs, so a request whose handler throws is still listed.
            lock (Requests) Requests.Add(request);
            Reply reply;
            // A throwing handler becomes a 500 instead of ending the serve loop.
            try { reply = _respond(request); }
            catch (Exception) { reply = new(500); }
            var bytes = reply.Json is null ? [] : JsonSerializer.SerializeToUtf8Bytes(reply.Json);
            context.Response.StatusCode = reply.Status;
            if (reply.Location is not null) context.Response.RedirectLocation = reply.Location;
            if (reply.Json is not null) context.Response.ContentType = "application/json";
            // The length is set even when it is zero, so an empty reply still carries an explicit
            // Content-Length.
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();

    /// <summary>Sends to the listener and then puts the address back, as the code compares it afterwards.</summary>
    sealed class Redirect(int port) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            var original = request.RequestUri!;
            // Only scheme, host and port change; path and query stay, so tests can match on them.
            request.RequestUri = new UriBuilder(original) { Scheme = "http", Host = "127.0.0.1", Port = port }.Uri;
            // The original URI is restored even when the send throws.
            try { return await base.SendAsync(request, token); }
            finally { request.RequestUri = original; }
        }
    }
}

internal sealed class Collect<T> : IProgress<T>
{
    public readonly List<T> Items = [];
    /// <summary>
    /// Locked because Report may be called from any thread.
    /// </summary>
    public void Report(T value) { lock (Items) Items.Add(value); }
}
