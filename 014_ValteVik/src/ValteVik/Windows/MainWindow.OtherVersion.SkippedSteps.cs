using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

// Pending: another version's skipped-steps group toggle, moved verbatim (with the members written
// for it in MainWindow.DocA.cs); its twin ProjectSkippedStepsGroup_Click (MainWindow.BrowserTutorial) is built.
public sealed partial class MainWindow
{
    private async void ProjectSkippedStepsGroup_Click(object sender, RoutedEventArgs e)
    {
        _showSkippedProjectSteps = !_showSkippedProjectSteps;
        ReplaceProjectStepItems(_openedProject);
        var priorSelection = ReadProjectStepSelection();
        ApplyProjectStepSelection(priorSelection);
        // Only a selection of several rows is kept for re-applying. A single row is left to the
        // selection below.
        if (priorSelection?.Count == 1) priorSelection = null;
        var target = _visibleProjectStepItems.FirstOrDefault(item => ProjectStepList.SelectedItems.Contains(item));
        if (_releasedProjectStepHold != null)
        {
            ApplyProjectStepSelection(priorSelection);
            RefreshReleasedProjectStepHold(target);
            return;
        }
        if (target == null) { ApplyProjectStepSelection(priorSelection); return; }
        var version = ++_stepPreviewVersion;
        var saved = await SelectProjectStepFromLibraryAsync(target.Id);
        // The selection is re-applied only if the save succeeded and no newer preview request
        // started meanwhile.
        if (saved && _stepPreviewVersion == version) ApplyProjectStepSelection(priorSelection);
    }

    private void ApplyProjectStepSelection(IReadOnlySet<Guid>? selection)
    {
        if (selection is null) return;
        _updatingProjectStepSelection = true;
        try
        {
            if (ProjectStepList.SelectionMode == ListViewSelectionMode.Single)
                SetProjectStepRowSelection(_visibleProjectStepItems.FirstOrDefault(item => selection.Contains(item.Id)));
            else
            {
                ProjectStepList.SelectedItems.Clear();
                foreach (var item in _visibleProjectStepItems.Where(item => selection.Contains(item.Id)))
                    ProjectStepList.SelectedItems.Add(item);
            }
        }
        finally { _updatingProjectStepSelection = false; }
        RefreshProjectStepSelection();
    }

    private void RefreshReleasedProjectStepHold(ProjectStepItem? target)
    {
        // A queued hold whose row left the rebuilt list can no longer start editing.
        if (_releasedProjectStepHold is { } hold && (target?.Id != hold.StepId
            && !_visibleProjectStepItems.Any(item => item.Id == hold.StepId)))
            _releasedProjectStepHold = null;
    }

    private async Task<bool> SelectProjectStepFromLibraryAsync(Guid stepId)
    {
        if (_openedProject is not { } project) return false;
        if (ReadPendingStepText(project) is { HasChanges: true } && !await SaveSelectedStepAsync())
            return false;
        if (_windowClosed || !TryGetCurrentProject(project, out _)) return false;
        SelectProjectStep(_visibleProjectStepItems.FirstOrDefault(item => item.Id == stepId));
        return true;
    }
}
