using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Security;
using Microsoft.UI.Xaml.Media;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.VideoCompositing;
using Microsoft.Web.WebView2.Core;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using Windows.System;
using RectStruct = Windows.Foundation.Rect;
using PointStruct = Windows.Foundation.Point;
using Windows.UI;
using Windows.Graphics.Imaging;

namespace ValteVik.Windows;
public sealed partial class MainWindow
{

    // Events have synchronous signatures; the scrub is an async operation
    // that must see the newest whole-project draft before it opens.
    private async void ProjectDocumentTimelineScrub_PointerReleased(
        object sender,
        PointerRoutedEventArgs e)
    {
        // Only the pointer that started the scrub may end it.
        if (_documentTimelineScrubPointer != e.Pointer.PointerId) return;

        var x = e.GetCurrentPoint(ProjectDocumentTimelineTrack).Position.X;
        TimeSpan position = _documentTimelineViewport.PositionAt(x);
        // The capture is released before the save, so the scrub ends even when the save fails or
        // is refused.
        CancelDocumentTimelineScrub();
        // Handled must be set before the first await; after it the routed event has already moved
        // on.
        e.Handled = true;
        await OpenDocumentTimelineVideoAsync(position, playbackRequested: false);
    }

    // No seek was committed and nothing unsaved can have been lost.
    private void ProjectDocumentTimelineScrub_PointerCanceled(
        object sender,
        PointerRoutedEventArgs e)
    {
        if (_documentTimelineScrubPointer == e.Pointer.PointerId)
            CancelDocumentTimelineScrub();
    }

    void CancelDocumentTimelineScrub()
    {
        // Calling this again is harmless; capture is released once.
        if (_documentTimelineScrubPointer is null) return;
        _documentTimelineScrubPointer = null;
        ProjectDocumentTimelineScrubSurface.ReleasePointerCaptures();
    }

    // Document-timeline playback/scrub shares video mode's seek path, so a
    // document with unsaved title/caption edits must save them first.
    async Task OpenDocumentTimelineVideoAsync(TimeSpan position, bool playbackRequested)
    {
        // A failed or refused draft save leaves the workspace unchanged.
        if (!ShowingDocumentRecordingTimeline || _openedProject is not { } project ||
            !await SaveDocumentTimelineDraftAsync(project))
            return;
        if (!ChangeProjectWorkspace(ProjectEditorWorkspace.Video)) return;
        SeekSourceVideoTimeline(position.TotalSeconds, playbackRequested, false);
        VideoTimelinePlayButton.Focus(FocusState.Programmatic);
    }

    // A document-timeline pill starts playback in video mode, so the
    // document timeline's pending text is saved first.
    async Task PlayProjectRecordingFromStepAsync(OpenedProject project, Guid stepId)
    {
        OpenedProject? projectForSeek = null;
        // The second TryGetCurrentProject and the CreatedAt and RecordingPath checks catch a
        // project switch during the awaited save. The seek must target the recording the pill
        // belongs to. Video mode skips the save.
        if (CanEditProjectSteps() && TryGetCurrentProject(project, out projectForSeek) &&
            (ShowingProjectVideo || await SaveDocumentTimelineDraftAsync(projectForSeek)) &&
            TryGetCurrentProject(project, out projectForSeek) &&
            projectForSeek.Manifest.CreatedAt == project.Manifest.CreatedAt &&
            projectForSeek.RecordingPath == project.RecordingPath &&
            _recordingTimeline.SeekPosition(stepId) is { } position)
        {
            if (!ChangeProjectWorkspace(ProjectEditorWorkspace.Video))
                return;

            SeekVideoStep(stepId, position.TotalSeconds, play: true);
            VideoTimelinePlayButton.Focus(FocusState.Programmatic);
        }
    }

    // Saves pending step text and reports whether the document timeline is
    // still showing the same project afterwards.
    async Task<bool> SaveDocumentTimelineDraftAsync(OpenedProject project)
    {
        if (!CanEditProjectSteps())
            return false;
        // Pending text includes an in-flight write, which SaveSelectedStepAsync awaits.
        if (HasPendingDocumentText && !await SaveSelectedStepAsync())
            return false;
        // The await may have switched projects or left the document timeline.
        return ShowingDocumentRecordingTimeline && TryGetCurrentProject(project, out _);
    }

    void InitializeDocumentStepInspector()
    {
        ProjectStepInspectorSkipped.Text = LicenseText("ProjectStepSkipped");
        ProjectStepDecisionHeading.Text = LicenseText("ProjectStepDecisionHeading");
        ProjectStepCaptureDetailsHeading.Text = LicenseText("ProjectStepCaptureDetailsHeading");
    }

    // The shell still owns the data; the inspector view only materializes
    // already-held strings after a selection change — no reads, no skeleton.
    void PopulateDocumentStepInspector(Guid? stepId)
    {
        var inspector = !ShowingProjectVideo && stepId is { } id && _openedProject is { } project
            ? ProjectStepInspector.Create(project.Manifest.Steps, id)
            : null;
        ProjectStepInspectorHeader.Visibility = inspector is null ? Visibility.Collapsed : Visibility.Visible;
        ProjectStepCaptureDetails.Visibility = inspector?.IsCaptured == true ? Visibility.Visible : Visibility.Collapsed;
        // Rows are cleared before any early return, so no stale rows remain from the previous
        // step.
        ProjectStepCaptureRows.Children.Clear();
        ProjectStepDecisionRows.Children.Clear();
        // Decision notes show only for captured steps that carry intelligence.
        var intelligence = inspector?.IsCaptured == true ? inspector.Step.Intelligence : null;
        ProjectStepDecision.Visibility = intelligence is null ? Visibility.Collapsed : Visibility.Visible;
        if (inspector is null) return;
        var step = inspector.Step;
        // Unnumbered steps are labelled by kind; any non-heading kind reads as a note.
        ProjectStepInspectorHeading.Text = inspector.Number is { } number
            ? LicenseText("ProjectStepInspectorNumber", number)
            : LicenseText(step.Kind == ActionKind.SectionHeading
                ? "ProjectStepSectionKind"
                : "ProjectStepNoteKind");
        ProjectStepSkippedChip.Visibility = step.IsSkipped ? Visibility.Visible : Visibility.Collapsed;
        if (!inspector.IsCaptured) return;
        // A missing app or control shows "—"; a missing label shows localized text instead.
        AddInspectorRow(ProjectStepCaptureRows, "ProjectStepCaptureApp", step.Target.AppName ?? "—", selectable: true);
        AddInspectorRow(ProjectStepCaptureRows, "ProjectStepCaptureControl", inspector.Control ?? "—", selectable: true);
        AddInspectorRow(ProjectStepCaptureRows, "ProjectStepCaptureLabel", step.Target.Label ?? LicenseText("ProjectStepCaptureNoLabel"), selectable: true);
        AddInspectorRow(ProjectStepCaptureRows, "ProjectStepCaptureTime", step.CapturedAt.ToLocalTime().ToString("HH:mm:ss", CultureInfo.CurrentCulture), selectable: true);
        if (intelligence is null) return;
        // On-device model output shows the author icon; other sources show sparkles.
        var generated = intelligence.Source == IntelligenceSource.OnDeviceModel;
        ProjectStepDecisionAuthorIcon.Visibility = generated ? Visibility.Visible : Visibility.Collapsed;
        ProjectStepDecisionSparkles.Visibility = generated ? Visibility.Collapsed : Visibility.Visible;
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(
            ProjectStepDecisionIcon,
            Enum.IsDefined(intelligence.Source) ? LicenseText("ProjectStepDecisionSource" + intelligence.Source) : "");
        // A recording-edit key overrides the stored reason text.
        var recordingReasonKey = ProjectStepInspector.RecordingEditReasonKey(intelligence);
        ProjectStepDecisionReason.Text = recordingReasonKey is null
            ? intelligence.Reason ?? LicenseText("ProjectStepDecisionKept")
            : LicenseText(recordingReasonKey);
        ProjectStepDecisionConfidence.Text = inspector.ConfidencePercent is { } confidence
            ? LicenseText("ProjectStepDecisionConfidence", confidence) : "";
        // Null values add no row.
        AddInspectorRow(ProjectStepDecisionRows, "ProjectStepDecisionTarget", intelligence.ActionTarget);
        AddInspectorRow(ProjectStepDecisionRows, "ProjectStepDecisionResult", intelligence.ObservedResult);
        // Relation kinds outside the enum are skipped for the same resource-key reason.
        if (intelligence.FlowRelation is { } relation && Enum.IsDefined(relation.Kind))
        {
            var kind = LicenseText("ProjectStepDecisionFlow" + relation.Kind);
            AddInspectorRow(ProjectStepDecisionRows, "ProjectStepDecisionFlow",
                inspector.RelatedStepTitle is { } title
                    ? LicenseText("ProjectStepDecisionFlowRelated", kind, title) : kind);
        }
        // Undefined evidence values are dropped; with none left, no row is added.
        var evidence = intelligence.EvidenceSources
            .Where(Enum.IsDefined).Select(source => LicenseText("ProjectStepDecisionEvidence" + source)).ToArray();
        if (evidence.Length != 0)
            AddInspectorRow(ProjectStepDecisionRows, "ProjectStepDecisionEvidence", string.Join(" · ", evidence));
        // The details block hides when no decision row was added.
        ProjectStepDecisionDetails.Visibility = ProjectStepDecisionRows.Children.Count > 0
            ? Visibility.Visible : Visibility.Collapsed;
    }

    void AddInspectorRow(StackPanel rows, string labelKey, string? value, bool selectable = false)
    {
        // Only null suppresses the row; an empty string still gets one.
        if (value is null) return;
        var row = new Grid { ColumnSpacing = 8 };
        // Selectable rows get an 80-pixel label column instead of 60.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(selectable ? 80 : 60) });
        row.ColumnDefinitions.Add(new ColumnDefinition());
        var label = new TextBlock
        {
            Text = LicenseText(labelKey),
            Style = (Style)ProjectDocumentPageInspector.Resources["ProjectStepInspectorLabelStyle"]
        };
        var text = new TextBlock
        {
            Text = value,
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            IsTextSelectionEnabled = selectable
        };
        Grid.SetColumn(text, 1);
        row.Children.Add(label);
        row.Children.Add(text);
        rows.Children.Add(row);
    }

    // Unsaved title/caption drafts and an in-flight text write both count as
    // pending document text.
    bool HasPendingDocumentText => _documentTextDrafts.Count > 0 || _savingProjectStepText;

    void InitializeDocumentTextAutosave()
    {
        _documentTextTimer = DispatcherQueue.CreateTimer();
        _documentTextTimer.Interval = TimeSpan.FromMilliseconds(600);
        // One-shot, so each change rearms it explicitly.
        _documentTextTimer.IsRepeating = false;
        _documentTextTimer.Tick += async (_, _) =>
        {
            // A tick already in flight when the window closed must not enter
            // the store.
            if (_documentTextDrafts.Count == 0 || _windowClosed) return;
            // While another write owns the manifest, the one-shot timer is rearmed. The save is
            // retried every 600 ms until autosave is allowed.
            if (!CanAutosaveDocumentText()) { _documentTextTimer.Start(); return; }
            await SaveDocumentTextBatchAsync();
        };
        // Both editors queue the current draft on every change; the timer
        // saves it once typing pauses.
        SelectedStepTitleEditor.TextChanging += DocumentStepTextChanging;
        SelectedStepCaptionEditor.TextChanging += DocumentStepTextChanging;
        UpdateDocumentTextStatus();
    }

    bool CanAutosaveDocumentText() =>
        // Any other write that can read or replace manifest text owns the
        // retry, so autosave cedes to it.
        !_savingDocumentStep && !_savingProjectStepText && !_savingStepFraming &&
        !_confirmingPrivacyReview && !_annotationCanvasSaving &&
        !EditingRecordingStep && _annotationPointerID is null && _projectAnnotationText is null &&
        !_sharingProjectScreenshot &&
        // The exit prompt owns the drafts while it is deciding.
        !_resolvingDocumentTextExit &&
        // The project editor must be the visible surface and its controls
        // enabled.
        SaveProjectTagsButton.IsEnabled && ProjectPanel.Visibility == Visibility.Visible;

    void ShowDocumentStepText(ProjectStepItem? item)
    {
        // The finally block always clears the flag, even if setting the text throws. Otherwise
        // later typing would never be drafted.
        _bindingDocumentText = true;
        try
        {
            _displayedTextStep = item?.Id;
            // An unsaved draft takes precedence over the saved text, so returning to a step shows
            // what was typed.
            var draft = item is null ? null : _documentTextDrafts.GetValueOrDefault(item.Id);
            SetText(SelectedStepTitleEditor, draft?.Title ?? item?.Title ?? "");
            SetText(SelectedStepCaptionEditor, draft?.Caption ?? item?.Caption ?? "");
        }
        finally { _bindingDocumentText = false; }

        void SetText(TextBox field, string text)
        {
            // Skip the same-value write (which resets the caret).
            if (NormalizeStepText(field.Text) != NormalizeStepText(text)) field.Text = text;
        }
    }

    void DocumentStepTextChanging(TextBox editor, TextBoxTextChangingEventArgs e)
    {
        // Programmatic text set while binding must not create drafts. Neither may text for a step
        // no longer in the manifest.
        if (_bindingDocumentText || _windowClosed || _displayedTextStep is not { } stepId ||
            _openedProject is not { } project || ProjectPanel.Visibility != Visibility.Visible ||
            project.Manifest.Steps.FirstOrDefault(item => item.Id == stepId) is not { } step)
            return;

        // Merge the batch: editing one field restarts the timer and saves once
        // with whatever both fields say by then. Fields matching their saved
        // value are not drafted.
        var draft = _documentTextDrafts.GetValueOrDefault(stepId) ?? new(null, null);
        // While a text write is in flight, the fields its snapshot of the
        // drafts carries stay drafted.
        var baselineDraft = _writingDocumentText?.GetValueOrDefault(stepId);
        // One normalization for both sides of the compare.
        var value = NormalizeStepText(editor.Text);
        // The baseline is the saved text. A field typed back to it gets a null draft, unless the
        // in-flight snapshot carries that field: that draft stays until the write's result clears
        // what it saved, and a failed write keeps it. A step with no changed fields leaves the
        // dictionary.
        if (editor == SelectedStepTitleEditor)
            draft = draft with { Title = baselineDraft?.Title is not null || value != NormalizeStepText(step.Title ?? "") ? value : null };
        else
            draft = draft with { Caption = baselineDraft?.Caption is not null || value != NormalizeStepText(step.Caption ?? "") ? value : null };
        if (draft.HasChanges)
            _documentTextDrafts[stepId] = draft;
        else
            _documentTextDrafts.Remove(stepId);
        // Stopping and restarting resets the countdown. The save fires 600 ms after the last
        // change in either field.
        _documentTextTimer.Stop();
        if (_documentTextDrafts.Count > 0) _documentTextTimer.Start();
        UpdateDocumentTextStatus();
    }

    // Folds CRLF and lone CR to LF so editor text and saved text compare in
    // one domain.
    static string NormalizeStepText(string text) => text.Replace("\r\n", "\n").Replace('\r', '\n');

    void UpdateDocumentTextStatus()
    {
        ProjectDocumentTextStatus.Text = LicenseText(HasPendingDocumentText
            ? "ProjectDocumentTextUnsaved" : "ProjectDocumentTextSaved");
        UpdateProjectHistoryButtons();
    }

    // One flush entry point for pending step text (and optionally tags):
    // waits out a write already in flight, then saves until no drafts remain.
    async Task<bool> SaveSelectedStepAsync(
        List<string>? pendingTags = null)
    {
        // The draft snapshot must be taken after a write already in flight
        // has finished.
        if (_documentTextWrite is { } inFlight && !await inFlight) return false;
        // Edits typed during one batch become a new batch, so this loops until nothing is left.
        // Tags go only with the first batch. The first failure stops the loop and leaves the rest
        // pending.
        while (_documentTextDrafts.Count > 0)
        {
            if (!await SaveDocumentTextBatchAsync(pendingTags)) return false;
            pendingTags = null;
        }
        // Tags still non-null here means no text drafts existed, so the tags are saved on their
        // own.
        return pendingTags is null || await SaveProjectTagsAsync();
    }

    // Snapshots the current drafts and commits them as one write, which later
    // callers can await.
    async Task<bool> SaveDocumentTextBatchAsync(List<string>? pendingTags = null)
    {
        // The check must stay immediately before the write so the captured
        // snapshot always belongs to the opened project.
        if (_windowClosed || _openedProject is not { } project || _savingStepFraming ||
            _savingProjectStepText || _annotationCanvasSaving || _confirmingPrivacyReview || EditingRecordingStep ||
            !SaveProjectTagsButton.IsEnabled) return false;
        // Nothing to save counts as success.
        if (_documentTextDrafts.Count == 0) return true;
        // Stopping the timer keeps a tick from starting a second write while this one runs.
        _documentTextTimer.Stop();
        // The write works on a copy, so keystrokes during the write change only the live drafts.
        // Those keys stay pending and are compared against the copy.
        var drafts = new Dictionary<Guid, ProjectStepTextDraft>(_documentTextDrafts);
        var operation = CommitDocumentTextAsync(project, drafts, pendingTags);
        _documentTextWrite = operation;
        try { return await operation; }
        finally { if (ReferenceEquals(_documentTextWrite, operation)) _documentTextWrite = null; }
    }

    async Task<bool> CommitDocumentTextAsync(OpenedProject project,
        Dictionary<Guid, ProjectStepTextDraft> drafts, List<string>? pendingTags)
    {
        var cancellationToken = _lifetimeCancellation.Token;
        // Captured before the write so a tags edit made during it can be detected.
        var tagsText = ProjectTagsEditor.Text;
        // While set, the in-flight snapshot keeps its fields drafted during edits. The flag makes
        // text count as pending and blocks autosave and other writers.
        _writingDocumentText = drafts;
        _savingProjectStepText = true;
        SaveStepButton.IsEnabled = false;
        SaveProjectTagsButton.IsEnabled = false;
        _documentTextSaveError = null;
        UpdateDocumentTextStatus();
        try
        {
            var saved = await ProjectManifestStore.SaveProjectStepTextAsync(project, drafts,
                LicenseText("ProjectStepDecisionAuthorEdited"),
                pendingTags, cancellationToken);
            // After a close or a project switch, the result only reports whether the store wrote.
            // Drafts, manifest and editors belong to whatever is open now and are left alone.
            if (_windowClosed || !TryGetCurrentProject(project, out var current))
                return saved is not null;
            if (saved is null)
            {
                // A conflict: every attempted draft keeps what the user typed.
                _documentTextSaveError = LicenseText("ProjectDocumentTextConflict");
                StatusText.Text = _documentTextSaveError;
                return false;
            }
            // Only the keys this save wrote may be cleared, and only the
            // values it saved; later edits stay pending.
            foreach (var step in saved.Saved.Steps.Where(step => drafts.ContainsKey(step.Id)))
                if (_documentTextDrafts.GetValueOrDefault(step.Id)?.WithoutSavedValues(step) is {} remaining && remaining.HasChanges)
                    _documentTextDrafts[step.Id] = remaining;
                else
                    _documentTextDrafts.Remove(step.Id);
            // When Previous and Saved are the same instance, nothing changed and no undo entry is
            // recorded.
            if (!ReferenceEquals(saved.Previous, saved.Saved))
                RecordProjectEdit(saved.Previous);
            // Keep whichever manifest is newer.
            var updatedManifest = current.Manifest.UpdatedAt > saved.Saved.UpdatedAt
                ? current.Manifest
                : saved.Saved;
            _openedProject = current with { Manifest = updatedManifest };
            BindProjectStepItems(_openedProject, preserveSelection: true);
            // The tags editor is rewritten only if the user left it unchanged while the write ran.
            if (pendingTags is not null && ProjectTagsEditor.Text == tagsText)
                ProjectTagsEditor.Text = string.Join(", ", updatedManifest.Tags);
            // Rebind the editors and inspector to the currently selected step.
            if (!UsingProjectStepBatchActions)
            {
                var selected = PrimaryProjectStepRow();
                ShowDocumentStepText(selected);
                PopulateDocumentStepInspector(selected?.Id);
            }
            // Drafts left over from edits during the write need another tick.
            if (_documentTextDrafts.Count > 0) _documentTextTimer.Start();
            return true;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return false;
        }
        catch (Exception ex)
        {
            // The drafts stay pending — typed text is never discarded.
            _documentTextSaveError = ex.Message;
            if (!_windowClosed)
                StatusText.Text = LicenseText("ProjectStepSaveFailed", ex.Message);
            return false;
        }
        finally
        {
            // Flags are reset on every path; after close, controls are not touched.
            _writingDocumentText = null;
            _savingProjectStepText = false;
            if (!_windowClosed)
            {
                SaveProjectTagsButton.IsEnabled = true;
                // Only a single primary row in non-batch mode can be saved from the button.
                SaveStepButton.IsEnabled = !UsingProjectStepBatchActions &&
                    PrimaryProjectStepRow() is not null;
                UpdateDocumentTextStatus();
            }
        }
    }

    // Saves pending step text together with changed tags, or the tags alone.
    async Task<bool> SavePendingProjectEditsAsync(OpenedProject project)
    {
        // Awaiting the in-flight write first makes the tag comparison see the manifest it
        // produced.
        if (_documentTextWrite is { } inFlight && !await inFlight) return false;
        if (!TryGetCurrentProject(project, out var current) ||
            !SaveProjectTagsButton.IsEnabled || _savingDocumentStep || _savingStepFraming || _annotationCanvasSaving)
            return false;
        var pendingTags = ReadProjectTagsEditor(current);
        // Ordinal and ordered: a case change or reordering counts as changed.
        var tagsChanged = !pendingTags.SequenceEqual(current.Manifest.Tags, StringComparer.Ordinal);
        if (HasPendingDocumentText) return await SaveSelectedStepAsync(
                tagsChanged ? pendingTags : null);
        // No pending text and unchanged tags return false.
        return tagsChanged && await SaveProjectTagsAsync();
    }

    // Only navigations that include tags pay for the project edit check; all
    // others look at pending step text alone.
    bool HasProjectEditsForNavigation(bool includeTags) =>
        includeTags && _openedProject is { } project
            ? HasPendingProjectEdits(project)
            : HasPendingDocumentText;
}
