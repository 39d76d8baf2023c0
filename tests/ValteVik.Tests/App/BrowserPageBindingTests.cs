using System.Text.Json;
using ValteVik.Windows.Project;
using Xunit;

namespace ValteVik.Tests.App;

public class BrowserPageBindingTests
{
    /// <summary>
    /// The payload is JSON carried as a string inside the JSON notification, so it is serialised
    /// twice.
    /// </summary>
    private static string Notification(int context, string token, string kind) => JsonSerializer.Serialize(new
    {
        name = BrowserPageAction.BindingName,
        executionContextId = context,
        payload = JsonSerializer.Serialize(new { token, kind, label = " Save ", viewport = new { width = 1280, height = 800 } })
    });

    [Fact]
    public void ReadsOnlyTheCurrentContextAndToken()
    {
        var action = BrowserPageAction.ReadBinding(Notification(7, "t1", "click"), 7, "t1");
        Assert.Equal(BrowserPageActionKind.Click, action!.Kind);
        // The label is sent as " Save " and read back trimmed.
        Assert.Equal("Save", action.Label);
        Assert.Equal(new BrowserViewport(1280, 800), action.Viewport);
        // A stale token, another execution context, an unknown kind and text that is not JSON all
        // give null and do not throw.
        Assert.Null(BrowserPageAction.ReadBinding(Notification(7, "old", "click"), 7, "t1"));
        Assert.Null(BrowserPageAction.ReadBinding(Notification(8, "t1", "click"), 7, "t1"));
        Assert.Null(BrowserPageAction.ReadBinding(Notification(7, "t1", "explode"), 7, "t1"));
        Assert.Null(BrowserPageAction.ReadBinding("not json", 7, "t1"));
    }

    [Fact]
    public void CustomViewportStaysInRange()
    {
        Assert.Equal(new BrowserViewport(800, 600), BrowserViewport.normalized(800, 600));
        // A width of 100 is too small to accept, so it gives null.
        Assert.Null(BrowserViewport.normalized(100, 600));
        Assert.Null(BrowserViewport.normalized(800, BrowserViewport.MaximumDimension + 1));
    }
}
