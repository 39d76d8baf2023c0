namespace ValteVik.Windows;

internal static class ApplicationSupport
{
    internal static readonly Uri Website = new("https://product.example/");
    internal static readonly Uri Privacy = new(Website, "privacy-policy/");
    internal static readonly Uri Terms = new(Website, "terms/");
    internal static readonly Uri Help = new(Website, "docs/");
    internal static readonly Uri Contact = new(Website, "contact/");
    internal const string Email = "support@product.example";

    internal static async Task<bool> OpenFeedbackAsync(
        string subject,
        string body,
        Func<Uri, Task<bool>> open)
    {
        // Subject and body are percent-escaped so spaces, ampersands and line breaks survive; body
        // line breaks become CRLF first.
        var mailto = new Uri(
            "mailto:" + Email +
            "?subject=" + Uri.EscapeDataString(subject) +
            "&body=" + Uri.EscapeDataString(body.ReplaceLineEndings("\r\n")));
        var opened = await open(mailto);
        // The contact page is tried only when the mail link could not be opened.
        return opened || await open(Contact);
    }
}
