using System;
using System.Collections.Generic;

namespace ValteVik.Contracts;

/// <summary>
/// Presets set only cover and density. Paper passes through `with` unchanged, and MatchingPreset
/// ignores it.
/// </summary>
public sealed record PdfPageLayout(PdfPaper Paper, bool IncludesCover, PdfPageDensity Density)
{
    // The layout a fresh app opens with: the Guide preset, with the paper
    // size following the user's current region.
    public static PdfPageLayout Standard => DefaultForRegion(System
        .Globalization
        .RegionInfo
        .CurrentRegion
        .TwoLetterISORegionName);

    /// <summary>
    /// The lookup ignores case, so "us" also selects US Letter.
    /// </summary>
    private static readonly HashSet<string> LetterRegions = new(StringComparer.OrdinalIgnoreCase)
    {
        "US", "CA", "MX", "PH", "CL", "CO", "CR", "GT", "VE"
    };

    public static PdfPageLayout DefaultForRegion(string region) =>
        new(
            // Regions outside the letter list fall back to A4.
            LetterRegions.Contains(region) ? PdfPaper.UsLetter : PdfPaper.A4,
            IncludesCover: true,
            Density: PdfPageDensity.OnePerPage);

    // A preset writes all three axes at once; touching any one of them
    // afterwards departs from it by design.
    public PdfPageLayout Applying(PdfLayoutPreset preset) => preset switch
    {
        PdfLayoutPreset.StandardGuide => this with
        {
            IncludesCover = true,
            Density = PdfPageDensity.OnePerPage
        },
        PdfLayoutPreset.QuickReference => this with
        {
            IncludesCover = false,
            Density = PdfPageDensity.Compact
        },
        PdfLayoutPreset.StepDeck => this with
        {
            IncludesCover = false,
            Density = PdfPageDensity.OnePerPage
        },
        _ => throw new ArgumentOutOfRangeException(nameof(preset))
    };

    // Null when the layout matches no preset.
    public PdfLayoutPreset? MatchingPreset() => (IncludesCover, Density) switch
    {
        (true, PdfPageDensity.OnePerPage) => PdfLayoutPreset.StandardGuide,
        (false, PdfPageDensity.Compact) => PdfLayoutPreset.QuickReference,
        (false, PdfPageDensity.OnePerPage) => PdfLayoutPreset.StepDeck,
        _ => null
    };

    /// <summary>
    /// Enum fields can hold any integer, so this rejects values outside the named members. It reads
    /// as (Paper is A4 or UsLetter) &amp;&amp; (Density is OnePerPage or Compact).
    /// </summary>
    public bool IsSupported() =>
        Paper is PdfPaper.A4 or PdfPaper.UsLetter &&
        Density is PdfPageDensity.OnePerPage or PdfPageDensity.Compact;
}
