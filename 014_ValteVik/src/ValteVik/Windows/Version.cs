/*
 * Reads build identity from the app package and assembly metadata, logs startup progress and
 * validates the license activation form. Package identity is read once and is null when the
 * process runs unpackaged, which also leaves the application version null. Each startup phase
 * rewrites a local log file, and the first failure is shown in a native message box with its code
 * and log path. Form validation checks fields in a fixed order and returns the resource key of the
 * first problem.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Channels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.System;
using Window = Microsoft.UI.Xaml.Window;
using DrawingColor = System.Drawing.Color;
using DrawingRectangle = System.Drawing.Rectangle;
using ValteVik.Windows.Services;
using ValteVik.Windows.Update;

namespace ValteVik.Windows;

internal static class InstalledAppBuild
{
    /// <summary>
    /// Declared before Current because static initializers run in textual order and Read depends on
    /// this value.
    /// </summary>
    private static readonly PackageId? PackageIdentity = ReadPackageIdentity();
    internal static AppBuildInformation Current { get; } = Read();

    /// <summary>
    /// Non-null only for a non-development build running under the package name
    /// "app.valtevik.windows" on X64; unpackaged, development or other-architecture runs get null.
    /// </summary>
    internal static string? UpdatePublisher => !Current.IsDevelopment &&
        PackageIdentity is { Name: "app.valtevik.windows", Architecture: global::Windows.System.ProcessorArchitecture.X64 } packageIdentity
        ? packageIdentity.Publisher
        : null;

    private static AppBuildInformation Read()
    {
        var assembly = typeof(InstalledAppBuild).Assembly;
        // The build counts as development only when assembly metadata pairs the channel key with
        // "development".
        var development = assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Any(attribute =>
            attribute.Key == "ValteVikBuildChannel" && attribute.Value == "development");
        PackageVersion? version = PackageIdentity?.Version;
        // Null when unpackaged; otherwise the four package version parts. The assembly version is
        // reported separately.
        var application = version is null
            ? null
            : new Version(
                checked((int)version.Value.Major),
                checked((int)version.Value.Minor),
                checked((int)version.Value.Build),
                checked((int)version.Value.Revision));
        return new(application, assembly.GetName().Version, development);
    }

    private static PackageId? ReadPackageIdentity()
    {
        try
        {
            // Package.Current throws when the process has no package identity; those exception
            // types become null.
            return Package.Current.Id;
        }
        catch (Exception exception) when (exception is COMException or InvalidOperationException)
        {
            return null;
        }
    }
}

internal static class LaunchDiagnostics
{
    internal static bool Completed { get; private set; }
    private static string _phase = "Startup";
    private static bool _reported;

    internal static void Mark(string phase)
    {
        // Each phase rewrites the whole log, so the file holds only the latest phase.
        _phase = phase;
        _ = WriteReport();
    }

    internal static void Fail(Exception error)
    {
        // Only the first failure is logged and shown; later calls return at once.
        if (_reported)
        {
            return;
        }
        _reported = true;
        var path = WriteReport(error);
        // HResult as eight hex digits, e.g. -2147467259 becomes 0x80004005.
        var code = $"0x{error.HResult:X8}";
        // Chinese and Japanese UI cultures get a translated message; any other falls back to
        // English.
        var message = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "zh" => $"ValteVik 无法启动。错误代码 {code}。",
            "ja" => $"ValteVik を起動できませんでした。エラー コード {code}。",
            _ => $"ValteVik couldn't start. Error code {code}.",
        };
        if (path is not null)
        {
            message += $"\n\n{path}";
        }
        // No owner window; 0x10 is the Win32 error-icon style with a single OK button.
        _ = MessageBoxW(0, message, "ValteVik", 0x00000010);
    }

    internal static void Complete()
    {
        Mark("Main window activated");
        // Completed turns true only after the final phase is logged.
        Completed = true;
    }

    private static string? WriteReport(Exception? error = null)
    {
        try
        {
            // Returns null when there is no local data folder or an I/O or access error occurs, so
            // Fail then shows its message without a path.
            var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(root))
            {
                return null;
            }
            var directory = Path.Combine(root, "ValteVik", "Diagnostics");
            _ = Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, "startup.log");
            var detail = error?.ToString() ?? "";
            // Exception text is capped at 16,000 characters.
            if (detail.Length > 16_000)
            {
                detail = detail[..16_000];
            }
            File.WriteAllText(path, $"Time: {DateTimeOffset.Now:O}\nProcess: {Environment.ProcessId}\nPhase: {_phase}\n{detail}");
            return path;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int MessageBoxW(nint owner, string text, string caption, uint type);
}

internal static class LicenseActivationForm
{
    /// <summary>
    /// Checks both character count and UTF-8 bytes; 30,000 three-byte characters pass the first
    /// test but, at 90,000 bytes, fail the second.
    /// </summary>
    internal static bool KeyExceedsLimit(string key) =>
        key.Length > 65536 ||
        Encoding.UTF8.GetByteCount(key) > 65536;

    internal static string? ValidationResource(
        string email,
        string confirmation,
        string key,
        bool oversizedKey)
    {
        // Checks run in order and return the first failing key; null means every field is valid.
        if (email.Length == 0)
        {
            return "LicenseEmailRequired";
        }
        // The address must parse, equal the input apart from case (so no display-name form) and
        // have a dotted host; "a@b" fails.
        if (!System.Net.Mail.MailAddress.TryCreate(email, out var address) ||
            !address.Address.Equals(email, StringComparison.OrdinalIgnoreCase) ||
            !address.Host.Contains('.'))
        {
            return "LicenseEmailInvalid";
        }
        if (confirmation.Length == 0)
        {
            return "LicenseEmailAgainRequired";
        }
        // Confirmation matches ignoring case, like the address check above.
        if (!email.Equals(confirmation, StringComparison.OrdinalIgnoreCase))
        {
            return "LicenseEmailMismatch";
        }
        // oversizedKey lets the caller report an oversize it detected earlier; an empty key is
        // checked last.
        if (oversizedKey || KeyExceedsLimit(key))
        {
            return "LicenseInvalidFormat";
        }
        return key.Length == 0 ? "LicenseKeyRequired" : null;
    }
}
