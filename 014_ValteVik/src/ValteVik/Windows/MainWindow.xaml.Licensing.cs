/*
 * Drives the licensing panel of the main window. ApplyPresentation turns a LicenseStatus and the
 * panel's own flags into the text, visibility and layout of every license control. The flags are
 * showActivation (the code entry form is open), activated (a success screen after activation) and
 * busy. RunActivationActionAsync locks the controls and runs one license operation at a time,
 * updates those flags from its result and then calls dwf.dvu.ApplyLicensePresentation.
 * viewRevision is shared by both async methods, so that a newer action makes an older
 * browser-launch failure stale.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Windows.Licensing;
using UiVisibility = Microsoft.UI.Xaml.Visibility;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private sealed partial class nv
    {
        /// <summary>
        /// Each branch below chooses a text key or a visibility from the status and flags alone, so
        /// calling this again with the same inputs gives the same view.
        /// </summary>
        internal void ApplyPresentation(LicenseStatus status)
        {
            var active = status.ActiveLicense;
            SetLicenseActionText(purchase, dwf.dvu.LicenseText(dwf.teamOffer
                ? "LicenseBuyTeam"
                : active is null
                    ? "LicenseBuy"
                    : active.IsTrial
                        ? "LicenseBuyPro"
                        : active.Tier == LicenseTier.Pro
                            ? "LicenseBuyTeam"
                            : "LicenseBuy"));
            // A success screen without an active license would show an empty licensee, so losing
            // the license ends it.
            if (active is null)
                activated = false;
            // editing is the normal status view: neither the code form nor the success screen is
            // showing. Most controls below appear only in this state.
            var editing = !showActivation && !activated;
            var fresh = dwf.canResumeDelivery?.Invoke(ExportAccess(status)) ?? false;
            var purchasePending = status.PendingLicense is not null;
            hero.Glyph = showActivation
                ? "\uE8D7"
                : active is null
                    ? "\uE916"
                    : "\uE73E";
            // The activation form and the success screen use the larger 60-point glyph. The plain
            // status view uses 48.
            hero.FontSize = showActivation || activated ? 60 : 48;
            dxb(root.Size.Width);
            purchase.Visibility = editing && active?.Tier != LicenseTier.Team &&
                !purchasePending
                ? UiVisibility.Visible
                : UiVisibility.Collapsed;
            // Title and detail come from the first match, checked in order: the form is open,
            // activation just succeeded, a license is active, a trial expired with a date, or none
            // of these.
            if (showActivation)
            {
                title.Text = dwf.dvu.LicenseText("LicenseActivationTitle");
                detail.Text = dwf.dvu.LicenseText("LicenseActivationDetail");
            }
            else if (activated)
            {
                title.Text = dwf.dvu.LicenseText(active?.Tier == LicenseTier.Team
                    ? "LicenseActivationSuccessTeam"
                    : "LicenseActivationSuccessPro");
                detail.Text = active?.LicensedTo ?? string.Empty;
            }
            else if (active is not null)
            {
                title.Text = dwf.dvu.LicenseText(active.IsTrial
                    ? "LicenseTrialActive"
                    : active.Tier == LicenseTier.Team
                        ? "LicenseActiveTeam"
                        : "LicenseActivePro");
                // Any ExpiresAt date, even on a non-trial license, selects the trial detail text
                // with a short culture date. Only licenses without an expiry use the tier-specific
                // detail.
                detail.Text = active.ExpiresAt?.ToString("d", CultureInfo.CurrentCulture) is { } expiresAt
                    ? dwf.dvu.LicenseText("LicenseTrialActiveDetail", expiresAt)
                    : dwf.dvu.LicenseText(active.Tier == LicenseTier.Team
                        ? "LicenseActiveTeamDetail"
                        : "LicenseActiveProDetail");
            }
            else if (status.ExpiredTrial?.ExpiresAt is { } expiredAt)
            {
                title.Text = dwf.dvu.LicenseText("LicenseTrialEnded");
                detail.Text = dwf.dvu.LicenseText(
                    "LicenseTrialEndedDetail",
                    expiredAt.ToString("d", CultureInfo.CurrentCulture));
            }
            else
            {
                title.Text = dwf.dvu.LicenseText(
                    purchasePending ? "LicensePending" : "LicensePurchaseTitle");
                // Precedence is storage unavailable, then validation error, then a pending device
                // release, then pending purchase versus plain purchase.
                detail.Text = status.StorageUnavailable
                    ? dwf.dvu.LicenseText("LicenseStorageUnavailable")
                    : status.ValidationError is { } validation
                        ? dwf.dvu.DescribeLicenseError(new LicenseActionError(null, validation, null))
                        : status.CanFinishDeviceRelease
                            ? dwf.dvu.LicenseText("LicenseReleasePendingDetail")
                            : dwf.dvu.LicenseText(purchasePending
                                ? "LicensePendingDetail"
                                : "LicensePurchaseDetail");
            }
            // An empty detail, such as a success screen with no LicensedTo, is collapsed and does
            // not leave a blank line.
            detail.Visibility = string.IsNullOrEmpty(detail.Text)
                ? UiVisibility.Collapsed
                : UiVisibility.Visible;
            seatDetails.Visibility = editing && active is not null
                ? UiVisibility.Visible
                : UiVisibility.Collapsed;
            if (active is not null)
            {
                licensee.Text = active.LicensedTo;
                AutomationProperties.SetName(licensee,
                    dwf.dvu.LicenseText("LicenseLicensedTo", active.LicensedTo));
                // With 5 seats and 7 used, the free count is Math.Max(0, 5 - 7) = 0 and never
                // negative. A single seat gets its own text with no counts.
                seats.Text = active.Seats == 1
                    ? dwf.dvu.LicenseText("LicenseSingleSeat")
                    : dwf.dvu.LicenseText("LicenseSeats", active.Seats, status.UsedSeats,
                        Math.Max(0, active.Seats - status.UsedSeats));
            }
            trialCountdown.Visibility = editing &&
                status.TrialDaysRemaining is not null
                    ? UiVisibility.Visible
                    : UiVisibility.Collapsed;
            trialCountdown.Text = status.TrialDaysRemaining switch
            {
                0 => dwf.dvu.LicenseText("LicenseTrialLastDay"),
                { } days => dwf.dvu.LicenseText("LicenseTrialRemaining", days),
                null => string.Empty
            };
            dxc(message.Text);
            // If delivery can resume and the message is exactly dwf.notice, that message is
            // hidden.
            if (fresh && message.Text == dwf.notice)
                message.Visibility = UiVisibility.Collapsed;
            benefits.Visibility = editing && active is null && !purchasePending
                ? UiVisibility.Visible
                : UiVisibility.Collapsed;
            fields.Visibility = showActivation
                ? UiVisibility.Visible
                : UiVisibility.Collapsed;
            // With no license and no pending purchase, the enter button sits beside its label in
            // column 1. Otherwise the label is hidden and the button spans both columns,
            // stretched.
            var activationWithoutPurchase = active is null && !purchasePending;
            SetLicenseActionText(enter, dwf.dvu.LicenseText(
                activationWithoutPurchase ? "LicenseEnterCode" : "LicenseEnterOtherCode"));
            enterLabel.Visibility = activationWithoutPurchase
                ? UiVisibility.Visible
                : UiVisibility.Collapsed;
            enter.HorizontalContentAlignment = activationWithoutPurchase
                ? HorizontalAlignment.Left
                : HorizontalAlignment.Stretch;
            Grid.SetColumn(enter, activationWithoutPurchase ? 1 : 0);
            Grid.SetColumnSpan(enter, activationWithoutPurchase ? 1 : 2);
            enterRow.Visibility = editing ? UiVisibility.Visible : UiVisibility.Collapsed;
            retry.Visibility = editing && purchasePending
                ? UiVisibility.Visible
                : UiVisibility.Collapsed;
            SetLicenseActionText(release, dwf.dvu.LicenseText(status.CanFinishDeviceRelease
                ? "LicenseFinishRelease"
                : "LicenseRelease"));
            release.Visibility = editing &&
                (active is not null || status.CanFinishDeviceRelease)
                    ? UiVisibility.Visible
                    : UiVisibility.Collapsed;
            previousRelease.Visibility =
                !showActivation && status.CanFinishPreviousDeviceRelease
                    ? UiVisibility.Visible
                    : UiVisibility.Collapsed;
            removalDetail.Text = dwf.dvu.LicenseText(status.CanFinishPreviousDeviceRelease
                ? "LicenseRemoveWithPreviousConfirm"
                : "LicenseRemoveConfirm");
            remove.Visibility = editing && (active is not null || purchasePending ||
                                            status.ExpiredTrial is not null ||
                                            status.ValidationError is not null ||
                                            status.StorageUnavailable)
                ? UiVisibility.Visible
                : UiVisibility.Collapsed;
            // This only ever collapses the removal confirmation. Its visible state is left to
            // whatever opened it.
            if (!editing || remove.Visibility == UiVisibility.Collapsed)
                removal.Visibility = UiVisibility.Collapsed;
            SetLicenseActionText(done, dwf.dvu.LicenseText(activated
                ? "LicenseActivationDone"
                : "LicenseContinueDelivery"));
            // && binds tighter than ||: this reads activated || (editing && fresh).
            done.Visibility = activated || editing && fresh
                ? UiVisibility.Visible
                : UiVisibility.Collapsed;
            // This reads editing || (activated && CanFinishPreviousDeviceRelease), so the success
            // screen keeps manage only while an earlier device release can still be finished.
            manage.Visibility = editing ||
                activated && status.CanFinishPreviousDeviceRelease
                    ? UiVisibility.Visible
                    : UiVisibility.Collapsed;
        }

        internal async Task LaunchFromDialogAsync(Uri destination, string failure)
        {
            // Taking a new revision here lets a later action mark this launch's failure as stale.
            var revision = ++viewRevision;
            // The failure text is shown only if the launch failed, the window is still open, no
            // other action raised viewRevision during the await, and no operation is running.
            if (!await dwf.dvu.TryLaunchApplicationUriAsync(destination) && !dwf.dvu._windowClosed &&
                revision == viewRevision && !busy)
            {
                formValidation = false;
                dxc(dwf.dvu.LicenseText(failure));
            }
        }

        internal async Task RunActivationActionAsync(
            Func<Task<LicenseActionError?>> operation,
            bool removing,
            bool activating,
            string? success)
        {
            // This guard means at most one operation runs at a time, and none starts after the
            // window has closed.
            if (busy || dwf.dvu._windowClosed) return;
            busy = true;
            // Raising the revision keeps a pending LaunchFromDialogAsync failure from overwriting
            // this operation's messages.
            ++viewRevision;
            foreach (Control control in controls) control.IsEnabled = false;
            dxc(dwf.dvu.LicenseText("LicenseBusy"));
            try
            {
                var error = await operation();
                if (dwf.dvu._windowClosed) return;
                // The operation counts as done when there is no error, when the local error is
                // NoLicense, or when a removal returns an activation error. In those cases the
                // typed key is cleared, the form closes, and the success screen opens only for
                // activations.
                if (error is null || error.Local == LocalLicenseError.NoLicense ||
                    (removing && error.Activation is not null))
                { key.Password = string.Empty; showActivation = false; activated = activating; }
                // A removal with an activation error gets the removed-offline text instead of the
                // error description. A null success key leaves the message empty.
                dxc(error is null
                    ? (success is null ? string.Empty : dwf.dvu.LicenseText(success))
                    : removing && error.Activation is not null
                        ? dwf.dvu.LicenseText("LicenseRemovedOffline")
                        : dwf.dvu.DescribeLicenseError(error));
                dwf.dvu.ApplyLicensePresentation();
            }
            catch (OperationCanceledException) when (dwf.dvu._lifetimeCancellation.IsCancellationRequested) { }
            finally
            {
                // The finally block runs even after the early return or a cancellation, so busy is
                // always released. Controls are re-enabled only while the window is open.
                busy = false;
                if (!dwf.dvu._windowClosed)
                {
                    foreach (Control control in controls) control.IsEnabled = true;
                    // After an activation succeeds, focus moves to the continue button when it is
                    // shown.
                    if (done.Visibility == UiVisibility.Visible)
                        done.Focus(FocusState.Programmatic);
                }
            }
        }
    }
}
