/*
 * Connects the app to Notion and publishes content there. A PKCE sign-in runs through a relay
 * service, and the resulting credentials are kept in a credential store. Every Notion call goes
 * through RequestApiAsync and then SendAsync, which check the host, refresh the token on 401, wait
 * on 429 and read response bodies within a size limit. All store access and the account counters
 * sit under _gate. The _generation counter is raised on disconnect and on a successful connect,
 * and jobs, cursors and page handles capture it to detect account changes. Sends that change data
 * are tracked, so a lost response becomes an Uncertain error instead of being retried into a
 * duplicate.
 */
using System.Buffers;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Integrations;

public sealed partial class NotionConnectionClient
{
    /// <summary>
    /// Buffer is null and Count is 0 when the body was not read, either because the status was not
    /// OK or because readBody was false. Otherwise only the first Count bytes of Buffer are body,
    /// and Decode zeroes the whole array after use.
    /// </summary>
    private sealed record NotionResponse(HttpStatusCode Status,
        TimeSpan? RetryAfter, byte[]? Buffer, int Count);

    /// <summary>
    /// ConnectAsync rejects SessionId unless it passes ValidProof (43 URL-safe characters).
    /// AuthorizationUrl is opened only after TryGetAuthorizationUri accepts it.
    /// </summary>
    private sealed record AuthorizationStart(
        [property: JsonPropertyName("sessionID")] string SessionId,
        [property: JsonPropertyName("authorizationURL")]
        string AuthorizationUrl);

    /// <summary>
    /// Streams an image through a caller-supplied writer instead of holding it in memory. Because
    /// TryComputeLength reports _length, the request carries a Content-Length. The writer must
    /// therefore write exactly _length bytes.
    /// </summary>
    private sealed class PngContent : HttpContent
    {
        private readonly int _length;
        private readonly Func<Stream, CancellationToken, Task> _write;

        public PngContent(int length, Func<Stream, CancellationToken, Task> write)
        {
            _length = length;
            _write = write;
            Headers.ContentType = new MediaTypeHeaderValue("image/png");
        }

        /// <summary>
        /// The overload without a token forwards to the writer with CancellationToken.None, so
        /// cancellation only reaches the writer through the overload that takes a token.
        /// </summary>
        protected override Task SerializeToStreamAsync(Stream stream,
            TransportContext? context) =>
            _write(stream, CancellationToken.None);

        protected override Task SerializeToStreamAsync(Stream stream,
            TransportContext? context, CancellationToken cancellationToken) =>
            _write(stream, cancellationToken);

        protected override bool TryComputeLength(out long length)
        {
            length = _length;
            return true;
        }
    }

    /// <summary>
    /// Callers accept a create only when Object is "page" and Id is not Guid.Empty.
    /// </summary>
    private sealed record CreatedNotionPage(
        [property: JsonPropertyName("id")] Guid Id,
        [property: JsonPropertyName("object")] string Object);

    /// <summary>
    /// CreateImageUploadAsync expects Status "pending" after creation, and SendImageUploadAsync
    /// expects "uploaded" with the same Id after the send.
    /// </summary>
    private sealed record ImageUpload(
        [property: JsonPropertyName("id")] Guid Id,
        [property: JsonPropertyName("status")] string Status);

    private sealed record PublishedPage(
        [property: JsonPropertyName("id")] Guid Id,
        [property: JsonPropertyName("object")] string Object,
        [property: JsonPropertyName("archived")] bool? Archived,
        [property: JsonPropertyName("in_trash")] bool? InTrash,
        [property: JsonPropertyName("parent")] PublishedPageParent? Parent);

    private sealed record PublishedPageParent(
        [property: JsonPropertyName("type")] string? Type,
        [property: JsonPropertyName("page_id")]
        Guid? PageId);

    /// <summary>
    /// Wraps a buffered request body so the authorize check runs again before each 16 KiB chunk
    /// goes onto the wire. If that check or cancellation fails before the first chunk, the
    /// exception is kept in RefusedBeforeSending. RequestApiAsync uses it to tell "never sent"
    /// apart from "possibly delivered".
    /// </summary>
    private sealed class NotionMutationContent(byte[] payload,
        CancellationToken operation, Action authorize) : HttpContent
    {
        internal bool HasStartedSending { get; private set; }
        internal ExceptionDispatchInfo? RefusedBeforeSending { get; private set; }

        protected override Task SerializeToStreamAsync(Stream stream,
            TransportContext? context) =>
            SerializeToStreamAsync(stream, context, CancellationToken.None);

        protected override async Task SerializeToStreamAsync(Stream stream,
            TransportContext? context, CancellationToken cancellationToken)
        {
            // Ends the write when either the whole operation or the HTTP layer's own serialization
            // token is cancelled.
            using var linked = CancellationTokenSource
                .CreateLinkedTokenSource(operation, cancellationToken);
            var token = linked.Token;
            var offset = 0;
            // Example: a 40,000-byte payload is written as 16,384, 16,384 and 7,232 bytes. Offset
            // then steps to 49,152, which ends the loop even though it overshoots the length.
            while (offset < payload.Length)
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    authorize();
                }
                catch (Exception failure) when (!HasStartedSending)
                {
                    RefusedBeforeSending = ExceptionDispatchInfo.Capture(failure);
                    throw;
                }
                // Set before the write, so a write that fails part-way still counts as started.
                HasStartedSending = true;
                await stream.WriteAsync(payload.AsMemory(offset,
                    Math.Min(16 * 1024, payload.Length - offset)), token)
                    .ConfigureAwait(false);
                offset += 16 * 1024;
            }
        }

        /// <summary>
        /// Reporting the exact buffered length gives the request a Content-Length, matching the
        /// bytes the chunk loop writes.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = payload.Length;
            return true;
        }
    }

    /// <summary>
    /// A snapshot of the credentials and of _generation taken at read time. RequireApiAccount later
    /// compares the live store against its identity and generation.
    /// </summary>
    private readonly record struct ApiAccount(NotionCredentials Credentials,
        int Generation);

    /// <summary>
    /// When HasMore is true, SearchPagesAsync requires a usable NextCursor, and otherwise throws a
    /// Response error.
    /// </summary>
    private sealed record SearchResult(
        [property: JsonPropertyName("results")] PageResult[]? Results,
        [property: JsonPropertyName("has_more")] bool HasMore,
        [property: JsonPropertyName("next_cursor")] string? NextCursor);

    /// <summary>
    /// ReadPage keeps only entries whose Object is "page", that are not archived or in the trash,
    /// that carry Properties, and whose Id parses as a hyphenated GUID.
    /// </summary>
    private sealed record PageResult(
        [property: JsonPropertyName("object")] string? Object,
        [property: JsonPropertyName("id")] string? Id,
        [property: JsonPropertyName("archived")] bool? Archived,
        [property: JsonPropertyName("in_trash")] bool? InTrash,
        [property: JsonPropertyName("properties")]
        Dictionary<string, PageProperty>? Properties);

    private sealed record PageProperty(
        [property: JsonPropertyName("type")] string? Type,
        [property: JsonPropertyName("title")]
        TitleFragment[]? Title);

    /// <summary>
    /// For each fragment, ReadPage prefers PlainText and falls back to Text.Content.
    /// </summary>
    private sealed record TitleFragment(
        [property: JsonPropertyName("plain_text")]
        string? PlainText,
        [property: JsonPropertyName("text")]
        TextFragment? Text);

    private sealed record TextFragment(
        [property: JsonPropertyName("content")]
        string? Content);

    /// <summary>
    /// HasMore is nullable, and CompleteReplyReceiptAsync accepts the list only when it is
    /// explicitly false.
    /// </summary>
    private sealed record ReplyChildren(
        [property: JsonPropertyName("results")] ReplyBlock[]? Results,
        [property: JsonPropertyName("has_more")] bool? HasMore);

    /// <summary>
    /// IsManagedImage decides whether a block of this shape is the reply's screenshot.
    /// </summary>
    private sealed record ReplyBlock(
        [property: JsonPropertyName("id")] Guid Id,
        [property: JsonPropertyName("type")] string? Type,
        [property: JsonPropertyName("archived")] bool? Archived,
        [property: JsonPropertyName("in_trash")] bool? InTrash,
        [property: JsonPropertyName("parent")] ReplyParent? Parent);

    private sealed record ReplyParent(
        [property: JsonPropertyName("type")] string? Type,
        [property: JsonPropertyName("page_id")]
        Guid? PageId,
        [property: JsonPropertyName("block_id")]
        Guid? BlockId);

    public sealed partial class TutorialPublishJob
    {
        /// <summary>
        /// Size limits checked while preparing: the number of source blocks, the number of title
        /// rich-text parts, and, per rich-text element, at most 1,000 text elements and 2,000
        /// UTF-16 characters (enforced by TextParts).
        /// </summary>
        private const int MaximumSourceBlocks = 10_000;
        private const int MaximumTitleParts = 100;
        private const int MaximumTextElementsPerBlock = 1_000;
        private const int MaximumTextLength = 2_000;
        /// <summary>
        /// Each append request carries at most 50 child blocks and at most 450,000 bytes of JSON.
        /// The byte limit also caps the page-creation body.
        /// </summary>
        private const int MaximumBatchBlocks = 50;
        private const int MaximumBatchBytes = 450_000;
        /// <summary>
        /// Measured from _firstUploadAt. Once more than 45 minutes have passed, RequireAccess marks
        /// the job uncertain and refuses further sends.
        /// </summary>
        private static readonly TimeSpan UploadLifetime = TimeSpan.FromMinutes(45);
        private static readonly JsonSerializerOptions PayloadOptions = new(
            JsonSerializerDefaults.Web)
        { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// An append is accepted only when Object is "list" and Results has exactly as many entries
        /// as the batch sent.
        /// </summary>
        private sealed record AppendedChildren(
            [property: JsonPropertyName("object")] string Object,
            [property: JsonPropertyName("results")] JsonElement[]? Results);

        /// <summary>
        /// Retry state survives across PublishAsync calls. _preparedCount counts source blocks
        /// already converted, and _prepared holds their serialized child blocks (one source block
        /// can yield several). _appended counts the entries of _prepared already sent to the page.
        /// </summary>
        private readonly NotionConnectionClient _client;
        private readonly NotionPage _parent;
        private readonly NotionTutorialArtifact _artifact;
        private readonly ApiAccount _account;
        private readonly string _title;
        private readonly IReadOnlyList<string> _titleParts;
        private readonly IReadOnlyList<NotionTutorialBlock> _source;
        private int _preparedCount;
        private int _appended;
        /// <summary>
        /// Image upload bookkeeping. _pendingUpload is cleared only once its image block is queued,
        /// and _firstUploadAt is the start that UploadLifetime is measured from.
        /// </summary>
        private Guid? _pendingUpload;
        private long? _firstUploadAt;
        private NotionPage? _createdPage;
        /// <summary>
        /// 0 or 1, swapped with Interlocked.Exchange so only one PublishAsync runs at a time on a
        /// job.
        /// </summary>
        private int _busy;
        /// <summary>
        /// Once true it stays true: CanRetry turns false, and every later PublishAsync throws
        /// Uncertain.
        /// </summary>
        private bool _uncertain;
        private readonly List<byte[]> _prepared = [];

        /// <summary>
        /// Binds the job to the account present now. ReadAccount throws Disconnected if there is
        /// none, and the destination's access must match the current identity and generation, or
        /// AccountChanged is thrown.
        /// </summary>
        internal TutorialPublishJob(NotionConnectionClient client,
            NotionPage parent, NotionTutorialArtifact artifact)
        {
            ArgumentNullException.ThrowIfNull(parent);
            ArgumentNullException.ThrowIfNull(artifact);
            _client = client;
            _parent = parent;
            _artifact = artifact;
            _account = client.ReadAccount(null, "");
            if (parent.Access != new NotionPageAccess(client,
                _account.Credentials.Identity, _account.Generation))
                throw new NotionConnectionException(
                    NotionConnectionError.AccountChanged);
            _title = artifact.Title;
            _source = artifact.Blocks;
            // Take(MaximumTitleParts + 1) stops the lazy split after 101 parts, which is enough to
            // detect an oversized title without splitting all of it. TextParts can itself throw
            // TooLarge on a single oversized text element.
            _titleParts = [.. TextParts(_title).Take(MaximumTitleParts + 1)];
            if (_titleParts.Count > MaximumTitleParts ||
                _source.Count > MaximumSourceBlocks)
                throw new NotionConnectionException(
                    NotionConnectionError.TooLarge);
            // An artifact with no blocks is rejected as a Response error before any network call.
            if (_source.Count == 0)
                throw new NotionConnectionException(
                    NotionConnectionError.Response);
        }

        public bool CanRetry => !Volatile.Read(ref _uncertain);
        public NotionPage? CreatedPage => Volatile.Read(ref _createdPage);

        /// <summary>
        /// Only usable after PublishAsync has created the page; until then it throws
        /// TutorialUnavailable. Resolution uses the account captured by the constructor.
        /// </summary>
        public Task<NotionPage> ResolveCreatedPageAsync(
            CancellationToken token = default)
        {
            var created = CreatedPage ?? throw new NotionConnectionException(
                NotionConnectionError.TutorialUnavailable);
            return _client.ResolvePageAsync(created, _account,
                NotionConnectionError.TutorialUnavailable, token);
        }

        /// <summary>
        /// Runs in three phases that can be resumed. First it turns every source block into
        /// serialized children, uploading images along the way. Next it creates the page once. Then
        /// it appends the children in batches. The counters persist, so a call after a
        /// non-uncertain failure continues where the last one stopped instead of repeating finished
        /// work.
        /// </summary>
        public async Task<NotionPage> PublishAsync(CancellationToken token = default)
        {
            if (Interlocked.Exchange(ref _busy, 1) != 0)
                throw new NotionConnectionException(NotionConnectionError.Busy);
            try
            {
                token.ThrowIfCancellationRequested();
                if (!CanRetry)
                    throw new NotionConnectionException(NotionConnectionError.Uncertain);
                _client.RequireApiAccount(_account);
                // A job that already created its page and appended everything returns that page,
                // after only the account check.
                if (_createdPage is { } alreadyCreated && _appended == _prepared.Count)
                    return alreadyCreated;
                RequireAccess();
                _artifact.RequireCurrentPublication();
                // On a resumed call the page already exists, so its presence is confirmed before
                // the first append. Within one call, every batch after the first also re-confirms
                // it.
                var verifyDestination = _createdPage is not null;
                while (_preparedCount < _source.Count)
                {
                    token.ThrowIfCancellationRequested();
                    _artifact.RequireCurrentAccess();
                    var block = _source[_preparedCount];
                    // Image blocks reference the upload by its file_upload id instead of embedding
                    // bytes.
                    if (block.Image is { } image)
                    {
                        var id = await PrepareImageAsync(image, token)
                            .ConfigureAwait(false);
                        AddBlock(new
                        {
                            @object = "block",
                            type = "image",
                            image = FileUpload(id)
                        });
                        _pendingUpload = null;
                    }
                    else AddTextBlocks(block);
                    // Advanced only after the block's children are queued, so a failure while
                    // preparing a block makes the next call prepare that same source block again.
                    _preparedCount++;
                }
                if (_createdPage is null)
                {
                    var created = await CreatePageAsync(token)
                        .ConfigureAwait(false);
                    // Published with a volatile write so CreatedPage and ResolveCreatedPageAsync
                    // see it from other threads.
                    Volatile.Write(ref _createdPage, created);
                }
                var current = _createdPage;
                while (_appended < _prepared.Count)
                {
                    token.ThrowIfCancellationRequested();
                    if (verifyDestination)
                    {
                        RequireAccess();
                        // Confirms the created page is still resolvable through the job's account.
                        // _parent.Id is passed along with the page.
                        await _client.ResolvePageAsync(current, _account,
                            NotionConnectionError.TutorialUnavailable,
                            token, _parent.Id).ConfigureAwait(false);
                    }
                    // Each batch starts at _appended. The body delegate builds fresh content on
                    // every call, because each HTTP attempt needs its own.
                    var (body, count) = CreateBatch();
                    await SendMutationAsync<AppendedChildren>(HttpMethod.Patch,
                        $"/v1/blocks/{current.Id:D}/children", () => JsonBody(body),
                        result => result.Object == "list"
                            && result.Results?.Length == count, token)
                        .ConfigureAwait(false);
                    // Counted only after a validated reply. If the send might have landed without
                    // a reply, SendMutationAsync has already marked the job uncertain, so this
                    // batch is never re-sent.
                    _appended += count;
                    verifyDestination = true;
                }
                return current;
            }
            finally { Volatile.Write(ref _busy, 0); }
        }

        /// <summary>
        /// The title is split into parts by TextParts, and each part becomes one rich-text element.
        /// The serialized body is checked against the same byte limit as an append batch.
        /// </summary>
        private async Task<NotionPage> CreatePageAsync(CancellationToken token)
        {
            var body = JsonSerializer.SerializeToUtf8Bytes(new
            {
                parent = new { type = "page_id", page_id = _parent.Id },
                properties = new
                {
                    title = new
                    {
                        type = "title",
                        title = _titleParts.Select(RichText).ToArray()
                    }
                }
            }, PayloadOptions);
            if (body.Length > MaximumBatchBytes)
                throw new NotionConnectionException(NotionConnectionError.TooLarge);
            var created = await SendMutationAsync<CreatedNotionPage>(HttpMethod.Post,
                "/v1/pages", () => JsonBody(body),
                result => result.Object == "page" && result.Id != Guid.Empty, token)
                .ConfigureAwait(false);
            // The new page keeps the destination's access value, so it is bound to the same
            // account and generation.
            return new NotionPage(created.Id, _title, _parent.Access);
        }

        /// <summary>
        /// Wraps RequestApiAsync for changes that must not be repeated blindly. RequestApiAsync
        /// sets pending to true just before sending, and back to false when the request was refused
        /// before sending or got a definite rejection status. Any exception while pending is true,
        /// including a failed validResponse after a 200, permanently marks the job uncertain.
        /// </summary>
        private async Task<T> SendMutationAsync<T>(HttpMethod method, string path,
            Func<HttpContent> createBody, Func<T, bool> validResponse,
            CancellationToken token)
        {
            _artifact.RequireCurrentPublication();
            var pending = false;
            try
            {
                var result = await _client.RequestApiAsync<T>(method,
                    NotionUri(path), createBody, _account, token, RequireAccess,
                    value => pending = value).ConfigureAwait(false);
                if (!validResponse(result))
                    throw new NotionConnectionException(
                        NotionConnectionError.Response);
                return result;
            }
            catch (Exception) when (pending)
            {
                Volatile.Write(ref _uncertain, true);
                throw new NotionConnectionException(
                    NotionConnectionError.Uncertain);
            }
        }

        /// <summary>
        /// Runs before each send and each chunk of a mutation. Example: with the first upload at
        /// minute 0, any send after minute 45 sets _uncertain and throws, because earlier uploads
        /// may no longer be usable.
        /// </summary>
        private void RequireAccess()
        {
            _artifact.RequireCurrentTransfer();
            if (_firstUploadAt is { } start && _client._clock.GetElapsedTime(start) >
                UploadLifetime)
            {
                Volatile.Write(ref _uncertain, true);
                throw new NotionConnectionException(NotionConnectionError.Uncertain);
            }
        }

        /// <summary>
        /// Maps the block kind to a Notion type and emits one block per text part. Example: a
        /// 2,500-character ASCII heading splits at the 1,000-element limit into a heading_2 of
        /// 1,000 characters, then paragraphs of 1,000 and 500. Only the first part stays a heading.
        /// Empty text yields no parts, so such a block adds nothing. Every callout part gets the
        /// same icon and colour.
        /// </summary>
        private void AddTextBlocks(NotionTutorialBlock block)
        {
            var type = block.Kind switch
            {
                NotionTutorialBlockKind.Heading => "heading_2",
                NotionTutorialBlockKind.NumberedStep => "numbered_list_item",
                NotionTutorialBlockKind.Paragraph or NotionTutorialBlockKind.Error => "paragraph",
                NotionTutorialBlockKind.Note or NotionTutorialBlockKind.Callout => "callout",
                _ => throw new InvalidDataException(
                    "The tutorial contains an unsupported Notion block.")
            };
            // ToArray finishes the split first, so a TooLarge error is thrown before any part of
            // this source block is queued.
            foreach (var text in TextParts(block.Text).ToArray())
            {
                object body = type == "callout"
                    ? new
                    {
                        rich_text = new[] { RichText(text) },
                        icon = new { type = "emoji", emoji = "💡" },
                        color = "yellow_background"
                    }
                    : new { rich_text = new[] { RichText(text) } };
                // A dictionary is used because the property that holds the content is named after
                // the block type itself.
                AddBlock(new Dictionary<string, object>
                {
                    ["object"] = "block",
                    ["type"] = type,
                    [type] = body
                });
                if (type == "heading_2") type = "paragraph";
            }
        }

        private void AddBlock(object value) => _prepared.Add(
            JsonSerializer.SerializeToUtf8Bytes(value, PayloadOptions));

        /// <summary>
        /// Packs as many prepared blocks as fit, starting at _appended, writing the pre-serialized
        /// bytes as raw JSON. Size starts at 15, the length of the empty wrapper, and adds one byte
        /// per comma, so it matches the compact output. Example: blocks of 100, 200 and 300 bytes
        /// give 115, 316 and 617. A block that would push the total past 450,000 ends the batch. If
        /// the very first block alone is too big, count is 0 and TooLarge is thrown.
        /// </summary>
        private (byte[] Body, int Count) CreateBatch()
        {
            var output = new ArrayBufferWriter<byte>();
            using var writer = new Utf8JsonWriter(output);
            writer.WriteStartObject();
            writer.WriteStartArray("children");
            var count = 0;
            var size = """{"children":[]}""".Length;
            for (var index = _appended; index < _prepared.Count &&
                count < MaximumBatchBlocks; count++, index++)
            {
                var value = _prepared[index];
                size += value.Length + (count == 0 ? 0 : 1);
                if (size > MaximumBatchBytes) break;
                writer.WriteRawValue(value, true);
            }
            if (count == 0) throw new NotionConnectionException(
                NotionConnectionError.TooLarge);
            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.Flush();
            return (output.WrittenSpan.ToArray(), count);
        }

        /// <summary>
        /// Splits text on text-element boundaries (grapheme clusters), so a combined character is
        /// never cut. Each chunk holds at most 1,000 elements and 2,000 UTF-16 characters. End(i)
        /// is where element i starts, or the text length after the last one. The inner loop adds
        /// element `end` only if the chunk would still end within 2,000 characters. A single
        /// element longer than 2,000 characters throws TooLarge.
        /// </summary>
        private static IEnumerable<string> TextParts(string text)
        {
            var offsets = StringInfo.ParseCombiningCharacters(text);
            int End(int index) => index == offsets.Length
                ? text.Length
                : offsets[index];
            for (var start = 0; start < offsets.Length;)
            {
                var end = start + 1;
                while (end < offsets.Length &&
                    end - start < MaximumTextElementsPerBlock &&
                    End(end + 1) - offsets[start] <= MaximumTextLength)
                    end++;
                var length = End(end) - offsets[start];
                if (length > MaximumTextLength)
                    throw new NotionConnectionException(
                        NotionConnectionError.TooLarge);
                yield return text.Substring(offsets[start], length);
                start = end;
            }
        }

        /// <summary>
        /// A new ByteArrayContent on each call, so each attempt's request can own and dispose its
        /// content while the byte array is reused.
        /// </summary>
        private static HttpContent JsonBody(byte[] body) => new ByteArrayContent(body)
        {
            Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
        };

        private static object RichText(string text) => new
        {
            type = "text",
            text = new { content = text }
        };
    }

    // The relay address is injected as assembly metadata ("ValteVikNotionRelay"), as the licence
    // activation service's is.
    private static readonly string Relay =
        typeof(NotionConnectionClient).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(static attribute => attribute.Key == "ValteVikNotionRelay")?.Value
        ?? "https://relay.example/api/integrations/notion/";
    /// <summary>
    /// Must equal the redirect_uri that TryGetAuthorizationUri finds in the authorization URL.
    /// </summary>
    private static readonly string Callback = Relay + "callback";
    private const string AuthorizePrefix = "https://api.notion.com/v1/oauth/authorize?";
    /// <summary>
    /// Relay replies are small JSON, so bodies over 64 KiB are rejected.
    /// </summary>
    private const int MaximumRelayResponseBytes = 64 * 1024;
    /// <summary>
    /// Shared by all default instances. Redirects are not followed and no cookies are kept, so the
    /// bearer token stays on the endpoint RequestApiAsync checked.
    /// </summary>
    private static readonly HttpClient ProductionHttp = new(new HttpClientHandler
    {
        AllowAutoRedirect = false,
        UseCookies = false
    });
    private readonly HttpClient _http;
    private readonly INotionCredentialStore _store;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Guards every store read and write, and _generation, _authorizing and _refreshing. Monitor
    /// locks are re-entrant, so Disconnect can be called while _gate is already held.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Raised by Disconnect and by a successful ConnectAsync, but not by a token refresh. Anything
    /// holding an older value fails with AccountChanged.
    /// </summary>
    private int _generation;
    private bool _authorizing;
    private bool _refreshing;

    [SupportedOSPlatform("windows")]
    public NotionConnectionClient() : this(new NotionCredentialStore(),
        ProductionHttp) { }

    /// <summary>
    /// Delay and clock can be injected. By default they are Task.Delay and the system TimeProvider.
    /// </summary>
    internal NotionConnectionClient(INotionCredentialStore store, HttpClient http,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        TimeProvider? clock = null)
    {
        _store = store;
        _http = http;
        _delay = delay ?? Task.Delay;
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>
    /// Reports whether credentials are stored and which workspace name they carry, read under
    /// _gate.
    /// </summary>
    public NotionConnectionState GetConnection()
    {
        lock (_gate)
        {
            var credentials = _store.Load();
            return new NotionConnectionState(credentials is not null,
                credentials?.WorkspaceName);
        }
    }

    /// <summary>
    /// Captures the generation and stored identity now, which is null when disconnected. The
    /// returned check throws AccountChanged as soon as either differs from the live state.
    /// </summary>
    public Action CaptureConnectionCheck()
    {
        int generation;
        (string Workspace, string Bot)? identity;
        lock (_gate) { generation = _generation; identity = _store.Load()?.Identity; }
        return () =>
        {
            lock (_gate)
                if (generation != _generation || identity != _store.Load()?.Identity)
                    throw new NotionConnectionException(
                        NotionConnectionError.AccountChanged);
        };
    }

    /// <summary>
    /// Raising the generation in the same lock as removing the credentials means no reader sees one
    /// change without the other.
    /// </summary>
    public void Disconnect()
    {
        lock (_gate)
        {
            _generation++;
            _store.Remove();
        }
    }

    public TutorialPublishJob CreateTutorialPublishJob(NotionPage destination,
        NotionTutorialArtifact artifact) =>
        new(this, destination, artifact);

    /// <summary>
    /// PKCE sign-in through the relay. It gets a session and an authorization URL, opens the
    /// browser, then polls until the relay returns credentials. Those are saved and the generation
    /// is raised. Only one attempt runs at a time. If the session was opened and the attempt fails,
    /// it is cancelled with the relay before the error is rethrown.
    /// </summary>
    public async Task ConnectAsync(
        Func<Uri, CancellationToken, Task<bool>> openBrowser,
        CancellationToken cancellationToken = default)
    {
        // 32 random bytes encode to 44 base64 characters with one '=' pad. Trimmed, that is 43,
        // the length ValidProof requires. The challenge is the SHA-256 of the verifier text,
        // encoded the same way.
        var verifier = EncodeProof(RandomNumberGenerator.GetBytes(32));
        var challenge = EncodeProof(SHA256.HashData(
            Encoding.ASCII.GetBytes(verifier)));
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken);
        // The whole attempt, including the time the user spends in the browser, ends after ten
        // minutes.
        operation.CancelAfter(TimeSpan.FromMinutes(10));
        var token = operation.Token;
        token.ThrowIfCancellationRequested();
        int generation;
        lock (_gate)
        {
            if (_authorizing)
                throw new NotionConnectionException(NotionConnectionError.Busy);
            _authorizing = true;
            // The generation captured here is checked again before saving. A disconnect or other
            // connect during the flow then ends in AccountChanged instead of overwriting.
            generation = _generation;
        }
        string? sessionId = null;
        Exception? failure = null;
        try
        {
            try
            {
                var start = await PostAsync("start", new { challenge }, token)
                    .ConfigureAwait(false);
                // A start reply without 200 means the relay could not open a session.
                if (start.Status != HttpStatusCode.OK)
                    throw new NotionConnectionException(
                        NotionConnectionError.Unavailable);
                var session = Decode<AuthorizationStart>(start);
                if (!ValidProof(session.SessionId))
                    throw new NotionConnectionException(
                        NotionConnectionError.Response);
                sessionId = session.SessionId;
                if (!TryGetAuthorizationUri(session.AuthorizationUrl,
                    out var authorizeUrl))
                    throw new NotionConnectionException(
                        NotionConnectionError.UnsafeUrl);
                token.ThrowIfCancellationRequested();
                if (!await openBrowser(authorizeUrl, token).ConfigureAwait(false))
                    throw new NotionConnectionException(
                        NotionConnectionError.Unavailable);

                // 202 Accepted means the user has not finished yet. Up to 300 polls about two
                // seconds apart cover roughly the ten-minute limit.
                for (var attempt = 0; attempt < 300; attempt++)
                {
                    var complete = await PostAsync("complete",
                        new { sessionID = sessionId, verifier }, token)
                        .ConfigureAwait(false);
                    if (complete.Status == HttpStatusCode.Accepted)
                    {
                        await _delay(TimeSpan.FromSeconds(2), token)
                            .ConfigureAwait(false);
                        continue;
                    }
                    if (complete.Status != HttpStatusCode.OK)
                        throw new NotionConnectionException(
                            NotionConnectionError.Authorization);
                    var credentials = Decode<NotionCredentials>(complete);
                    credentials.Validate();
                    // Cancellation and the generation are rechecked under _gate, so credentials
                    // are never saved after the caller gave up or the account changed.
                    lock (_gate)
                    {
                        token.ThrowIfCancellationRequested();
                        RequireGeneration(generation);
                        _store.Save(credentials);
                        _generation++;
                    }
                    // Cleared so the finally block does not cancel a session that has already
                    // produced credentials.
                    sessionId = null;
                    return;
                }
                throw new NotionConnectionException(
                    NotionConnectionError.Authorization);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                throw new NotionConnectionException(
                    NotionConnectionError.Authorization);
            }
        }
        catch (Exception exception)
        {
            failure = exception;
        }
        finally
        {
            // A failed connection attempt must not leave the relay holding a verifier.
            try
            {
                // CancelSessionAsync uses its own two-second limit, because the caller's token may
                // already be cancelled.
                if (sessionId is not null)
                    await CancelSessionAsync(sessionId, verifier).ConfigureAwait(false);
            }
            finally
            {
                // Reset in a nested finally, so a failing cancel cannot leave the client refusing
                // every later connect as Busy.
                lock (_gate) _authorizing = false;
            }
        }
        if (failure is not null)
            ExceptionDispatchInfo.Capture(failure).Throw();
    }

    /// <summary>
    /// Exchanges the stored refresh token through the relay. Only one refresh runs at a time; a
    /// concurrent call gets Busy instead of waiting. When rejectedAccessToken no longer matches the
    /// store, another caller has already rotated the token, and the stored credentials are returned
    /// without a request. Nothing is saved unless the generation, identity and refresh token are
    /// still the same after the request.
    /// </summary>
    internal async Task<NotionCredentials> RefreshAsync(
        (string Workspace, string Bot) identity, CancellationToken token,
        int? expectedGeneration = null, string? rejectedAccessToken = null)
    {
        string refreshToken;
        int generation;
        lock (_gate)
        {
            token.ThrowIfCancellationRequested();
            if (expectedGeneration is { } required)
                RequireGeneration(required);
            if (_store.Load() is not { } stored)
                throw new NotionConnectionException(NotionConnectionError.Disconnected);
            if (stored.Identity != identity)
                throw new NotionConnectionException(NotionConnectionError.AccountChanged);
            if (rejectedAccessToken is not null && !string.Equals(
                stored.AccessToken, rejectedAccessToken, StringComparison.Ordinal))
                return stored;
            if (_refreshing)
                throw new NotionConnectionException(NotionConnectionError.Busy);
            // Credentials without a refresh token cannot recover from a rejected access token, so
            // the account is disconnected.
            if (stored.RefreshToken is null)
            {
                Disconnect();
                throw new NotionConnectionException(NotionConnectionError.Disconnected);
            }
            refreshToken = stored.RefreshToken;
            generation = _generation;
            _refreshing = true;
        }
        try
        {
            var response = await PostAsync("refresh",
                new { refreshToken }, token).ConfigureAwait(false);
            var refreshed = response.Status == HttpStatusCode.OK
                ? Decode<NotionCredentials>(response)
                : null;
            lock (_gate)
            {
                token.ThrowIfCancellationRequested();
                RequireGeneration(generation);
                if (_store.Load() is not { } current ||
                    current.Identity != identity)
                    throw new NotionConnectionException(
                        NotionConnectionError.AccountChanged);
                // Someone else refreshed while this request was in flight, so their newer
                // credentials win.
                if (current.RefreshToken != refreshToken) return current;
                // The relay rejected the refresh token itself, so the connection is removed.
                if (response.Status == HttpStatusCode.Unauthorized)
                {
                    Disconnect();
                    throw new NotionConnectionException(
                        NotionConnectionError.Disconnected);
                }
                // Any other non-OK status is reported with its code, leaving the stored
                // credentials unchanged.
                if (refreshed is null)
                    throw new NotionConnectionException(
                        NotionConnectionError.Http, (int)response.Status);
                refreshed.Validate();
                // A refresh that comes back for a different workspace or bot is not saved.
                if (refreshed.Identity != identity)
                    throw new NotionConnectionException(
                        NotionConnectionError.AccountChanged);
                _store.Save(refreshed);
                return refreshed;
            }
        }
        finally { lock (_gate) _refreshing = false; }
    }

    /// <summary>
    /// The caller must already hold _gate.
    /// </summary>
    private void RequireGeneration(int expected)
    {
        if (_generation != expected)
            throw new NotionConnectionException(
                NotionConnectionError.AccountChanged);
    }

    /// <summary>
    /// Accepts only a Notion authorize URL up to 4,096 characters, with no fragment and no user
    /// info. Its query must have unique, percent-decoded parameters that include the expected
    /// redirect_uri, owner=user, response_type=code, a 43-character state and a client_id that is a
    /// hyphenated GUID. Extra parameters are allowed. Example: "a=1&amp;a=2" fails on the duplicate
    /// key, and a pair starting with '=' or lacking '=' fails the split check.
    /// </summary>
    internal static bool TryGetAuthorizationUri(string? raw, out Uri url)
    {
        url = null!;
        if (raw is null || raw.Length > 4096 ||
            !raw.StartsWith(AuthorizePrefix, StringComparison.Ordinal) ||
            !Uri.TryCreate(raw, UriKind.Absolute, out var candidate) ||
            candidate.Fragment.Length != 0 || candidate.Query.Length < 2 ||
            candidate.AbsolutePath != "/v1/oauth/authorize" ||
            candidate.UserInfo.Length != 0)
            return false;
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pair in candidate.Query[1..].Split('&'))
        {
            var split = pair.IndexOf('=');
            if (split < 1 || !values.TryAdd(Uri.UnescapeDataString(
                pair[..split]), Uri.UnescapeDataString(pair[(split + 1)..])))
                return false;
        }
        if (!values.TryGetValue("redirect_uri", out var redirect) ||
            redirect != Callback ||
            !values.TryGetValue("owner", out var owner) || owner != "user" ||
            !values.TryGetValue("response_type", out var responseType) ||
            responseType != "code" ||
            !values.TryGetValue("state", out var state) || !ValidProof(state) ||
            !values.TryGetValue("client_id", out var identifier) ||
            !Guid.TryParseExact(identifier, "D", out _)) return false;
        url = candidate;
        return true;
    }

    /// <summary>
    /// Best-effort cleanup with its own two-second limit. The body is not read, and relay, timeout
    /// and I/O errors are swallowed, so cleanup never replaces the real failure.
    /// </summary>
    private async Task CancelSessionAsync(string sessionId, string verifier)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
        try
        {
            await PostAsync("cancel", new { sessionID = sessionId, verifier },
                timeout.Token, readBody: false).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is NotionConnectionException
            or OperationCanceledException or IOException) { }
    }

    /// <summary>
    /// Posts JSON to the relay path named by action, with a 30-second limit and the 64 KiB relay
    /// reply cap.
    /// </summary>
    private async Task<NotionResponse> PostAsync<T>(string action, T body,
        CancellationToken token, bool readBody = true)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, Relay + action)
        {
            Content = JsonContent.Create(body)
        };
        return await SendAsync(request, TimeSpan.FromSeconds(30),
            MaximumRelayResponseBytes, token, readBody).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends with a per-request timeout linked to the caller's token. The body is read only for 200
    /// when readBody is true. The buffer holds one byte more than allowed, so reaching it proves
    /// the body is too long. Example: with a 65,536 limit and no length header, the buffer is
    /// 65,537 bytes. A 70,000-byte body fills it and is rejected, while a 500-byte body gives Count
    /// 500.
    /// </summary>
    private async Task<NotionResponse> SendAsync(HttpRequestMessage request,
        TimeSpan requestTimeout, int maximumBytes,
        CancellationToken token, bool readBody = true)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        timeout.CancelAfter(requestTimeout);
        try
        {
            using var response = await _http.SendAsync(request,
                HttpCompletionOption.ResponseHeadersRead,
                timeout.Token).ConfigureAwait(false);
            var retryAfter = response.Headers.RetryAfter?.Delta;
            // Retry-After is kept only as a delta. An absolute date leaves it null.
            if (!readBody || response.StatusCode != HttpStatusCode.OK)
                return new NotionResponse(response.StatusCode, retryAfter, null, 0);
            var length = response.Content.Headers.ContentLength;
            if (length > maximumBytes)
                // The declared length is advisory and the response body remains
                // adversarial; the bounded read below enforces it authoritatively.
                throw new NotionConnectionException(NotionConnectionError.Response);
            var stream = await response.Content.ReadAsStreamAsync(timeout.Token)
                .ConfigureAwait(false);
            await using (stream.ConfigureAwait(false))
            {
                // With a declared length, the buffer is that length plus one. A body longer than
                // it declared then also fills the buffer and is rejected.
                var buffer = new byte[(length ?? maximumBytes) + 1];
                try
                {
                    var count = await stream.ReadAtLeastAsync(buffer, buffer.Length,
                        false, timeout.Token).ConfigureAwait(false);
                    if (count >= buffer.Length)
                        throw new NotionConnectionException(
                            NotionConnectionError.Response);
                    return new NotionResponse(response.StatusCode, retryAfter,
                        buffer, count);
                }
                catch
                {
                    // A failed read zeroes whatever token or credential bytes it had already
                    // received before rethrowing.
                    CryptographicOperations.ZeroMemory(buffer);
                    throw;
                }
            }
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException or
            OperationCanceledException && !token.IsCancellationRequested)
        {
            throw new NotionConnectionException(NotionConnectionError.Unavailable);
        }
    }

    /// <summary>
    /// Parses only the first Count bytes. A null result or malformed JSON is a Response error. The
    /// buffer is zeroed whatever the outcome, so a NotionResponse can be decoded only once.
    /// </summary>
    private static T Decode<T>(NotionResponse response)
    {
        var buffer = response.Buffer ?? [];
        try
        {
            return JsonSerializer.Deserialize<T>(
                buffer.AsSpan(0, response.Count)) ??
                   throw new NotionConnectionException(
                       NotionConnectionError.Response);
        }
        catch (JsonException)
        {
            throw new NotionConnectionException(NotionConnectionError.Response);
        }
        finally { CryptographicOperations.ZeroMemory(buffer); }
    }

    /// <summary>
    /// 43 characters from the URL-safe base64 alphabet, the unpadded encoding length of 32 bytes.
    /// </summary>
    private static bool ValidProof(string? value) => value is { Length: 43 } &&
                                                     value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');

    /// <summary>
    /// Standard base64 turned URL-safe: padding dropped, '+' becomes '-' and '/' becomes '_'.
    /// </summary>
    private static string EncodeProof(byte[] bytes) => Convert.ToBase64String(bytes)
        .TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// The JSON form that image blocks use to point at an uploaded file by id.
    /// </summary>
    private static object FileUpload(Guid id) =>
        new { type = "file_upload", file_upload = new { id } };
    private static readonly Uri SearchEndpoint =
        new("https://api.notion.com/v1/search");
    private const string ApiVersion = "2026-03-11";
    /// <summary>
    /// API replies are capped at 8 MiB.
    /// </summary>
    private const int MaximumApiResponseBytes = 8 * 1024 * 1024;

    /// <summary>
    /// Opens a single-part PNG upload. It must return a non-empty id in the "pending" state, which
    /// SendImageUploadAsync then fills.
    /// </summary>
    private async Task<Guid> CreateImageUploadAsync(string name,
        ApiAccount account, CancellationToken token, Action authorize)
    {
        var setup = new { mode = "single_part", filename = name,
            content_type = "image/png" };
        var upload = await RequestApiAsync<ImageUpload>(HttpMethod.Post,
            NotionUri("/v1/file_uploads"),
            () => JsonContent.Create(setup), account, token, authorize)
            .ConfigureAwait(false);
        if (upload.Id == Guid.Empty || upload.Status != "pending")
            throw new NotionConnectionException(NotionConnectionError.Response);
        return upload.Id;
    }

    /// <summary>
    /// Sends the image as multipart form data. The writer receives an extra check that throws
    /// AccountChanged if the generation moved, which it can call while streaming. If the send fails
    /// as Unavailable, the generation and the caller's authorize check are rechecked first, so an
    /// account change or lost access is reported instead of a plain network error.
    /// </summary>
    private async Task SendImageUploadAsync(Guid id, string name, int length,
        Func<Stream, CancellationToken, Action, Task> write,
        ApiAccount account, CancellationToken token, Action authorize)
    {
        try
        {
            var result = await RequestApiAsync<ImageUpload>(HttpMethod.Post,
                NotionUri($"/v1/file_uploads/{id:D}/send"), () =>
                new MultipartFormDataContent
                {
                    { new PngContent(length, (destination, cancellation) =>
                        write(destination, cancellation, () =>
                            {
                                lock (_gate) RequireGeneration(
                                    account.Generation);
                            })),
                        "file", name }
                }, account, token, authorize).ConfigureAwait(false);
            if (result.Id != id || result.Status != "uploaded")
                throw new NotionConnectionException(
                    NotionConnectionError.Response);
        }
        catch (NotionConnectionException failure)
            when (failure.Error == NotionConnectionError.Unavailable)
        {
            lock (_gate) RequireGeneration(account.Generation);
            authorize();
            throw;
        }
    }

    /// <summary>
    /// Every Notion endpoint is built on the one host RequestApiAsync allows.
    /// </summary>
    private static Uri NotionUri(string path) => new("https://api.notion.com" + path);

    /// <summary>
    /// Statuses after which a change request is treated as definitely not applied. RequestApiAsync
    /// resets the mutation flag for them, while other statuses such as 500 leave it set.
    /// </summary>
    private static bool IsDefiniteRejection(int status) => status is
        400 or 401 or 403 or 404 or 409 or 413 or 429;

    /// <summary>
    /// Searches pages 50 at a time. The query is cut to 256 text elements and left out when empty.
    /// The next cursor is bound to this client, the account identity, the generation and the query.
    /// A cursor that is empty, over 4,096 characters, equal to the one just sent (which would loop)
    /// or contains control characters is a Response error.
    /// </summary>
    public async Task<NotionPageList> SearchPagesAsync(string query = "",
        NotionPageCursor? cursor = null, CancellationToken token = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        token.ThrowIfCancellationRequested();
        query = TruncateQuery(query);
        var account = ReadAccount(cursor, query);
        var request = new Dictionary<string, object?>
        {
            ["filter"] = new { property = "object", value = "page" },
            ["page_size"] = 50
        };
        if (query.Length > 0) request["query"] = query;
        if (cursor is not null) request["start_cursor"] = cursor.Value;
        var response = await RequestApiAsync<SearchResult>(HttpMethod.Post,
            SearchEndpoint, () => JsonContent.Create(request), account, token)
            .ConfigureAwait(false);
        var results = response.Results;
        if (results is null)
            throw new NotionConnectionException(NotionConnectionError.Response);
        NotionPageCursor? next = null;
        if (response.HasMore)
        {
            var value = response.NextCursor;
            if (value is not { Length: > 0 and <= 4096 } ||
                value == cursor?.Value ||
                value.Any(char.IsControl))
                throw new NotionConnectionException(NotionConnectionError.Response);
            next = new NotionPageCursor(this, account.Credentials.Identity,
                account.Generation, query, value);
        }
        var propertyAccess = new NotionPageAccess(this,
            account.Credentials.Identity, account.Generation);
        var pages = results
            .Select(page => ReadPage(page, propertyAccess))
            .OfType<NotionPage>()
            .ToArray();
        // Checked after filtering, so results fetched under one account are not returned once the
        // account has changed.
        token.ThrowIfCancellationRequested();
        RequireApiAccount(account);
        return new NotionPageList(pages, next);
    }

    /// <summary>
    /// Cursor ownership, generation and identity are checked before the disconnected case. A cursor
    /// outlived by a disconnect therefore reports AccountChanged, and a query that differs from the
    /// cursor's reports Response.
    /// </summary>
    private ApiAccount ReadAccount(NotionPageCursor? cursor, string query)
    {
        lock (_gate)
        {
            var credentials = _store.Load();
            // Cursors remain valid across manual token rotation for the same
            // app installation and destination, but not across ownership or
            // workspace identity changes.
            if (cursor is not null &&
                (!ReferenceEquals(cursor.Owner, this) ||
                cursor.Generation != _generation ||
                cursor.Identity != credentials?.Identity))
                throw new NotionConnectionException(
                    NotionConnectionError.AccountChanged);
            if (credentials is null)
                throw new NotionConnectionException(
                    NotionConnectionError.Disconnected);
            if (cursor is not null && cursor.Query != query)
                throw new NotionConnectionException(
                    NotionConnectionError.Response);
            return new ApiAccount(credentials, _generation);
        }
    }

    /// <summary>
    /// Sends one Notion API call in at most four attempts. Each attempt rebuilds the body and
    /// re-reads the live credentials, so a refreshed token is picked up. The first 401 triggers one
    /// refresh and a retry. A 429 waits and retries. A second 401 disconnects only if the stored
    /// token is still the rejected one. Any other status becomes an Http error with its code.
    /// </summary>
    private async Task<T> RequestApiAsync<T>(HttpMethod method, Uri endpoint,
        Func<HttpContent> createBody, ApiAccount account, CancellationToken token,
        Action? authorize = null, Action<bool>? trackMutation = null)
    {
        // This must never follow redirects automatically: each possible host
        // would need its own bearer-token authorization decision.
        if (endpoint.Scheme != Uri.UriSchemeHttps ||
            endpoint.IdnHost != "api.notion.com" || !endpoint.IsDefaultPort ||
            endpoint.UserInfo.Length > 0 || endpoint.Fragment.Length > 0 ||
            endpoint.Query.Length > 0 ||
            !endpoint.AbsolutePath.StartsWith("/v1/", StringComparison.Ordinal))
            throw new NotionConnectionException(NotionConnectionError.UnsafeUrl);
        var refreshed = false;
        for (var attempt = 0; attempt < 4; attempt++)
        {
            token.ThrowIfCancellationRequested();
            var credentials = RequireApiAccount(account);
            using var request = new HttpRequestMessage(method, endpoint)
            {
                Content = createBody()
            };
            NotionMutationContent? mutation = null;
            // Change requests are buffered once and rewrapped, so the authorize check also runs
            // between chunks. The original headers, including the content type, are copied onto
            // the wrapper before the original is disposed.
            if (trackMutation is not null && request.Content is { } sentContent)
            {
                var payload = await sentContent.ReadAsByteArrayAsync(token)
                    .ConfigureAwait(false);
                mutation = new NotionMutationContent(payload, token, () =>
                {
                    // An expensive prepare or replacement can finish after cancellation
                    // or account rotation. Refuse its send rather than spending credentials.
                    RequireApiAccount(account);
                    authorize?.Invoke();
                });
                foreach (var header in sentContent.Headers)
                    mutation.Headers.TryAddWithoutValidation(header.Key, header.Value);
                request.Content = mutation;
                sentContent.Dispose();
            }
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer",
                credentials.AccessToken);
            request.Headers.Add("Notion-Version", ApiVersion);
            // The authorize check runs once more before the request leaves. A refusal here happens
            // before trackMutation is set, so it is not reported as uncertain.
            authorize?.Invoke();
            // Record ambiguity immediately before the HTTP layer can connect; an
            // earlier refresh or account read failure is not a create attempt.
            trackMutation?.Invoke(true);
            NotionResponse response;
            try
            {
                response = await SendAsync(request, TimeSpan.FromSeconds(90),
                    MaximumApiResponseBytes, token).ConfigureAwait(false);
            }
            catch when (mutation?.RefusedBeforeSending is { } refused)
            {
                trackMutation?.Invoke(false);
                refused.Throw();
                throw;
            }
            catch when (token.IsCancellationRequested && mutation is { HasStartedSending: false })
            {
                trackMutation?.Invoke(false);
                token.ThrowIfCancellationRequested();
                throw;
            }
            if (response.Status == HttpStatusCode.OK)
            {
                var value = Decode<T>(response);
                // Reads are dropped after a late cancellation. A change that already succeeded is
                // still returned, so the caller records it.
                if (mutation is null) token.ThrowIfCancellationRequested();
                RequireApiAccount(account);
                return value;
            }
            if (IsDefiniteRejection((int)response.Status))
                trackMutation?.Invoke(false);
            RequireApiAccount(account);
            // At most one refresh per call. The rejected access token is passed so a concurrent
            // refresh is reused instead of repeated.
            if (response.Status == HttpStatusCode.Unauthorized && !refreshed &&
                attempt < 3)
            {
                await RefreshAsync(credentials.Identity, token, account.Generation,
                    credentials.AccessToken).ConfigureAwait(false);
                refreshed = true;
                continue;
            }
            if (response.Status == HttpStatusCode.TooManyRequests && attempt < 3)
            {
                // Example: Retry-After of 120 seconds waits 30, half a second waits 1, and a
                // missing header waits 2.
                var delay = TimeSpan.FromSeconds(Math.Clamp(
                    response.RetryAfter?.TotalSeconds ?? 2, 1, 30));
                await _delay(delay, token).ConfigureAwait(false);
                continue;
            }
            // Still 401 after a refresh means the new token is rejected too. Disconnect happens
            // only if the store still holds that same token; otherwise the account changed
            // meanwhile.
            if (response.Status == HttpStatusCode.Unauthorized && refreshed)
            {
                lock (_gate)
                {
                    token.ThrowIfCancellationRequested();
                    RequireGeneration(account.Generation);
                    if (_store.Load() is not { } stored ||
                        stored.Identity != credentials.Identity ||
                        stored.AccessToken != credentials.AccessToken)
                        throw new NotionConnectionException(
                            NotionConnectionError.AccountChanged);
                    Disconnect();
                }
                throw new NotionConnectionException(
                    NotionConnectionError.Disconnected);
            }
            throw new NotionConnectionException(NotionConnectionError.Http,
                (int)response.Status);
        }
        throw new NotionConnectionException(NotionConnectionError.Http,
            (int)HttpStatusCode.TooManyRequests);
    }

    /// <summary>
    /// Returns the live stored credentials, which may carry a newer access token than the snapshot.
    /// It succeeds only while the generation and the workspace and bot identity are unchanged.
    /// </summary>
    private NotionCredentials RequireApiAccount(ApiAccount account)
    {
        lock (_gate)
        {
            RequireGeneration(account.Generation);
            if (_store.Load() is not { } current ||
                current.Identity != account.Credentials.Identity)
                throw new NotionConnectionException(
                    NotionConnectionError.AccountChanged);
            return current;
        }
    }

    /// <summary>
    /// Skips results that are not usable pages. The title joins the fragments of the first "title"
    /// property, and is empty when there is none. A null fragment contributes nothing to the join.
    /// </summary>
    private static NotionPage? ReadPage(PageResult page, NotionPageAccess access)
    {
        if (page is not
            { Object: "page", Archived: not true, InTrash: not true,
              Properties: { } properties } ||
            !Guid.TryParseExact(page.Id, "D", out var id))
            return null;
        var title = string.Concat((properties.Values
                .FirstOrDefault(item => item?.Type == "title")?.Title ?? [])
            .Select(fragment => fragment?.PlainText ?? fragment?.Text?.Content));
        return new NotionPage(id, title, access);
    }

    /// <summary>
    /// Example: a 300-element query is cut where element 256 starts, keeping elements 0 to 255 and
    /// any combining marks attached to them.
    /// </summary>
    private static string TruncateQuery(string value)
    {
        var clusters = StringInfo.ParseCombiningCharacters(value);
        return clusters.Length <= 256 ? value : value[..clusters[256]];
    }

    /// <summary>
    /// Confirms that a previously published reply is still reachable. The link file must name
    /// expectedPageId and the current workspace and bot. After the page resolves, the file is
    /// re-read, and any change made meanwhile is reported as ReplyTargetChanged.
    /// </summary>
    public async Task<NotionPage> ResolvePublishedScreenshotReplyAsync(
        OpenedProject reply, Guid expectedPageId,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var account = ReadAccount(null, "");
        var link = new NotionReplyLinkFile(reply.ProjectDirectory);
        var saved = link.Read();
        if (saved?.PageId != expectedPageId)
            throw new NotionConnectionException(
                NotionConnectionError.ReplyTargetChanged);
        if (saved.Identity != ReplyIdentity(account))
            throw new NotionConnectionException(
                NotionConnectionError.AccountChanged);
        var resolved = await ResolvePageAsync(new NotionPage(expectedPageId,
                reply.Manifest.Name, new NotionPageAccess(this,
                    account.Credentials.Identity, account.Generation)),
            account, NotionConnectionError.ReplyTargetChanged, token)
            .ConfigureAwait(false);
        if (link.Read() != saved)
            throw new NotionConnectionException(
                NotionConnectionError.ReplyTargetChanged);
        return resolved;
    }

    /// <summary>
    /// Finishes a publish whose page exists but whose image block id was never recorded. Under the
    /// link-file lock, expected must name a page, lack an image block id and equal what is on disk.
    /// The page is then resolved and its single image child recorded.
    /// </summary>
    public async Task<NotionPage> RecoverScreenshotReplyReceiptAsync(
        OpenedProject reply, NotionScreenshotReplyLink? expected,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var account = ReadAccount(null, "");
        var linkFile = new NotionReplyLinkFile(reply.ProjectDirectory);
        using var _ = linkFile.Acquire();
        if (expected is not { PageId: { } pageId, ImageBlockId: null } ||
            linkFile.Read() != expected)
            throw new NotionConnectionException(
                NotionConnectionError.ReplyTargetChanged);
        if (expected.Identity != ReplyIdentity(account))
            throw new NotionConnectionException(
                NotionConnectionError.AccountChanged);
        var propertyAccess = new NotionPageAccess(this,
            account.Credentials.Identity, account.Generation);
        var page = await ResolvePageAsync(new NotionPage(pageId,
                reply.Manifest.Name, propertyAccess), account,
            NotionConnectionError.ReplyTargetChanged, token)
            .ConfigureAwait(false);
        await CompleteReplyReceiptAsync(expected, pageId, linkFile, account, token)
            .ConfigureAwait(false);
        return page;
    }

    /// <summary>
    /// Publishes a reply screenshot according to the link file. With no link, a page with the image
    /// is created. A link without a page id is left from an interrupted create, so the result is
    /// Uncertain. A page without an image block needs recovery first. With both ids, the existing
    /// image block is replaced. validateLink lets the caller reject the saved link before any
    /// request.
    /// </summary>
    public async Task<NotionPage> PublishScreenshotReplyAsync(OpenedProject reply,
        ScreenshotReplyNotionArtifact artifact, NotionPage? destination,
        CancellationToken token = default,
        Action<NotionScreenshotReplyLink?>? validateLink = null)
    {
        token.ThrowIfCancellationRequested();
        artifact.RequireCurrentAccess();
        if (reply.Manifest.Id != artifact.ProjectId)
            throw new InvalidDataException(
                "The Notion image belongs to a different reply.");
        var account = ReadAccount(null, "");
        var identity = ReplyIdentity(account);
        var linkFile = new NotionReplyLinkFile(reply.ProjectDirectory);
        using var _ = linkFile.Acquire();
        var saved = linkFile.Read();
        validateLink?.Invoke(saved);
        if (saved is not null && saved.Identity != identity)
            throw new NotionConnectionException(
                NotionConnectionError.AccountChanged);
        if (saved is not null && saved.PageId is not { })
            throw new NotionConnectionException(
                NotionConnectionError.Uncertain);
        if (saved?.ImageBlockId is null && saved is not null)
            throw new NotionConnectionException(
                NotionConnectionError.ReplyTargetChanged);
        var access = new NotionPageAccess(this, account.Credentials.Identity,
            account.Generation);
        // A new reply needs a destination whose access was issued for the current identity and
        // generation.
        if (saved is null && (destination is null || destination.Access != access))
            throw new NotionConnectionException(
                NotionConnectionError.AccountChanged);
        if (saved is null)
        {
            var created = await CreateReplyPageAsync(destination!.Id, identity,
                artifact, linkFile, account, token).ConfigureAwait(false);
            var createdId = created.PageId!.Value;
            await CompleteReplyReceiptAsync(created, createdId, linkFile, account,
                token).ConfigureAwait(false);
            return new NotionPage(createdId, artifact.Title, access);
        }

        // Passed as the authorize check before each send, so a replacement stops if the artifact
        // lost access or the link file changed.
        void RequireAccess()
        {
            artifact.RequireCurrentAccess();
            if (linkFile.Read() != saved)
                throw new NotionConnectionException(
                    NotionConnectionError.ReplyTargetChanged);
        }

        var pageId = saved.PageId!.Value;
        var blockId = saved.ImageBlockId!.Value;
        var blockUri = NotionUri($"/v1/blocks/{blockId:D}");
        // Checked before and after the upload, because the upload can take long enough for the
        // block to be moved, archived or replaced.
        await RequireManagedImageAsync(blockUri, blockId, pageId, account, RequireAccess,
            token).ConfigureAwait(false);
        var uploadId = await UploadReplyImageAsync(artifact, account, token)
            .ConfigureAwait(false);
        await RequireManagedImageAsync(blockUri, blockId, pageId, account, RequireAccess,
            token).ConfigureAwait(false);
        var writing = false;
        try
        {
            // The change request is tracked, so a failure after it may have reached Notion becomes
            // Uncertain instead of a retryable error.
            var updated = await RequestApiAsync<ReplyBlock>(HttpMethod.Patch, blockUri,
                () => JsonContent.Create(new { image = FileUpload(uploadId) }),
                account, token, RequireAccess, value => writing = value)
                .ConfigureAwait(false);
            if (updated.Id != blockId || !IsManagedImage(updated, pageId))
                throw new NotionConnectionException(
                    NotionConnectionError.Response);
        }
        catch (Exception) when (writing)
        {
            throw new NotionConnectionException(NotionConnectionError.Uncertain);
        }
        return new NotionPage(pageId, artifact.Title, access);
    }

    /// <summary>
    /// Reads only the first page of the new page's children, and requires has_more to be explicitly
    /// false. Exactly one image child must exist and pass IsManagedImage. Its id is then recorded
    /// by saving the link with ImageBlockId set.
    /// </summary>
    private async Task CompleteReplyReceiptAsync(NotionScreenshotReplyLink link,
        Guid pageId, NotionReplyLinkFile linkFile, ApiAccount account,
        CancellationToken token)
    {
        var childrenUri = NotionUri($"/v1/blocks/{pageId:D}/children");
        var children = await RequestApiAsync<ReplyChildren>(HttpMethod.Get,
            childrenUri, () => null!, account, token).ConfigureAwait(false);
        // Only a finite child list can exclude an old screenshot. A container
        // whose first page is not terminal remains unusable for replacement.
        if (children.HasMore != false || children.Results is null)
            throw new NotionConnectionException(NotionConnectionError.Response);
        var matches = children.Results
            .Where(block => block?.Type == "image")
            .ToArray();
        if (matches is not [{ } image] || !IsManagedImage(image, pageId))
            throw new NotionConnectionException(
                NotionConnectionError.Response);
        linkFile.Save(link, link with { ImageBlockId = image.Id });
    }

    /// <summary>
    /// Any mismatch, such as a different id, an archived block or a different parent page, is
    /// reported as ReplyTargetChanged.
    /// </summary>
    private async Task RequireManagedImageAsync(Uri uri, Guid blockId, Guid pageId,
        ApiAccount account, Action authorize, CancellationToken token)
    {
        var block = await RequestApiAsync<ReplyBlock>(HttpMethod.Get,
            uri, () => null!, account, token, authorize).ConfigureAwait(false);
        if (block.Id != blockId || !IsManagedImage(block, pageId))
            throw new NotionConnectionException(
                NotionConnectionError.ReplyTargetChanged);
    }

    /// <summary>
    /// Uploads the image first. It then creates the page with a title cut to 1,000 text elements
    /// and the image as its only child. A provisional link with no page id is saved before the
    /// request. If the create may have landed, that record stays and later publishes report
    /// Uncertain. If it failed before sending, the record is removed again.
    /// </summary>
    private async Task<NotionScreenshotReplyLink> CreateReplyPageAsync(
        Guid parentId, string identity, ScreenshotReplyNotionArtifact artifact,
        NotionReplyLinkFile linkFile, ApiAccount account,
        CancellationToken token)
    {
        var uploadId = await UploadReplyImageAsync(artifact, account, token)
            .ConfigureAwait(false);
        var characters = StringInfo.ParseCombiningCharacters(artifact.Title);
        var label = characters.Length > 1000
            ? artifact.Title[..characters[1000]]
            : artifact.Title;
        var body = new
        {
            parent = new { type = "page_id", page_id = parentId },
            properties = new
            {
                title = new
                {
                    type = "title",
                    title = new[] { new
                    {
                        type = "text", text = new { content = label }
                    } }
                }
            },
            children = new object[] { new
            {
                @object = "block", type = "image",
                image = FileUpload(uploadId)
            } }
        };
        token.ThrowIfCancellationRequested();
        artifact.RequireCurrentAccess();
        var provisional = new NotionScreenshotReplyLink(identity, null, null);
        linkFile.Save(null, provisional);
        var writing = false;
        try
        {
            var created = await RequestApiAsync<CreatedNotionPage>(HttpMethod.Post,
                NotionUri("/v1/pages"), () => JsonContent.Create(body), account,
                token, artifact.RequireCurrentAccess, value => writing = value)
                .ConfigureAwait(false);
            if (created.Id == Guid.Empty || created.Object != "page")
                throw new NotionConnectionException(
                    NotionConnectionError.Response);
            // The previous provisional link is passed along with the one that now carries the page
            // id.
            var link = provisional with { PageId = created.Id };
            linkFile.Save(provisional, link);
            return link;
        }
        catch (Exception) when (writing)
        {
            // Notion may have received the create after its response was lost.
            throw new NotionConnectionException(NotionConnectionError.Uncertain);
        }
        catch
        {
            linkFile.Remove(provisional);
            throw;
        }
    }

    /// <summary>
    /// Creates the upload and then sends the bytes, both under the artifact's access check, always
    /// under the fixed name "reply.png".
    /// </summary>
    private async Task<Guid> UploadReplyImageAsync(
        ScreenshotReplyNotionArtifact artifact, ApiAccount account,
        CancellationToken token)
    {
        const string filename = "reply.png";
        var uploadId = await CreateImageUploadAsync(filename, account, token,
            artifact.RequireCurrentAccess).ConfigureAwait(false);
        await SendImageUploadAsync(uploadId, filename, artifact.ImageLength,
            artifact.WriteImageAsync, account, token, artifact.RequireCurrentAccess)
            .ConfigureAwait(false);
        return uploadId;
    }

    /// <summary>
    /// The workspace id and bot id joined with ':' identify the account a link file was written
    /// for.
    /// </summary>
    private static string ReplyIdentity(ApiAccount account) =>
        account.Credentials.WorkspaceId + ":" + account.Credentials.BotId;

    /// <summary>
    /// Accepts a live image block whose parent is the reply page, named either as a page parent or
    /// as a block parent. Example: an image with parent type block_id equal to pageId passes, while
    /// one nested under another block fails.
    /// </summary>
    private static bool IsManagedImage(ReplyBlock block, Guid pageId) =>
        block.Id != Guid.Empty && block.Type == "image" &&
        block.Archived != true && block.InTrash != true &&
        block.Parent switch
        {
            { Type: "page_id", PageId: { } parentId } => parentId == pageId,
            { Type: "block_id", BlockId: { } parentId } => parentId == pageId,
            _ => false
        };
}
