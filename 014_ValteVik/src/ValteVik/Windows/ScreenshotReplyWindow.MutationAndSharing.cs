using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;
using Windows.System;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow
{
    /// <summary>True while the window is open, not closing and the app is running.</summary>
    private bool IsCurrent => !_closed && !_closeRequested && !_appLifetime.IsCancellationRequested;

    internal void ShowReply()
    {
        ShowProject(_selectedId);
        ShowEditor();
    }

    /// <summary>
    /// A caption save error takes precedence over the general status text.
    /// </summary>
    internal string SaveFailureText => _captionSaveError is { } error ? CaptionSaveErrorText(error) : _status.Text;

    /// <summary>Keeps a reply whose editor could not save in the library: its saved copy is reread and shown again.</summary>
    internal async Task<bool> PreserveClosedEditorInLibraryAsync(ProjectLibraryItem item) =>
        MatchesReply(item) && await ReopenReplyEditorAsync();

    /// <summary>Runs one saved edit of the reply: the result becomes the shown project and the step history gains the state before it.</summary>
    private async Task<bool> MutateAsync(Func<CancellationToken, Task<OpenedProject>> edit, Func<OpenedProject, Guid?> select,
        bool recordHistory = true, Guid? styleStep = null, Func<SavedScreenshotReplySteps?>? readCommittedSteps = null)
    {
        // Edits are refused while another one runs or after the window has closed.
        if (_busy || _closed) return false;
        // The state is captured before the edit so undo can return to it.
        var before = CurrentReplyRevision(styleStep);
        _busy = true;
        RefreshControls();
        try
        {
            var updated = await edit(_lifetime.Token);
            // The edit is already saved here; a closed window just does not show it.
            if (_closed) return false;
            var committed = readCommittedSteps?.Invoke();
            // Committed steps, when reported, replace the captured state, since they are what the
            // save actually replaced.
            if (committed is not null) before = before with { Steps = committed.PreviousSteps, Artwork = committed.Artwork };
            // An undo entry is added only when something changed: a style step was given, the
            // styles differ, or the steps differ. Any new entry invalidates redo.
            if (recordHistory && (styleStep is not null || !SameReplyStyles(_project, updated) ||
                !ProjectLibrary.ScreenshotReplyStepsMatch(before.Steps, updated.Manifest.Steps)))
            {
                PushReplyHistory(_replyUndo, before);
                _replyRedo.Clear();
            }
            var selected = select(updated);
            _project = updated;
            _status.Text = string.Empty;
            // Busy is cleared before ShowProject so the controls it refreshes are not shown as
            // busy.
            _busy = false;
            ShowProject(selected);
            await _refreshLibrary();
            return true;
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { return false; }
        catch (ExportEntitlementChangedException)
        {
            if (!_closed) _status.Text = Text("ScreenshotProFeature", Text("ScreenshotBackground"));
            return false;
        }
        catch (Exception error) when (error is ScreenshotReplyDeliveryChangedException or ProjectPackageSourceChangedException
            or ProjectFileContentChangedException)
        {
            if (!_closed) _status.Text = Text("ScreenshotDeliveryChanged");
            return false;
        }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException
            or InvalidOperationException or ArgumentException or COMException or System.Text.Json.JsonException)
        {
            if (!_closed) _status.Text = Text("ScreenshotArchiveFailed");
            return false;
        }
        finally
        {
            _busy = false;
            if (!_closed)
            {
                RefreshControls();
                // A close requested during the edit is deferred until the edit has finished.
                if (_closeRequested) _ = CloseSavingAsync();
            }
        }
    }

    /// <summary>Renders the selected step's artwork with its saved background and records the file version it was drawn from.</summary>
    private async Task ShowArtworkAsync()
    {
        // Each call takes a new revision; a slower earlier render that finishes later is dropped
        // by the revision check.
        var revision = ++_artworkRevision;
        CancelArtworkGesture();
        if (Selected is not { } step || Screenshot is not { } path)
        {
            (_artwork, _artworkFingerprint, _artworkBackground, _image.Source) = (null, null, null, null);
            RefreshArtworkControls();
            return;
        }
        var style = _project.ScreenshotStyle(step.Id);
        var directory = _project.ProjectDirectory;
        var token = _lifetime.Token;
        try
        {
            // A missing media version is reported like a missing file, through the IO failure
            // path.
            var version = ProjectMediaVersion.Read(path) ?? throw new FileNotFoundException(path);
            var fingerprint = await ProjectFileFingerprint.CaptureAsync(path, version, token);
            var rendered = await Task.Run(async () =>
            {
                // Reading through the verified stream ties the render to the file version the
                // fingerprint recorded.
                await using var verified = await fingerprint.OpenVerifiedAsync(path, token);
                return await ScreenshotPngExporter.RenderEditorArtworkAsync(verified, step, style, directory, token);
            }, token);
            var bitmap = await ScreenshotPreviewImages.DecodeAsync(rendered.Artwork.Bytes);
            if (_closed || revision != _artworkRevision) return;
            (_artwork, _artworkFingerprint, _artworkBackground) = (rendered.Artwork, fingerprint, rendered.Fingerprint);
            _image.Source = bitmap;
            // The selected mark is dropped if the step no longer contains it.
            if (_markId is { } mark && step.Annotations.All(item => item.Id != mark)) _markId = null;
            LayoutArtworkViewport();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { return; }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException
            or InvalidOperationException or ProjectFileContentChangedException or ExternalException)
        {
            if (_closed || revision != _artworkRevision) return;
            (_artwork, _artworkFingerprint, _artworkBackground, _image.Source) = (null, null, null, null);
            _status.Text = Text("ProjectStepScreenshotChanged");
        }
        // Cancellation returns early and skips these refreshes.
        RefreshArtworkControls();
        RefreshObjectInspector();
        DrawArtworkOutline();
    }

    private void RefreshArtworkControls()
    {
        // The tools work only when idle, not committing reply text, with artwork loaded and no
        // background preview open.
        var ready = !_busy && !_committingReplyText && _artwork is not null && _backgroundPreview is null;
        foreach (var (tool, button) in _tools)
        {
            button.IsEnabled = ready;
            button.IsChecked = _tool == tool;
        }
        _removeMark.IsEnabled = ready && SelectedReplyMark() is not null;
        _artworkCanvas.IsHitTestVisible = _artwork is not null;
        RefreshArtworkZoomControls();
    }

    /// <summary>Ctrl+Plus, Ctrl+Minus and Ctrl+0 zoom the canvas like its zoom buttons.</summary>
    private void InitializeArtworkCanvasZoom()
    {
        // Both the main-row keys and the numeric keypad keys zoom. Ctrl+0 sets a fixed zoom
        // instead of stepping.
        foreach (var (key, change) in new (VirtualKey, Action)[]
        {
            ((VirtualKey)187, () => ChangeArtworkZoom(1)), (VirtualKey.Add, () => ChangeArtworkZoom(1)),
            ((VirtualKey)189, () => ChangeArtworkZoom(-1)), (VirtualKey.Subtract, () => ChangeArtworkZoom(-1)),
            (VirtualKey.Number0, () => SetArtworkZoom(3))
        })
        {
            var accelerator = new KeyboardAccelerator { Key = key, Modifiers = VirtualKeyModifiers.Control };
            // The key is marked handled so it is not processed again after the zoom change.
            accelerator.Invoked += (_, args) => { args.Handled = true; change(); };
            _artworkScroll.KeyboardAccelerators.Add(accelerator);
        }
    }

    private bool IsCurrentArtworkGesturePreview(ReplyGesturePreview preview) =>
        !_closed && _artworkGesture is not null && preview.Revision == _gesturePreviewRevision;

    /// <summary>Finds the text lines inside the dragged area and marks each with a text highlight.</summary>
    private async Task HighlightReplyTextAsync(ArtworkGesture gesture, ScreenshotPng image)
    {
        if (Screenshot is not { } path) return;
        CancelReplyTextHighlight();
        // Linking to the window lifetime makes closing the window cancel the scan.
        var scan = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _replyTextHighlightScan = scan;
        _status.Text = Text("ScreenshotTextHighlightFinding");
        RefreshControls();
        try
        {
            var start = gesture.Start;
            var end = gesture.Current;
            // The drag is normalised to a rectangle in any direction, e.g. start (50,40) and end
            // (10,20) give x 10, y 20, width 40, height 20.
            LogicalRect selection = new(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y),
                Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y));
            var scanner = new WindowsSensitiveContentScanner(System.Globalization.CultureInfo.CurrentUICulture.Name);
            // Without text recognition the list is empty, so no marks are found and the help text
            // is shown.
            var lines = scanner.CanRecognizeText
                ? await Task.Run(() => scanner.RecognizeTextLineBoundsAsync(path, scan.Token), scan.Token)
                : [];
            // A newer scan has replaced this one, so its result is dropped.
            if (!ReferenceEquals(_replyTextHighlightScan, scan)) return;
            CancelReplyTextHighlight();
            var marks = TextHighlightAnnotation.ForLines(lines, selection, image.VisibleBounds)
                .Select(mark => mark with { ColorHex = _newMarkColor }).ToArray();
            if (marks.Length == 0)
            {
                _status.Text = Text("ProjectToolTextHighlightHelp");
                return;
            }
            // The new marks are appended after the existing annotations, and the last of them
            // becomes the selected mark.
            await SaveArtworkAsync(gesture.Step, gesture.Step.CustomCrop,
                gesture.Step.Annotations.Concat(marks).ToArray(), gesture.Fingerprint, marks[^1].Id);
        }
        catch (OperationCanceledException) { }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or InvalidDataException or ExternalException)
        {
            // The scan is cleared only if it is still the current one.
            if (ReferenceEquals(_replyTextHighlightScan, scan)) CancelReplyTextHighlight();
            if (!_closed) _status.Text = Text("ScreenshotArchiveFailed");
        }
        finally
        {
            scan.Dispose();
            if (!_closed) RefreshControls();
        }
    }

    /// <summary>Picks an image, fits it into a background PNG and saves it as the step's background.</summary>
    private async Task ImportBackgroundAsync(Guid step, string screenshotFile, ScreenshotReplyStyle expected)
    {
        // Access is checked before the picker opens, so a user without it never picks a file.
        if (_busy || !IsBackgroundTarget(step, screenshotFile, expected) || !await RequireBackgroundAccessAsync()) return;
        var picker = new global::Windows.Storage.Pickers.FileOpenPicker();
        // A picker in a desktop window needs the owner window handle before it can be shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(this));
        foreach (var type in new[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" }) picker.FileTypeFilter.Add(type);
        byte[] png;
        try
        {
            if (await picker.PickSingleFileAsync() is not { } file) return;
            // The image is limited to the maximum side and byte size that a background allows.
            using var bitmap = await LocalImageFile.ReadBitmapAsync(file, ScreenshotReplyStyle.MaximumImageSide,
                global::Windows.Graphics.Imaging.BitmapAlphaMode.Straight, _lifetime.Token);
            png = await LocalImageFile.EncodeAsync(bitmap, global::Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId,
                ScreenshotReplyStyle.MaximumImageBytes, _lifetime.Token);
        }
        catch (OperationCanceledException) { return; }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException or ExternalException)
        {
            if (!_closed) _status.Text = Text("ScreenshotBackgroundImportFailed");
            return;
        }
        // The target is checked again because the step or its style may have changed while the
        // picker was open.
        if (!IsBackgroundTarget(step, screenshotFile, expected)) return;
        // Each import gets a new image id.
        await ApplyBackgroundAsync(step, screenshotFile, expected, expected.WithBackground(image: Guid.NewGuid()), png);
    }

    /// <summary>Copies, saves or shares one step (target) or the whole reply (no target) as a rendered picture.</summary>
    private async Task ShareScreenshotAsync(ScreenshotShareAction action, Guid? target, Window? owner = null,
        ScreenshotReplyPreviewSource? preview = null)
    {
        // The checks are repeated after saving because the window can close or start other work
        // during that await.
        if (_busy || _closed || _sharingReply || !await SaveReplyEditsAsync() || _closed || _busy) return;
        owner ??= this;
        var project = _project;
        // Without a target, every step of the reply is shared.
        var steps = project.Manifest.Steps.Where(step => target is not { } id || step.Id == id).ToArray();
        if (steps.Length == 0 || !CanShareArtwork(steps)) return;
        // Delivery stages call this again to stop if the shown project has been replaced.
        bool isCurrent() => CanContinueReplyDelivery(project);
        _busy = _sharingReply = true;
        RefreshControls();
        var token = _lifetime.Token;
        try
        {
            var delivery = await PrepareReplyDeliveryAsync(project, target, token, preview);
            // Without Pro access, a delivery of more than one screenshot needs authorization
            // first.
            if (delivery.ScreenshotCount > 1 && !HasScreenshotProAccess() &&
                !await AuthorizeReplyDeliveryAsync(delivery, Text("ScreenshotCopyReply"), owner, isCurrent, token)) return;
            switch (action)
            {
                case ScreenshotShareAction.Copy:
                    // Copying several screenshots as one picture needs the user's confirmation.
                    if (delivery.ScreenshotCount > 1 && !await ConfirmReplyCopyAsync(owner, delivery.ScreenshotCount)) return;
                    var png = await Task.Run(() => delivery.RenderPngAsync(_entitlement, token), token);
                    var stream = await ScreenshotPreviewImages.OpenPngStreamAsync(png);
                    await delivery.PublishClipboardAsync(isCurrent, _entitlement, () =>
                    {
                        var package = new DataPackage();
                        package.SetBitmap(RandomAccessStreamReference.CreateFromStream(stream));
                        Clipboard.SetContent(package);
                        // Flushing keeps the copied image on the clipboard after the app exits.
                        Clipboard.Flush();
                    }, token);
                    _status.Text = Text("ScreenshotCopied");
                    break;
                case ScreenshotShareAction.Export:
                    if (await ScreenshotDeliveryFileDialog.ShowAsync(owner, delivery, ScreenshotReplyFormat.Png,
                            project.Manifest.Name, _text, isCurrent, () => Task.FromResult(isCurrent()), _entitlement, token))
                        _status.Text = Text("ScreenshotExported");
                    break;
                default:
                    var attachment = await delivery.PrepareShareAsync(_entitlement, token);
                    // Each share gets its own temporary folder, so attachment file names never
                    // collide.
                    var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ValteVik", "share", Guid.NewGuid().ToString("N")));
                    var file = Path.Combine(folder.FullName, attachment.FileName);
                    await using (var output = File.Create(file)) await attachment.WriteToAsync(output);
                    await Launcher.LaunchFolderPathAsync(folder.FullName, new FolderLauncherOptions
                    {
                        ItemsToSelect = { await global::Windows.Storage.StorageFile.GetFileFromPathAsync(file) }
                    });
                    break;
            }
        }
        catch (OperationCanceledException) { }
        catch (ScreenshotReplyDeliveryChangedException) { await RefreshStaleDeliveryAsync(target); }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException
            or InvalidOperationException or ExportEntitlementChangedException or ExternalException)
        {
            if (!_closed) _status.Text = Text(action == ScreenshotShareAction.System ? "ScreenshotShareFailed" : "ScreenshotExportFailed");
        }
        finally
        {
            _busy = _sharingReply = false;
            if (!_closed)
            {
                RefreshControls();
                if (_closeRequested) _ = CloseSavingAsync();
            }
        }
    }

    /// <summary>Publishes the reply (or the previewed step) through a paid destination's dialog, checking that the destination is unchanged.</summary>
    private async Task ShowReplyPublishAsync(string title, ScreenshotReplyPreviewSource? preview, Window? owner,
        Func<OpenedProject, Action> captureDestination, Func<XamlRoot, ScreenshotReplyDelivery, bool, CancellationToken, Task> open,
        string errorKey, Action? refreshConnection)
    {
        // Pro access is checked only after pending edits are saved.
        if (_busy || _closed || !await SaveReplyEditsAsync() || _closed || _busy || !await RequireScreenshotProAsync(title)) return;
        var project = _project;
        var steps = project.Manifest.Steps.Where(step => preview is null || step.Id == preview.StepId).ToArray();
        if (steps.Length == 0 || !CanShareArtwork(steps)) return;
        // Without a XamlRoot the dialog has nowhere to show, so nothing starts.
        if ((owner ?? this).Content?.XamlRoot is not { } root) return;
        _busy = true;
        RefreshControls();
        try
        {
            // The destination is captured before the delivery is prepared. The returned check runs
            // after preparation, so a destination that changed meanwhile stops publishing before
            // the dialog opens.
            var destination = captureDestination(project);
            var delivery = await PrepareReplyDeliveryAsync(project, preview?.StepId, _lifetime.Token, preview);
            destination();
            await open(root, delivery, owner is not null, _lifetime.Token);
        }
        catch (OperationCanceledException) { }
        catch (ScreenshotReplyDeliveryChangedException) { await RefreshStaleDeliveryAsync(preview?.StepId); }
        catch (Exception error) when (error is NotionConnectionException or IOException or InvalidDataException
            or UnauthorizedAccessException or InvalidOperationException or ExportEntitlementChangedException or ExternalException)
        {
            if (!_closed) _status.Text = Text(errorKey);
            // The connection refresh runs after any handled failure, not only connection errors.
            refreshConnection?.Invoke();
        }
        finally
        {
            _busy = false;
            if (!_closed)
            {
                RefreshControls();
                if (_closeRequested) _ = CloseSavingAsync();
            }
        }
    }
}
