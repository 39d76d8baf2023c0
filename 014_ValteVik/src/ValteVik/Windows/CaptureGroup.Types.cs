using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Security.Authorization.AppCapabilityAccess;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

/// <summary>Selection of the screenshot library cards shown in the library grid.</summary>
internal sealed class ScreenshotCardSelection(ListViewBase cards)
{
    /// <summary>The selected cards, or only the context card when it lies outside the selection.</summary>
    public IReadOnlyList<ScreenshotLibraryCard> SelectedCards(ScreenshotLibraryCard? contextCard = null)
    {
        var selected = cards.SelectedItems.OfType<ScreenshotLibraryCard>().ToList();
        return contextCard is null || selected.Contains(contextCard) ? selected : [contextCard];
    }

    public void SelectOnly(IEnumerable<ScreenshotLibraryCard> keep)
    {
        var wanted = keep.ToHashSet();
        cards.SelectedItems.Clear();
        foreach (var card in cards.Items.OfType<ScreenshotLibraryCard>().Where(wanted.Contains))
            cards.SelectedItems.Add(card);
    }
}

/// <summary>An export or open that would exceed a resource limit (size, memory, file count).</summary>
public sealed class ExportResourceLimitException(string message) : IOException(message);

/// <summary>The recording coordinator refused or lost an operation.</summary>
public sealed class RecordingCoordinatorException(string message, Exception? inner = null)
    : Exception(message, inner);

/// <summary>Decoded screenshot-library thumbnails kept on disk, one file per reply id.</summary>
internal sealed class ScreenshotThumbnailCache(string directory)
{
    public string Directory => directory;

    public static ScreenshotThumbnailCache Global { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValteVik", "ScreenshotThumbnails"));

    private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, SemaphoreSlim> _locks = new();

    public string PathFor(Guid id) => Path.Combine(directory, id.ToString("N") + ".png");

    public void Delete(Guid id) => File.Delete(PathFor(id));

    public async Task WithWriteLockAsync(Guid id, Func<CancellationToken, Task> work, CancellationToken token = default)
    {
        var gate = _locks.GetOrAdd(id, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(token);
        try { await work(token); }
        finally { gate.Release(); }
    }

    /// <summary>Drops the whole cache in the background; thumbnails are rebuilt on demand.</summary>
    public static void ScheduleGlobalCleanup() => _ = Task.Run(() =>
    {
        try { if (System.IO.Directory.Exists(Global.Directory)) System.IO.Directory.Delete(Global.Directory, true); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    });
}

internal static class ScreenshotThumbnailLocks
{
    public static Task WithThumbnailWriteLockAsync(this ScreenshotReplyFileTransfer _, Guid id,
        Func<CancellationToken, Task> work) => ScreenshotThumbnailCache.Global.WithWriteLockAsync(id, work);
}

/// <summary>Clipboard publication of an export: unpaid plans credit the app as the source.</summary>
internal static class AttributionPolicy
{
    public static void ApplyToDataPackage(DataPackage package, ExportEntitlement entitlement)
    {
        if (!entitlement.AllowsBranding()) package.Properties.ApplicationName = "ValteVik";
        Clipboard.SetContent(package);
        Clipboard.Flush();
    }
}

/// <summary>What the running product can read about its own launch environment.</summary>
internal static class ProductLauncher
{
    /// <summary>The microphone capability state can be read only when the app has package identity.</summary>
    public static bool IsMicrophoneStateAvailable()
    {
        try
        {
            AppCapability.Create("microphone").CheckAccess();
            return true;
        }
        catch (Exception error) when (error is ArgumentException or InvalidOperationException
            or System.Runtime.InteropServices.COMException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}

/// <summary>Quarter turn left of one reply step's screenshot, written as a new image with the step's geometry turned.</summary>
internal static class ScreenshotReplyRotation
{
    public static async Task<SavedScreenshotReplySteps> RotateScreenshotReplyStepImageLeftAsync(this ProjectLibrary library,
        ProjectLibraryItem item, Guid stepId, string? screenshotFile, ProjectFileFingerprint expected, CancellationToken token)
    {
        var images = Path.Combine(Path.GetDirectoryName(item.ManifestPath)!, "images");
        var source = Path.Combine(images, screenshotFile ?? throw new InvalidDataException("The step has no screenshot."));
        var before = (await library.OpenScreenshotReplyAsync(item, token)).Manifest.Steps.ToList();
        if (before.FirstOrDefault(step => step.Id == stepId && step.ScreenshotFile == screenshotFile) is not { } step
            || ProjectMediaVersion.Read(source) != expected.Version)
            throw new ProjectPackageSourceChangedException();
        var (bytes, _, _) = await ScreenshotPngExporter.RotateLeftAsync(source, token);
        var name = Guid.NewGuid().ToString("N") + ".png";
        var written = Path.Combine(images, name);
        await File.WriteAllBytesAsync(written, bytes, token);
        // Frame-relative (u, v) turns to (v, W - u); the frame keeps its origin and swaps its sides.
        var f = step.DisplayFrame;
        LogicalPoint Turn(LogicalPoint p) => new(f.X + (p.Y - f.Y), f.Y + f.Width - (p.X - f.X));
        LogicalPoint? TurnOptional(LogicalPoint? p) => p is { } point ? Turn(point) : null;
        var rotated = step with
        {
            ScreenshotFile = name,
            DisplayFrame = new LogicalRect(f.X, f.Y, f.Height, f.Width),
            CustomCrop = step.CustomCrop is { } c ? new LogicalRect(f.X + (c.Y - f.Y), f.Y + f.Width - (c.X - f.X) - c.Width, c.Height, c.Width) : null,
            ActionPoint = TurnOptional(step.ActionPoint),
            DragEndPoint = TurnOptional(step.DragEndPoint),
            ClickHighlightPoint = TurnOptional(step.ClickHighlightPoint),
            Annotations = step.Annotations.Select(mark => mark with { Start = Turn(mark.Start), End = Turn(mark.End) }).ToList()
        };
        var artwork = new Dictionary<string, ProjectFileFingerprint> { [screenshotFile] = expected };
        try
        {
            var project = await library.RestoreScreenshotReplyStepsAsync(item, before,
                before.Select(current => current.Id == stepId ? rotated : current).ToList(), token, artwork);
            return new SavedScreenshotReplySteps(project, before, [rotated], artwork);
        }
        catch
        {
            File.Delete(written);
            throw;
        }
    }
}
