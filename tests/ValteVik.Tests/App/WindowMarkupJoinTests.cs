using System.Text.RegularExpressions;
using System.Xml.Linq;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Tests.App;

// The handlers read the choice from an item's Tag; these check the markup's tags against what
// the handlers parse, and the live document's row template against the row's properties.
public class WindowMarkupJoinTests
{
    static readonly XNamespace X = AppMarkupTests.X;
    static readonly string Dir = AppMarkupTests.Dir;

    static string[] Tags(string owner) => XDocument.Load(Path.Combine(Dir, "MainWindow.xaml")).Descendants()
        .Single(e => (string?)e.Attribute(X + "Name") == owner).Elements()
        .Select(e => (string)e.Attribute("Tag")!).ToArray();

    // GenerateCaptions_Click and SelectedAnnotationKind parse the tag; one that fails to parse
    // starts no captions or turns the mark into an arrow.
    [Theory]
    [InlineData("GenerateCaptionsMenu", typeof(RecordingSpeechLanguage))]
    [InlineData("AnnotationKindPicker", typeof(AnnotationKind))]
    public void EveryItemTagParsesToItsOwnValue(string owner, Type kind)
    {
        var values = Tags(owner).Select(tag => Enum.TryParse(kind, tag, out var value) ? value : null).ToArray();
        Assert.NotEmpty(values);
        Assert.DoesNotContain(null, values);
        Assert.Equal(values.Length, values.Distinct().Count());
    }

    // MainWindow.TutorialExportAndSettings selects items 0-3 for "pdf"/"html"/"markdown"/"notion"
    // and labels each item through ExportFormatSummary, which knows these four formats only.
    [Fact]
    public void DefaultExportFormatItemsStandInTheOrderTheSettingsSelect()
    {
        Assert.Equal(["pdf", "html", "markdown", "notion"], Tags("DefaultExportFormatPicker"));
    }

    [Fact]
    public void LiveDocumentRowTemplateBindsEveryVisibilityOfTheRow()
    {
        var properties = Regex.Matches(File.ReadAllText(Path.Combine(Dir, "LiveDocumentRow.cs")), @"public Visibility (\w+) =>");
        var template = File.ReadAllText(Path.Combine(Dir, "LiveDocumentWindow.xaml"));
        Assert.NotEmpty(properties);
        Assert.All(properties, p => Assert.Contains($"{{Binding {p.Groups[1].Value}}}", template));
    }
}
