using CommunityToolkit.Mvvm.ComponentModel;
using ValteVik.Core.Models;
using System.Globalization;

namespace ValteVik.App.ViewModels;

public sealed partial class GuideStepEditorViewModel : ObservableObject
{
    private readonly GuideStepDocument _source;
    /// <summary>
    /// While true, RaiseChanged skips Changed. PropertyChanged still fires, so bound views keep
    /// updating during programmatic sets.
    /// </summary>
    private bool _suppressChange;

    [ObservableProperty] private int position;
    [ObservableProperty] private string title;
    [ObservableProperty] private string description;
    [ObservableProperty] private double markerX;
    [ObservableProperty] private double markerY;
    [ObservableProperty] private bool markerVisible;
    [ObservableProperty] private string replacementScreenshotPath;
    [ObservableProperty] private CropRegion crop;

    public GuideStepEditorViewModel(GuideStepDocument step)
    {
        // Changed cannot have subscribers until the constructor returns, so the property
        // assignments below raise nothing that anyone observes.
        _source = step;
        Position = step.Position; Title = step.Title; Description = step.Description;
        MarkerX = step.MarkerX; MarkerY = step.MarkerY; MarkerVisible = step.MarkerVisible;
        ReplacementScreenshotPath = step.ReplacementScreenshotPath; Crop = step.EffectiveCrop;
    }

    public event EventHandler? Changed;
    public Guid Id => _source.Id;
    public string AutomationName => string.Create(CultureInfo.InvariantCulture, $"Guide step {_source.Id:D}");
    public string? ScreenshotPath => ReplacementScreenshotPath ?? _source.ScreenshotPath;
    public int PixelWidth => _source.PixelWidth;
    public int PixelHeight => _source.PixelHeight;
    /// <summary>
    /// The replacement path wins over the original. A null or empty path counts as unavailable. The
    /// file system is checked on every read.
    /// </summary>
    public bool IsScreenshotAvailable => ScreenshotPath is { Length: > 0 } path && File.Exists(path);
    public string ScreenshotStatus => IsScreenshotAvailable ? string.Empty : "Screenshot unavailable";

    public void SetPosition(int value) => SetWithoutNotification(() => Position = value);
    public void SetMarker(double x, double y, bool notify)
    {
        // Coordinates are fractions of the image and are clamped, so x = 1.4 is stored as 1 and y
        // = -0.2 as 0.
        SetWithoutNotification(() => { MarkerX = Math.Clamp(x, 0d, 1d); MarkerY = Math.Clamp(y, 0d, 1d); });
        // Raising at most one Changed here, after both axes are set, avoids the two events that
        // separate setter calls would produce.
        if (notify) Changed?.Invoke(this, EventArgs.Empty);
    }
    public void SetCrop(CropRegion value) => SetWithoutNotification(() => Crop = value.Normalize());
    public void SetReplacement(string path) => SetWithoutNotification(() =>
    {
        ReplacementScreenshotPath = path;
        // A crop chosen for the old image may not fit the new one, so the crop is reset to the
        // full frame.
        Crop = CropRegion.Full;
    });

    public GuideStepEditorViewModel Duplicate(Guid guideId, int newPosition)
    {
        var now = DateTimeOffset.UtcNow;
        return new GuideStepEditorViewModel(ToDocument() with
        {
            Id = Guid.NewGuid(), GuideId = guideId, Position = newPosition, Title = $"{Title} — Copy",
            CreatedAtUtc = now, UpdatedAtUtc = now
        });
    }

    /// <summary>
    /// A blank title is saved as "Untitled step", and screenshot availability is re-evaluated at
    /// the moment of the call.
    /// </summary>
    public GuideStepDocument ToDocument() => _source with
    {
        Position = Position,
        Title = string.IsNullOrWhiteSpace(Title) ? "Untitled step" : Title,
        Description = Description, MarkerX = MarkerX, MarkerY = MarkerY, MarkerVisible = MarkerVisible,
        ReplacementScreenshotPath = ReplacementScreenshotPath, Crop = Crop.Normalize(),
        IsScreenshotAvailable = IsScreenshotAvailable, UpdatedAtUtc = DateTimeOffset.UtcNow
    };

    /// <summary>
    /// The finally block clears the flag even when the action throws, so later user edits still
    /// raise Changed.
    /// </summary>
    private void SetWithoutNotification(Action action)
    {
        _suppressChange = true;
        try { action(); }
        finally { _suppressChange = false; }
    }
    private void RaiseChanged() { if (!_suppressChange) Changed?.Invoke(this, EventArgs.Empty); }
    partial void OnPositionChanged(int value) => RaiseChanged();
    partial void OnTitleChanged(string value) => RaiseChanged();
    partial void OnDescriptionChanged(string value) => RaiseChanged();
    partial void OnMarkerXChanged(double value) => RaiseChanged();
    partial void OnMarkerYChanged(double value) => RaiseChanged();
    partial void OnMarkerVisibleChanged(bool value) => RaiseChanged();
    /// <summary>
    /// ScreenshotPath and both availability properties are computed from this value, so bindings to
    /// them are notified here.
    /// </summary>
    partial void OnReplacementScreenshotPathChanged(string? value) { OnPropertyChanged(nameof(ScreenshotPath)); OnPropertyChanged(nameof(IsScreenshotAvailable)); OnPropertyChanged(nameof(ScreenshotStatus)); RaiseChanged(); }
    partial void OnCropChanged(CropRegion value) => RaiseChanged();
}
