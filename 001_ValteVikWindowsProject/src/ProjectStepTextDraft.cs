/*
 * Holds pending title and caption edits, where null means unchanged, and drops values equal to the
 * saved step.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public sealed record ProjectStepTextDraft(string? Title = null, string? Caption = null)
{
    public bool HasChanges => Title is not null || Caption is not null;

    public ProjectStepTextDraft WithoutSavedValues(CaptureStep step) =>
        new(Title == step.Title ? null : Title, Caption == step.Caption ? null : Caption);
}
