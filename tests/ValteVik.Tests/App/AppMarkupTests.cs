using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ValteVik.Tests.App;

// The app's XAML is loaded at run time, so a missing or mistyped x:Name or string key shows up
// only on Windows; these read the sources and check them here.
public class AppMarkupTests
{
    internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
    internal static readonly string Dir = Path.Combine(Root(), "014_ValteVik", "src", "ValteVik", "Windows");

    static string Root()
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "014_ValteVik"))) dir = Path.GetDirectoryName(dir)!;
        return dir;
    }

    [Theory]
    [InlineData("MainWindow.xaml", "MainWindow.38.xaml.cs")]
    [InlineData("BrowserCaptureWindow.xaml", "BrowserCaptureWindow.Markup.cs")]
    [InlineData("LiveDocumentWindow.xaml", "LiveDocumentWindow.Markup.cs")]
    [InlineData("RecordingHudWindow.xaml", "RecordingHudWindow.Markup.cs")]
    public void EveryDeclaredElementIsNamedWithItsType(string xaml, string code)
    {
        var named = XDocument.Load(Path.Combine(Dir, xaml)).Descendants()
            .Where(e => e.Attribute(X + "Name") is not null)
            .ToDictionary(e => (string)e.Attribute(X + "Name")!, e => e.Name.LocalName);
        // Only fields indented four spaces with a plain or dotted type are matched. A generic type
        // or a field with an initialiser is not checked.
        var fields = Regex.Matches(File.ReadAllText(Path.Combine(Dir, code)), @"^    private ([\w.]+) (\w+);", RegexOptions.Multiline);
        Assert.NotEmpty(fields);
        foreach (Match field in fields)
            Assert.Equal((field.Groups[2].Value, field.Groups[1].Value),
                (field.Groups[2].Value, named.GetValueOrDefault(field.Groups[2].Value)));
    }

    [Fact]
    public void BothThemesDefineEveryAccentBrush()
    {
        var themes = XDocument.Load(Path.Combine(Dir, "App.xaml")).Descendants()
            .Where(e => e.Name.LocalName == "ResourceDictionary" && e.Attribute(X + "Key") is not null)
            .ToDictionary(e => (string)e.Attribute(X + "Key")!, e => e.Elements().Select(b => (string)b.Attribute(X + "Key")!).ToHashSet());
        var keys = Regex.Matches(File.ReadAllText(Path.Combine(Dir, "App.xaml.cs")), @"AccentResource\(""(\w+)""\)");
        // Exactly four accent keys are looked up in code. Adding or removing one means changing
        // this count.
        Assert.Equal(4, keys.Count);
        foreach (var theme in new[] { "Default", "HighContrast" })
            Assert.All(keys, key => Assert.Contains(key.Groups[1].Value, themes[theme]));
    }

    [Fact]
    public void StringTableHoldsEveryLookedUpKeyWithNoExtraPlaceholder()
    {
        var table = XDocument.Load(Path.Combine(Dir, "Strings", "en-US", "Resources.resw")).Root!.Elements("data")
            .ToDictionary(d => (string)d.Attribute("name")!, d => (string)d.Element("value")!);
        var calls = Directory.GetFiles(Dir, "*.cs").Where(f => !f.Contains(".OtherVersion.")).SelectMany(f => Regex.Matches(File.ReadAllText(f),
            @"\b(?:LicenseText|Text|GetString)\(\s*""([\w.]+)""(,[^;\n]*)?\)").Cast<Match>());
        foreach (var call in calls)
        {
            Assert.True(table.TryGetValue(call.Groups[1].Value, out var value), call.Groups[1].Value);
            // string.Format throws when a template names an argument the caller does not pass.
            var passed = call.Groups[2].Success ? call.Groups[2].Value.Count(c => c == ',') : 0;
            Assert.All(Regex.Matches(value, @"\{(\d+)").Cast<Match>(), p => Assert.True(int.Parse(p.Groups[1].Value) < passed, call.Value));
        }
    }
}
