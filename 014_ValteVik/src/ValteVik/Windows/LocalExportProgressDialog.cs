/*
 * Runs a caller-supplied export write inside a dark ContentDialog. The write starts automatically
 * when the dialog opens, with a spinner, and then the dialog switches to a success or failure
 * state built from localized text keys. The write and the reveal action each run under their own
 * token source linked to the lifetime token. `_operation` and `_revealOperation` also act as
 * in-progress markers, so opening, retrying and revealing never overlap. Closing during a write
 * becomes a cancellation request. When `ShowAsync` ends, the dialog marks itself closed and
 * cancels both operations, and the caller then reads `Succeeded`, `Failure` and
 * `ChooseAnotherLocation`.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ValteVik.Windows;

internal sealed class LocalExportProgressDialog
{
    private readonly ContentDialog _dialog;
    /// <summary>
    /// Resolves a resource key plus format arguments into display text; every string shown in the
    /// dialog goes through it via `Text`.
    /// </summary>
    private readonly Func<string, object[], string> _text;
    /// <summary>
    /// Performs the export; finishing without an exception while the dialog is still open counts as
    /// success.
    /// </summary>
    private readonly Func<CancellationToken, Task> _write;
    /// <summary>
    /// Returns false when the file could not be revealed, which shows the `LibraryRevealFailed`
    /// detail.
    /// </summary>
    private readonly Func<CancellationToken, Task<bool>> _reveal;
    private readonly string _formatName;
    private readonly string _fileName;
    private readonly string _writingDetailKey;
    private readonly bool _canChooseDestination;
    /// <summary>
    /// When set, an entitlement change ends the dialog and hands control back to the caller instead
    /// of showing a failure state.
    /// </summary>
    private readonly bool _returnOnEntitlementChange;
    private readonly CancellationToken _lifetime;
    private readonly TextBlock _heading = new()
    {
        FontSize = 14,
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        TextWrapping = TextWrapping.Wrap,
    };
    private readonly TextBlock _detail = new()
    {
        FontSize = 12,
        TextWrapping = TextWrapping.Wrap,
        IsTextSelectionEnabled = true,
    };
    private readonly ProgressRing _progress = new()
    {
        Width = 24,
        Height = 24,
        VerticalAlignment = VerticalAlignment.Top,
    };
    private readonly FontIcon _icon = new()
    {
        FontSize = 20,
        VerticalAlignment = VerticalAlignment.Top,
        Visibility = Visibility.Collapsed,
    };
    /// <summary>
    /// Non-null only while `AttemptAsync` is running; `RequestCancellation` and the retry guard
    /// both depend on this.
    /// </summary>
    private CancellationTokenSource? _operation;
    private CancellationTokenSource? _revealOperation;
    /// <summary>
    /// Set once the dialog task in `ShowAsync` finishes; from then on, handlers leave the UI
    /// untouched.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Cleared by failures that a plain retry cannot fix; `AttemptAsync` then returns at once.
    /// </summary>
    private bool _canRetry = true;

    internal LocalExportProgressDialog(
        XamlRoot root,
        string formatName,
        string fileName,
        Func<string, object[], string> text,
        Func<CancellationToken, Task> write,
        Func<CancellationToken, Task<bool>> reveal,
        CancellationToken lifetime,
        string titleKey = "TutorialExportProgressTitle",
        string writingDetailKey = "TutorialExportProgressWritingDetail",
        bool canChooseDestination = false,
        bool returnOnEntitlementChange = false)
    {
        _text = text;
        _write = write;
        _reveal = reveal;
        _formatName = formatName;
        _fileName = fileName;
        _lifetime = lifetime;
        _writingDetailKey = writingDetailKey;
        _canChooseDestination = canChooseDestination;
        _returnOnEntitlementChange = returnOnEntitlementChange;

        // Fits the content to the window but keeps it between 210 and 420 pixels wide: a 600-pixel
        // root gives 496, clamped to 420; a 250-pixel root gives 146, raised to 210.
        var rendition = new Grid
        {
            Width = Math.Min(420, Math.Max(210, root.Size.Width - 104)),
            MinHeight = 74,
            ColumnSpacing = 10,
        };
        // The auto column holds the progress ring and the icon in the same cell; `ShowWriting` and
        // `SetResult` keep only one of them visible.
        rendition.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        rendition.ColumnDefinitions.Add(new ColumnDefinition());
        rendition.Children.Add(_progress);
        rendition.Children.Add(_icon);
        var textPanel = new StackPanel { Spacing = 5 };
        textPanel.Children.Add(_heading);
        textPanel.Children.Add(_detail);
        Grid.SetColumn(textPanel, 1);
        rendition.Children.Add(textPanel);
        // Makes screen readers announce heading changes, such as writing, cancelling, succeeded or
        // failed, without interrupting.
        AutomationProperties.SetLiveSetting(_heading, AutomationLiveSetting.Polite);

        _dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = Text(titleKey),
            Content = rendition,
            RequestedTheme = ElementTheme.Dark,
        };
        // Sets the running state before the dialog is shown, so the first frame offers only
        // Cancel.
        ShowWriting();
        _dialog.Opened += async (_, _) => await AttemptAsync();
        _dialog.Closing += (_, args) =>
        {
            // While a write is in progress, the close is refused and turned into a cancellation;
            // the `finally` in `AttemptAsync` hides the dialog once the write has actually
            // stopped.
            if (RequestCancellation())
            {
                args.Cancel = true;
            }
        };
        // The primary button is Done after success, which lets the dialog close, and Retry after a
        // failure.
        _dialog.PrimaryButtonClick += async (_, args) =>
        {
            if (Succeeded)
            {
                return;
            }
            args.Cancel = true;
            await AttemptAsync();
        };
        _dialog.SecondaryButtonClick += async (_, args) =>
        {
            // After a failure, the secondary button can only be the choose-location button; the
            // dialog closes with the flag copied from `canChooseDestination`.
            if (!Succeeded)
            {
                ChooseAnotherLocation = canChooseDestination;
                return;
            }
            // After success, the secondary button is Reveal, which must keep the dialog open.
            args.Cancel = true;
            if (_closed || _revealOperation is not null)
            {
                return;
            }
            // Disposed when the handler ends, after the `finally` below has already cleared
            // `_revealOperation`.
            using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
            try
            {
                _revealOperation = operation;
                _dialog.IsSecondaryButtonEnabled = false;
                if (!await _reveal(operation.Token) && !_closed)
                {
                    _detail.Text = Text("LibraryRevealFailed");
                }
            }
            catch (OperationCanceledException) when (operation.IsCancellationRequested)
            {
            }
            catch (IOException exception) when (
                exception is RecordingExportResultChangedException or
                    TutorialExportResultChangedException or ProjectPackageResultChangedException)
            {
                // The published file no longer matches the export, so the Reveal button is removed
                // rather than left for another try.
                if (!_closed)
                {
                    _detail.Text = Text("RecordingExportPublishedFileChanged");
                    _dialog.SecondaryButtonText = string.Empty;
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException or
                System.Runtime.InteropServices.COMException)
            {
                // Other I/O, access or COM failures keep the button, so the user can try again.
                if (!_closed)
                {
                    _detail.Text = Text("LibraryRevealFailed");
                }
            }
            finally
            {
                _revealOperation = null;
                if (!_closed)
                {
                    _dialog.IsSecondaryButtonEnabled = true;
                }
            }
        };
    }

    /// <summary>
    /// True only when the write finished while the dialog was open and the lifetime token was not
    /// cancelled.
    /// </summary>
    internal bool Succeeded { get; private set; }
    /// <summary>
    /// Reset at the start of each attempt. Failures that arrive after closing or after lifetime
    /// cancellation leave it null.
    /// </summary>
    internal Exception? Failure { get; private set; }
    internal bool ChooseAnotherLocation { get; private set; }

    /// <summary>
    /// The `finally` runs even if showing throws, so in-flight writes and reveals never outlive the
    /// dialog.
    /// </summary>
    internal async Task ShowAsync()
    {
        try
        {
            await _dialog.ShowAsync();
        }
        finally
        {
            _closed = true;
            _operation?.Cancel();
            _revealOperation?.Cancel();
        }
    }

    /// <summary>
    /// Returns true while a write is running, meaning a close should be blocked. Only the first
    /// call updates the text, removes Cancel and cancels; later calls just return true.
    /// </summary>
    internal bool RequestCancellation()
    {
        if (_operation is not { } operation)
        {
            return false;
        }
        if (!operation.IsCancellationRequested)
        {
            _heading.Text = Text("TutorialExportProgressCancelling");
            _detail.Text = Text("TutorialExportProgressCancellingDetail");
            _dialog.CloseButtonText = string.Empty;
            operation.Cancel();
        }
        return true;
    }

    private async Task AttemptAsync()
    {
        // Stops a second attempt from starting, for example an `Opened` event racing a Retry
        // click, and stops any attempt after closing or after a non-retryable failure.
        if (_closed || !_canRetry || _operation is not null)
        {
            return;
        }
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime);
        _operation = operation;
        Failure = null;
        ShowWriting();
        var cancelled = false;
        var returnToCaller = false;
        try
        {
            await _write(operation.Token);
            // A write that completes after the dialog closed or the lifetime ended leaves
            // `Succeeded` false.
            if (!_closed && !_lifetime.IsCancellationRequested)
            {
                Succeeded = true;
                SetResult(
                    "\uE73E",
                    Text("TutorialExportProgressSuccess"),
                    Text("TutorialExportProgressSuccessDetail", _fileName));
                _dialog.PrimaryButtonText = Text("LibraryEditDone");
                _dialog.SecondaryButtonText = Text("TutorialExportProgressReveal");
                // Removing Close leaves only Done and Reveal, so a successful export cannot be
                // mistaken for a cancelled one.
                _dialog.CloseButtonText = string.Empty;
            }
        }
        catch (OperationCanceledException) when (operation.IsCancellationRequested)
        {
            // Only a cancellation of this attempt's own token counts; any other
            // `OperationCanceledException` falls through to the general failure handler.
            cancelled = true;
        }
        catch (ExportEntitlementChangedException exception) when (_returnOnEntitlementChange)
        {
            // A cancellation already in flight suppresses `Failure`, but the dialog still closes
            // through the `finally`.
            if (!operation.IsCancellationRequested)
            {
                Failure = exception;
            }
            returnToCaller = true;
        }
        catch (Exception exception)
        {
            // Failures that surface after closing or lifetime cancellation are dropped without any
            // UI change.
            if (!_closed && !_lifetime.IsCancellationRequested)
            {
                Failure = exception;
                // These source or editor changes rule out both retry and choosing another
                // location.
                var editorChanged = exception is RecordingExportSourceChangedException or
                    RecordingExportEditorChangedException or
                    BrowserNarrationSourceChangedException or
                    BrowserNarrationUnavailableException or
                    RecordingMediaChangedException or ProjectFileContentChangedException or
                    RecordingTimelineAttachmentUnavailableException;
                // Arms are tried in order, so a type listed earlier wins over a later, broader
                // arm. An `InvalidOperationException` shows its own message, and any other type is
                // wrapped in the generic failure detail.
                var message = exception switch
                {
                    ExportEntitlementChangedException => Text("ExportAfterDowngrade"),
                    TutorialExportSourceChangedException => Text("TutorialExportSourceChanged"),
                    TutorialExportDestinationChangedException => Text("TutorialExportDestinationChanged"),
                    MarkdownExportImageConflictException => Text(
                        "TutorialExportMarkdownImageConflict"),
                    ProjectPackageSourceChangedException =>
                        Text("ProjectPackageSourceChanged"),
                    ProjectPackageDestinationChangedException => Text(
                        "ProjectPackageDestinationChanged"),
                    MarkdownExportRecoveryException recovery =>
                        Text(
                        "TutorialExportProgressRecovery",
                        recovery.BackupDirectory),
                    RecordingExportSourceChangedException =>
                        Text("RecordingExportSourceChanged"),
                    RecordingExportEditorChangedException =>
                        Text("RecordingExportEditorChanged"),
                    BrowserNarrationSourceChangedException =>
                        Text("RecordingExportEditorChanged"),
                    BrowserNarrationUnavailableException =>
                        Text("BrowserTutorialNarrationUnavailable"),
                    RecordingMediaChangedException =>
                        Text("VideoMediaSourceChanged"),
                    ProjectFileContentChangedException =>
                        Text("VideoOriginalSourceChanged"),
                    RecordingTimelineAttachmentUnavailableException =>
                        Text("RecordingTimelineAttachmentUnavailable"),
                    RecordingExportDestinationChangedException =>
                        Text("RecordingExportDestinationChanged"),
                    InvalidOperationException =>
                        exception.Message,
                    _ => Text(
                        "TutorialExportProgressFailureDetail",
                        exception.Message),
                };
                SetResult(
                    "\uE7BA",
                    Text("TutorialExportProgressFailed"),
                    message);
                // Retry is offered only when none of the listed change or conflict types occurred.
                // A plain `IOException` allows retry; a `TutorialExportSourceChangedException`
                // does not.
                var destinationReady = !editorChanged &&
                    exception is not ExportEntitlementChangedException and not
                        TutorialExportSourceChangedException and not
                        TutorialExportDestinationChangedException and not
                        MarkdownExportImageConflictException and not
                        MarkdownExportRecoveryException and not
                        ProjectPackageSourceChangedException and not
                        ProjectPackageDestinationChangedException and not
                        RecordingExportDestinationChangedException;
                // When a destination choice is available, `NotSupportedException` also disables
                // retry.
                _canRetry = destinationReady &&
                    (!_canChooseDestination || exception is not NotSupportedException);
                _dialog.PrimaryButtonText = _canRetry
                    ? Text("TutorialExportProgressRetry")
                    : string.Empty;
                // Offers choosing another location only for I/O or access failures, and only when
                // the caller allows it, excluding source changes and recovery failures.
                _dialog.SecondaryButtonText = _canChooseDestination &&
                    !editorChanged &&
                    exception is IOException or UnauthorizedAccessException &&
                    exception is not
                        TutorialExportSourceChangedException and not
                        ProjectPackageSourceChangedException and not
                        MarkdownExportRecoveryException
                    ? Text("RecordingExportChooseLocation")
                    : string.Empty;
                _dialog.CloseButtonText = Text("LicenseCancel");
                // With no retry available, Enter triggers Cancel instead of the hidden primary
                // button.
                _dialog.DefaultButton = _canRetry
                    ? ContentDialogButton.Primary
                    : ContentDialogButton.Close;
            }
        }
        finally
        {
            // Cleared before `Hide`, so the `Closing` handler's `RequestCancellation` returns
            // false and the close is not refused again.
            _operation = null;
            if (cancelled || returnToCaller)
            {
                if (!_closed && !_lifetime.IsCancellationRequested)
                {
                    _dialog.Hide();
                }
            }
        }
    }

    /// <summary>
    /// Resets the dialog to the running state, also used for each retry. With no default button,
    /// Enter does nothing while writing.
    /// </summary>
    private void ShowWriting()
    {
        _heading.Text = Text("TutorialExportProgressWriting", _formatName);
        _detail.Text = Text(_writingDetailKey);
        _icon.Visibility = Visibility.Collapsed;
        _progress.Visibility = Visibility.Visible;
        _progress.IsActive = true;
        _dialog.PrimaryButtonText = string.Empty;
        _dialog.SecondaryButtonText = string.Empty;
        _dialog.CloseButtonText = Text("LicenseCancel");
        _dialog.DefaultButton = ContentDialogButton.None;
    }

    /// <summary>
    /// Makes the primary button the default; `AttemptAsync` overrides this after failures where
    /// retry is unavailable.
    /// </summary>
    private void SetResult(string glyph, string heading, string detail)
    {
        _heading.Text = heading;
        _detail.Text = detail;
        _progress.IsActive = false;
        _progress.Visibility = Visibility.Collapsed;
        _icon.Glyph = glyph;
        _icon.Visibility = Visibility.Visible;
        _dialog.DefaultButton = ContentDialogButton.Primary;
    }

    private string Text(string key, params object[] args) => _text(key, args);
}
