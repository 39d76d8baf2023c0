using SkiaSharp;
using ValteVik.Windows;
using ValteVik.Windows.Settings;

namespace ValteVik.Tests.App;

// The settings page's brand preset export (SharedBrandPreset.WriteAsync) and import (SharedBrandPreset.ReadAsync, ApplyTo).
public sealed class BrandPresetTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("valtevik-brand-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task ExportedPresetImportsIntoOtherPreferences()
    {
        using var bitmap = new SKBitmap(8, 8);
        var logo = Convert.ToBase64String(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        var path = Path.Combine(_root, "team" + SharedBrandPreset.FileExtension);
        await SharedBrandPreset.FromPreferences(new AppPreferences
            { BrandName = "Acme", AccentHex = "abc", FooterNote = "Internal", BrandLogoBase64 = logo }).WriteAsync(path);

        var imported = (await SharedBrandPreset.ReadAsync(path)).ApplyTo(new AppPreferences { FramesByDefault = false });
        // The accent "abc" comes back as "#AABBCC": the three-digit form is widened, upper-cased
        // and given a leading #.
        Assert.Equal(("Acme", "#AABBCC", "Internal", logo), (imported.BrandName, imported.AccentHex, imported.FooterNote, imported.BrandLogoBase64));
        // Import writes only the brand fields, so a setting the preset does not carry keeps the
        // target's value.
        Assert.False(imported.FramesByDefault);
    }

    [Fact]
    public async Task DamagedOrMissingPresetIsRefused()
    {
        var path = Path.Combine(_root, "bad" + SharedBrandPreset.FileExtension);
        // Every other field is well formed, so "#zz", which is not hex, alone must refuse the
        // whole file.
        File.WriteAllText(path, "{\"schemaVersion\":1,\"name\":\"x\",\"accentHex\":\"#zz\",\"footerNote\":\"\"}");
        await Assert.ThrowsAsync<InvalidDataException>(() => SharedBrandPreset.ReadAsync(path));
        await Assert.ThrowsAsync<FileNotFoundException>(() => SharedBrandPreset.ReadAsync(Path.Combine(_root, "none.acbrand")));
    }
}
