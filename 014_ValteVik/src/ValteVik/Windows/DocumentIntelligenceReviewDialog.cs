/*
 * Builds and runs a modal review dialog that lists proposed document changes, each with an accept
 * checkbox, and lets the user apply the accepted set, accept everything, or undo an apply. Rows
 * are virtualized by an ItemsRepeater whose items are only indices into the change list. The
 * accepted IDs live in a set that is separate from whichever rows currently exist. The apply and
 * undo callbacks run with the busy flag set, which blocks closing and disables the controls.
 * RefreshButtons recomputes button labels and enabled states after every change. Cancelling the
 * lifetime token hides the dialog once no work is running, and the end of ShowAsync marks it
 * closed and releases the rows.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Intelligence;

namespace ValteVik.Windows;

internal sealed class DocumentIntelligenceReviewDialog
{
    private readonly ContentDialog _dialog;
    /// <summary>
    /// Turns a resource key and format arguments into display text; every string in the dialog goes
    /// through Text.
    /// </summary>
    private readonly Func<string, object[], string> _text;
    /// <summary>
    /// Receives the accepted IDs and returns how many changes were actually applied; zero is
    /// reported as stale.
    /// </summary>
    private readonly Func<IReadOnlySet<DocumentChangeID>, Task<int>> _apply;
    private readonly Func<Task<bool>> _undo;
    private readonly CancellationToken _lifetime;
    private readonly IReadOnlyList<DocumentChange> _changes;
    private readonly TextBlock _notice = new()
    {
        TextWrapping = TextWrapping.Wrap
    };
    private readonly ItemsRepeater _rows = new()
    {
        Layout = new StackLayout { Spacing = 8 }
    };
    /// <summary>
    /// Maps each realized row presenter to its checkbox, so bulk updates reach only rows that are
    /// on screen.
    /// </summary>
    private readonly Dictionary<ContentPresenter, CheckBox> _checks = [
    ];
    /// <summary>
    /// The selection outlives row recycling because CreateRow reads it when a row is rebuilt.
    /// </summary>
    private readonly HashSet<DocumentChangeID> _accepted = [
    ];

    /// <summary>
    /// Set while apply or undo runs; it cancels Closing and disables the checkboxes and buttons.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// True once apply reports at least one change; the secondary button then means Undo and the
    /// primary means Done.
    /// </summary>
    private bool _applied;
    /// <summary>
    /// Set when ShowAsync finishes, so continuations that resume later skip UI updates.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Suppresses the per-checkbox button refresh while AcceptAll checks many boxes.
    /// </summary>
    private bool _selectingAll;
    /// <summary>
    /// Shared by all order rows, so rows created later open their expander the same way as the last
    /// one toggled.
    /// </summary>
    private bool _showFullOrder;

    public DocumentIntelligenceReviewDialog(
        XamlRoot root,
        DataTemplate cardTemplate,
        IReadOnlyList<DocumentChange> changes,
        bool localFallback,
        int unavailableCount,
        Func<string, object[], string> text,
        Func<IReadOnlySet<DocumentChangeID>, Task<int>> apply,
        Func<Task<bool>> undo,
        CancellationToken lifetime)
    {
        _text = text;
        _apply = apply;
        _undo = undo;
        _lifetime = lifetime;
        _changes = changes;
        // Clamps the size to the window, e.g. a width of 500 gives 400, 1000 gives 720 and 250
        // gives 220; a height of 400 gives 245.
        var width = Math.Min(720, Math.Max(220, root.Size.Width - 100));
        var height = Math.Min(530, Math.Max(180, root.Size.Height - 155));

        var grid = new Grid
        {
            Width = width,
            Height = height,
            RowSpacing = 9
        };
        // Header and notice size to content, and the middle row with the list takes the remaining
        // space.
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new());
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });

        var header = new StackPanel { Spacing = 5 };
        header.Children.Add(Paragraph(Text("DocumentAIReviewSubtitle")));
        if (changes.Count > 0)
        {
            header.Children.Add(Paragraph(Text("DocumentAIReviewCount", changes.Count)));
        }
        if (localFallback)
        {
            header.Children.Add(Paragraph(Text("DocumentAIFallback")));
        }
        if (unavailableCount > 0)
        {
            header.Children.Add(Paragraph(Text("DocumentAIReviewUnavailable", unavailableCount)));
        }
        grid.Children.Add(header);

        _rows.ItemTemplate = cardTemplate;
        _rows.ElementPrepared += (_, args) =>
        {
            // The unsigned casts reject negative and too-large indices in a single comparison.
            if (args.Element is ContentPresenter presenter && (uint)args.Index < (uint)_changes.Count)
            {
                presenter.Content = CreateRow(_changes[args.Index], presenter);
            }
        };
        _rows.ElementClearing += (_, args) =>
        {
            if (args.Element is ContentPresenter presenter)
            {
                // Dropping the mapping keeps AcceptAll and SetBusy from touching a presenter that
                // is being recycled.
                _checks.Remove(presenter);
                presenter.Content = null;
            }
        };

        var scroll = new ScrollViewer { Content = _rows };
        // With no changes, a message replaces the repeater; unavailable items mean the proposal
        // went stale.
        if (changes.Count == 0)
        {
            var empty = new StackPanel
            {
                Spacing = 8,
                VerticalAlignment = VerticalAlignment.Center
            };
            if (unavailableCount > 0)
            {
                empty.Children.Add(Paragraph(Text("DocumentAIReviewStale")));
            }
            else
            {
                empty.Children.Add(Paragraph(Text("DocumentAIReviewNoChanges"), true));
                empty.Children.Add(Paragraph(Text("DocumentAIReviewNoChangesDetail")));
            }
            scroll.Content = empty;
        }
        Grid.SetRow(scroll, 1);
        grid.Children.Add(scroll);

        // A polite live setting makes screen readers announce notice text as it changes.
        AutomationProperties.SetLiveSetting(_notice, AutomationLiveSetting.Polite);
        Grid.SetRow(_notice, 2);
        grid.Children.Add(_notice);

        _dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = Text("DocumentAIReviewTitle"),
            Content = grid,
            RequestedTheme = ElementTheme.Dark,
            DefaultButton = ContentDialogButton.Primary
        };
        // Raises the dialog's size limits so the fixed-size grid fits inside the dialog frame.
        _dialog.Resources["ContentDialogMaxWidth"] = width + 48;
        _dialog.Resources["ContentDialogMaxHeight"] = height + 130;
        _dialog.Closing += (_, args) => args.Cancel = _busy;
        _dialog.PrimaryButtonClick += async (_, args) =>
        {
            // Once applied, or with nothing to review, the primary button acts as Done and lets
            // the dialog close; otherwise closing is cancelled and the accepted set is applied.
            if (_applied || _changes.Count == 0)
            {
                return;
            }

            args.Cancel = true;
            await ApplyAsync();
        };
        _dialog.SecondaryButtonClick += async (_, args) =>
        {
            // The secondary button never closes the dialog; it means Accept all before an apply
            // and Undo after one.
            args.Cancel = true;
            if (_applied)
            {
                await UndoAsync();
            }
            else
            {
                AcceptAll();
            }
        };

        RefreshButtons();
        _rows.ItemsSource = Enumerable.Range(0, _changes.Count).ToArray();
    }

    public async Task ShowAsync()
    {
        // A token that is already cancelled means the dialog is never shown.
        if (_lifetime.IsCancellationRequested)
        {
            return;
        }

        // The cancellation callback may run off the UI thread, so the dismissal is queued on the
        // dialog's dispatcher; the registration is disposed when ShowAsync returns.
        using var registration = _lifetime.Register(() =>
            _dialog.DispatcherQueue.TryEnqueue(TryDismissCanceledReview));
        try
        {
            await _dialog.ShowAsync();
        }
        finally
        {
            _closed = true;
            _rows.ItemsSource = null;
            _checks.Clear();
        }
    }

    /// <summary>
    /// Runs both on cancellation and at the end of SetBusy, so a cancellation that arrives
    /// mid-apply hides the dialog once the work finishes.
    /// </summary>
    private void TryDismissCanceledReview()
    {
        if (!_closed && !_busy && _lifetime.IsCancellationRequested)
        {
            _dialog.Hide();
        }
    }

    private FrameworkElement CreateRow(DocumentChange change, ContentPresenter presenter)
    {
        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new());
        grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });

        var text = new StackPanel { Spacing = 3 };
        // The title key is built from the kind name, e.g. kind Order reads
        // "DocumentAIReviewKindOrder".
        var title = Text("DocumentAIReviewKind" + change.Kind);
        if (change.StepNumber is { } number)
        {
            title += " · " + Text("DocumentAIReviewStep", number);
        }
        text.Children.Add(Paragraph(title, true));

        if (change.Kind == DocumentChangeKind.Visibility)
        {
            // A true AfterIsSkipped reads as removal; false or null reads as restore.
            text.Children.Add(Paragraph(Text(change.AfterIsSkipped == true
                ? "DocumentAIReviewVisibilityRemove"
                : "DocumentAIReviewVisibilityRestore")));
        }
        else
        {
            AddOrder("DocumentAIReviewBefore", change.Before);
            AddOrder("DocumentAIReviewAfter", change.After);

            // The summary lines show at most six entries, so longer order changes also get an
            // expander with the complete numbered lists.
            if (change.Kind == DocumentChangeKind.Order &&
                Math.Max(change.Before.Count, change.After.Count) > 6)
            {
                var fullOrder = new StackPanel { Spacing = 6 };
                AddOrder("DocumentAIReviewBefore", change.Before, fullOrder);
                AddOrder("DocumentAIReviewAfter", change.After, fullOrder);
                var expander = new Expander
                {
                    Header = Text("DocumentAIReviewFullOrder"),
                    IsExpanded = _showFullOrder,
                    Content = fullOrder,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                expander.Expanding += (_, _) => _showFullOrder = true;
                expander.Collapsed += (_, _) => _showFullOrder = false;
                text.Children.Add(expander);
            }
        }
        grid.Children.Add(text);

        // The initial state comes from the accepted set, so a recycled row shows the current
        // selection; the box is disabled while busy or after apply.
        var selected = _accepted.Contains(change.Id);
        var check = new CheckBox
        {
            IsChecked = selected,
            IsEnabled = !_busy && !_applied,
            Content = Text(selected ? "DocumentAIReviewAccepted" : "DocumentAIReviewAccept"),
            VerticalAlignment = VerticalAlignment.Top
        };
        // Indexing by presenter replaces any checkbox registered earlier for a reused presenter.
        _checks[presenter] = check;
        AutomationProperties.SetName(check, title + " · " + Text("DocumentAIReviewAccept"));
        ToolTipService.SetToolTip(check, Text(selected
            ? "DocumentAIReviewAcceptedHelp"
            : "DocumentAIReviewAcceptHelp"));
        check.Checked += (_, _) => SetAccepted(true);
        check.Unchecked += (_, _) => SetAccepted(false);
        Grid.SetColumn(check, 1);
        grid.Children.Add(check);

        return new Border
        {
            Child = grid,
            Padding = new Thickness(0, 6, 0, 9)
        };

        // In summary mode the first six values are joined with arrows; full mode numbers every
        // value on its own line, e.g. ["A","B"] becomes "1. A" and "2. B". An empty list shows the
        // empty text.
        void AddOrder(string label, IReadOnlyList<string> values, StackPanel? fullOrder = null)
        {
            var readable = fullOrder is null
                ? string.Join("  →  ", values.Take(6))
                : string.Join(Environment.NewLine, values.Select((item, index) => $"{index + 1}. {item}"));
            var line = new Grid { ColumnSpacing = 6 };
            line.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            line.ColumnDefinitions.Add(new());
            line.Children.Add(Paragraph(Text(label)));
            var value = Paragraph(readable.Length == 0 ? Text("DocumentAIReviewEmpty") : readable);
            value.IsTextSelectionEnabled = true;
            Grid.SetColumn(value, 1);
            line.Children.Add(value);
            (fullOrder ?? text).Children.Add(line);
        }

        void SetAccepted(bool selected)
        {
            if (selected)
            {
                _accepted.Add(change.Id);
            }
            else
            {
                _accepted.Remove(change.Id);
            }
            check.Content = Text(selected ? "DocumentAIReviewAccepted" : "DocumentAIReviewAccept");
            ToolTipService.SetToolTip(check, Text(selected
                ? "DocumentAIReviewAcceptedHelp"
                : "DocumentAIReviewAcceptHelp"));
            // During AcceptAll the refresh is skipped because AcceptAll refreshes once at the end.
            if (!_selectingAll)
            {
                RefreshButtons();
            }
        }
    }

    private void AcceptAll()
    {
        // IDs of rows that are not realized are added too; those rows pick up the selection when
        // CreateRow builds them.
        _accepted.UnionWith(_changes.Select(change => change.Id));
        _selectingAll = true;
        foreach (var check in _checks.Values)
        {
            check.IsChecked = true;
        }
        _selectingAll = false;
        RefreshButtons();
    }

    private async Task ApplyAsync()
    {
        if (_busy || _accepted.Count == 0)
        {
            return;
        }

        SetBusy(true);
        try
        {
            // Copying the set fixes what is submitted, and its count drives the partial message
            // even if the user toggles boxes during the await.
            var selected = _accepted.ToHashSet();
            var applied = await _apply(selected);
            // If the dialog closed or was cancelled during the await, the UI is left alone;
            // finally still clears busy.
            if (_closed || _lifetime.IsCancellationRequested)
            {
                return;
            }
            _applied = applied > 0;
            // E.g. 5 selected and 3 applied gives the partial notice with 3 and 2; 0 applied gives
            // the stale notice and _applied stays false.
            _notice.Text = applied == 0
                ? Text("DocumentAIReviewStale")
                : applied < selected.Count
                    ? Text("DocumentAIReviewPartial", applied, selected.Count - applied)
                    : Text("DocumentAIReviewApplied", applied);
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception)
        {
            if (!_closed) _notice.Text = Text("DocumentAIFailed");
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async Task UndoAsync()
    {
        if (_busy)
        {
            return;
        }
        SetBusy(true);
        try
        {
            if (await _undo())
            {
                // A successful undo clears _applied, and the following SetBusy(false) re-enables
                // the checkboxes; the selection is kept for a new apply.
                _applied = false;
                _notice.Text = string.Empty;
            }
            else if (!_closed)
            {
                _notice.Text = Text("DocumentAIReviewUndoFailed");
            }
        }
        catch (Exception)
        {
            if (!_closed) _notice.Text = Text("DocumentAIReviewUndoFailed");
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void SetBusy(bool busy)
    {
        // The flag is recorded even after close so that later checks see the real state; only the
        // UI work is skipped.
        _busy = busy;
        if (_closed)
        {
            return;
        }
        foreach (var check in _checks.Values)
        {
            check.IsEnabled = !busy && !_applied;
        }
        RefreshButtons();
        TryDismissCanceledReview();
    }

    private void RefreshButtons()
    {
        // Empty button text hides that button, so Done stands alone after apply, and with no
        // changes only the primary is shown.
        var done = _applied || _changes.Count == 0;
        _dialog.PrimaryButtonText = done
            ? Text("LibraryEditDone")
            : Text("DocumentAIReviewApply", _accepted.Count);
        _dialog.SecondaryButtonText = _changes.Count == 0
            ? string.Empty
            : Text(_applied ? "DocumentAIReviewUndo" : "DocumentAIReviewAcceptAll");
        _dialog.CloseButtonText = done ? string.Empty : Text("LicenseCancel");
        // The primary button stays disabled until something is accepted, unless it means Done.
        _dialog.IsPrimaryButtonEnabled = !_busy && (done || _accepted.Count > 0);
        _dialog.IsSecondaryButtonEnabled = !_busy;
    }

    /// <summary>
    /// Strong paragraphs use 13 pt semibold, and the others use 12 pt normal.
    /// </summary>
    private static TextBlock Paragraph(string text, bool strong = false)
        => new()
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            FontSize = strong ? 13 : 12,
            FontWeight = strong ? FontWeights.SemiBold : FontWeights.Normal
        };

    /// <summary>
    /// The params array lets keys without arguments be called with just the key, which passes an
    /// empty array.
    /// </summary>
    private string Text(string key, params object[] arguments) => _text(key, arguments);
}
