using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

// Pending: another version's skipped-steps group toggle, moved verbatim (the selection helpers it calls exist
// nowhere); its twin ProjectSkippedStepsGroup_Click (MainWindow.BrowserTutorial) is built.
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
        var target = _visibleProjectStepItems.FirstOrDefault(item => item.IsSelected);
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
}
