using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Tests.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.Integrations;

public sealed class NotionTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("valtevik-notion-").FullName;
    readonly Guid _parent = Guid.NewGuid();

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>The real store; the XOR stands in for DPAPI, which Linux lacks.</summary>
    NotionCredentialStore Store() => new(Path.Combine(_root, "store"), Xor, Xor);
    /// <summary>
    /// XOR with one constant is its own inverse, so the same function both protects and unprotects.
    /// It changes every byte, so the plain text cannot survive.
    /// </summary>
    static byte[] Xor(byte[] bytes) => [.. bytes.Select(b => (byte)(b ^ 0x5A))];

    NotionConnectionClient Connected(LocalServer server)
    {
        // Written through one store instance and read through another, so the client sees only
        // what reached disk.
        Store().Save(new NotionCredentials("secret_a", "refresh_a", Guid.NewGuid().ToString("D"), Guid.NewGuid().ToString("D"), "Team"));
        return new(Store(), server.Client());
    }

    LocalServer.Reply Search() => new(200, new
    {
        results = new[] { new { @object = "page", id = _parent, properties = new { title = new { type = "title", title = new[] { new { plain_text = "Docs" } } } } } },
        has_more = false,
    });

    /// <summary>A click step and a failed step, each with a screenshot, as the Notion export prepares them.</summary>
    async Task<NotionTutorialArtifact> ArtifactAsync()
    {
        // The images folder is created first; its parent is the guide directory handed to
        // ResolveScreenshotPaths.
        var directory = Directory.CreateDirectory(Path.Combine(_root, "guide", "images")).Parent!.FullName;
        var manifest = Sessions.Manifest(
            Sessions.Step(ActionKind.Click, "Open panel", 1) with { Caption = "Click OK", ScreenshotFile = "step-1.png" },
            Sessions.Step(ActionKind.Fail, "Save failed", 2) with { Caption = "Disk full", ScreenshotFile = "step-2.png" });
        using var bitmap = new SKBitmap(64, 48);
        bitmap.Erase(SKColors.SteelBlue);
        foreach (var step in manifest.Steps)
            File.WriteAllBytes(Path.Combine(directory, "images", step.ScreenshotFile!), bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        return await NotionTutorialArtifact.PrepareAsync(new ExportProject(manifest, ProjectImporter.ResolveScreenshotPaths(directory, manifest)));
    }

    [Fact]
    public async Task PublishUploadsTheScreenshotsAndAppendsTheArtifactBlocksToANewPage()
    {
        var page = Guid.NewGuid();
        var uploads = new List<Guid>();
        var deleted = false;
        LocalServer.Reply Notion(LocalServer.Request request)
        {
            if (request.Path == "/v1/search") return Search();
            if (request.Path == "/v1/file_uploads")
            {
                uploads.Add(Guid.NewGuid());
                return new(200, new { id = uploads[^1], status = "pending" });
            }
            // The upload id is the fourth segment: "/v1/file_uploads/{id}/send" splits into "",
            // "v1", "file_uploads", id.
            if (request.Path.EndsWith("/send")) return new(200, new { id = Guid.Parse(request.Path.Split('/')[3]), status = "uploaded" });
            if (request.Path == "/v1/pages") return new(200, new { id = page, @object = "page" });
            if (request.Method == "PATCH")
                return new(200, new { @object = "list", results = request.Json.GetProperty("children").EnumerateArray().Select(_ => new { }).ToArray() });
            // Any other request gets a 500 until deleted is set, then a 404.
            return deleted ? new(404, new { }) : new(500);
        }
        using var server = new LocalServer(Notion);
        var client = Connected(server);
        var destination = (await client.SearchPagesAsync()).Pages.Single();
        using var artifact = await ArtifactAsync();
        var job = client.CreateTutorialPublishJob(destination, artifact);

        var published = await job.PublishAsync();

        var created = server.Requests.Single(r => r.Path == "/v1/pages").Json;
        Assert.Equal(_parent, created.GetProperty("parent").GetProperty("page_id").GetGuid());
        var children = server.Requests.Single(r => r.Method == "PATCH" && r.Path == $"/v1/blocks/{page:D}/children").Json
            .GetProperty("children").EnumerateArray().ToArray();
        Assert.Equal(["numbered_list_item", "paragraph", "image", "callout", "paragraph", "image"], children.Select(c => c.GetProperty("type").GetString()));
        // Image blocks must reference the uploads in the order they were created.
        Assert.Equal(uploads, children.Where(c => c.GetProperty("type").GetString() == "image")
            .Select(c => c.GetProperty("image").GetProperty("file_upload").GetProperty("id").GetGuid()));
        // The eight-byte PNG signature. An index above 0 means it sits inside the upload body
        // after other bytes, not at its start.
        byte[] signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
        Assert.Equal(2, server.Requests.Count(r => r.Path.EndsWith("/send") && r.Body.AsSpan().IndexOf(signature) > 0));
        Assert.Equal(page, published.Id);

        // Switching to 404 must surface as TutorialUnavailable, not as a general failure.
        deleted = true;
        var gone = await Assert.ThrowsAsync<NotionConnectionException>(() => job.ResolveCreatedPageAsync());
        Assert.Equal(NotionConnectionError.TutorialUnavailable, gone.Error);
    }

    [Fact]
    public async Task RejectedTokenAndRejectedRefreshDisconnect()
    {
        // Every request, including the refresh, is refused with 401.
        using var server = new LocalServer(_ => new(401, new { }));
        var client = Connected(server);

        var error = await Assert.ThrowsAsync<NotionConnectionException>(() => client.SearchPagesAsync());

        Assert.Equal(NotionConnectionError.Disconnected, error.Error);
        // One search and one refresh, with no retry once the refresh is refused.
        Assert.Equal(["/v1/search", "/api/integrations/notion/refresh"], server.Requests.Select(r => r.Path));
        Assert.False(client.GetConnection().Connected);
    }

    [Fact]
    public void CredentialStoreKeepsOnlyProtectedBytesOnDisk()
    {
        // A null refresh token makes the round trip cover the nullable field.
        var credentials = new NotionCredentials("secret_a", null, Guid.NewGuid().ToString("D"), Guid.NewGuid().ToString("D"), "Team");
        Store().Save(credentials);

        Assert.DoesNotContain("secret_a", File.ReadAllText(Path.Combine(_root, "store", "notion-connection.dat")));
        Assert.Equal(credentials, Store().Load());
        Store().Remove();
        Assert.Null(Store().Load());
    }
}
