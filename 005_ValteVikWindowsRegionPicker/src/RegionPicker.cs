/*
 * Freezes the whole virtual desktop into a bitmap, covers it with a borderless full-screen overlay
 * and lets the user drag a rectangle confined to a single display. The static RegionPicker methods
 * create a RegionPickerForm, show it modally, then read SelectedRegion and Scrolling. For a still
 * shot they encode the frozen pixels to PNG. For a scrolling shot they wrap the rectangle in a
 * viewport for ScrollingScreenshotForm. The form works in form-local pixels (global coordinates
 * minus the virtual-screen origin) and reports SelectedRegion in global coordinates.
 * EncodeSelectedScreenshot reads the frozen bitmap, so it must run after an OK result and before
 * the form is disposed.
 */
using SkiaSharp;

using System;
using System.Linq;
using System.Threading;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Versioning;
using System.Windows.Forms;
using ValteVik.Contracts;

namespace ValteVik.Windows.RegionPicker;

public static class RegionPicker
{
    /// <summary>
    /// Wraps a raw window handle so ShowDialog can parent the overlay to a window that WinForms
    /// does not own.
    /// </summary>
    private sealed class WindowOwner(nint handle) : System.Windows.Forms.IWin32Window
    {
        public nint Handle { get; } = handle;
    }

    /// <summary>
    /// Returns the chosen rectangle in virtual-screen coordinates, or null on cancel. An owner
    /// handle of 0 shows the dialog unowned. A hint draws the centred per-display label, and any
    /// non-null hint also enables the size label while selecting.
    /// </summary>
    public static LogicalRect? SelectDisplayRegion(
        nint ownerWindow,
        LogicalRect? initialRegion = default,
        string? hint = default
    )
    {
        using var dialog = new RegionPickerForm(
            initialRegion: initialRegion,
            hint: hint,
            minimumHeight: 16
        );
        return (
                ownerWindow == 0
                    ? dialog.ShowDialog()
                    : dialog.ShowDialog(new WindowOwner(ownerWindow))
            )
                == DialogResult.OK
            ? dialog.SelectedRegion
            : null;
    }

    public static ScreenshotRegionChoice? SelectScrollingScreenshotRegion()
    {
        // A minimum height of 32 matches the height ChooseRegion requires for scrolling, so every
        // accepted selection here can be scrolled.
        using var dialog = new RegionPickerForm(minimumHeight: 32);
        if (dialog.ShowDialog() != DialogResult.OK || dialog.SelectedRegion is not { } bounds)
        {
            return null;
        }

        return ScrollingSelection(bounds);
    }

    public static ScreenshotSelection? SelectScreenshot()
    {
        using var dialog = new RegionPickerForm();
        // The PNG is encoded inside the using scope because the frozen bitmap is disposed together
        // with the dialog.
        return dialog.ShowDialog() == DialogResult.OK && dialog.SelectedRegion is { } bounds
            ? new ScreenshotSelection(bounds, dialog.EncodeSelectedScreenshot())
            : null;
    }

    public static ScreenshotRegionChoice? SelectScreenshot(ScreenshotPickerOptions options)
    {
        // Passing options makes the form show an action bar, and the button clicked there decides
        // Scrolling.
        using var dialog = new RegionPickerForm(options);
        return dialog.ShowDialog() != DialogResult.OK || dialog.SelectedRegion is not { } bounds
            ? null
            : dialog.Scrolling
                ? ScrollingSelection(bounds)
                : new(bounds, false, dialog.EncodeSelectedScreenshot());
    }

    /// <summary>
    /// Scrolling choices carry no PNG; the viewport holds the same rectangle as an integer
    /// Rectangle for the capture form.
    /// </summary>
    private static ScreenshotRegionChoice ScrollingSelection(LogicalRect bounds) =>
        new(bounds, true, null)
        {
            Viewport = new(
                new Rectangle(
                    (int)bounds.X,
                    (int)bounds.Y,
                    (int)bounds.Width,
                    (int)bounds.Height
                )
            ),
        };

    public static ScreenshotSelection? CaptureScrollingScreenshot(
        ScreenshotRegionChoice choice,
        ScrollingScreenshotLabels labels,
        Func<bool> hasAccess,
        CancellationToken token = default
    )
    {
        // Only choices built by ScrollingSelection carry a Viewport, so passing a still choice
        // throws here before any capture starts.
        using var capture = new ScrollingScreenshotForm(
            choice.Viewport
                ?? throw new InvalidOperationException(
                    "The scrolling screenshot area was not confirmed."
                ),
            labels,
            hasAccess,
            token
        );
        return capture.Run();
    }
}

public sealed record ScreenshotSelection(
    LogicalRect Region,
    byte[] Png,
    bool IsScrolling = false
);

/// <summary>
/// Button captions for the still, scrolling and cancel actions in the picker's action bar.
/// </summary>
public sealed record ScreenshotPickerOptions(
    string Still,
    string Scrolling,
    string Cancel
);

/// <summary>
/// Png is null when Scrolling is true; in the code shown, Viewport is set only by
/// ScrollingSelection.
/// </summary>
public sealed record ScreenshotRegionChoice(
    LogicalRect Region,
    bool Scrolling,
    byte[]? Png
)
{
    internal ScrollingScreenshotViewport? Viewport { get; init; }
}

/// <summary>Freezes the virtual desktop and lets the user select a rectangle on one display.</summary>
internal sealed class RegionPickerForm : Form
{
    /// <summary>
    /// Minimum selection width in every mode, the default minimum height, and the vertical offset
    /// of the size label.
    /// </summary>
    private const int MinimumSelectionSize = 16;
    /// <summary>
    /// Captured once in the constructor; painting and encoding both read it, so later changes on
    /// screen never appear in the result.
    /// </summary>
    private readonly Bitmap _desktopImage;
    /// <summary>
    /// Its origin can be negative: with a monitor left of the primary at X -1920, global X -1920
    /// becomes local X 0.
    /// </summary>
    private readonly Rectangle _virtualBounds;
    /// <summary>
    /// Non-null only while a left-button drag is in progress.
    /// </summary>
    private System.Drawing.Point? _dragOrigin;
    /// <summary>
    /// The display under the last mouse press, in local coordinates; it confines the drag and
    /// places the labels and action bar.
    /// </summary>
    private Rectangle _activeDisplayBounds;
    /// <summary>
    /// Current selection in local coordinates; Rectangle.Empty means nothing is selected.
    /// </summary>
    private Rectangle _selection;
    private readonly string? _regionHint;
    private readonly FlowLayoutPanel? _actions;
    private readonly Button? _scroll;
    /// <summary>
    /// Height threshold for a still selection; scrolling always requires 32.
    /// </summary>
    private readonly int _minimumHeight;

    public RegionPickerForm(
        ScreenshotPickerOptions? options = null,
        LogicalRect? initialRegion = default,
        string? hint = default,
        int minimumHeight = MinimumSelectionSize
    )
    {
        _regionHint = hint;
        _minimumHeight = minimumHeight;
        _virtualBounds = SystemInformation.VirtualScreen;
        if (_virtualBounds.Width < 1 || _virtualBounds.Height < 1)
        {
            throw new InvalidOperationException("The virtual desktop is unavailable.");
        }

        _desktopImage = new Bitmap(
            _virtualBounds.Width,
            _virtualBounds.Height,
            PixelFormat.Format32bppPArgb
        );
        using (var graphics = Graphics.FromImage(_desktopImage))
        {
            try
            {
                graphics.CopyFromScreen(
                    _virtualBounds.Location,
                    System.Drawing.Point.Empty,
                    _virtualBounds.Size
                );
            }
            catch
            {
                // The constructor is failing, so Dispose will never run; release the large bitmap
                // here before rethrowing.
                _desktopImage.Dispose();
                throw;
            }
        }

        // Without scaling, form pixels map 1:1 onto the bitmap, so selection rectangles index
        // captured pixels directly.
        AutoScaleMode = AutoScaleMode.None;
        BackColor = Color.Black;
        Bounds = _virtualBounds;
        Cursor = Cursors.Cross;
        DoubleBuffered = true;
        FormBorderStyle = FormBorderStyle.None;
        // Lets Escape reach OnKeyDown even when a button in the action bar has focus.
        KeyPreview = true;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        TopMost = true;

        if (initialRegion is { } region)
        {
            ShowInitialRegion(region);
        }

        // Without options there is no action bar, and a valid drag completes the dialog on mouse
        // up.
        if (options is not null)
        {
            _actions = new FlowLayoutPanel
            {
                AutoSize = true,
                WrapContents = false,
                Visible = false,
                BackColor = Color.FromArgb(248, 246, 243),
                Padding = new Padding(4),
                Cursor = Cursors.Default,
            };
            var still = new Button { Text = options.Still, AutoSize = true };
            _scroll = new Button { Text = options.Scrolling, AutoSize = true };
            // Setting DialogResult on the button closes the form with Cancel without any click
            // handler.
            var cancel = new Button
            {
                Text = options.Cancel,
                AutoSize = true,
                DialogResult = DialogResult.Cancel,
            };
            still.Click += (_, _) => ChooseRegion(false);
            _scroll.Click += (_, _) => ChooseRegion(true);
            _actions.Controls.Add(still);
            _actions.Controls.Add(_scroll);
            _actions.Controls.Add(cancel);
            Controls.Add(_actions);
            // Enter picks a still shot.
            AcceptButton = still;
            CancelButton = cancel;
        }
    }

    public LogicalRect? SelectedRegion { get; private set; }

    public bool Scrolling { get; private set; }

    /// <summary>
    /// Throws if no region was chosen or the area is above the fixed pixel cap. The clone converts
    /// to 24 bits per pixel, dropping alpha, before PNG encoding.
    /// </summary>
    public byte[] EncodeSelectedScreenshot()
    {
        if (
            SelectedRegion is null
            || (long)_selection.Width * _selection.Height > 33554432
        )
        {
            throw new InvalidOperationException(
                "The selected screenshot region is unavailable or too large."
            );
        }

        using var protectedImage = _desktopImage.Clone(
            _selection,
            PixelFormat.Format24bppRgb
        );
        using var stream = new MemoryStream();
        protectedImage.Save(stream, ImageFormat.Png);
        return stream.ToArray();
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Pulls keyboard focus to the overlay so Escape works at once.
        Activate();
        Focus();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            DialogResult = DialogResult.Cancel;
            Close();
            return;
        }
        base.OnKeyDown(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        // Each left press starts over: it hides the action bar and clears any earlier choice.
        if (e.Button != MouseButtons.Left)
        {
            return;
        }
        if (_actions is not null)
        {
            _actions.Visible = false;
        }
        SelectedRegion = null;
        // Screen.FromPoint expects global coordinates, so the virtual origin is added, and the
        // display bounds are then converted back to local coordinates.
        var screen = Screen.FromPoint(
            new System.Drawing.Point(e.X + _virtualBounds.X, e.Y + _virtualBounds.Y)
        );
        _activeDisplayBounds = new Rectangle(
            screen.Bounds.X - _virtualBounds.X,
            screen.Bounds.Y - _virtualBounds.Y,
            screen.Bounds.Width,
            screen.Bounds.Height
        );
        _dragOrigin = ClampToDisplay(e.Location);
        _selection = Rectangle.Empty;
        // Capturing the mouse keeps move and up events arriving while the drag continues.
        Capture = true;
        Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_dragOrigin is null || !Capture)
        {
            return;
        }
        _selection = Normalize(_dragOrigin.Value, ClampToDisplay(e.Location));
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left || _dragOrigin is null)
        {
            return;
        }
        Capture = false;
        _selection = Normalize(_dragOrigin.Value, ClampToDisplay(e.Location));
        _dragOrigin = null;
        // A selection below the minimum size is dropped, and the user has to drag again.
        if (_selection.Width < MinimumSelectionSize || _selection.Height < _minimumHeight)
        {
            _selection = Rectangle.Empty;
            Invalidate();
            return;
        }
        if (_actions is not null)
        {
            // Matches the 32-pixel height that ChooseRegion demands for scrolling.
            _scroll!.Enabled = _selection.Height >= 32;
            var size = _actions.GetPreferredSize(Size.Empty);
            // Right-aligns the bar with the selection, kept inside the display. Math.Max stops the
            // clamp range from inverting when the bar is wider than the display. Example: display
            // 0–1920, bar width 300, selection right edge 100 gives clamp(-200, 0, 1620) = 0.
            int left = Math.Clamp(
                _selection.Right - size.Width,
                _activeDisplayBounds.Left,
                Math.Max(_activeDisplayBounds.Left, _activeDisplayBounds.Right - size.Width)
            );
            // Places the bar 8 pixels below the selection if it fits there, otherwise 8 pixels
            // above it, but never above the display top.
            int top =
                _selection.Bottom + size.Height + 8 <= _activeDisplayBounds.Bottom
                    ? _selection.Bottom + 8
                    : Math.Max(
                        _activeDisplayBounds.Top,
                        _selection.Top - size.Height - 8
                    );
            _actions.Location = new System.Drawing.Point(left, top);
            _actions.Visible = true;
            _actions.BringToFront();
            Invalidate();
            return;
        }
        ChooseRegion(false);
    }

    private void ChooseRegion(bool scrolling)
    {
        // Checks the size again because the buttons call this too, and a scrolling choice needs at
        // least 32 pixels of height.
        int minimumHeight = scrolling ? 32 : _minimumHeight;
        if (
            _selection.Width < MinimumSelectionSize
            || _selection.Height < minimumHeight
        )
        {
            return;
        }
        Scrolling = scrolling;
        // Converts the local selection back to global virtual-screen coordinates.
        SelectedRegion = new LogicalRect(
            _selection.X + _virtualBounds.X,
            _selection.Y + _virtualBounds.Y,
            _selection.Width,
            _selection.Height
        );
        DialogResult = DialogResult.OK;
        Close();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Draws the whole frozen desktop and dims it, then redraws the selection undimmed from the
        // same bitmap.
        e.Graphics.DrawImageUnscaled(_desktopImage, System.Drawing.Point.Empty);
        using var shade = new SolidBrush(Color.FromArgb(150, 0, 0, 0));
        e.Graphics.FillRectangle(shade, ClientRectangle);
        if (_selection.IsEmpty)
        {
            // An empty hint string shows no centred label, although the size label below still
            // appears.
            if (_regionHint is { Length: > 0 })
            {
                foreach (var display in Screen.AllScreens)
                {
                    var displayBounds = LocalBounds(display.Bounds);
                    DrawRegionLabel(
                        e.Graphics,
                        _regionHint,
                        displayBounds,
                        displayBounds.Left + displayBounds.Width / 2,
                        displayBounds.Top + displayBounds.Height / 2
                    );
                }
            }
            return;
        }
        e.Graphics.DrawImage(_desktopImage, _selection, _selection, GraphicsUnit.Pixel);
        e.Graphics.SmoothingMode = SmoothingMode.None;
        using var outline = new Pen(Color.White, 3);
        using var accent = new Pen(Color.FromArgb(236, 48, 19), 1);
        e.Graphics.DrawRectangle(outline, _selection);
        e.Graphics.DrawRectangle(accent, _selection);
        if (_regionHint is not null)
        {
            // Puts the size label above the selection when there are at least 32 pixels of room,
            // otherwise just inside its top edge.
            int y =
                _selection.Top >= _activeDisplayBounds.Top + 32
                    ? _selection.Top - MinimumSelectionSize
                    : _selection.Top + MinimumSelectionSize;
            DrawRegionLabel(
                e.Graphics,
                $"{_selection.Width} × {_selection.Height}",
                _activeDisplayBounds,
                _selection.Left + _selection.Width / 2,
                y
            );
        }
    }

    private Rectangle LocalBounds(Rectangle global) =>
        new(
            global.X - _virtualBounds.X,
            global.Y - _virtualBounds.Y,
            global.Width,
            global.Height
        );

    private void ShowInitialRegion(LogicalRect region)
    {
        // Ignores the region unless it is integral, within int range, at least 16 pixels on each
        // side, and entirely on one display.
        if (
            region.X is < int.MinValue or > int.MaxValue
            || region.Y is < int.MinValue or > int.MaxValue
            || region.X != Math.Truncate(region.X)
            || region.Y != Math.Truncate(region.Y)
            || region.Width is < MinimumSelectionSize or > int.MaxValue
            || region.Height is < MinimumSelectionSize or > int.MaxValue
            || region.X + region.Width > int.MaxValue
            || region.Y + region.Height > int.MaxValue
        )
        {
            return;
        }
        var candidate = new Rectangle(
            (int)region.X,
            (int)region.Y,
            (int)region.Width,
            (int)region.Height
        );
        // Candidate is still global; only a display containing the whole rectangle is accepted,
        // and both are converted to local coordinates.
        var display = Screen.AllScreens.FirstOrDefault(display =>
            display.Bounds.Contains(candidate)
        );
        if (display is not null)
        {
            _activeDisplayBounds = LocalBounds(display.Bounds);
            _selection = LocalBounds(candidate);
        }
    }

    private static void DrawRegionLabel(
        Graphics graphics,
        string text,
        Rectangle display,
        int centerX,
        int centerY
    )
    {
        var font = SystemFonts.MessageBoxFont;
        var measured = TextRenderer.MeasureText(
            graphics,
            text,
            font,
            Size.Empty,
            TextFormatFlags.NoPadding | TextFormatFlags.SingleLine
        );
        // Capping the size to the display keeps the clamp ranges below valid.
        int width = Math.Min(measured.Width + 20, display.Width);
        int height = Math.Min(measured.Height + 10, display.Height);
        var label = new Rectangle(
            Math.Clamp(
                centerX - width / 2,
                display.Left,
                display.Right - width
            ),
            Math.Clamp(
                centerY - height / 2,
                display.Top,
                display.Bottom - height
            ),
            width,
            height
        );
        using var fill = new SolidBrush(Color.FromArgb(190, 0, 0, 0));
        graphics.FillRectangle(fill, label);
        TextRenderer.DrawText(
            graphics,
            text,
            font,
            label,
            Color.White,
            TextFormatFlags.NoPadding
                | TextFormatFlags.SingleLine
                | TextFormatFlags.HorizontalCenter
                | TextFormatFlags.VerticalCenter
        );
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Frees the frozen desktop bitmap together with the form.
            _desktopImage.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Right and Bottom are exclusive, so the -1 keeps the point on the display's last pixel row or
    /// column.
    /// </summary>
    private System.Drawing.Point ClampToDisplay(System.Drawing.Point point) =>
        new(
            Math.Clamp(point.X, _activeDisplayBounds.Left, _activeDisplayBounds.Right - 1),
            Math.Clamp(
                point.Y,
                _activeDisplayBounds.Top,
                _activeDisplayBounds.Bottom - 1
            )
        );

    /// <summary>
    /// Builds a rectangle from any two corners: (50,80) and (20,30) give X 20, Y 30, width 30,
    /// height 50.
    /// </summary>
    private static Rectangle Normalize(System.Drawing.Point first, System.Drawing.Point second)
    {
        int x = Math.Min(first.X, second.X);
        int y = Math.Min(first.Y, second.Y);
        return new Rectangle(
            x,
            y,
            Math.Abs(second.X - first.X),
            Math.Abs(second.Y - first.Y)
        );
    }
}
