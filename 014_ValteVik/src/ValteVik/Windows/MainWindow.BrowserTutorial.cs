using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using System.Threading;
using System.Threading.Tasks;
using VideoMediaSource = global::Windows.Media.Core.MediaSource;
using VideoMediaPlayer = global::Windows.Media.Playback.MediaPlayer;
using BitmapAlphaMode = global::Windows.Graphics.Imaging.BitmapAlphaMode;
using SoftwareBitmapSource = Microsoft.UI.Xaml.Media.Imaging.SoftwareBitmapSource;
using VirtualKey = global::Windows.System.VirtualKey;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Saves pending step text when a visible skipped step has changes, then toggles whether skipped steps are shown.
    /// </summary>
    private async void ProjectSkippedStepsGroup_Click(object sender, RoutedEventArgs e)
    {
        // Re-entry is refused while a step save is running or a recording step is being edited, so
        // the toggle never races a save.
        var project = _openedProject;
        if (project == null || _savingDocumentStep || EditingRecordingStep)
        {
            return;
        }

        var pending = ReadPendingStepText(project);
        var selected = PrimaryProjectStepRow();
        // Only a skipped row selected while skipped steps are shown can drop out of the list on
        // this toggle, so only then are its pending edits saved first.
        if (_showSkippedProjectSteps &&
            selected?.SkipStatusVisibility == Visibility.Visible &&
            pending?.HasChanges == true)
        {
            _savingDocumentStep = true;
            try
            {
                if (!await SaveSelectedStepAsync())
                {
                    // A failed save leaves the toggle unchanged, keeping the unsaved row visible.
                    return;
                }
            }
            finally
            {
                _savingDocumentStep = false;
            }
        }

        // The save awaited, so the window may have closed or another project opened meanwhile.
        if (_windowClosed ||
            !TryGetCurrentProject(project, out var current))
        {
            return;
        }

        _showSkippedProjectSteps = !_showSkippedProjectSteps;
        if (UsingProjectStepBatchActions)
        {
            BindProjectStepItems(current, true);
            RefreshProjectStepSelection();
            return;
        }

        // Playback sync is suppressed while rebinding, and the previous flag is restored rather
        // than cleared so an outer suppression stays in force.
        var suppress = _syncingStepFromPlayback;
        _syncingStepFromPlayback = true;
        try
        {
            var items = BindProjectStepItems(current, true);
            var matchingSelection = items.FirstOrDefault(item => item.Id == selected?.Id);
            // Falls back to the first row when the previous selection was filtered out, or to null
            // when the list is empty.
            SelectProjectStep(matchingSelection ?? items.FirstOrDefault());
        }
        finally
        {
            _syncingStepFromPlayback = suppress;
        }
    }

    /// <summary>
    /// Shows a progress dialog while the web-share attachment for the tutorial is prepared.
    /// </summary>
    /// <param name="project">The export project to prepare the attachment for.</param>
    /// <returns>The prepared attachment, or <see langword="null"/> when the dialog was dismissed or the window closed.</returns>
    private async Task<TutorialWebShareAttachment?> PrepareTutorialWebShareAttachmentAsync(ExportProject project)
    {
        var xamlRoot = RootLayout.XamlRoot;
        if (xamlRoot == null)
        {
            return null;
        }

        var token = _lifetimeCancellation.Token;
        using var preparation = CancellationTokenSource.CreateLinkedTokenSource(token);
        var message = new TextBlock
        {
            Text = LicenseText("TutorialShareWebPreparing"),
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(message, 1);
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = LicenseText("TutorialShareWebTitle"),
            CloseButtonText = LicenseText("LicenseCancel"),
            Content = new Grid
            {
                ColumnSpacing = 12,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                },
                Children =
                {
                    new ProgressRing
                    {
                        IsActive = true,
                        Width = VideoFocusTileHeight,
                        Height = VideoFocusTileHeight,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    message
                }
            },
            RequestedTheme = ElementTheme.Dark
        };
        Task<TutorialWebShareAttachment>? render = null;
        var renderFinished = false;
        var dismissed = false;
        // Rendering starts only once the dialog is open, so a dialog that never opens leaves
        // render null.
        dialog.Opened += (_, _) =>
        {
            // If the dialog is already gone when rendering ends, this continuation disposes a
            // finished attachment and reads any exception so it is not left unobserved. Unwrap
            // hands the original outcome to the await below.
            render = TutorialWebShareAttachment.PrepareAsync(project, token, preparation.Token).ContinueWith(task =>
            {
                renderFinished = true;
                if (dismissed)
                {
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        task.Result.Dispose();
                    }
                    else if (task.Exception is not null)
                    {
                        _ = task.Exception;
                    }
                    else
                    {
                        _ = task.IsCanceled;
                    }
                }

                return task;
            }, TaskScheduler.Default).Unwrap();
        };

        try
        {
            await dialog.ShowAsync();
        }
        finally
        {
            dismissed = true;
            // Cancellation is requested only for unfinished work, so a completed result is not
            // treated as cancelled.
            if (!renderFinished)
            {
                preparation.Cancel();
            }
        }

        if (render == null)
        {
            return null;
        }

        try
        {
            var attachment = await render;
            // Even a successful result is dropped when the window closed or the dialog was
            // cancelled first.
            if (!_windowClosed && !preparation.IsCancellationRequested)
            {
                return attachment;
            }

            // Cancelling the dialog can complete before the stale task observes cancellation.
            attachment.Dispose();
            return null;
        }
        catch (OperationCanceledException) when (preparation.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>
    /// Opens one workspace video or image of the project in a preview dialog.
    /// </summary>
    /// <param name="project">The open project that still owns the selected file.</param>
    /// <param name="asset">The workspace media asset owned by the selected project.</param>
    /// <returns>A task that represents dismissal of the preview.</returns>
    private async Task PreviewWorkspaceVideoAsync(OpenedProject project, RecordingMediaAsset asset)
    {
        if (_videoMediaPreviewOpen ||
            _licenseDialogOpen ||
            _savingVideoEdit ||
            _videoMediaImport != null ||
            !CanEditVideo() ||
            !IsCurrentRecordingExportProject(project))
        {
            return;
        }

        var recordingPath = project.RecordingPath;
        // The asset must still belong to the current media library, because the list could change
        // before this runs.
        if (recordingPath == null || _videoTrimState?.MediaLibrary?.Assets.Contains(asset) != true)
        {
            return;
        }

        var xamlRoot = ProjectPanel.XamlRoot;
        if (xamlRoot == null)
        {
            return;
        }

        // Set before any await so a second preview request is refused while this one loads or
        // shows.
        _videoMediaPreviewOpen = true;
        VideoMediaFeedback.Visibility = Visibility.Collapsed;
        ProjectPlayer.MediaPlayer?.Pause();
        CancelVideoTrimPlayback();
        UpdateVideoMediaInspector();
        try
        {
            var preview = RecordingMediaFile.Capture(asset.PathBeside(recordingPath));
            var storageFile = await ReadVideoMediaFileAsync(preview);
            var dialog = new ContentDialog
            {
                Title = asset.Name,
                XamlRoot = xamlRoot,
                CloseButtonText = LicenseText("ApplicationMenuClose")
            };
            if (asset.IsVideo)
            {
                using var source = VideoMediaSource.CreateFromStorageFile(storageFile);
                await source.OpenAsync().AsTask(_lifetimeCancellation.Token);
                // Checked again after the asynchronous open, before the dialog is shown.
                preview.RequireCurrent();
                using var player = new VideoMediaPlayer { Source = source, AutoPlay = false };
                var media = new MediaPlayerElement { AreTransportControlsEnabled = true, Width = 420, Height = 270 };
                media.SetMediaPlayer(player);
                dialog.Content = media;
                await new VideoMediaPreview { owner = this, project = project, asset = asset }.ShowAsync(dialog);
                // The player is stopped and detached before the using scope disposes it and its
                // source.
                player.Pause();
                player.Source = null;
            }
            else
            {
                using var image = await LocalImageFile.ReadBitmapAsync(storageFile, 1200u, BitmapAlphaMode.Premultiplied, _lifetimeCancellation.Token);
                var source = new SoftwareBitmapSource();
                await source.SetBitmapAsync(image);
                preview.RequireCurrent();
                dialog.Content = new Image { Source = source, MaxWidth = 420, MaxHeight = 360, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                await new VideoMediaPreview { owner = this, project = project, asset = asset }.ShowAsync(dialog);
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception ex) when (IsVideoEditError(ex) || ex is NotSupportedException)
        {
            // The failure message is shown only if the same project is still current.
            if (IsCurrentRecordingExportProject(project))
            {
                ShowVideoMediaMessage("VideoMediaPreviewFailed");
            }
        }
        finally
        {
            // Runs on every exit path so later previews are not blocked.
            _videoMediaPreview = null;
            _videoMediaPreviewOpen = false;
            UpdateVideoMediaInspector();
        }
    }

    /// <summary>
    /// Clears the search with Escape and moves into or opens library results with Enter or Down.
    /// </summary>
    private async void LibraryPanel_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Keys are ignored during IME composition, on auto-repeat and with any modifier held.
        if (_librarySearchComposition?.IsActive == true ||
            e.KeyStatus.WasKeyDown ||
            LibraryPanel.Visibility != Visibility.Visible ||
            IsKeyPressed(VirtualKey.Control) ||
            IsKeyPressed(VirtualKey.Menu) ||
            IsKeyPressed(VirtualKey.Shift) ||
            IsKeyPressed(VirtualKey.LeftWindows) ||
            IsKeyPressed(VirtualKey.RightWindows))
        {
            return;
        }

        // An empty box lets Escape pass on to other handlers.
        if (e.Key == VirtualKey.Escape && ProjectSearchBox.Text.Length > 0)
        {
            e.Handled = true;
            ProjectSearchBox.Text = string.Empty;
            return;
        }

        var navigates = e.Key is VirtualKey.Enter or VirtualKey.Down;
        if (!navigates || ShowingScreenshotLibrary || !CanManageLibraryProjects())
        {
            return;
        }

        ListViewBase results = LibraryResultsView;
        if (results?.Items == null || results.Items.Count == 0)
        {
            return;
        }

        var selected = results.SelectedItem as ProjectLibraryRow;
        var row = selected ?? results.Items[0] as ProjectLibraryRow;
        if (row == null)
        {
            return;
        }

        // Marked handled before any await, because routing continues once the handler yields.
        e.Handled = true;
        // Enter opens a project only when a row is already selected or there is a single result.
        // Otherwise it selects the first row like Down.
        if (e.Key == VirtualKey.Enter &&
            !_editingLibrary &&
            (selected != null || results.Items.Count == 1))
        {
            await OpenVisibleLibraryProjectAsync(row, null);
            return;
        }

        // While the library is being edited the selection is left alone and the row is only
        // scrolled into view.
        if (!_editingLibrary)
        {
            results.SelectedItem = row;
        }

        RestoreLibraryPosition(results, new LibraryPosition(null, row.Project));
    }
}
