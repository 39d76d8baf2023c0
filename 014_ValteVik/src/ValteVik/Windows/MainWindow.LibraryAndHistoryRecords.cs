/*
 * Declares nested record types that MainWindow uses to carry library list press state, library
 * scope and search context, saved library positions, pending step text edits, onboarding readiness
 * controls, original caption inputs and project history entries. Only two hold logic, and both
 * hand their checks to members declared elsewhere.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Project;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI;
using System.Buffers;
using System.Buffers.Binary;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.RegionPicker;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private sealed record LibraryPress(ListViewBase View, string ManifestPath, uint PointerId, Point Origin, ulong StartedAt)
    {
        /// <summary>
        /// Decides whether a pointer at this position still counts as the same press by passing the
        /// recorded Origin to IsWithinListHoldMovement.
        /// </summary>
        public bool Contains(Point position) => IsWithinListHoldMovement(Origin, position);
    }

    private readonly record struct LibraryContext(object Scope, string Search) : IEquatable<LibraryContext>
    {
        public object Scope { get; init; } = Scope;
        public string Search { get; init; } = Search;
        /// <summary>
        /// Unlike the generated record equality, the search text must match exactly, but two string
        /// scopes are compared with ProjectTags.Matches; any other pair of scopes, including nulls,
        /// falls back to object.Equals.
        /// </summary>
        public bool Matches(LibraryContext other)
            => Search == other.Search
                && (Scope is string scope && other.Scope is string otherScope
                    ? ProjectTags.Matches(scope, otherScope)
                    : Equals(Scope, other.Scope));
    }

    private readonly record struct LibraryPosition(
        ProjectLibraryItem FirstVisible,
        ProjectLibraryItem Focused);

    private sealed record LibraryReturnPosition(
        LibraryContext Context,
        ProjectLibraryItem Project,
        ProjectLibraryItem FirstVisible);

    private sealed record PendingStepText(Guid Id, string? Title, string? Caption)
    {
        /// <summary>
        /// A null field counts as no edit, while an empty string still counts as a change.
        /// </summary>
        public bool HasChanges => Title is not null || Caption is not null;
    }

    private sealed record OnboardingReadinessView(
        StackPanel Results,
        TextBlock Microphone,
        Button Recheck,
        Button Camera);
    private sealed record OriginalCaptionInputs(
        RecordingExportSource Source, double Duration, bool HasCues);
    /// <summary>
    /// Every part defaults to null, so an entry carries only the snapshots passed to it.
    /// </summary>
    private sealed record ProjectHistoryEntry(
        SessionManifest? Manifest = null,
        ProjectStyleEdit? Style = null,
        ProjectReviewEdit? Review = null,
        ProjectStepOrderEdit? Order = null,
        RecordingStepEdit? RecordingSteps = null);
}
