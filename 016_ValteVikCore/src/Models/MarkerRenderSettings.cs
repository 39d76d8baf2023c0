namespace ValteVik.Core.Models;

/// <summary>
/// User-selectable arrow size. Scales the rendered overlay; the raw screenshot
/// is never modified — the arrow + crop still produce a NEW rendered image.
/// </summary>
public enum MarkerSizePreset
{
    Small,
    Medium,
    Large,
}

/// <summary>
/// Arrow style settings. Medium scale (1.0) matches the original fixed
/// rendering (radius 12, stroke 2.2, dot 3.5) exactly; Small and Large
/// scale every size aspect proportionally.
/// </summary>
public sealed class MarkerRenderSettings : System.ComponentModel.INotifyPropertyChanged
{
    public const double BaseRadius = 12.0;
    public const double BaseStrokeThickness = 2.2;
    public const double BaseDotRadius = 3.5;
    private MarkerSizePreset _sizePreset = MarkerSizePreset.Medium;

    public MarkerSizePreset SizePreset
    {
        get => _sizePreset;
        set
        {
            // Undefined values, such as casts from out-of-range ints, fall back to Medium, so the
            // stored preset is always one of the three.
            var normalized = Enum.IsDefined(value) ? value : MarkerSizePreset.Medium;
            if (_sizePreset == normalized)
            {
                return;
            }

            _sizePreset = normalized;
            // Every derived size reads the preset, so each is raised here; bindings to them would
            // otherwise keep stale values.
            OnPropertyChanged(nameof(SizePreset));
            OnPropertyChanged(nameof(Scale));
            OnPropertyChanged(nameof(Radius));
            OnPropertyChanged(nameof(Diameter));
            OnPropertyChanged(nameof(StrokeThickness));
            OnPropertyChanged(nameof(DotRadius));
        }
    }

    public double Scale => ScaleFor(SizePreset);

    public double Radius => BaseRadius * Scale;

    /// <summary>
    /// Medium gives 24, Small 20.4, Large 28.8.
    /// </summary>
    public double Diameter => BaseRadius * 2.0 * Scale;

    public double StrokeThickness => BaseStrokeThickness * Scale;

    public double DotRadius => BaseDotRadius * Scale;

    public static double ScaleFor(MarkerSizePreset preset) => preset switch
    {
        MarkerSizePreset.Small => 0.85,
        MarkerSizePreset.Large => 1.20,
        _ => 1.0,
    };

    /// <summary>
    /// Maps an image-pixel click to the placement it occupies in a Stretch=Uniform
    /// preview, so the live preview matches the rendered (RenderTargetBitmap) size
    /// adjacent to the click. Null when the context is degenerate or out of bounds.
    /// </summary>
    public static MarkerPreviewPlacement? MapClickToPreview(
        int imagePixelWidth,
        int imagePixelHeight,
        int clickX,
        int clickY,
        double previewWidth,
        double previewHeight)
    {
        var normalized = NormalizeClickCoordinates(
            imagePixelWidth,
            imagePixelHeight,
            clickX,
            clickY);
        // A zero or negative preview size would give a zero or negative scale.
        if (normalized is null || previewWidth <= 0 || previewHeight <= 0)
        {
            return null;
        }

        // The smaller ratio fits the whole image and centers it on the other axis. Example:
        // 1000x500 in 400x400 gives scale 0.4, 400x200 rendered, offsetY 100; click (500,250) maps
        // to (200,200).
        var imageScale = Math.Min(previewWidth / imagePixelWidth, previewHeight / imagePixelHeight);
        var renderedWidth = imagePixelWidth * imageScale;
        var renderedHeight = imagePixelHeight * imageScale;
        var offsetX = (previewWidth - renderedWidth) / 2.0;
        var offsetY = (previewHeight - renderedHeight) / 2.0;
        return new MarkerPreviewPlacement(
            offsetX + (normalized.Value.X * renderedWidth),
            offsetY + (normalized.Value.Y * renderedHeight),
            imageScale);
    }

    public static NormalizedMarkerPosition? NormalizeClickCoordinates(
        int imagePixelWidth,
        int imagePixelHeight,
        int clickX,
        int clickY)
    {
        if (imagePixelWidth <= 0 || imagePixelHeight <= 0)
        {
            return null;
        }

        // A coordinate equal to the size is outside, so normalized values stay in [0,1).
        if (clickX < 0 || clickY < 0 || clickX >= imagePixelWidth || clickY >= imagePixelHeight)
        {
            return null;
        }

        return new NormalizedMarkerPosition(
            clickX / (double)imagePixelWidth,
            clickY / (double)imagePixelHeight);
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}
