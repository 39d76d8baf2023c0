/*
 * Shows a review card for an annotation whose redaction review is still pending, and navigates the
 * editor to such an annotation. FocusPrivacyReview first checks that the target annotation still
 * exists and is pending. It then switches to the document workspace, shows skipped steps if the
 * target step is hidden, selects and scrolls to the step and the annotation, opens the inspector,
 * and puts focus on the confirm button.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using Microsoft.UI.Xaml.Controls;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    void InitializePrivacyReviewPresentation()
    {
        AnnotationPrivacyReviewTitle.Text = LicenseText("ScreenshotRedactionReviewTitle");
        AnnotationPrivacyReviewDetail.Text = LicenseText("ScreenshotRedactionReviewDetail");
        ConfirmAnnotationPrivacyReviewButton.Content = LicenseText("ScreenshotRedactionConfirm");
    }

    void UpdatePrivacyReviewPresentation(StepAnnotation? annotation)
    {
        var pending = annotation != null && RedactionReview.IsPending(annotation);
        AnnotationPrivacyReviewCard.Visibility = pending ? Visibility.Visible : Visibility.Collapsed;
        // The confirm button stays disabled while a confirmation is already running, so it cannot
        // be triggered twice.
        ConfirmAnnotationPrivacyReviewButton.IsEnabled = pending && !_confirmingPrivacyReview;
    }

    void FocusPrivacyReview(OpenedProject project, RedactionReviewTarget target)
    {
        var step = project.Manifest.Steps.FirstOrDefault(step => step.Id == target.StepId);
        if (step == null || !step.Annotations.Any(mark =>
                mark.Id == target.AnnotationId && RedactionReview.IsPending(mark)))
            return;
        // If the workspace switch is refused, navigation stops and leaves the video view
        // unchanged.
        if (ShowingProjectVideo &&
            !ChangeProjectWorkspace(ProjectEditorWorkspace.Document))
            return;
        FinishProjectStepEditing();
        // A skipped step is absent from _visibleProjectStepItems until skipped steps are shown and
        // the list is rebound, so the lookup below would otherwise fail.
        if (step.IsSkipped && !_showSkippedProjectSteps)
        {
            _showSkippedProjectSteps = true;
            BindProjectStepItems(project, true);
        }

        var item = _visibleProjectStepItems.FirstOrDefault(item => item.Id == target.StepId);
        if (item == null)
            return;
        SelectProjectStep(item);
        ProjectStepList.ScrollIntoView(item);
        SelectAnnotation(target.AnnotationId);
        // Switches to the document inspector when the object inspector is hidden or the
        // screenshot-background button is checked, so the review card can be seen.
        if (!_showProjectObjectInspector || ProjectScreenshotBackgroundButton.IsChecked == true)
            SelectProjectDocumentInspector(true);
        if (!_confirmingPrivacyReview)
            ConfirmAnnotationPrivacyReviewButton.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
    }
}
