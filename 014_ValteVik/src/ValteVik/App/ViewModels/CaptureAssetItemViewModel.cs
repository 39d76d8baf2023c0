/*
 * Wraps a CaptureAsset for display, passing its fields through read-only and deriving locale-aware
 * text for availability, capture time, resolution and file size. All values are computed on each
 * read, so they follow the wrapped asset.
 */
using System;
using System.Globalization;
using ValteVik.Core.Models;

namespace ValteVik.App.ViewModels;

public sealed class CaptureAssetItemViewModel
{
    public CaptureAssetItemViewModel(CaptureAsset asset)
    {
        Asset = asset;
    }

    public CaptureAsset Asset { get; }

    public Guid Id => Asset.Id;

    public Guid GuideId => Asset.GuideId;

    public Guid GuideStepId => Asset.GuideStepId;

    /// <summary>
    /// The "D" format and invariant culture give a hyphenated GUID, so the name never varies with
    /// locale.
    /// </summary>
    public string AutomationName => string.Create(CultureInfo.InvariantCulture, $"Capture step {Asset.GuideStepId:D}");

    public string FilePath => Asset.FilePath;

    public string GuideTitle => Asset.GuideTitle;

    public int StepNumber => Asset.StepNumber;

    public string StepTitle => Asset.StepTitle;

    public string WindowTitle => Asset.WindowTitle;

    public string ProcessName => Asset.ProcessName;

    public int PixelWidth => Asset.PixelWidth;

    public int PixelHeight => Asset.PixelHeight;

    public int ClickX => Asset.ClickX;

    public int ClickY => Asset.ClickY;

    public bool IsAvailableOnDisk => Asset.IsAvailableOnDisk;

    public string Availability => IsAvailableOnDisk
        ? "Available locally"
        : "File missing";

    public string AvailabilityColor => IsAvailableOnDisk
        ? "#78D69B"
        : "#FF8294";

    /// <summary>
    /// The UTC timestamp is shifted to local time, then shown with the user's culture as a short
    /// date and time ("g").
    /// </summary>
    public string CapturedAt => Asset.CapturedAtUtc
        .ToLocalTime()
        .ToString("g", CultureInfo.CurrentCulture);

    public string Resolution => $"{PixelWidth} × {PixelHeight} px";

    public string FileSize => FormatBytes(Asset.FileSizeBytes);

    /// <summary>
    /// Uses 1024-based units: 1536 gives "1.5 KB". Values under 1024, including negatives, print as
    /// bytes, and anything from 1 MiB up stays in MB.
    /// </summary>
    private static string FormatBytes(long value)
    {
        if (value < 1024)
        {
            return $"{value} B";
        }

        if (value < 1024 * 1024)
        {
            return $"{value / 1024d:F1} KB";
        }

        return $"{value / (1024d * 1024d):F1} MB";
    }
}
