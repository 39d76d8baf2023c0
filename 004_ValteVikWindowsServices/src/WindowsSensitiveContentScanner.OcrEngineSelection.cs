using System.Runtime.InteropServices;
using Windows.Globalization;
using Windows.Media.Ocr;

namespace ValteVik.Windows.Services;

public sealed partial class WindowsSensitiveContentScanner
{
    /// <summary>The OCR engine for the language when Windows has it, else the user's profile
    /// languages; null when no engine is installed or the process cannot use OCR.</summary>
    private static OcrEngine? SelectEngine(string language)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(language) && Language.IsWellFormed(language) &&
                new Language(language) is var requested && OcrEngine.IsLanguageSupported(requested))
            {
                return OcrEngine.TryCreateFromLanguage(requested);
            }
            return OcrEngine.TryCreateFromUserProfileLanguages();
        }
        catch (Exception error) when (error is COMException { HResult: NoPackageIdentity } or
            TypeLoadException or PlatformNotSupportedException)
        {
            return null;
        }
    }
}
