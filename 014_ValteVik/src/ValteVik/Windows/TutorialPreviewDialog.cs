using System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Export;

namespace ValteVik.Windows;

/// <summary>Shows the captured tutorial as the PDF it would export, rendered once when the dialog opens.</summary>
internal sealed class TutorialPreviewDialog
{
    private readonly ContentDialog _dialog;
    private readonly TutorialPreviewDocument _document;
    private readonly bool _watermark;
    private readonly Func<string, object[], string> _text;
    private readonly CancellationToken _lifetime;
    private readonly Border _host = new() { MinHeight = 120 };
    private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap };
    private readonly ProgressRing _progress = new() { IsActive = true, Width = 24, Height = 24 };
    private readonly CancellationTokenSource _render;
    private TutorialPreviewViewer? _viewer;
    private bool _closed;

    internal TutorialPreviewDialog(XamlRoot root, TutorialPreviewDocument document, string subtitle, bool watermark,
        Func<string, object[], string> text, CancellationToken lifetime)
    {
        _document = document;
        _watermark = watermark;
        _text = text;
        _lifetime = lifetime;
        // Linked so that the render stops when this dialog closes or when the outer lifetime ends.
        // Cancelling it never cancels the outer lifetime.
        _render = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
        var layout = TutorialPreviewLayout.Measure(root.Size.Width, root.Size.Height);
        var panel = new StackPanel { Spacing = 8, Width = layout.Width };
        panel.Children.Add(new TextBlock { Text = subtitle, TextWrapping = TextWrapping.Wrap });
        if (!layout.Compact) panel.Children.Add(new TextBlock { Text = Text("TutorialPreviewHelp"), TextWrapping = TextWrapping.Wrap, FontSize = 12 });
        AutomationProperties.SetLiveSetting(_status, Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);
        _status.Text = Text("TutorialPreviewOpening");
        panel.Children.Add(_status);
        panel.Children.Add(_progress);
        _host.Height = layout.Height;
        panel.Children.Add(_host);
        _dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = Text("TutorialPreviewAction"),
            Content = panel,
            CloseButtonText = Text("TutorialPreviewClose"),
            DefaultButton = ContentDialogButton.Close
        };
        AutomationProperties.SetAutomationId(_dialog, "TutorialPreviewDialog");
        // Rendering starts only once the dialog is open, so its XamlRoot and rasterization scale
        // are available.
        _dialog.Opened += async (_, _) => await RenderAsync(layout);
        _dialog.Closed += (_, _) => Close();
    }

    internal async Task ShowAsync()
    {
        // A lifetime that has already ended throws here, before anything is shown.
        _lifetime.ThrowIfCancellationRequested();
        var dispatcher = _dialog.DispatcherQueue;
        // The cancellation callback may run on any thread, so Hide is queued to the dialog's
        // dispatcher. The _closed check stops it from hiding a dialog that has already closed.
        using var registration = _lifetime.Register(() => _ = dispatcher.TryEnqueue(() => { if (!_closed) _dialog.Hide(); }));
        try { await _dialog.ShowAsync(); }
        finally { Close(); }
    }

    private async Task RenderAsync(TutorialPreviewLayout layout)
    {
        // Only cancellations of this render are swallowed below. Any other
        // OperationCanceledException propagates.
        var token = _render.Token;
        var data = new MemoryStream();
        try
        {
            // The PDF is written into memory off the UI thread.
            var pages = await Task.Run(() => _document.RenderAsync(data, _watermark, token), token);
            // The sources are checked again once the PDF is in memory, so a preview never shows edits it missed.
            _document.RequireCurrent(false);
            var viewer = await TutorialPreviewViewer.LoadAsync(data, pages.Count, _dialog.XamlRoot.RasterizationScale, _text,
                (_, _) => { if (!_closed) _status.Text = Text("TutorialPreviewUnavailable"); });
            // The dialog can close while the viewer loads. Close has already run by then and
            // cannot see this viewer, so it is disposed here.
            if (_closed) { viewer.Dispose(); return; }
            _viewer = viewer;
            _host.Child = viewer.View;
            viewer.FitToWidth(layout.Width, 0);
            _status.Text = Text("TutorialPreviewOpened");
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException
                                      or ExportEntitlementChangedException or InvalidOperationException
                                      or System.Runtime.InteropServices.COMException)
        {
            // A changed source gets its own message. Every other listed failure shows the generic
            // "unavailable" text.
            if (!_closed) _status.Text = error is TutorialExportSourceChangedException
                ? Text("TutorialExportSourceChanged") : Text("TutorialPreviewUnavailable");
        }
        finally
        {
            await data.DisposeAsync();
            // The progress ring goes away whatever the outcome, unless the dialog has already
            // closed.
            if (!_closed) _progress.Visibility = Visibility.Collapsed;
        }
    }

    private void Close()
    {
        // Both the Closed event and the finally block in ShowAsync call this method. The flag
        // makes it run only once.
        if (_closed) return;
        _closed = true;
        _render.Cancel();
        // The view is detached from the host before its viewer is disposed.
        _host.Child = null;
        _viewer?.Dispose();
        _viewer = null;
    }

    private string Text(string key, params object[] args) => _text(key, args);
}
