using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private sealed partial class ManualCaptionDialog
    {
        /// <summary>
        /// Refresh the state from dhi before focusing, so the buttons match the draft the dialog
        /// opens with.
        /// </summary>
        internal void Dialog_Opened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            dhi();
            draft.Focus(FocusState.Programmatic);
        }

        internal void Draft_TextChanged(object sender, TextChangedEventArgs args)
        {
            // An edit to the draft makes any earlier issue message stale, so it is hidden until
            // the next submit.
            issue.Visibility = Visibility.Collapsed;
            dhi();
        }

        internal void Unlock_Click(object sender, RoutedEventArgs args)
        {
            // Unlock is ignored while a submit is running or when dhh fails.
            if (submitting || !dhh())
                return;
            unlockRequested = true;
            dialog.Hide();
        }

        internal async Task<bool> SubmitAsync()
        {
            // Re-entry is blocked because the Enter accelerator and the primary button both call
            // this method.
            if (submitting || string.IsNullOrWhiteSpace(draft.Text))
                return false;
            // Set before the first await, so Dialog_Closing refuses to close the dialog while the
            // caption is being scheduled and saved.
            submitting = true;
            draft.IsReadOnly = true;
            dhi();
            try
            {
                if (!dhg.CanEditVideo())
                    return false;
                if (!dhh() || dhg._videoTrimState is not { } active || active.ManualCaptions is not { } activeCaptions)
                    return ShowIssue("VideoOriginalSourceChanged");
                // On a changed timeline, remember the new state and ask again; a second submit
                // then proceeds against the timeline the user has now seen.
                if (!active.HasSameEdits(confirmedState))
                {
                    confirmedState = active;
                    return ShowIssue("VideoCaptionTimelineChanged");
                }

                var token = dhg._lifetimeCancellation.Token;
                // Read the text here, on the UI thread, because the background task cannot touch
                // the TextBox.
                var text = draft.Text;
                var (captions, captionIndex, inputs) = await Task.Run(async () =>
                {
                    var source = RecordingExportSource.CaptureEdited(project, recording.File, active, token, true, null, null, recording);
                    var keep = active.Trim.Resolve(duration);
                    (RecordingManualCaptions, int) added;
                    if (browser)
                    {
                        var preview = await RecordingTutorialPreview.LoadCapturedAsync(source, duration, token, false).ConfigureAwait(false)
                            ?? throw new InvalidDataException("The browser tutorial is unavailable.");
                        added = activeCaptions.WithAdded(preview.ScheduleManualCaptions(text, mode, start, keep));
                        preview.WithManualCaptions(added.Item1);
                    }
                    else
                    {
                        IReadOnlyList<RecordingCaption> speech = (await source.ReadCapturedSpeechAsync(token).ConfigureAwait(false))?.SourceCues(null) ?? Array.Empty<RecordingCaption>();
                        // Corrections are applied before indexing, so the new caption is scheduled
                        // around the cues as corrected.
                        var existing = activeCaptions.IndexedCaptions(active.CaptionCorrections?.Apply(speech) ?? speech).Select(item => item.Cue).ToArray();
                        // With no clip list, the original clips over the full duration stand in.
                        var pictures = (active.Clips ?? RecordingVideoClips.Original(duration)).Timeline(duration, active.Trim, null, 0d).PictureRanges(keep);
                        added = activeCaptions.WithAdded(RecordingCaptionDraft.Schedule(text, mode, start, pictures, existing));
                    }
                    return (added.Item1, added.Item2, source);
                }, token);

                // The await gives the editor a chance to change, so both checks run again before
                // saving.
                if (!dhh())
                    return ShowIssue("VideoOriginalSourceChanged");
                // Any replacement of the trim state counts as a change, even one with equal
                // contents.
                if (!ReferenceEquals(dhg._videoTrimState, active))
                    return ShowIssue("VideoCaptionTimelineChanged");
                if (!await dhg.SaveVideoEditAsync(project, active with { ManualCaptions = captions }, "VideoManualCaptionSaveFailed", true, false, null, null, null, inputs.RequireCurrent, default))
                {
                    // May throw a source-changed IOException, reported by the catch below in place
                    // of the generic save failure.
                    inputs.RequireCurrent();
                    return dhg.CanEditVideo() && ShowIssue("VideoManualCaptionSaveFailed");
                }
                // The index is recorded only after a successful save.
                addedIndex = captionIndex;
                return true;
            }
            catch (RecordingCaptionDraftException error)
            {
                return ShowIssue(error.Failure switch
                {
                    RecordingCaptionDraftFailure.TooMuchText => "VideoCaptionTooMuchText",
                    RecordingCaptionDraftFailure.NoRoom => "VideoCaptionNoRoom",
                    _ => "VideoManualCaptionSaveFailed"
                });
            }
            catch (OperationCanceledException) when (dhg._lifetimeCancellation.IsCancellationRequested)
            {
                // Cancellation during shutdown closes quietly. Other cancellations are not caught
                // here.
                return false;
            }
            catch (RecordingExportEditorChangedException)
            {
                return ShowIssue("VideoCaptionSavedTimelineChanged");
            }
            catch (IOException error) when (error is RecordingExportSourceChangedException or ProjectFileContentChangedException)
            {
                return ShowIssue("VideoCaptionSourceChanged");
            }
            catch (Exception error) when (IsVideoEditError(error))
            {
                return ShowIssue("VideoManualCaptionSaveFailed");
            }
            finally
            {
                // Runs on every return and exception, so the draft is never left read-only.
                submitting = false;
                draft.IsReadOnly = false;
                dhi();
            }
        }

        /// <summary>
        /// Always returns false, so callers can return its result directly as a failed submit.
        /// </summary>
        internal bool ShowIssue(string key)
        {
            issue.Text = dhg.LicenseText(key);
            issue.Visibility = Visibility.Visible;
            return false;
        }

        internal async void Dialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The deferral keeps the dialog waiting for the async submit; setting Cancel keeps it
            // open when the submit fails.
            var deferral = args.GetDeferral();
            try
            {
                args.Cancel = !await SubmitAsync();
            }
            finally
            {
                deferral.Complete();
            }
        }

        internal void Dialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            // Blocks every close, including Escape, while a submit is in progress.
            args.Cancel = submitting;
        }

        internal async void Submit_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            // Mark the key as handled before awaiting, so it is not processed any further.
            args.Handled = true;
            if (await SubmitAsync())
                dialog.Hide();
        }

        internal Task<bool> ShowLicenseCenterAsync(Func<ExportEntitlement, bool> canResume)
            => dhg.ShowLicenseCenterAsync(dhg.LicenseText("VideoInspectorProDetail"), false, false, canResume);

        internal bool IsCaptionItem(ListViewItem item)
            => item.Tag is RecordingCaptionEntry entry && entry.Index == index;
    }

    private sealed class CaptionSelection
    {
        public int? selected;
        public MainWindow owner;

        internal bool IsSelected(RecordingCaptionEntry entry) => entry.Index == selected;
    }

    private sealed class CaptionDragStart
    {
        public RecordingCaptionEntry entry;
        public CaptionSelection selection;

        internal void Caption_PointerPressed(object sender, PointerRoutedEventArgs args)
        {
            selection.owner.BeginVideoCaptionDrag(entry, CaptionGesture.Move, args, null);
        }
    }
}
