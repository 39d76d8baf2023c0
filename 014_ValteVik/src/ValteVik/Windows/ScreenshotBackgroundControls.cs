/*
 * Builds the screenshot background settings panel and routes every choice back to the caller as a
 * new ScreenshotReplyStyle passed to the apply delegate. Populate clears and refills the panel on
 * each call: reset and none buttons, gradient tiles from Gradients, a wallpaper import button,
 * swatches from ColorSwatches, a custom color flyout, and padding, corner and shadow sliders. When
 * a preview callback is given, TrackSlider turns slider moves into live previews and defers commit
 * or cancel to a low-priority dispatcher callback that runs after the pointer interaction ends.
 * PickBackgroundAsync lets the user pick an image file, which it reads and re-encodes as PNG
 * bytes.
 */
namespace ValteVik.Windows;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using global::Windows.Foundation;
using global::Windows.Storage;
using global::Windows.System;
using Project;

static class ScreenshotBackgroundControls
{
    internal static void Populate(
        StackPanel panel,
        ScreenshotReplyStyle style,
        Func<string, string> text,
        Func<ScreenshotReplyStyle, Task> apply,
        Func<Task> import,
        Action<ScreenshotReplyStyle>? preview = null,
        Action? cancelPreview = null) {
        // Remember the keyboard-focused slider so it can be focused again after rebuilding.
        var xamlRoot = panel.XamlRoot;
        // The slider's accessible name is stored instead of the control, because the clear below
        // discards it and the rebuilt slider with the same title text is a new object.
        var focusedSlider = xamlRoot is not null &&
            FocusManager.GetFocusedElement(xamlRoot) is Slider { FocusState: FocusState.Keyboard } focused &&
            panel.Children.Contains(focused)
                ? AutomationProperties.GetName(focused)
                : null;
        panel.Children.Clear();
        var backgroundActions = new StackPanel {
            Orientation = Orientation.Horizontal,
            Spacing = 10
        };
        backgroundActions.Children.Add(ActionLabel("ScreenshotBackground"));
        var reset = ActionButton("ScreenshotBackgroundReset", () => apply(ScreenshotReplyStyle.Default));
        // Reset is disabled when the style already equals Default, since applying it would change
        // nothing.
        reset.IsEnabled = style != ScreenshotReplyStyle.Default;
        backgroundActions.Children.Add(reset);
        panel.Children.Add(backgroundActions);
        panel.Children.Add(ActionButton("ScreenshotBackgroundNone", () => apply(style.WithBackground(null))));
        panel.Children.Add(ActionLabel("ScreenshotBackgroundGradients"));
        panel.Children.Add(Gradients(style, text, apply));
        panel.Children.Add(ActionLabel("ScreenshotBackgroundWallpaper"));
        panel.Children.Add(ActionButton("ScreenshotBackgroundChooseImage", import));
        panel.Children.Add(ActionLabel("ScreenshotBackgroundPlainColor"));
        // When no color is set, uint.MaxValue (0xFFFFFFFF) matches none of the 24-bit swatch
        // values, so no swatch starts checked.
        panel.Children.Add(ColorSwatches(style.Color ?? uint.MaxValue, async color => await apply(style.WithBackground(null, color))));

        var custom = new ColorPicker {
            Color = Color(style.Color ?? 0xFFFFFF),
            IsAlphaEnabled = false,
            IsHexInputVisible = true
        };
        var picker = new Button { Content = text("ScreenshotBackgroundCustomColor") };
        var customColor = new StackPanel { Spacing = 8 };
        var flyout = new Flyout { Content = customColor };
        customColor.Children.Add(custom);
        customColor.Children.Add(ActionButton("ScreenshotSaveCaption", () => {
            flyout.Hide();
            var color = custom.Color;
            // Packs the picked color into 24-bit RGB with alpha dropped, for example R 0x12, G
            // 0x34, B 0x56 gives 0x123456; shifts bind tighter than the ors.
            return apply(style.WithBackground(null, (uint)color.R << 16 | (uint)color.G << 8 | color.B));
        }));
        picker.Flyout = flyout;
        panel.Children.Add(picker);
        // Padding and corners range from 0 to 25 and shadow from 0 to 100, shown on the labels as
        // 0–25% and 0–100%.
        var padding = CaptionSlider("ScreenshotBackgroundPadding", style.Padding, 25);
        var corners = CaptionSlider("ScreenshotBackgroundCorners", style.Corners, 25);
        var shadow = CaptionSlider("ScreenshotBackgroundShadow", style.Shadow, 100);
        // Without a preview callback the sliders are not tracked, and one save button applies all
        // three slider values at once.
        if (preview is null) {
            panel.Children.Add(ActionButton("ScreenshotSaveCaption", () => apply(Current())));
            return;
        }

        Slider[] sliders = [padding, corners, shadow];
        // Preview and Commit call Current each time, so each one sees the present values of all
        // three sliders, not only the one that moved.
        void Preview() => preview(Current());
        Task Commit() => apply(Current());
        foreach (var slider in sliders) {
            // No acceptsValue or committedValue is passed, so every change is accepted and Escape
            // or cancellation restores the value the slider had when it was built.
            TrackSlider(panel, slider, Preview, Commit, cancelPreview, null, null, true);
        }

        // Only the three slider values are replaced, truncated to int; all other fields keep the
        // values from the style Populate was given.
        ScreenshotReplyStyle Current() => style with {
            Padding = (int)padding.Value,
            Corners = (int)corners.Value,
            Shadow = (int)shadow.Value
        };

        TextBlock ActionLabel(string key) => new() {
            Text = text(key),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        };
        Button ActionButton(string key, Func<Task> action) {
            var button = new Button { Content = text(key) };
            button.Click += async (_, _) => await action();
            return button;
        }
        Slider CaptionSlider(string key, int value, int maximum) {
            var title = text(key);
            var field = new Slider {
                Minimum = 0, Maximum = maximum, Value = value, SmallChange = 1, StepFrequency = 1
            };
            AutomationProperties.SetName(field, title);
            var label = ActionLabel(key);
            // The value is divided by 100 and formatted with P0, so a value of 12 reads as 12
            // percent, in the current culture's percent format.
            field.ValueChanged += (_, args) => label.Text = $"{title}  {args.NewValue / 100d:P0}";
            label.Text = $"{title}  {value / 100d:P0}";
            panel.Children.Add(label);
            panel.Children.Add(field);
            // Restore keyboard focus once the rebuilt slider is still part of the panel.
            if (title == focusedSlider) {
                field.DispatcherQueue.TryEnqueue(() => {
                    if (panel.Children.Contains(field)) {
                        field.Focus(FocusState.Keyboard);
                    }
                });
            }
            return field;
        }
    }

    /// <summary>
    /// Previews slider changes and commits or cancels them once the pointer interaction
    /// has ended. Pointer cancellation can arrive on either side of lost capture.
    /// </summary>
    internal static void TrackSlider(
        StackPanel panel,
        Slider slider,
        Action preview,
        Func<Task> commit,
        Action? cancelPreview,
        Func<bool>? acceptsValue = null,
        Func<double>? committedValue = null,
        bool cancelOnEscape = false) {
        // changed marks an unsaved value change, queued a pending dispatcher callback,
        // startingValue the value a cancel restores, and resetting suppresses ValueChanged while
        // Cancel writes. cancelled is null while the interaction is undecided, true for cancelled
        // and false for completed.
        bool changed = false, queued = false;
        var startingValue = slider.Value;
        bool resetting = false;
        uint? pointer = null;
        bool pointerCancelled = false;
        bool? cancelled = null;
        // Handlers are added with handledEventsToo set, because the Slider handles pointer input
        // itself; only a primary left-button press starts tracking, and only if no pointer is
        // tracked yet.
        slider.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler((_, args) => {
            var point = args.GetCurrentPoint(slider);
            if (point.Properties.IsPrimary && point.Properties.IsLeftButtonPressed && !pointer.HasValue) {
                pointer = args.Pointer.PointerId;
                pointerCancelled = false;
                cancelled = null;
            }
        }), true);
        slider.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler((_, args) => {
            if (pointer == args.Pointer.PointerId) {
                // A release completes the interaction as cancelled only if a cancellation was
                // already seen for this pointer.
                cancelled = pointerCancelled;
                Queue();
            }
        }), true);
        slider.AddHandler(UIElement.PointerCanceledEvent, new PointerEventHandler((_, args) => {
            if (pointer == args.Pointer.PointerId) {
                pointerCancelled = true;
                cancelled = true;
                Queue();
            }
        }), true);
        slider.AddHandler(UIElement.PointerCaptureLostEvent, new PointerEventHandler((_, args) => {
            if (pointer == args.Pointer.PointerId) {
                var point = args.GetCurrentPoint(slider);
                // If a release has already set cancelled to false, that outcome is kept; capture
                // lost first while the pointer is still in contact counts as a cancel.
                pointerCancelled |= point.Properties.IsCanceled;
                if (pointerCancelled) cancelled = true;
                else cancelled ??= point.IsInContact;
                Queue();
            }
        }), true);
        if (cancelOnEscape) {
            slider.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler((_, args) => {
                if (args.Key != VirtualKey.Escape || !changed) {
                    return;
                }
                args.Handled = true;
                // During a drag, pointerCancelled makes further moves of the same press snap back
                // through the ValueChanged handler.
                pointerCancelled = pointer.HasValue;
                changed = false;
                cancelled = null;
                Cancel();
                cancelPreview?.Invoke();
            }), true);
        }
        slider.ValueChanged += (_, _) => {
            // A null acceptsValue gives null, which is not false, so the change is accepted.
            if (!resetting && acceptsValue?.Invoke() != false) {
                if (cancelOnEscape && pointerCancelled && pointer.HasValue) {
                    Cancel();
                    return;
                }
                // committedValue lets the caller supply the baseline at the first change of each
                // round instead of the value seen when tracking began.
                if (!changed && committedValue is not null) {
                    startingValue = committedValue();
                }
                changed = true;
                preview();
                Queue();
            }
        };
        // Calls are coalesced into one pending callback; if TryEnqueue fails, queued stays false
        // so the next change tries again.
        void Queue() {
            if (queued) {
                return;
            }
            queued = slider.DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, async () => {
                queued = false;
                // Changes during a drag wait until the pointer is released, cancelled or loses capture.
                if (!panel.Children.Contains(slider) || pointer.HasValue && !cancelled.HasValue) {
                    return;
                }
                // From here the interaction is over, so pointer tracking is reset. Keyboard
                // changes have no pointer and reach this point at once, so they commit on the next
                // low-priority pass.
                pointer = null;
                var wasCancelled = cancelled ?? false;
                cancelled = null;
                if (!changed) {
                    return;
                }
                changed = false;
                // A cancelled interaction restores startingValue and notifies cancelPreview
                // instead of committing.
                if (wasCancelled) {
                    Cancel();
                    cancelPreview?.Invoke();
                    return;
                }
                await commit();
            });
        }
        void Cancel() {
            // resetting stops the write below from counting as a new user change and queueing
            // another preview.
            resetting = true;
            slider.Value = startingValue;
            resetting = false;
        }
    }

    /// <summary>
    /// Returns null when the picker is dismissed; the picker is bound to the owner's window handle,
    /// which desktop WinUI needs to show it.
    /// </summary>
    internal static async Task<byte[]?> PickBackgroundAsync(Window owner, CancellationToken token) {
        var picker = new global::Windows.Storage.Pickers.FileOpenPicker {
            SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.PicturesLibrary
        };
        foreach (var extension in LocalImageFile.FileExtensions()) {
            picker.FileTypeFilter.Add(extension);
        }
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(owner));
        if (await picker.PickSingleFileAsync() is not { } file) {
            return null;
        }
        // The bitmap read with a 1920 argument is disposed once it has been encoded to PNG with a
        // 16 * 1024 * 1024 argument.
        using var bitmap = await LocalImageFile.ReadBitmapAsync(
            file,
            1920,
            global::Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,
            token);
        return await LocalImageFile.EncodeAsync(bitmap, global::Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId, 16 * 1024 * 1024, token);
    }

    /// <summary>
    /// Builds one toggle per fixed palette color and checks the one equal to selected.
    /// </summary>
    internal static StackPanel ColorSwatches(uint selected, Action<uint> choose) {
        // Warm toward cool, then near-black and white.
        uint[] colors = [0xEC3013, 0xF5A524, 0x17A34A, 0x2563EB, 0x7C3AED, 0x201E1D, 0xFFFFFF];
        var swatches = new StackPanel {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        foreach (var hex in colors) {
            // ToggleButton keeps keyboard and screen-reader behavior available.
            var spot = new ToggleButton {
                IsChecked = hex == selected,
                Width = 23,
                Height = 24,
                MinWidth = 0,
                Padding = new Thickness(2),
                // Rounded color chips.
                Content = new Border {
                    Width = 18,
                    Height = 18,
                    CornerRadius = new CornerRadius(9),
                    Background = new SolidColorBrush(Color(hex)),
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Microsoft.UI.Colors.Gray)
                }
            };
            // The label is the six-digit hex code, for example 0x2563EB gives "#2563EB", used for
            // both screen readers and the tooltip.
            var label = "#" + hex.ToString("X6", System.Globalization.CultureInfo.InvariantCulture);
            AutomationProperties.SetName(spot, label);
            ToolTipService.SetToolTip(spot, label);
            spot.Click += (_, _) => {
                choose(hex);
                // After reporting the color, only the clicked swatch stays checked, so the toggles
                // act as a single choice.
                foreach (ToggleButton child in swatches.Children.OfType<ToggleButton>()) {
                    child.IsChecked = child == spot;
                }
            };
            swatches.Children.Add(spot);
        }
        return swatches;
    }

    /// <summary>
    /// Only the low 24 bits are used and alpha is always 255; 0x123456 becomes R 0x12, G 0x34, B
    /// 0x56.
    /// </summary>
    internal static global::Windows.UI.Color Color(uint hex) => global::Windows.UI.Color.FromArgb(
        255, (byte)(hex >> 16), (byte)(hex >> 8), (byte)hex);
    /// <summary>
    /// Lays the gradient presets out in a grid of five equal columns and two auto-height rows, one
    /// toggle tile per enum value in declaration order.
    /// </summary>
    static Grid Gradients(ScreenshotReplyStyle style, Func<string, string> text, Func<ScreenshotReplyStyle, Task> apply) {
        var grid = new Grid { ColumnSpacing = 5, RowSpacing = 5 };
        for (var index = 0; index < 5; index++) {
            grid.ColumnDefinitions.Add(new ColumnDefinition());
        }
        for (var index = 0; index < 2; index++) {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        foreach (var (gradient, index) in Enum.GetValues<ScreenshotReplyGradient>().Select((preset, index) => (preset, index))) {
            var brush = new LinearGradientBrush {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1)
            };
            foreach (var (hex, stop) in ScreenshotReplyStyle.GradientColors(gradient).Select((hex, stop) => (hex, stop))) {
                // Stops are spaced at stop / 2.0, so three colors sit at offsets 0, 0.5 and 1
                // along the diagonal.
                brush.GradientStops.Add(new GradientStop {
                    Color = Color(hex),
                    Offset = stop / 2.0
                });
            }
            var tile = new ToggleButton {
                Padding = new Thickness(2),
                Height = 35,
                MinWidth = 0,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                IsChecked = style.Gradient == gradient,
                Content = new Border {
                    Background = brush,
                    CornerRadius = new CornerRadius(4),
                    Height = 25
                }
            };
            var label = text($"ScreenshotBackgroundGradient{gradient}");
            AutomationProperties.SetName(tile, label);
            ToolTipService.SetToolTip(tile, label);
            tile.Click += async (_, _) => {
                // Clicking toggles the button; keep its checked state tied to the applied style.
                tile.IsChecked = style.Gradient == gradient;
                await apply(style.WithBackground(gradient, null));
            };
            // The tile position follows from the index, for example index 7 goes to column 2 of
            // row 1.
            Grid.SetColumn(tile, index % 5);
            Grid.SetRow(tile, index / 5);
            grid.Children.Add(tile);
        }
        return grid;
    }
}
