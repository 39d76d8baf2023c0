using ValteVik.Contracts;
using ValteVik.Intelligence;
using static ValteVik.Tests.Intelligence.Sessions;

namespace ValteVik.Tests.Intelligence;

public class DocumentChangeSetTests
{
    [Fact]
    public void Lists_title_change_and_reorder_and_applies_only_accepted()
    {
        var a = Step(ActionKind.Click, "Open menu", 0);
        var b = Step(ActionKind.Click, "Save", 1);
        var original = Manifest(a, b);
        // The proposal both swaps the steps and renames a, giving one title change and one order
        // change.
        var proposed = original with { Steps = [b, a with { Title = "Open the File menu" }] };

        var changes = new DocumentChangeSet(original, proposed);

        Assert.Collection(changes.Changes,
            title =>
            {
                Assert.Equal(new DocumentChangeID(DocumentChangeKind.Title, a.Id), title.Id);
                // StepNumber is a's 1-based position in the original.
                Assert.Equal(1, title.StepNumber);
                Assert.Equal(["Open menu"], title.Before);
                Assert.Equal(["Open the File menu"], title.After);
            },
            order =>
            {
                Assert.Equal(DocumentChangeKind.Order, order.Kind);
                // The order change covers the whole document, so it has no step id.
                Assert.Null(order.StepID);
                Assert.Equal(["Open menu", "Save"], order.Before);
                Assert.Equal(["Save", "Open the File menu"], order.After);
            });

        // Only the title change is accepted, so the original order stays.
        var applied = changes.Apply(new HashSet<DocumentChangeID> { new(DocumentChangeKind.Title, a.Id) }, original);
        Assert.Equal(["Open the File menu", "Save"], applied.Steps.Select(step => step.Title));

        // A title edited after review is no longer offered.
        var edited = original with { Steps = [a with { Title = "Mine" }, b] };
        Assert.DoesNotContain(changes.ReviewableChanges(edited), change => change.Kind == DocumentChangeKind.Title);
    }
}
