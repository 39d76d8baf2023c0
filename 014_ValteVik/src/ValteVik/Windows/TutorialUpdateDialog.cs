using System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

/// <summary>
/// Compares the open tutorial with a finished recording from the library and applies that
/// recording as a new copy under the tutorial's name, or asks for a new recording instead.
/// </summary>
internal sealed class TutorialUpdateDialog
{
    private readonly ContentDialog _dialog;
    private readonly OpenedProject _original;
    private readonly IReadOnlyList<ProjectLibraryItem> _candidates;
    private readonly ProjectLibrary _library;
    private readonly Func<OpenedProject?> _current;
    private readonly Func<string, object[], string> _text;
    private readonly CancellationToken _token;
    private readonly ComboBox _choice = new() { HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap };
    private readonly ItemsRepeater _rows = new() { Layout = new StackLayout { Spacing = 6 } };
    private IReadOnlyList<TutorialChange> _changes = [];
    private (ProjectLibraryItem Item, OpenedProject Revision, TutorialUpdateComparison Comparison, TutorialUpdateMediaSnapshot Media)? _review;
    private int _generation;

    public TutorialUpdateDialog(XamlRoot root, DataTemplate cardTemplate, OpenedProject original,
        IReadOnlyList<ProjectLibraryItem> candidates, ProjectLibrary library, Func<OpenedProject?> current,
        Func<string, object[], string> text, CancellationToken token, ProjectLibraryItem? pendingCandidate,
        string? recoveryFolder)
    {
        (_original, _candidates, _library, _current, _text, _token) = (original, candidates, library, current, text, token);
        // The width is clamped to 240–640. For example, a 500-wide root gives 400.
        var panel = new StackPanel { Spacing = 8, Width = Math.Min(640, Math.Max(240, root.Size.Width - 100)) };
        panel.Children.Add(new TextBlock { Text = Text("TutorialUpdateSubtitle"), TextWrapping = TextWrapping.Wrap });
        if (recoveryFolder is not null)
            panel.Children.Add(new TextBlock { Text = Text("BrowserRecordingFolderRetained", recoveryFolder), TextWrapping = TextWrapping.Wrap });
        foreach (var item in candidates) _choice.Items.Add($"{item.Name} · {item.UpdatedAt.ToLocalTime():g}");
        panel.Children.Add(_choice);
        panel.Children.Add(_status);
        _rows.ItemTemplate = cardTemplate;
        _rows.ElementPrepared += (_, args) =>
        {
            // The uint cast rejects negative and too-large indexes in one comparison. This covers
            // elements prepared after _changes has been replaced.
            if (args.Element is ContentPresenter presenter && (uint)args.Index < (uint)_changes.Count)
                presenter.Content = new TextBlock { Text = Describe(_changes[args.Index]), TextWrapping = TextWrapping.Wrap };
        };
        // The list is at least 160 high. For example, an 800-high root gives 480.
        panel.Children.Add(new ScrollViewer { Content = _rows, MaxHeight = Math.Max(160, root.Size.Height - 320) });
        _dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = Text("TutorialUpdateTitle"),
            Content = panel,
            PrimaryButtonText = Text("TutorialUpdateOK"),
            SecondaryButtonText = Text("TutorialUpdateRerecord"),
            CloseButtonText = Text("LicenseCancel"),
            DefaultButton = ContentDialogButton.Close,
            IsPrimaryButtonEnabled = false
        };
        // The handler is attached before SelectedIndex is set, so the first selection already
        // starts a comparison.
        _choice.SelectionChanged += async (_, _) => await CompareAsync();
        // Math.Min gives 0 when there are candidates and -1 (no selection) when there are none.
        // FindIndex gives -1 when the pending candidate is not in the list.
        _choice.SelectedIndex = pendingCandidate is null ? Math.Min(0, candidates.Count - 1)
            : candidates.ToList().FindIndex(item => item.Id == pendingCandidate.Id);
    }

    /// <summary>The library recording that was applied, or null when none was.</summary>
    public ProjectLibraryItem? AppliedRevision { get; private set; }

    /// <summary>True when the user chose to record the tutorial again.</summary>
    public bool RerecordRequested { get; private set; }

    /// <summary>Shows the comparison; returns the new copy when the recording was applied.</summary>
    public async Task<TutorialUpdateCopy?> ShowAsync()
    {
        var result = await _dialog.ShowAsync();
        // This makes any comparison still running stale, so it cannot change _review or the UI
        // after the dialog closes.
        _generation++;
        if (result == ContentDialogResult.Secondary) RerecordRequested = true;
        // The copy is made only for the primary button, with a finished review, while the same
        // project is still open.
        if (result != ContentDialogResult.Primary || _review is not { } review || _current() != _original) return null;
        // The compared screenshots must still be the ones shown before the copy is written.
        await review.Media.RequireCurrentAsync(_token);
        var recovery = await Task.Run(() => ProjectPackageExporter.ReviewRecovery(review.Revision), _token);
        // The copy takes the open tutorial's name, not the recording's.
        var copy = await _library.DuplicateAsync(review.Item, review.Revision, _ => _original.Manifest.Name, recovery, _token);
        AppliedRevision = review.Item;
        return new TutorialUpdateCopy(copy.Manifest, Path.Combine(copy.ProjectDirectory, "session.json"));
    }

    private async Task CompareAsync()
    {
        // Any later selection change or closing of the dialog makes this number stale.
        var generation = ++_generation;
        // The previous review is cleared first, so the primary button stays disabled while
        // comparing and a failed comparison cannot apply an older one.
        _review = null;
        _dialog.IsPrimaryButtonEnabled = false;
        SetChanges([]);
        // Covers -1 (no selection) as well as an out-of-range index.
        if ((uint)_choice.SelectedIndex >= (uint)_candidates.Count) return;
        var item = _candidates[_choice.SelectedIndex];
        _status.Text = Text("LibraryOpening");
        try
        {
            var revision = await _library.ReadItemAsync(item, _token);
            var (comparison, media) = await TutorialComparisonRenderer.ReviewAsync(_original, revision, _token);
            // A newer selection or a closed dialog drops these results.
            if (generation != _generation) return;
            _review = (item, revision, comparison, media);
            SetChanges(comparison.Changes);
            _status.Text = Text("TutorialUpdateChangeCount", comparison.Changes.Count);
            _dialog.IsPrimaryButtonEnabled = true;
        }
        catch (OperationCanceledException) when (_token.IsCancellationRequested) { }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException
            or InvalidOperationException or System.Text.Json.JsonException)
        {
            // Only the latest comparison reports a failure.
            if (generation == _generation) _status.Text = Text("TutorialUpdateFailed");
        }
    }

    private void SetChanges(IReadOnlyList<TutorialChange> changes)
    {
        _changes = changes;
        // The items are just indexes. ElementPrepared reads _changes, so _changes must be assigned
        // before ItemsSource.
        _rows.ItemsSource = Enumerable.Range(0, changes.Count).ToArray();
    }

    private static string Describe(TutorialChange change) =>
        $"{change.Kind}: {(change.OldIndex + 1)?.ToString() ?? "–"} → {(change.NewIndex + 1)?.ToString() ?? "–"}";

    private string Text(string key, params object[] args) => _text(key, args);
}
