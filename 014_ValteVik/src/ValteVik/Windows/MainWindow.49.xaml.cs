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
    private sealed partial class mc
    {
        internal void SelectDetail(object sender, RoutedEventArgs e)
        {
            dsa.detail = level;
            // Only the clicked toggle stays checked, so the detail options behave like radio
            // buttons.
            foreach (var option in dsa.detailChoices.Children.OfType<ToggleButton>())
                option.IsChecked = ReferenceEquals(choice, option);
        }
    }

    private sealed class StepTextComparison
    {
        public Guid id;
        public string value;

        internal bool IsStep(CaptureStep step) => step.Id == id;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the text counts as changed when it differs from the
        /// normalized persisted text, or when a write is pending and it differs from that write. A
        /// null writing means only the persisted text is compared.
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

        internal void UpdatePrimaryButton(object sender, TextChangedEventArgs e) =>
            dialog.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(textBox.Text);

        /// <summary>
        /// Selecting all on open lets typing replace the existing name.
        /// </summary>
        internal void FocusName(ContentDialog sender, ContentDialogOpenedEventArgs e)
        {
            textBox.Focus(FocusState.Programmatic);
            textBox.SelectAll();
        }
    }

    private sealed class LibraryDeletionSelection
    {
        public IReadOnlySet<string> selectedPaths;
        public MainWindow owner;
        public ProjectLibraryItem[] pending;

        internal bool IsSelected(ProjectLibraryRow row) => selectedPaths.Contains(row.ManifestPath);
    }

    private sealed class LibraryDeletionPrompt
    {
        public CancellationTokenSource reviewCancellation;
        public IReadOnlySet<Guid> busy;
        public TextBlock details;
        public ContentDialog confirmation;
        public ProgressRing progress;
        public LibraryDeletionSelection selection;

        internal async Task<ProjectLibraryDeletionReview?> ReviewAsync()
        {
            var owner = selection.owner;
            var token = reviewCancellation.Token;
            try
            {
                // The token is passed to both the review and Task.Run, so a cancel before the task
                // starts skips the review.
                var review = await Task.Run(() => owner._projectLibrary.ReviewDeletionAsync(selection.pending, busy, token), token);
                // A cancelled review or a closed window leaves the dialog untouched, and the
                // finished review is dropped.
                if (token.IsCancellationRequested || owner._windowClosed)
                    return null;
                var count = review.Projects.Count;
                var lines = new List<string>();
                if (count > 0)
                {
                    // At most five names are listed. For example, 8 projects show 5 names and a
                    // "more" line for 3.
                    lines.AddRange(review.Projects.Take(5).Select(project => project.Name));
                    if (count > 5)
                        lines.Add(owner.LicenseText("LibraryDeleteMore", count - 5));
                    lines.Add("\n" + owner.LicenseText("LibraryDeleteConfirmMessage"));
                }
                if (review.BusyCount > 0 || review.FailedCount > 0)
                    lines.Add("\n" + owner.LicenseText("LibraryDeleteIncompleteMessage", review.BusyCount, review.FailedCount));
                // When nothing is deletable, the first line starts with a newline, and TrimStart
                // removes it.
                details.Text = string.Join("\n", lines).TrimStart();
                confirmation.Title = count == 0
                    ? owner.LicenseText("LibraryDeleteIncompleteTitle")
                    : owner.LicenseText("LibraryDeleteConfirmTitle", count);
                // ContentDialog hides a button whose text is empty, so with nothing to delete only
                // the close button remains.
                confirmation.IsPrimaryButtonEnabled = count > 0;
                if (count == 0)
                    confirmation.PrimaryButtonText = string.Empty;
                return review;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // This is reached only when this review's own token was cancelled. Any other
                // cancellation falls to the general catch and is shown as a failure.
                return null;
            }
            catch (Exception error)
            {
                if (!token.IsCancellationRequested && !owner._windowClosed)
                {
                    details.Text = owner.LicenseText("LibraryDeleteFailed", error.Message);
                    confirmation.PrimaryButtonText = string.Empty;
                    confirmation.Title = owner.LicenseText("LibraryDeleteIncompleteTitle");
                }
                return null;
            }
            finally
            {
                // The progress ring is hidden in every outcome, unless the window has already
                // closed.
                if (!owner._windowClosed)
                {
                    progress.IsActive = false;
                    progress.Visibility = Visibility.Collapsed;
                }
            }
        }
    }

    private sealed class LibraryFocusRestore
    {
        public ListViewBase view;
        public ProjectLibraryRow? anchor;
        public ProjectLibraryRow? focused;
        public MainWindow owner;
        public object items;

        internal void Restore()
        {
            if (!IsCurrent())
                return;
            view.UpdateLayout();
            // Layout can run handlers that hide the panel or swap the source, so the state is
            // checked again after it.
            if (!IsCurrent())
                return;
            // The anchor is scrolled to the top first to keep the viewport position. Then the
            // focused row is brought into view if it lies outside it.
            if (anchor is not null)
                view.ScrollIntoView(anchor, ScrollIntoViewAlignment.Leading);
            if (focused is null)
                return;
            view.ScrollIntoView(focused);
            view.UpdateLayout();
            // A virtualized list has a container only for realized rows. If the row isn't realized
            // yet, focusing waits for a low-priority dispatcher pass after layout.
            if (view.ContainerFromItem(focused) is Control)
            {
                FocusRow();
                return;
            }
            owner.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, FocusRow);
        }

        /// <summary>
        /// A restore is stale once the window has closed, the panel is hidden, the results view is
        /// replaced or its items source is swapped.
        /// </summary>
        internal bool IsCurrent() =>
            !owner._windowClosed
            && owner.LibraryPanel.Visibility == Visibility.Visible
            && ReferenceEquals(view, owner.LibraryResultsView)
            && ReferenceEquals(view.ItemsSource, items);

        internal void FocusRow()
        {
            // State is checked again here because the window, panel or items may change between
            // enqueueing and running.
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

    private sealed partial class nv
    {
        public ContentDialog dialog;
        public bool busy;
        public TextBox email;
        public PasswordBox key;
        public bool oversizedKey;
        public TextBox emailAgain;
        public bool formValidation;
        public bool showActivation;
        public int viewRevision;
        public StackPanel removal;
        public HyperlinkButton enter;
        public bool deliveryConfirmed;
        public bool activated;
        public Button confirm;
        public Button remove;
        public Grid content;
        public TextBlock message;
        public TextBlock formMessage;
        public Control[] controls;
        public Button done;
        public Button purchase;
        public FontIcon hero;
        public XamlRoot root;
        public TextBlock title;
        public TextBlock detail;
        public StackPanel seatDetails;
        public TextBlock licensee;
        public TextBlock seats;
        public TextBlock trialCountdown;
        public StackPanel benefits;
        public StackPanel fields;
        public TextBlock enterLabel;
        public Grid enterRow;
        public Button retry;
        public Button release;
        public Button previousRelease;
        public TextBlock removalDetail;
        public HyperlinkButton manage;
        public LicenseDialogContext context;

        internal void HideDialog(object sender, RoutedEventArgs e) => dialog.Hide();

        internal void EscapeInvoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            // Escape is always marked handled so the dialog's own escape handling never runs.
            // While busy, the key does nothing.
            args.Handled = true;
            if (!busy)
                dialog.Hide();
        }

        /// <summary>
        /// Closing is blocked while an operation runs, but never after the window has closed, so
        /// shutdown isn't held up.
        /// </summary>
        internal void DialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args) =>
            args.Cancel = busy && !context.owner._windowClosed;

        internal void DialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs e) =>
            email.Focus(FocusState.Programmatic);

        internal async void PurchaseClicked(object sender, RoutedEventArgs e) =>
            await dxf(LicensePurchasePage, "LicensePurchaseUnavailable");

        internal async void ManageClicked(object sender, RoutedEventArgs e) =>
            await dxf(LicenseManagementPage, "LicenseActivationLinkUnavailable");

        internal async void PurchasePageClicked(object sender, RoutedEventArgs e) =>
            await dxf(LicensePurchasePage, "LicenseActivationLinkUnavailable");

        internal async void ManagePageClicked(object sender, RoutedEventArgs e) =>
            await dxf(LicenseManagementPage, "LicenseActivationLinkUnavailable");

        internal void EmailChanged(object sender, TextChangedEventArgs e) => ClearFormValidationOnEdit();

        internal void EmailAgainChanged(object sender, TextChangedEventArgs e) => ClearFormValidationOnEdit();

        internal void KeyChanged(object sender, RoutedEventArgs e)
        {
            // Setting Password below raises this handler again with an empty box. Returning here
            // keeps the oversize flag and its message instead of recomputing them from the cleared
            // text. Edits are also ignored while busy.
            if (busy || key.Password.Length == 0 && oversizedKey)
                return;
            oversizedKey = LicenseActivationForm.KeyExceedsLimit(key.Password);
            if (oversizedKey)
            {
                key.Password = string.Empty;
                SetFormValidation("LicenseInvalidFormat");
                return;
            }
            ClearFormValidationOnEdit();
        }

        internal async void ActivateClicked(object sender, RoutedEventArgs e)
        {
            var first = email.Text.Trim();
            var second = emailAgain.Text.Trim();
            var serial = key.Password.Trim();
            // A null result means the form passes; otherwise it is the resource key of the message
            // to show.
            var validationResource = LicenseActivationForm.ValidationResource(first, second, serial, oversizedKey);
            if (validationResource is not null)
            {
                SetFormValidation(validationResource);
                return;
            }
            formValidation = false;
            await dxg(() => context.owner._licenseManager.ActivateAsync(first, serial, context.owner._lifetimeCancellation.Token), activating: true);
        }

        internal void EnterClicked(object sender, RoutedEventArgs e)
        {
            showActivation = true;
            viewRevision++;
            formValidation = oversizedKey = false;
            // Switching to the form also drops any open removal confirmation.
            removal.Visibility = Visibility.Collapsed;
            SetMessage(string.Empty);
            dxh(context.owner._licenseManager.Current);
            email.Focus(FocusState.Programmatic);
        }

        internal void BackClicked(object sender, RoutedEventArgs e)
        {
            showActivation = false;
            viewRevision++;
            formValidation = oversizedKey = false;
            // The key isn't kept once the user leaves the form.
            key.Password = string.Empty;
            SetMessage(context.notice ?? string.Empty);
            dxh(context.owner._licenseManager.Current);
            enter.Focus(FocusState.Programmatic);
        }

        internal void DoneClicked(object sender, RoutedEventArgs e)
        {
            // Without a callback, delivery is never confirmed. The dialog closes on confirmed
            // delivery or after activation; otherwise the view is refreshed.
            deliveryConfirmed = context.canResumeDelivery?.Invoke(context.owner.CurrentExportEntitlement()) ?? false;
            if (deliveryConfirmed || activated)
            {
                dialog.Hide();
                return;
            }
            dxh(context.owner._licenseManager.Current);
        }

        internal async void RetryClicked(object sender, RoutedEventArgs e) =>
            await dxg(() => context.owner._licenseManager.RetryActivationAsync(context.owner._lifetimeCancellation.Token));

        internal async void ReleaseClicked(object sender, RoutedEventArgs e) =>
            await dxg(() => context.owner._licenseManager.ReleaseAsync(context.owner._lifetimeCancellation.Token));

        internal async void PreviousReleaseClicked(object sender, RoutedEventArgs e) =>
            await dxg(() => context.owner._licenseManager.RetryPreviousDeviceReleaseAsync(context.owner._lifetimeCancellation.Token),
                success: "LicensePreviousReleaseCompleted");

        internal void RemoveClicked(object sender, RoutedEventArgs e)
        {
            removal.Visibility = Visibility.Visible;
            confirm.Focus(FocusState.Programmatic);
        }

        internal void CancelRemovalClicked(object sender, RoutedEventArgs e)
        {
            removal.Visibility = Visibility.Collapsed;
            remove.Focus(FocusState.Programmatic);
        }

        internal async void ConfirmRemovalClicked(object sender, RoutedEventArgs e)
        {
            // The confirmation panel closes before the removal starts.
            removal.Visibility = Visibility.Collapsed;
            await dxg(() => context.owner._licenseManager.RemoveAsync(context.owner._lifetimeCancellation.Token), removing: true);
        }

        internal void UpdateContentWidth(double windowWidth)
        {
            var width = showActivation || activated ? 400 : 440;
            // Example: a 600 wide window in the non-form view gives min(440, 564) - 50 = 390. A 60
            // wide window gives 24 - 50, which is clamped to 1.
            content.Width = Math.Max(1d, Math.Min(width, windowWidth - 36d) - 50d);
        }

        internal void SetMessage(string text)
        {
            message.Text = text;
            formMessage.Text = text;
            // Both blocks hold the text, but only the one for the current view is shown. Empty
            // text hides both.
            message.Visibility = !showActivation && text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            formMessage.Visibility = showActivation && text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void SetFormValidation(string? resource)
        {
            formValidation = resource is not null;
            SetMessage(resource is null ? string.Empty : context.owner.LicenseText(resource));
        }

        internal void ClearFormValidationOnEdit()
        {
            // This clears only a validation message. An oversize message stays until the key
            // changes, and nothing changes while busy.
            if (showActivation && !busy && !oversizedKey && formValidation)
                SetFormValidation(null);
        }
    }
}
