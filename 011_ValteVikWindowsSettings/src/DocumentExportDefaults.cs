/*
 * Holds a chosen export format and image quality, plus an optional PDF layout and brand, and
 * copies them onto an AppPreferences value. Format and quality always overwrite the current
 * values, while a null layout or brand keeps them.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Settings;

public sealed record DocumentExportDefaults(
    string Format,
    string ImageQuality,
    PdfPageLayout? PdfLayout = null,
    DocumentExportBrand? Brand = null)
{
    /// <summary>
    /// Optional settings alone are enough to require paid access, for example png with a brand.
    /// </summary>
    internal bool RequiresPaidAccess => Format == "pdf" || PdfLayout is not null || Brand is not null;

    internal AppPreferences ApplyTo(AppPreferences current) => current with
    {
        DefaultExportFormat = Format,
        ImageQuality = ImageQuality,
        PdfLayout = PdfLayout ?? current.PdfLayout,
        BrandName = Brand?.Name ?? current.BrandName,
        IncludesWatermark = Brand?.IncludesWatermark ?? current.IncludesWatermark,
        WatermarkText = Brand?.WatermarkText ?? current.WatermarkText,
    };
}

public sealed record DocumentExportBrand(
    string Name,
    bool IncludesWatermark,
    string WatermarkText);
