namespace ValteVik.Windows.Export;

/// <summary>The browser UI drawn around a captured page.</summary>
public sealed record BrowserScreenshotChrome(
    IReadOnlyList<string> TabTitles,
    int SelectedTab,
    string Address,
    bool Secure,
    bool CanGoBack,
    bool CanGoForward,
    string Language);
