using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SkiaSharp;
using ValteVik.Windows.Export;

namespace ValteVik.Windows.RegionPicker;

/// <summary>The confirmed scrolling area, in physical screen pixels, read live from the screen.</summary>
internal sealed class ScrollingScreenshotViewport(Rectangle bounds)
{
    public Rectangle Bounds { get; } = bounds;

    /// <summary>The area still lies wholly on one connected display.</summary>
    public bool IsOnDisplay => Screen.AllScreens.Any(screen => screen.Bounds.Contains(Bounds));

    public SKBitmap Capture()
    {
        // Thrown when a display change has moved the area off every screen; the caller treats it
        // as a lost target.
        if (!IsOnDisplay) throw new ScrollingScreenshotViewportChangedException();
        using var image = new Bitmap(Bounds.Width, Bounds.Height, PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(image))
        {
            graphics.CopyFromScreen(Bounds.Location, Point.Empty, Bounds.Size, CopyPixelOperation.SourceCopy);
        }
        var data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        // Opaque alpha, because screen pixels carry no transparency.
        var frame = new SKBitmap(new SKImageInfo(Bounds.Width, Bounds.Height, SKColorType.Bgra8888, SKAlphaType.Opaque));
        try
        {
            // Rows are copied one at a time because the GDI+ stride and the Skia row size may
            // differ. Each row copies Width × 4 bytes: 1000 pixels wide gives 4000 bytes.
            for (var row = 0; row < Bounds.Height; row++)
            {
                var source = data.Scan0 + row * data.Stride;
                var target = frame.GetPixels() + row * frame.RowBytes;
                unsafe { Buffer.MemoryCopy((void*)source, (void*)target, frame.RowBytes, Bounds.Width * 4); }
            }
            return frame;
        }
        catch
        {
            // On success the caller owns and disposes the frame. On failure it is freed here.
            frame.Dispose();
            throw;
        }
        finally
        {
            image.UnlockBits(data);
        }
    }

    /// <summary>Scrolls whatever window lies under the middle of the area, without moving the
    /// pointer; false when nothing but ValteVik lies there.</summary>
    public bool TryScroll()
    {
        var center = new Point(Bounds.X + Bounds.Width / 2, Bounds.Y + Bounds.Height / 2);
        var window = WindowFromPoint(center);
        // Never scrolls ValteVik's own windows, such as this panel lying over the area.
        if (window == 0 || GetWindowThreadProcessId(window, out var process) == 0 || process == Environment.ProcessId) return false;
        // One wheel notch toward the user (delta −120 in the high word of wParam). lParam packs
        // the screen point with Y high and X low: (300, 200) gives 200 × 65536 + 300 = 13107500.
        // The mask keeps a negative X from spilling into Y. Posting the message leaves the pointer
        // where it is.
        return PostMessage(window, 0x020A, unchecked((nint)(-120 << 16)), (center.Y << 16) | (center.X & 0xFFFF));
    }

    [DllImport("user32.dll")] private static extern nint WindowFromPoint(Point point);
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(nint window, out int process);
    [DllImport("user32.dll")] private static extern bool PostMessage(nint window, uint message, nint wParam, nint lParam);
}

/// <summary>The scrolling-capture panel beside the chosen area: it samples the area a few times a
/// second, stitches new rows below the earlier ones, can scroll the page by itself, and returns
/// the stitched PNG on Done. Access is checked on every frame and before saving.</summary>
internal sealed class ScrollingScreenshotForm : Form
{
    private readonly ScrollingScreenshotViewport _viewport;
    private readonly ScrollingScreenshotLabels _labels;
    private readonly Func<bool> _hasAccess;
    private readonly CancellationTokenRegistration _cancellation;
    private readonly ScrollingScreenshotStitcher _stitcher = new();
    private readonly ScrollingScreenshotProgress _progress = new();
    /// <summary>
    /// 200 ms gives five frames a second.
    /// </summary>
    private readonly System.Windows.Forms.Timer _timer = new() { Interval = 200 };
    private readonly PictureBox _preview = new() { SizeMode = PictureBoxSizeMode.Zoom, Dock = DockStyle.Fill, BackColor = Color.White };
    private readonly Label _hint = new() { Dock = DockStyle.Top, AutoSize = false, Height = 48 };
    private readonly Button _auto = new() { AutoSize = true }, _done = new() { AutoSize = true }, _cancel = new() { AutoSize = true };
    /// <summary>
    /// Set when a scroll was posted after the last frame, so the next frame is judged as following
    /// that scroll.
    /// </summary>
    private bool _sentScroll;
    private ScreenshotSelection? _result;

    public ScrollingScreenshotForm(ScrollingScreenshotViewport viewport, ScrollingScreenshotLabels labels,
        Func<bool> hasAccess, CancellationToken token)
    {
        (_viewport, _labels, _hasAccess) = (viewport, labels, hasAccess);
        Text = labels.Title;
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        TopMost = true;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        // The height follows the area but stays between 360 and 720: an area 1000 tall gives 720,
        // and one 200 tall gives 360.
        Size = new Size(300, Math.Max(360, Math.Min(viewport.Bounds.Height, 720)));
        var screen = Screen.FromRectangle(viewport.Bounds).WorkingArea;
        // Goes 8 px to the right of the area when it fits in the working area, otherwise to the
        // left, clamped to the working area's left and top edges.
        Location = viewport.Bounds.Right + Width <= screen.Right
            ? new Point(viewport.Bounds.Right + 8, Math.Max(screen.Top, viewport.Bounds.Top))
            : new Point(Math.Max(screen.Left, viewport.Bounds.Left - Width - 8), Math.Max(screen.Top, viewport.Bounds.Top));
        _hint.Text = labels.Hint;
        _auto.Text = labels.Auto;
        _done.Text = labels.Done;
        _cancel.Text = labels.Cancel;
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
        buttons.Controls.AddRange([_done, _cancel, _auto]);
        // Docked controls added last take their edge first. The buttons take the bottom, the hint
        // and label stack at the top, and the preview, added first, fills what is left.
        Controls.Add(_preview);
        Controls.Add(new Label { Text = labels.Preview, Dock = DockStyle.Top, Height = 20 });
        Controls.Add(_hint);
        Controls.Add(buttons);
        AcceptButton = _done;
        CancelButton = _cancel;
        _auto.Click += (_, _) => ToggleAuto();
        _done.Click += (_, _) => Finish();
        _cancel.Click += (_, _) => Close();
        _timer.Tick += (_, _) => CaptureFrame();
        // The token may fire on another thread, so Close is marshalled to the UI thread and
        // skipped once the handle is gone.
        _cancellation = token.Register(() => BeginInvokeIfAlive(Close));
    }

    public ScreenshotSelection? Run()
    {
        ShowDialog();
        return _result;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Keep this panel out of its own frames where Windows allows it.
        SetWindowDisplayAffinity(Handle, 0x11);
        // Takes the first frame at once instead of after the first tick.
        CaptureFrame();
        _timer.Start();
    }

    private void CaptureFrame()
    {
        // Access is checked before each frame. Losing it closes the panel without a result.
        if (!_hasAccess())
        {
            Close();
            return;
        }
        SKBitmap frame;
        try
        {
            frame = _viewport.Capture();
        }
        catch (Exception error) when (error is ScrollingScreenshotViewportChangedException or System.ComponentModel.Win32Exception)
        {
            // A display change skips this frame but keeps the timer running, so capture resumes if
            // the area returns.
            _progress.Interrupt(ScrollingScreenshotInterruption.TargetLost);
            _hint.Text = _labels.DisplayUnavailable;
            return;
        }
        using (frame)
        {
            var update = _stitcher.Append(frame);
            // The flag passed here refers to the scroll sent after the previous frame. It is
            // cleared only after this frame is observed.
            _progress.Observe(update, _sentScroll);
        }
        _sentScroll = false;
        if (_progress.Auto == ScrollingScreenshotAutoState.Running)
        {
            _sentScroll = _viewport.TryScroll();
            // A refused scroll stops auto mode as target-unavailable rather than retrying
            // silently.
            if (!_sentScroll) _progress.TargetUnavailable();
        }
        ShowProgress();
    }

    private void ToggleAuto()
    {
        if (_progress.Auto == ScrollingScreenshotAutoState.Running) _progress.PauseAuto();
        else _progress.StartAuto(_viewport.IsOnDisplay);
        ShowProgress();
    }

    private void ShowProgress()
    {
        _auto.Text = _progress.Auto == ScrollingScreenshotAutoState.Running ? _labels.Pause : _labels.Auto;
        _auto.AccessibleDescription = _progress.Auto == ScrollingScreenshotAutoState.Running ? _labels.PauseAccessible : null;
        _auto.Enabled = _progress.CanStartAuto || _progress.Auto == ScrollingScreenshotAutoState.Running;
        _hint.Text = _progress.IsFull ? _labels.Full
            : _progress.Interruption != ScrollingScreenshotInterruption.None ? _labels.CaptureInterrupted
            : _progress.NeedsOverlap ? _labels.Overlap
            : _progress.Auto switch
            {
                ScrollingScreenshotAutoState.Running => _labels.AutoRunning,
                ScrollingScreenshotAutoState.Stopped => _labels.AutoStopped,
                ScrollingScreenshotAutoState.TargetUnavailable => _labels.AutoTargetUnavailable,
                _ => _labels.Height(_stitcher.Height)
            };
        _done.Enabled = _stitcher.Height > 0;
        using var preview = _stitcher.Preview();
        // The old image is disposed only after the new one is shown, so the picture box never
        // draws a disposed bitmap.
        var old = _preview.Image;
        _preview.Image = preview is null ? null : ToBitmap(preview);
        old?.Dispose();
    }

    private void Finish()
    {
        // Stopping first keeps a tick from appending rows while the result is encoded.
        _timer.Stop();
        if (!_hasAccess())
        {
            Close();
            return;
        }
        using var image = _stitcher.Result();
        // With nothing stitched, the panel stays open.
        if (image is null) return;
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        var bounds = _viewport.Bounds;
        // Position and width come from the area, height from the stitched image.
        _result = new ScreenshotSelection(new(bounds.X, bounds.Y, bounds.Width, image.Height), data.ToArray(), IsScrolling: true);
        DialogResult = DialogResult.OK;
        Close();
    }

    private static Bitmap ToBitmap(SKBitmap source)
    {
        using var data = source.Encode(SKEncodedImageFormat.Png, 100);
        using var stream = new MemoryStream(data.ToArray());
        // A GDI+ bitmap read from a stream needs that stream alive, so it is copied into a
        // standalone bitmap before the stream is disposed.
        using var decoded = new Bitmap(stream);
        return new Bitmap(decoded);
    }

    private void BeginInvokeIfAlive(Action action)
    {
        if (IsHandleCreated && !IsDisposed) BeginInvoke(action);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The cancellation registration is removed first, so a late cancellation cannot post
            // to a disposing form.
            _cancellation.Dispose();
            _timer.Dispose();
            _preview.Image?.Dispose();
            _stitcher.Dispose();
        }
        base.Dispose(disposing);
    }

    [DllImport("user32.dll")] private static extern bool SetWindowDisplayAffinity(nint window, uint affinity);
}
