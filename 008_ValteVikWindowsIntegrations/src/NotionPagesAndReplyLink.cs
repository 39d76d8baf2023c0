/*
 * Describes Notion pages and pagination cursors, each tagged with the client, workspace/bot
 * identity and generation that produced it. It also keeps a small JSON file in each reply project
 * that links the reply to a Notion page and image block. NotionReplyLinkFile reads that file with
 * size and regular-file checks. It saves by writing a temporary file and moving it over the
 * target, but only after confirming that the current contents still equal the record the caller
 * expects. Acquire opens an exclusive lock file beside it.
 */
using System.IO;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Integrations;

public sealed record NotionPage
{
    internal NotionPage(Guid id, string? title, NotionPageAccess access)
    {
        Id = id;
        Title = title;
        // The "N" format gives 32 hex digits with no hyphens.
        Url = new Uri($"https://www.notion.so/{id:N}");
        Access = access;
    }

    public Guid Id { get; }
    public string? Title { get; }
    public Uri Url { get; }
    internal NotionPageAccess Access { get; }
}

internal sealed record NotionPageAccess(NotionConnectionClient Owner,
    (string Workspace, string Bot) Identity, int Generation)
{
    public NotionConnectionClient Owner { get; init; } = Owner;
    public (string Workspace, string Bot) Identity { get; init; } = Identity;
    public int Generation { get; init; } = Generation;
}

public sealed record NotionPageList(IReadOnlyList<NotionPage> Pages, NotionPageCursor? Next);

public sealed class NotionPageCursor
{
    internal NotionPageCursor(NotionConnectionClient owner, (string Workspace, string Bot) identity,
        int generation, string query, string value) =>
        (Owner, Identity, Generation, Query, Value) = (owner, identity, generation, query, value);

    internal NotionConnectionClient Owner { get; }
    internal (string Workspace, string Bot) Identity { get; }
    internal int Generation { get; }
    internal string Query { get; }
    internal string Value { get; }
}

public sealed record NotionScreenshotReplyLink(string? Identity, Guid? PageId, Guid? ImageBlockId)
{
    [JsonPropertyName("identity")]
    public string? Identity { get; init; } = Identity;

    [JsonPropertyName("pageID")]
    public Guid? PageId { get; init; } = PageId;

    [JsonPropertyName("imageBlockID")]
    public Guid? ImageBlockId { get; init; } = ImageBlockId;

    public static NotionScreenshotReplyLink? Read(OpenedProject reply) =>
        new NotionReplyLinkFile(reply.ProjectDirectory).Read();

    internal void Validate()
    {
        // Identity must be exactly "workspace:bot" with both parts as "D" GUIDs, so "a:b:c" fails.
        // Either id may be null but never Guid.Empty, and an image block without a page is
        // rejected.
        var folders = Identity?.Split(':');
        if (folders is not [{ } workspace, { } bot] || !Guid.TryParseExact(workspace, "D", out _)
            || !Guid.TryParseExact(bot, "D", out _) || PageId == Guid.Empty || ImageBlockId == Guid.Empty
            || PageId is null && ImageBlockId is not null)
        {
            throw new InvalidDataException("The local Notion reply record is invalid.");
        }
    }
}

internal sealed class NotionReplyLinkFile
{
    /// <summary>
    /// Read rejects files larger than this size, and Save uses it as the write buffer size.
    /// </summary>
    private const int MaximumBytes = 4096;
    /// <summary>
    /// Null ids are left out of the written JSON rather than written as null.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly string _directory;
    private readonly string _path;

    public NotionReplyLinkFile(string projectDirectory)
    {
        _directory = Path.GetFullPath(projectDirectory);
        _path = Path.Combine(Path.GetFullPath(projectDirectory), "notion-reply.json");
    }

    /// <summary>
    /// FileShare.None makes a second open of the lock fail with IOException, which is reported as
    /// Busy. The caller owns the returned stream, and disposing it releases the lock.
    /// </summary>
    internal FileStream Acquire()
    {
        ValidateDirectory();
        var lockPath = Path.Combine(_directory, ".notion-reply.lock");
        ValidateFileIfPresent(lockPath);
        try
        {
            return File.Open(lockPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
        }
        catch (IOException)
        {
            throw new NotionConnectionException(NotionConnectionError.Busy);
        }
    }

    internal NotionScreenshotReplyLink? Read()
    {
        ValidateDirectory();
        // A missing file means there is no link yet and returns null.
        if (!ValidateFileIfPresent(_path)) return null;
        using var source = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
        // An empty file, or one over 4096 bytes, is rejected before any buffer is allocated.
        if (source.Length is <= 0 or > MaximumBytes)
        {
            throw new InvalidDataException("The local Notion reply record has an invalid size.");
        }

        var bytes = new byte[(int)source.Length];
        source.ReadExactly(bytes);
        // A byte past the measured length means the file grew while it was being read.
        if (source.ReadByte() >= 0)
        {
            throw new InvalidDataException("The Notion reply record changed while being read.");
        }

        try
        {
            // A JSON literal null deserializes to null and is reported as empty.
            var record = JsonSerializer.Deserialize<NotionScreenshotReplyLink>(bytes, JsonOptions)
                ?? throw new InvalidDataException("The local Notion reply record is empty.");
            record.Validate();
            return record;
        }
        catch (JsonException)
        {
            throw new InvalidDataException("The local Notion reply record is invalid.");
        }
    }

    /// <summary>
    /// The data is written with write-through and flushed to disk in a uniquely named file before
    /// the expected-state check. A null expected value means no file may exist yet.
    /// </summary>
    internal void Save(NotionScreenshotReplyLink? expected, NotionScreenshotReplyLink updated)
    {
        updated.Validate();
        var data = JsonSerializer.SerializeToUtf8Bytes(updated, JsonOptions);
        var temporary = Path.Combine(_directory, $".notion-reply-{Guid.NewGuid():N}.saving");
        ValidateDirectory();
        try
        {
            using (var destination = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write,
                FileShare.None, MaximumBytes, FileOptions.WriteThrough))
            {
                destination.Write(data);
                destination.Flush(flushToDisk: true);
            }

            // Checking right before the move keeps the compare and the replace close together; a
            // mismatch throws and leaves the target untouched.
            RequireExpected(expected);
            File.Move(temporary, _path, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary path no longer exists, and File.Delete does
            // nothing for a missing file.
            File.Delete(temporary);
        }
    }

    internal void Remove(NotionScreenshotReplyLink? expected)
    {
        RequireExpected(expected);
        File.Delete(_path);
    }

    private void RequireExpected(NotionScreenshotReplyLink? expected)
    {
        // Record equality compares Identity, PageId and ImageBlockId, and a missing file reads as
        // null. Read may also throw InvalidDataException.
        if (Read() != expected)
        {
            throw new IOException("The local Notion reply record changed during publication.");
        }
    }

    private void ValidateDirectory()
    {
        // Throws if the directory is missing. Junctions and symbolic links are rejected through
        // the ReparsePoint flag.
        var attributes = File.GetAttributes(_directory);
        if (!attributes.HasFlag(FileAttributes.Directory)
            || attributes.HasFlag(FileAttributes.ReparsePoint))
        {
            throw new IOException("Notion publication requires a regular local reply directory.");
        }
    }

    private static bool ValidateFileIfPresent(string path)
    {
        var link = new FileInfo(path);
        // A symbolic link is caught through LinkTarget even when its target is missing. A
        // directory at the path is caught through its attributes, since FileInfo.Exists is false
        // for directories.
        if (link.LinkTarget is not null
            || Path.Exists(path) && (File.GetAttributes(path) & (FileAttributes.Directory
                | FileAttributes.ReparsePoint)) != 0)
        {
            throw new IOException("The local Notion reply record must be a regular file.");
        }

        return link.Exists;
    }
}
