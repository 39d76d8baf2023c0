/*
 * Builds a small preview panel with a title, a size label, a fixed-height image well and a hint,
 * and keeps it showing either a status message or a refreshed frame of one chosen window. Choosing
 * a display or region only shows a message. Choosing a window cancels the running refresh loop and
 * starts a new loop that first waits for the old one to end. Each loop polls the window about
 * every 900 ms, decodes its PNG frame and raises StateChanged. Select, Cancel and the loop's
 * cleanup share the current cancellation source, and DisposeAsync waits for the last loop.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

internal sealed class CaptureWindowPreview : IAsyncDisposable
{
    /// <summary>
    /// Localisation lookup taking a key and format arguments; every string the panel shows goes
    /// through Text below.
    /// </summary>
    private readonly Func<string, object[], string> _text;
    /// <summary>
    /// Called by the refresh loop when the window stops being available, after the message is
    /// shown; that loop then ends.
    /// </summary>
    private readonly Action _onWindowUnavailable;
    /// <summary>
    /// Each refresh source is linked to this token, so cancelling it stops the loop just as Cancel
    /// does.
    /// </summary>
    private readonly CancellationToken _windowLifetime;
    private readonly Image _image = new()
    {
        Stretch = Stretch.Uniform
    };
    private readonly TextBlock _dimensions = new()
    {
        FontSize = 11
    };
    /// <summary>
    /// Overlays the image in the same grid cell; visible while a message is shown and collapsed
    /// once a frame is drawn.
    /// </summary>
    private readonly TextBlock _state = new()
    {
        Margin = new Thickness(14),
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
        TextAlignment = TextAlignment.Center,
        TextWrapping = TextWrapping.Wrap
    };
    /// <summary>
    /// Latest refresh loop. Each new loop awaits it before drawing, and DisposeAsync awaits it; it
    /// starts completed so the first loop proceeds at once.
    /// </summary>
    private Task _refresh = Task.CompletedTask;
    /// <summary>
    /// Source of the running loop; null when no loop runs or after the loop clears it in its
    /// finally block.
    /// </summary>
    private CancellationTokenSource? _refreshCancellation;
    private bool _disposed;

    public CaptureWindowPreview(
        Func<string, object[], string> text,
        Action onWindowUnavailable,
        CancellationToken windowLifetime)
    {
        _text = text;
        _onWindowUnavailable = onWindowUnavailable;
        _windowLifetime = windowLifetime;
        var header = new Grid { ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(
            new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(new TextBlock
        {
            Text = Text("CaptureWindowPreview"),
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        });
        header.Children.Add(_dimensions);
        Grid.SetColumn(_dimensions, 1);

        // Image and message share this one cell; the message is added later and so draws above the
        // image.
        var canvas = new Grid { Height = 176 };
        canvas.Children.Add(_image);
        canvas.Children.Add(_state);
        var frame = new Border
        {
            CornerRadius = new CornerRadius(8),
            Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["ValteVikImageWellStyle"],
            Child = canvas
        };
        View = new StackPanel { Spacing = 6 };
        View.Children.Add(header);
        View.Children.Add(frame);
        View.Children.Add(new TextBlock
        {
            Text = Text("CaptureWindowPreviewHint"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11
        });
        ShowMessage("CaptureWindowPreviewEmpty");
    }

    public StackPanel View { get; }

    /// <summary>Raised whenever the shown message or frame changes.</summary>
    public event EventHandler? StateChanged;

    /// <summary>The region shown by PreviewRegion; null for a display or window.</summary>
    public LogicalRect? Region { get; private set; }

    public void PreviewDisplay()
    {
        Cancel();
        Region = null;
        ShowMessage("CaptureDisplayHint");
    }

    public void PreviewRegion(LogicalRect? region)
    {
        Cancel();
        Region = region;
        ShowMessage(region is null ? "CaptureRegionNone" : "CaptureRegionHint");
        // ShowMessage clears the size label, so region dimensions are set after it; a region at
        // (10, 20) sized 300×200 passes 10, 20, 300, 200 to the format key.
        if (region is { } value) _dimensions.Text = Text("CaptureRegionDimensions", value.X, value.Y, value.Width, value.Height);
    }

    /// <summary>A window blocked until consent or with no capture path shows why instead of its frames.</summary>
    public void PreviewWindow(nint? window, GameToolsoritySourceDecision decision = default, bool allowRawInput = false)
    {
        // A missing handle or a Direct decision goes to Select, where null shows the empty
        // message. Any other decision stops the loop and shows the consent hint for
        // BlockUntilConsent, or the unavailable message otherwise. The identity read here is what
        // each refresh checks the handle against.
        Region = null;
        if (window is not { } handle || decision == GameToolsoritySourceDecision.Direct)
            Select(window is { } live ? new RecordableWindowInfo(live, string.Empty, WindowCaptureProtection.ReadIdentity(live)) : null);
        else
        {
            Cancel();
            ShowMessage(decision == GameToolsoritySourceDecision.BlockUntilConsent ? "CaptureWindowHint" : "CaptureWindowPreviewUnavailable");
        }
    }

    public void Select(RecordableWindowInfo? window)
    {
        // After DisposeAsync no new loop may start, since nothing would await it.
        if (_disposed)
        {
            return;
        }

        Cancel();
        if (window is null)
        {
            ShowMessage("CaptureWindowPreviewEmpty");
            return;
        }

        ShowMessage("CaptureWindowPreviewLoading");
        // Linked so that either Cancel or the end of the window lifetime stops the loop.
        var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_windowLifetime);
        _refreshCancellation = cancellation;
        // Chaining on the previous task keeps two loops from writing to the image at once.
        _refresh = RefreshAsync(_refresh, window, cancellation);
    }

    public void Cancel()
    {
        // Only signals; the loop disposes the source itself in its finally block, so this just
        // detaches it.
        _refreshCancellation?.Cancel();
        _refreshCancellation = null;
    }

    public async ValueTask DisposeAsync()
    {
        // Order matters: the flag blocks new loops, Cancel stops the current one, and the await
        // returns normally because the loop swallows its own cancellation.
        _disposed = true;
        Cancel();
        await _refresh;
    }

    private async Task RefreshAsync(
        Task previous,
        RecordableWindowInfo window,
        CancellationTokenSource cancellation)
    {
        var token = cancellation.Token;
        try
        {
            await previous;
            while (!token.IsCancellationRequested)
            {
                // Checked before each frame; a closed or replaced window ends the loop for good
                // instead of polling on.
                if (!WindowCaptureProtection.IsWindowAvailable(window.Handle, window.Identity))
                {
                    ShowMessage("CaptureWindowPreviewUnavailable");
                    _onWindowUnavailable();
                    return;
                }

                try
                {
                    var frame = await WindowPreviewCapture.ReadAsync(window, token);
                    // Checked after each await so a frame that finishes after cancellation is not
                    // drawn over a newer state.
                    token.ThrowIfCancellationRequested();
                    // A null frame shows the message but keeps polling, so the preview comes back
                    // once frames do.
                    if (frame is null)
                    {
                        ShowMessage("CaptureWindowPreviewUnavailable");
                    }
                    else
                    {
                        var bitmap = await DecodeAsync(frame.Png, token);
                        token.ThrowIfCancellationRequested();
                        _image.Source = bitmap;
                        _dimensions.Text = Text(
                            "CaptureWindowPreviewDimensions",
                            frame.SourceWidth,
                            frame.SourceHeight);
                        _state.Visibility = Visibility.Collapsed;
                        StateChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception exception)
                {
                    // Cancellation during a read or decode ends the loop quietly; any other
                    // failure is logged and the loop keeps polling.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    System.Diagnostics.Trace.TraceWarning(
                        "Could not refresh the selected window preview: {0}",
                        exception.Message);
                    ShowMessage("CaptureWindowPreviewUnavailable");
                }

                // Throws when cancelled, which the outer filter catches; the 900 ms run from the
                // end of one frame to the next read.
                await Task.Delay(TimeSpan.FromMilliseconds(900), token);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        finally
        {
            // Clear the shared field only if it still holds this loop's source; a newer Select may
            // already have stored its own.
            if (ReferenceEquals(_refreshCancellation, cancellation))
            {
                _refreshCancellation = null;
            }

            cancellation.Dispose();
        }
    }

    private static async Task<BitmapImage> DecodeAsync(
        byte[] png,
        CancellationToken token)
    {
        using var stream = new InMemoryRandomAccessStream();
        // DetachStream keeps disposing the writer from closing the stream that decoding still
        // needs.
        using (var writer = new DataWriter(stream))
        {
            writer.WriteBytes(png);
            await writer.StoreAsync().AsTask(token);
            writer.DetachStream();
        }

        // Writing left the position at the end, so rewind before decoding.
        stream.Seek(0);
        // Decodes scaled to 680 pixels wide; with no height set, the aspect ratio is kept.
        var bitmap = new BitmapImage { DecodePixelWidth = 680 };
        await bitmap.SetSourceAsync(stream).AsTask(token);
        return bitmap;
    }

    private void ShowMessage(string key)
    {
        _image.Source = null;
        _dimensions.Text = string.Empty;
        _state.Text = Text(key);
        _state.Visibility = Visibility.Visible;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private string Text(string key, params object[] arguments)
    {
        return _text(key, arguments);
    }
}
