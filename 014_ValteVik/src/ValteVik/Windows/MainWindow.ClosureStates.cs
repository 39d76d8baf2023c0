/*
 * Small nested classes hold the state that MainWindow's event handlers and deferred callbacks
 * need, with methods shaped to be passed as delegates. Step helpers match steps by id and detect
 * changed text. The rename state keeps the dialog's button and focus in step with its text box.
 * The library restore refocuses rows only while the captured view and items are still shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private sealed class StepTextComparison
    {
        public Guid id;
        public string value;

        internal bool IsStep(CaptureStep step) => step.Id == id;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when value differs from the
        /// normalized persisted text, or when a pending write exists and differs from value; e.g.
        /// value "a", persisted "a", writing "b" gives true.
        /// </summary>
        internal bool HasChanged(string persisted, string? writing) =>
            value != NormalizeStepText(persisted) || writing != null && value != writing;
    }

    private sealed class StepRowMatch
    {
        public ProjectStepItem row;

        internal bool IsRowStep(CaptureStep step) => step.Id == row.Id;
    }

    private sealed class RenameDialogState
    {
        public ContentDialog dialog;
        public TextBox textBox;

        /// <summary>
        /// A blank or whitespace-only name leaves the primary button disabled, so it cannot be
        /// confirmed.
        /// </summary>
        internal void UpdatePrimaryButton(object sender, TextChangedEventArgs e) =>
            dialog.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(textBox.Text);

        internal void FocusName(ContentDialog sender, ContentDialogOpenedEventArgs e)
        {
            textBox.Focus(FocusState.Programmatic);
            textBox.SelectAll();
        }
    }

    private sealed class LibraryFocusRestore
    {
        public ListViewBase view;
        public ProjectLibraryRow? anchor;
        public ProjectLibraryRow? focused;
        public MainWindow owner;
        public object items;

        /// <summary>
        /// IsCurrent is checked again after UpdateLayout, so a view or items source replaced in the
        /// meantime ends the restore. If the focused row has no realized container yet, focus is
        /// retried once at low dispatcher priority.
        /// </summary>
        internal void Restore()
        {
            if (!IsCurrent())
                return;
            view.UpdateLayout();
            if (!IsCurrent())
                return;
            if (anchor is not null)
                view.ScrollIntoView(anchor, ScrollIntoViewAlignment.Leading);
            if (focused is null)
                return;
            view.ScrollIntoView(focused);
            view.UpdateLayout();
            if (view.ContainerFromItem(focused) is Control)
            {
                FocusRow();
                return;
            }
            owner.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, FocusRow);
        }

        /// <summary>
        /// Reference comparisons tie the restore to the exact view and items object captured, so a
        /// new ItemsSource makes it stale even with equal rows.
        /// </summary>
        internal bool IsCurrent() =>
            !owner._windowClosed
            && owner.LibraryPanel.Visibility == Visibility.Visible
            && ReferenceEquals(view, owner.LibraryResultsView)
            && ReferenceEquals(view.ItemsSource, items);

        internal void FocusRow()
        {
            if (IsCurrent() && focused is not null && view.ContainerFromItem(focused) is Control container)
                container.Focus(FocusState.Programmatic);
        }
    }

    private sealed class LicenseDialogContext
    {
        public MainWindow owner;
        public string? notice;
        public Func<ExportEntitlement, bool>? canResumeDelivery;
        public bool teamOffer;

        internal Button CreateButton(string resource) =>
            SetLicenseActionText(new Button(), owner.LicenseText(resource));

        internal HyperlinkButton CreateLink(string resource) =>
            SetLicenseActionText(new HyperlinkButton(), owner.LicenseText(resource));
    }
}
