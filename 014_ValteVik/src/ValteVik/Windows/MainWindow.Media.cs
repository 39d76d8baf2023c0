/*
 * Builds the media inspector for a project recording and runs imports of picked files into its
 * media library. The inspector shows availability and progress state, plus a two-column grid of
 * asset cards with preview, thumbnail, drag and add-placement controls. The grid is cached in
 * _displayedVideoMedia by project and library reference, so a refresh rebuilds cards only when
 * either changes and otherwise just re-evaluates which buttons are enabled. ImportVideoMediaAsync
 * sets _videoMediaImport for its whole run; the inspector reads it to show progress and cancel
 * controls, and ResetVideoMediaSource cancels it. After each await, the import checks that the
 * same project and trim state are still current before it goes on.
 */
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Project;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Runtime.CompilerServices;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Diagnostics;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void UpdateVideoMediaInspector()
    {
        // Hidden inspector tabs are left untouched; callers can refresh freely and only the Media
        // tab does any work.
        if (_windowClosed || _videoInspector != VideoInspector.Media)
            return;
        var recording = _openedProject?.RecordingPath;
        RecordingMediaLibrary? library = _videoTrimState?.MediaLibrary;
        var editable = CanEditVideo();
        // Card preview buttons use this flag, so previews are blocked while another preview, a
        // save, the license dialog or an import is running.
        var importable = editable && !_videoMediaPreviewOpen && !_savingVideoEdit
            && !_licenseDialogOpen && _videoMediaImport is null;
        RefreshVideoPlacementInspector(library);
        // The message key is picked in order: an unreadable library first, then missing editing
        // access, then the 100-asset cap. For example, an editable library holding 100 assets
        // gives "VideoMediaLimit", and null means no message.
        var unavailable = library is null
            ? "VideoMediaCannotRead"
            : !editable
                ? "VideoInspectorProDetail"
                : library.Assets.Count >= 100 ? "VideoMediaLimit"
                : null;
        VideoMediaImport.IsEnabled = editable && CanStartVideoMediaImport;
        VideoMediaUnlock.Visibility = !editable && library is not null
            ? Visibility.Visible
            : Visibility.Collapsed;
        VideoMediaAccess.Visibility = unavailable is null ? Visibility.Collapsed : Visibility.Visible;
        VideoMediaAccess.Text = unavailable is null ? string.Empty : LicenseText(unavailable);
        VideoMediaImportProgress.IsActive = _videoMediaImport is not null;
        VideoMediaImportProgress.Visibility = VideoMediaImportProgress.IsActive
            ? Visibility.Visible
            : Visibility.Collapsed;
        VideoMediaCancelImport.Visibility = VideoMediaImportProgress.Visibility;
        // Cancel turns disabled as soon as cancellation is requested, even while the import is
        // still finishing.
        VideoMediaCancelImport.IsEnabled = _videoMediaImport is { IsCancellationRequested: false };
        VideoMediaRetryPreview.Visibility = _videoPlacementPreviewNeedsRetry
            && _videoTrimState?.Placements?.HasItems == true
            ? Visibility.Visible : Visibility.Collapsed;
        VideoMediaRetryPreview.IsEnabled = CanPrepareRecordingPreview();
        // Without a project, recording path and library there is nothing to show, so the cache is
        // cleared and the next valid refresh rebuilds the grid.
        if (_openedProject is not { } project
            || recording is null
            || library is null)
        {
            _displayedVideoMedia = null;
            VideoMediaCards.Children.Clear();
            VideoMediaCards.RowDefinitions.Clear();
            return;
        }
        // Same project and library instances means the cards are still valid. Only buttons are
        // refreshed: add buttons carry their asset in Tag and follow CanEditVideoPlacements, and
        // untagged preview buttons follow importable.
        if (_displayedVideoMedia is { } displayed
            && ReferenceEquals(displayed.Project, project)
            && ReferenceEquals(displayed.Media, library))
        {
            foreach (var button in VideoMediaCards.Children.OfType<Grid>()
                .SelectMany(row => row.Children.OfType<Button>()))
                button.IsEnabled = button.Tag is RecordingMediaAsset
                    ? CanEditVideoPlacements : importable;
            return;
        }
        _displayedVideoMedia = (project, library);
        VideoMediaCards.Children.Clear();
        VideoMediaCards.RowDefinitions.Clear();
        // Two cards per row, with a new Auto row added at each even index. For example, 5 assets
        // give rows 0 to 2, and asset 4 lands in row 2, column 0.
        for (var index = 0; index < library.Assets.Count; index++)
        {
            var asset = library.Assets[index];
            if (index % 2 == 0)
                VideoMediaCards.RowDefinitions.Add(
                    new RowDefinition { Height = GridLength.Auto });
            var image = new Image { Stretch = Stretch.UniformToFill, IsHitTestVisible = false };
            var content = new Grid { Height = 72, Background = InspectorCanvas };
            // The placeholder glyph is added before the image, so the image draws over it.
            content.Children.Add(new FontIcon { Glyph = "\uE91B", IsHitTestVisible = false });
            content.Children.Add(image);
            // Only assets with a duration get the extra glyph and a bottom-left badge showing the
            // formatted duration.
            if (asset.Duration is { } duration)
            {
                content.Children.Add(new FontIcon { Glyph = "\uE768", IsHitTestVisible = false });
                content.Children.Add(new Border
                {
                    Background = InspectorCanvas, CornerRadius = new CornerRadius(3), Margin = new Thickness(4),
                    Padding = new Thickness(4, 1, 4, 1), HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Bottom, IsHitTestVisible = false,
                    Child = new TextBlock { Text = FormatTime(duration), FontSize = 10 }
                });
            }
            var button = new Button { Content = content, Padding = new Thickness(0), IsEnabled = importable,
                HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch };
            var name = LicenseText("VideoMediaPreview", asset.Name);
            AutomationProperties.SetName(button, name);
            ToolTipService.SetToolTip(button, name);
            button.Click += async (_, _) => await PreviewWorkspaceVideoAsync(project, asset);
            // The thumbnail loads only once the image enters the tree, from the asset path
            // resolved beside the recording file.
            image.Loaded += async (_, _) => await LoadVideoMediaThumbnailAsync(
                project, image, asset.PathBeside(recording));
            var add = LicenseText("VideoPlacementAddAsset", asset.Name);
            var addButton = new Button
            {
                Content = new FontIcon { Glyph = "\uE710", FontSize = 10 }, Tag = asset,
                IsEnabled = CanEditVideoPlacements, Margin = new Thickness(4),
                Padding = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
            AutomationProperties.SetName(addButton, add);
            ToolTipService.SetToolTip(addButton, add);
            // The add button places the asset at the logical center (0.5, 0.5).
            addButton.Click += async (_, _) => await AddVideoPlacementAsync(
                asset, new LogicalPoint(0.5, 0.5));
            SetVideoMediaDrag(button, asset);
            var cell = new Grid();
            cell.Children.Add(button);
            cell.Children.Add(addButton);
            Grid.SetColumn(cell, index % 2);
            Grid.SetRow(cell, index / 2);
            VideoMediaCards.Children.Add(cell);
        }
    }

    /// <summary>
    /// Picks files, stages each one, then saves them all into the library in a single trim-state
    /// save. Staging files are deleted on every exit path.
    /// </summary>
    private async Task ImportVideoMediaAsync()
    {
        RecordingTrimState? before;
        RecordingMediaLibrary? library;
        if (!CanStartVideoMediaImport || _openedProject is not { RecordingPath: { } recording } project
            || (before = _videoTrimState) is null || (library = before.MediaLibrary) is null
            || !await RequireVideoEditingAccessAsync())
        {
            return;
        }
        // RequireVideoEditingAccessAsync may await a dialog, so the earlier conditions are checked
        // again before anything starts.
        if (!CanStartVideoMediaImport || !IsCurrentRecordingExportProject(project)
            || !ReferenceEquals(_videoTrimState, before))
            return;
        bool StillProjectVideoEdit() =>
            IsCurrentRecordingExportProject(project) && ReferenceEquals(_videoTrimState, before);
        // Feedback is dropped if another project became current while the import was awaiting.
        void ShowImportMessage(string message)
        {
            if (!IsCurrentRecordingExportProject(project))
                return;
            VideoMediaFeedback.Text = message;
            VideoMediaFeedback.Visibility = Visibility.Visible;
        }
        // The token is linked to the window lifetime, so closing the window cancels the import
        // too. Publishing the source in _videoMediaImport lets the cancel button and
        // ResetVideoMediaSource cancel it as well.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        var token = operation.Token;
        _videoMediaImport = operation;
        VideoMediaFeedback.Visibility = Visibility.Collapsed;
        UpdateVideoMediaInspector();
        var staged = new List<(RecordingMediaAsset, RecordingMediaFile)>();
        try
        {
            // Captures the recording's current state, which RequireCurrent checks before the save
            // and again inside it.
            var input = RecordingMediaFile.Capture(recording);
            var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary };
            foreach (var extension in RecordingMediaInput.Extensions())
                picker.FileTypeFilter.Add(extension);
            InitializeWithWindow.Initialize(picker, _windowHandle);
            var files = await picker.PickMultipleFilesAsync().AsTask(token);
            // Only enough files are taken to reach 100 assets. With 97 assets and 5 picked, 3 are
            // staged, and the other 2 are later reported as failed.
            foreach (var file in files.Take(100 - library.Assets.Count))
            {
                token.ThrowIfCancellationRequested();
                if (!StillProjectVideoEdit())
                    return;
                try
                {
                    staged.Add(await RecordingMediaInput.StageAsync(
                        file, recording, token));
                }
                catch (Exception error) when (IsVideoEditError(error)
                    || error is NotSupportedException)
                {
                    Trace.TraceWarning("Could not import a recording asset: {0}",
                        error.Message);
                }
            }
            token.ThrowIfCancellationRequested();
            if (!StillProjectVideoEdit())
                return;
            input.RequireCurrent();
            var skipped = 0;
            if (staged.Count > 0)
            {
                // AddRange yields the updated library, saved via a copy of the captured trim
                // state. The dictionary maps each new asset id to its staged path for the save to
                // use.
                var updatedMedia = library.AddRange(staged.Select(file => file.Item1));
                // ShowImportMessage is passed in so save messages also respect the current-project
                // check.
                if (await SaveVideoEditAsync(project, before with { MediaLibrary = updatedMedia },
                    "VideoMediaSaveFailed", true, true, ShowImportMessage, null,
                    staged.ToDictionary(file => file.Item1.Id, file => file.Item2.Path),
                    () => input.RequireCurrent(), token))
                    skipped = staged.Count;
                else
                {
                    // A failed save rethrows if it was cancelled, which leads to the cancellation
                    // message; otherwise it returns without the failed-count message.
                    token.ThrowIfCancellationRequested();
                    return;
                }
            }
            // Files picked but not saved are reported. With 5 picked and 3 saved, the message
            // receives 2; picking nothing gives 0 and no message.
            if (skipped < files.Count
                && IsCurrentRecordingExportProject(project))
            {
                ShowVideoMediaMessage("VideoMediaImportFailed", files.Count - skipped);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            if (IsCurrentRecordingExportProject(project) && ShowingProjectVideo)
                ShowVideoMediaMessage("VideoMediaImportCancelled");
        }
        catch (RecordingMediaChangedException)
        {
            if (IsCurrentRecordingExportProject(project))
                ShowVideoMediaMessage("VideoMediaSourceChanged");
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            if (IsCurrentRecordingExportProject(project))
                ShowVideoMediaMessage("VideoMediaSaveFailed", error.Message);
        }
        finally
        {
            // Staged copies are removed even after a successful save, so the saved library must
            // not rely on the staging paths staying on disk.
            foreach (var (_, file) in staged)
            {
                RecordingMediaInput.DeleteStaging(file.Path);
            }
            // Clearing the import before refreshing hides progress and cancel and re-enables
            // import.
            _videoMediaImport = null;
            UpdateVideoMediaInspector();
        }
    }

    /// <summary>
    /// The source is checked before and after resolving the StorageFile, so a file that changed
    /// during the await is not returned.
    /// </summary>
    private async Task<StorageFile?> ReadVideoMediaFileAsync(RecordingMediaFile source)
    {
        source.RequireCurrent();
        var file = await StorageFile.GetFileFromPathAsync(source.Path).AsTask(_lifetimeCancellation.Token);
        source.RequireCurrent();
        return file;
    }

    /// <summary>
    /// Cancels any running import and drops the card cache. The UI is cleared only while the window
    /// is still open.
    /// </summary>
    private void ResetVideoMediaSource()
    {
        _videoMediaImport?.Cancel();
        ResetVideoPlacements();
        _displayedVideoMedia = null;
        _videoPlacementPreviewNeedsRetry = false;
        if (_windowClosed)
            return;
        _videoMediaPreview?.Hide();
        VideoMediaFeedback.Visibility = Visibility.Collapsed;
        VideoMediaCards.Children.Clear();
        VideoMediaCards.RowDefinitions.Clear();
    }

    /// <summary>
    /// The key is resolved through LicenseText with args, so the message text is formatted from the
    /// resource.
    /// </summary>
    private void ShowVideoMediaMessage(string key, params object[] args)
    {
        VideoMediaFeedback.Text = LicenseText(key, args);
        VideoMediaFeedback.Visibility = Visibility.Visible;
    }
}
