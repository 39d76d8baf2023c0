/*
 * Builds a licence-management dialog entirely in code and wires the settings-page licence section
 * to it. ShowLicenseCenterAsync first initializes the licence manager and then creates every
 * control once. A local Render function shows, hides and relabels those controls from a
 * LicenseStatus. Render is also published through _refreshLicenseDialog, so code outside the
 * dialog can redraw it while it is open. Action buttons go through RunLicenseActionAsync, which
 * allows one licence operation at a time through the busy and _activationInFlight flags and
 * renders again when it finishes. The method returns true only when the user picks the
 * continue-delivery button.
 */
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using PointerDeviceType = Microsoft.UI.Input.PointerDeviceType;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using Microsoft.Windows.ApplicationModel.Resources;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

// Disambiguate Window type
using Window = Microsoft.UI.Xaml.Window;
using Application = Microsoft.UI.Xaml.Application;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Color = Windows.UI.Color;
using FlowDirection = Microsoft.UI.Xaml.FlowDirection;
using GridLength = Microsoft.UI.Xaml.GridLength;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using TextWrapping = Microsoft.UI.Xaml.TextWrapping;
namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private async Task<bool> ShowLicenseCenterAsync(
        string? notice = null,
        bool teamOffer = false,
        bool startsInActivation = false,
        Func<ExportEntitlement, bool>? canResumeDelivery = null)
    {
        // Re-entry guard. A second call while the dialog is open, or any call after the window has
        // closed, returns false without building anything. The flag is set before the try so that
        // the finally block always clears it, including on the early returns below.
        if (_windowClosed || _licenseDialogOpen) return false;
        _licenseDialogOpen = true;
        try
        {
            // Initialization is awaited before any status is read, so the first Render sees the
            // manager's current state. Because the wait can be long, the window-closed flag and
            // the XamlRoot are checked again right after it, and the method returns false if
            // either has gone.
            await _licenseManager.InitializeAsync(_lifetimeCancellation.Token);
            if (_windowClosed || RootLayout.XamlRoot is not { } root) return false;
            ApplyLicensePresentation();
            var title = new TextBlock { FontSize = 24, TextWrapping = TextWrapping.Wrap,
                TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center, FontWeight = FontWeights.SemiBold };
            // The indexer throws if the LicenseSecondaryCopyStyle resource is missing, so that key
            // must exist in the application resources before this dialog opens.
            var secondary = (Style)Application.Current.Resources["LicenseSecondaryCopyStyle"];
            var hero = new FontIcon { FontSize = 48, HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 8, 0, 2) };
            var detail = new TextBlock { Style = secondary, FontSize = 13.5,
                TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center };
            var licensee = new TextBlock { FontSize = 15, TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = FontWeights.SemiBold };
            var seats = new TextBlock { Style = secondary, TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center };
            // Licensee and seat lines are grouped in one panel so they share spacing and take
            // their flow direction together in Render.
            var seatDetails = new StackPanel { Spacing = 8, Margin = new Thickness(0, 4, 0, 0) };
            seatDetails.Children.Add(licensee);
            seatDetails.Children.Add(seats);
            // The notice passed by the caller becomes the initial message text. A null notice
            // yields an empty Run, and the scroll callback later collapses message when its only
            // inline is that empty Run.
            var message = new TextBlock { Text = notice ?? string.Empty, TextWrapping = TextWrapping.Wrap };
            var formMessage = new TextBlock { TextWrapping = TextWrapping.Wrap };
            // Both message blocks are polite live regions, so screen readers announce changes to
            // them without interrupting. The automation ids let UI tests find them.
            AutomationProperties.SetLiveSetting(message, AutomationLiveSetting.Polite);
            AutomationProperties.SetAutomationId(message, "LicenseNotice");
            AutomationProperties.SetLiveSetting(formMessage, AutomationLiveSetting.Polite);
            AutomationProperties.SetAutomationId(formMessage, "LicenseActivationNotice");
            var trialCountdown = new TextBlock { Style = secondary,
                TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center };
            var benefits = BuildLicenseBenefits();
            var email = new TextBox { Header = LicenseText("LicenseEmail"),
                MaxLength = 254, MinHeight = 36 };
            var emailAgain = new TextBox { Header = LicenseText("LicenseEmailAgain"),
                MaxLength = 254, MinHeight = 36 };
            // The key is entered in a PasswordBox, so it is never shown in clear text.
            // NormalizeKeyInput compares its length against LicenseManager.KeyCharacterLimit.
            var key = new PasswordBox { Header = LicenseText("LicenseKey"),
                MaxLength = 65537, MinHeight = 36 };
            AutomationProperties.SetAutomationId(email, "LicenseActivationEmail");
            AutomationProperties.SetAutomationId(emailAgain, "LicenseActivationEmailAgain");
            AutomationProperties.SetAutomationId(key, "LicenseActivationKey");
            AutomationProperties.SetHelpText(key, LicenseText("LicenseKeyHelp"));
            var activate = MakeButton("LicenseActivate");
            var retry = MakeButton("LicenseRetry");
            var release = MakeButton("LicenseRelease");
            AutomationProperties.SetAutomationId(release, "LicenseReleaseDevice");
            var previousRelease = MakeButton("LicenseRetryPreviousRelease");
            AutomationProperties.SetAutomationId(previousRelease, "LicenseRetryPreviousRelease");
            var remove = MakeButton("LicenseRemove");
            var enter = ManageButton("LicenseEnterCode");
            var back = MakeButton("LicenseActivationBack");
            var done = MakeButton("LicenseActivationDone");
            AutomationProperties.SetAutomationId(done, "LicenseContinueDelivery");
            var removalDetail = new TextBlock { TextWrapping = TextWrapping.Wrap };
            var confirm = MakeButton("LicenseRemoveButton");
            var cancel = MakeButton("LicenseCancel");
            // The removal-confirmation panel starts collapsed. Render shows it only while
            // _removalConfirmationPending is set, and it pairs cancel with confirm in two equal
            // columns.
            var removal = new StackPanel { Spacing = 8, Visibility = Visibility.Collapsed };
            removal.Children.Add(removalDetail);
            removal.Children.Add(LicenseActionPair(cancel, confirm));
            AutomationProperties.SetAutomationId(enter, "LicenseEnterCode");
            AutomationProperties.SetAutomationId(activate, "LicenseActivationSubmit");
            AutomationProperties.SetAutomationId(back, "LicenseActivationBack");
            AutomationProperties.SetAutomationId(confirm, "LicenseConfirmRemoval");
            AutomationProperties.SetAutomationId(cancel, "LicenseCancelRemoval");
            AutomationProperties.SetAutomationId(remove, "LicenseRemoveDevice");
            // The activation form holds the store and account links, both email boxes, the key,
            // its help text, the validation message and the back/activate pair. Render shows or
            // hides the whole form through this one panel's Visibility.
            var fields = new StackPanel { Spacing = 8 };
            var store = ManageButton("LicenseActivationStore");
            var manageAccount = ManageButton("LicenseActivationManage");
            AutomationProperties.SetAutomationId(store, "LicenseActivationStore");
            AutomationProperties.SetAutomationId(manageAccount, "LicenseActivationManage");
            fields.Children.Add(LicenseActionPair(store, manageAccount));
            fields.Children.Add(email);
            fields.Children.Add(emailAgain);
            fields.Children.Add(key);
            var keyHelp = new TextBlock { Text = LicenseText("LicenseKeyHelp"), Style = secondary };
            AutomationProperties.SetAutomationId(keyHelp, "LicenseActivationKeyHelp");
            fields.Children.Add(keyHelp);
            fields.Children.Add(formMessage);
            fields.Children.Add(LicenseActionPair(back, activate));
            // Content order is fixed here: status header, countdown, message, benefits, form, then
            // the action buttons. Update relies on that order when it picks which quick actions
            // get extra top and bottom margin.
            var content = new StackPanel { Spacing = 12 };
            content.Children.Add(hero); content.Children.Add(title);
            content.Children.Add(detail); content.Children.Add(seatDetails);
            content.Children.Add(trialCountdown); content.Children.Add(message);
            content.Children.Add(benefits); content.Children.Add(fields);
            var purchase = MakeButton("LicenseBuy");
            AutomationProperties.SetAutomationId(purchase, "LicensePurchase");
            // The accent style is applied only if the resource exists and really is a Style.
            // Without it, activate, done and purchase keep the default button look instead of
            // failing.
            if (Application.Current.Resources.TryGetValue("AccentButtonStyle", out var style)
                && style is Style accent) activate.Style = done.Style = purchase.Style = accent;
            content.Children.Add(done); content.Children.Add(purchase); content.Children.Add(retry);
            content.Children.Add(release); content.Children.Add(previousRelease); content.Children.Add(remove);
            content.Children.Add(removal);
            var enterLabel = new TextBlock { Text = LicenseText("LicenseHaveCode"),
                VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap,
                TextAlignment = Microsoft.UI.Xaml.TextAlignment.Right };
            var enterRow = LicenseActionPair(enterLabel, enter);
            content.Children.Add(enterRow);
            var manage = ManageButton("LicenseManage");
            AutomationProperties.SetAutomationId(manage, "LicenseManage");
            content.Children.Add(manage);
            // Horizontal scrolling is disabled so that long text wraps inside the dialog width
            // instead of widening the content. Only vertical scrolling remains.
            var scroll = new ScrollViewer { Content = content,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                HorizontalScrollMode = ScrollMode.Disabled,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
            AutomationProperties.SetAutomationId(scroll, "LicenseCenterScroll");
            var close = MakeButton("LicenseClose");
            AutomationProperties.SetAutomationId(close, "LicenseClose");
            // The first row takes the remaining height for the scroll area. The Auto second row
            // keeps the close button pinned below it, outside the scrolled content.
            var layout = new Grid { RowSpacing = 12 };
            layout.RowDefinitions.Add(new RowDefinition());
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.Children.Add(scroll);
            Grid.SetRow(close, 1);
            layout.Children.Add(close);
            var dialog = new ContentDialog { XamlRoot = root, Content = layout };
            // busy is true while a licence operation runs. SetBusy sets it, the Escape handler and
            // the upgrade handler read it, and RunLicenseActionAsync checks it before starting.
            var busy = false;
            close.Click += (_, _) => dialog.Hide();
            // Escape is scoped to this dialog and ignored while busy, so the dialog cannot be
            // dismissed halfway through an operation. The close button is disabled at the same
            // time because it is in the controls array.
            var escape = new KeyboardAccelerator { Key = global::Windows.System.VirtualKey.Escape, ScopeOwner = dialog };
            escape.Invoked += (_, args) =>
            {
                if (!busy)
                {
                    dialog.Hide();
                    args.Handled = true;
                }
            };
            dialog.KeyboardAccelerators.Add(escape);
            AutomationProperties.SetAutomationId(dialog, "LicenseCenterDialog");
            AutomationProperties.SetName(dialog, LicenseText("LicenseTitle"));
            // Per-dialog state captured by the local functions and handlers. showActivation
            // switches between the summary view and the activation form. activated becomes true
            // after a successful activate call. formValidation marks a failed form check.
            // deliveryConfirmed becomes the method's return value.
            var showActivation = startsInActivation;
            var activated = false;
            var oversizedKey = false;
            var formValidation = false;
            var deliveryConfirmed = false;
            var viewRevision = 0;
            // Every control listed here is disabled while busy. Controls created later in Update,
            // such as the upgrade button, are not in the list and check busy themselves.
            var controls = new Control[]
            {
                email, emailAgain, key, activate, enter, back, done, retry, release,
                previousRelease, remove, confirm, cancel, purchase, manage, store, manageAccount, close
            };
            // Sets the busy flag and flips IsEnabled on every control in the array in one pass.
            // Calls must be paired, with true before an operation and false in a finally block, or
            // the dialog stays disabled.
            void SetBusy(bool value)
            {
                busy = value;
                foreach (var control in controls) control.IsEnabled = !value;
            }
            // Clears formValidation. A completed activation also clears the oversized-key flag. A
            // flag that is still set is recomputed from the key's current length, so it stays true
            // only while the key remains over KeyCharacterLimit.
            void NormalizeKeyInput()
            {
                formValidation = false;
                if (activated) activated = oversizedKey = false;
                if (oversizedKey) oversizedKey = key.Password.Length > LicenseManager.KeyCharacterLimit;
            }
            // Redraws the whole dialog from one status. It first collapses or clears every action
            // button, then sets title and detail, then picks exactly one action layout. The order
            // of that choice is: pending removal confirmation, store unavailable, licensed and not
            // just activated, summary view, activation form. It ends by calling Update for icons,
            // colours, countdown and sizing.
            void Render(LicenseStatus status)
            {
                LicenseVisualState = status;
                // ApplyLicensePresentation redraws this dialog through _refreshLicenseDialog, so it
                // runs only for a status the window does not show yet (no render loop).
                if (status != _presentedLicenseStatus) ApplyLicensePresentation();
                // The main window's store link is relabelled whenever the dialog renders. It is
                // collapsed when the licence already allows use or when no store is available.
                LicenseStoreLinkButton.Content = StorePurchaseToken.HasToken
                    ? LicenseText("LicenseCompletePurchase") : _licenseManager.BuyLabel;
                LicenseStoreLinkButton.Visibility = status.IsAllowed || !_licenseManager.StoreAvailable
                    ? Visibility.Collapsed : Visibility.Visible;
                // Every action button starts hidden with an empty label on each render, so a
                // button left visible by an earlier status cannot carry over into the new one.
                Reset(done, false); Reset(retry, false); Reset(release, false);
                Reset(previousRelease, false); Reset(remove, false); Reset(confirm, false); Reset(cancel, false);
                purchase.Visibility = Visibility.Collapsed;
                manage.Visibility = Visibility.Collapsed;
                removal.Visibility = Visibility.Collapsed;
                fields.Visibility = enter.Visibility = back.Visibility = Visibility.Collapsed;
                seats.Visibility = Visibility.Collapsed;

                // Title and detail are chosen from the licence state only when no activation has
                // just succeeded. After a success none of these branches run, so the text keeps
                // whatever was set before unless a later step below replaces it. Any state not
                // named here falls back to the status's own Title and Detail.
                if (!activated && status.State == LicenseState.Unknown) (title.Text, detail.Text) = (
                    LicenseText("LicenseTitle"),
                    status.AccountManagementAvailable
                        ? LicenseText("LicenseCenterSignedInDetail")
                        : LicenseText("LicenseCenterDetail"));
                else if (!activated && status.State == LicenseState.SubscriptionActive) (title.Text, detail.Text) = (
                    LicenseText("LicenseActiveTitle"), LicenseText("LicenseSubscriptionActiveDetail"));
                else if (!activated && status.State == LicenseState.SubscriptionPastDue) (title.Text, detail.Text) = (
                    LicenseText("LicenseGraceTitle"), LicenseText("LicenseSubscriptionGraceDetail"));
                else if (!activated && status.State == LicenseState.LifetimeOnly) (title.Text, detail.Text) = (
                    LicenseText("LicenseLifetimeUpgradeTitle"), LicenseText("LicenseLifetimeUpgradeDetail"));
                else if (!activated && status.State == LicenseState.SupportEnded) (title.Text, detail.Text) = (
                    LicenseText("LicenseSupportEndedTitle"), LicenseText("LicenseSupportEndedDetail"));
                else if (!activated && status.State == LicenseState.Unlicensed) (title.Text, detail.Text) = (
                    LicenseText("LicenseUnlicensedTitle"), LicenseText("LicenseUnlicensedDetail"));
                else if (!activated && status.State == LicenseState.DeviceLimitReached) (title.Text, detail.Text) = (
                    LicenseText("LicenseDeviceLimitTitle"), LicenseText("LicenseDeviceLimitDetail"));
                else if (!activated && status.State == LicenseState.ChallengeRequired) (title.Text, detail.Text) = (
                    LicenseText("LicenseReverifyTitle"), LicenseText("LicenseReverifyDetail"));
                else if (!activated) (title.Text, detail.Text) = (status.Title, status.Detail);
                // The pattern combinators bind first, so this reads as: not activated, and state
                // is Unknown, Unlicensed, DeviceLimitReached or ChallengeRequired, and the device
                // had a previous activation. Only then is the retry-previous-release action
                // offered.
                if (!activated && status.State is LicenseState.Unknown or LicenseState.Unlicensed or
                    LicenseState.DeviceLimitReached or LicenseState.ChallengeRequired &&
                    _licenseManager.HadPreviousActivationOnDevice) {
                    detail.Text = LicenseText("LicenseRetryPreviousDetail");
                    AutomationProperties.SetName(previousRelease, LicenseText("LicenseReleasePrevious"));
                    previousRelease.Visibility = Visibility.Visible;
                }
                // Missing local commerce overrides the title and detail chosen above. When
                // commerce is available but the status does not allow use, recordFields fills in
                // the form values.
                if (!status.LocalCommerceAvailable) {
                    title.Text = LicenseText("LicenseStoreUnavailableTitle");
                    detail.Text = LicenseText("LicenseStoreUnavailableDetail");
                } else if (!status.IsAllowed) recordFields();

                // A pending removal confirmation takes precedence over every other layout. It
                // replaces title and detail and shows only the cancel/confirm pair, so the user
                // must answer it before anything else is offered.
                if (_removalConfirmationPending)
                {
                    (title.Text, detail.Text) = (
                        LicenseText("LicenseRemoveConfirmTitle"), LicenseText("LicenseRemoveConfirmDetail"));
                    AutomationProperties.SetName(confirm,
                        LicenseText("LicenseRemoveButton"));
                    AutomationProperties.SetName(cancel,
                        LicenseText("LicenseCancel"));
                    removalDetail.Text = LicenseText("LicenseRemoveConfirmWarning");
                    removal.Visibility = Visibility.Visible;
                }
                else if (!status.LocalCommerceAvailable)
                {
                    Show(cancel, LicenseText("LicenseClose"), true);
                }
                else if (status.IsAllowed && !activated)
                {
                    title.Text = status.Title;
                    detail.Text = status.Detail;
                    Show(manage, status.ManageLabel, true);
                    if (status.CanRelease)
                    {
                        AutomationProperties.SetName(release, LicenseText("LicenseManageOtherDevices"));
                        release.Visibility = Visibility.Visible;
                    }
                    Show(cancel, LicenseText("LicenseContinue"));
                    AutomationProperties.SetName(cancel, LicenseText("LicenseContinueDelivery"));
                    if (canResumeDelivery?.Invoke(_licenseManager.DurableEntitlement) == true) {
                        btnTitle(done, LicenseText("LicenseContinueExport"));
                        AutomationProperties.SetName(done, LicenseText("LicenseContinueExport"));
                        done.Visibility = Visibility.Visible;
                    }
                }
                else if (!showActivation)
                {
                    enterLabel.Text = LicenseText("LicenseHaveCode");
                    enterLabel.TextWrapping = TextWrapping.Wrap;
                    enterRow.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    enterRow.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                    enter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    enter.HorizontalContentAlignment = HorizontalAlignment.Center;
                    enter.Width = double.NaN;
                    Show(cancel, LicenseText("LicenseClose"));
                    Show(enter, LicenseText("LicenseEnterCode"));
                    // Manage is offered unless the state is Unknown, Unlicensed, SupportEnded or
                    // ChallengeRequired. Device release takes priority over purchase. The purchase
                    // button appears only for Unlicensed with no team offer and no release option.
                    if (status.State is not (LicenseState.Unknown or LicenseState.Unlicensed
                        or LicenseState.SupportEnded or LicenseState.ChallengeRequired)) Show(manage, status.ManageLabel);
                    if (status.CanRelease && status.State != LicenseState.Unknown)
                    {
                        AutomationProperties.SetName(remove, LicenseText("LicenseManageOtherDevices"));
                        remove.Visibility = Visibility.Visible;
                    }
                    else if (status.State == LicenseState.Unlicensed && !teamOffer)
                    {
                        Show(purchase, _licenseManager.BuyLabel, true);
                    }
                }
                else
                {
                    // Activation form. A subscription in grace gets the restore label on the
                    // activate button. A team offer replaces title and detail. The back button
                    // reads as "back" only when the form was opened while the licence does not
                    // allow use.
                    btnTitle(activate, status.State is LicenseState.SubscriptionPastDue
                        ? LicenseText("LicenseActivateRestore") : LicenseText("LicenseActivate"));
                    if (teamOffer) {
                        title.Text = LicenseText("LicenseTeamActivationTitle");
                        detail.Text = LicenseText("LicenseTeamActivationDetail");
                    }
                    recordFields();
                    Show(back, showActivation && !status.IsAllowed
                        ? LicenseText("LicenseActivationBack") : LicenseText("LicenseMaybeLater"));
                    AutomationProperties.SetName(back, LicenseText("LicenseActivationBack"));
                    fields.Visibility = Visibility.Visible;
                }
                // An I/O failure adds a retry action on top of whichever layout was chosen above
                // and replaces the detail text.
                if (status.State == LicenseState.IoFailure) {
                    detail.Text = LicenseText("LicenseIoFailureDetail");
                    AutomationProperties.SetName(retry, LicenseText("LicenseRetryActivation"));
                    retry.Visibility = Visibility.Visible;
                }
                // Text elements take the window's current flow direction on every render, so a
                // language change between renders is picked up.
                foreach (var element in new FrameworkElement[] { title, detail, seats, emailAgain,
                    message, trialCountdown, enterLabel, removalDetail, seatDetails, formMessage, hero })
                    element.FlowDirection = FlowDirection;
                Update();
            }

            // Returns a button to a neutral state: empty label, default weight and the requested
            // visibility.
            void Reset(ContentControl button, bool isVisible)
            {
                btnTitle(button, string.Empty);
                button.FontWeight = default;
                button.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
            // The cast throws if Content is not a TextBlock, so every button passed here must have
            // been created with TextBlock content.
            void btnTitle(ContentControl button, string label) => ((TextBlock)button.Content).Text = label;
            // Makes the button visible through Reset and, when primary is true, sets its weight to
            // semibold.
            void Show(ContentControl button, string label, bool primary = false) {
                btnTitle(button, label); Reset(button, true); if (primary) button.FontWeight = FontWeights.SemiBold;
            }

            // Applies everything that depends on LicenseVisualState after the layout is chosen. It
            // sets spacing around the quick actions, the hero icon and colour, the upgrade offer,
            // the title colour, the countdown, the message text and the width limits.
            void Update()
            {
                // Only the first visible quick action gets a top margin and only the last gets a
                // bottom margin. For example, if only retry is visible, both indices are 0 and the
                // second assignment leaves retry with a bottom-only margin.
                var quick = new Control[] { retry, release, previousRelease, remove, confirm, done, manage, purchase };
                var firstQuick = Array.FindIndex(quick, item => item.Visibility == Visibility.Visible);
                var lastQuick = Array.FindLastIndex(quick, item => item.Visibility == Visibility.Visible);
                if (firstQuick >= 0) quick[firstQuick].Margin = new Thickness(0, 12, 0, 0);
                if (lastQuick >= 0) quick[lastQuick].Margin = new Thickness(0, 0, 0, 12);
                enterRow.Visibility = enter.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
                // The hero icon is forced to left-to-right, unlike the text elements, so its glyph
                // is not mirrored in right-to-left layouts.
                hero.FlowDirection = FlowDirection.LeftToRight;
                // The glyph is chosen in priority order: a just-completed activation first, then a
                // status that needs activation while the form is closed, then lifetime-only, then
                // blocking states, then warning states, and finally any allowed status. Anything
                // else keeps the default.
                var icon = "\uE8F7";
                if (activated) icon = "\uE73E";
                else if (LicenseVisualState.RequiresActivation && !showActivation) icon = "\uE72E";
                else if (LicenseVisualState.State == LicenseState.LifetimeOnly) icon = "\uE73E";
                else if (LicenseVisualState.State is LicenseState.DeviceLimitReached or LicenseState.Unlicensed
                    or LicenseState.SupportEnded or LicenseState.ChallengeRequired) icon = "\uE713";
                else if (LicenseVisualState.State is LicenseState.SubscriptionPastDue
                    or LicenseState.PortableOffline or LicenseState.PortablePeriodicCheckDue or LicenseState.IoFailure)
                    icon = "\uE7BA";
                else if (LicenseVisualState.IsAllowed) icon = "\uE73E";
                hero.Glyph = icon;
                // The hero colour follows a similar priority: success for activation or allowed
                // use outside the form, caution for states that need activation or are
                // lifetime-only, critical for blocking or revoked states, and caution for anything
                // left.
                hero.Foreground = activated || LicenseVisualState.IsAllowed && !showActivation
                    ? (Brush)Application.Current.Resources["SystemFillColorSuccessBrush"]
                    : LicenseVisualState.RequiresActivation || LicenseVisualState.State == LicenseState.LifetimeOnly
                    ? (Brush)Application.Current.Resources["SystemFillColorCautionBrush"]
                    : LicenseVisualState.State is LicenseState.DeviceLimitReached or LicenseState.Unlicensed
                    or LicenseState.SupportEnded or LicenseState.ChallengeRequired or LicenseState.Revoked
                    ? (Brush)Application.Current.Resources["SystemFillColorCriticalBrush"]
                    : (Brush)Application.Current.Resources["SystemFillColorCautionBrush"];
                TeamEditionHelper.ApplyBenefits(benefits, Products.Base);
                StackPanel? offer = null;
                // The team upgrade offer is built only when the status allows an upgrade and the
                // quote is available. offer stays null otherwise, and the message section below
                // checks for that.
                if (LicenseVisualState.CanUpgrade && LicenseVisualState.UpgradeQuote.Available)
                {
                    offer = new StackPanel { Spacing = 6 };
                    offer.Children.Add(new TextBlock { Inlines =
                    {
                        new Run { Text = LicenseText("LicenseTeamUpgradeTitle") },
                        new Run { Text = "\n" },
                        new Run
                        {
                            Text = LicenseText("LicenseTeamUpgradeDetail",
                                LicenseVisualState.UpgradeQuote.FormattedPrice ?? string.Empty),
                            Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                            FontSize = 13.5
                        }
                    }, TextWrapping = TextWrapping.Wrap });
                    offer.Children.Add(new TextBlock { Text = LicenseText("LicenseTeamPlusLayer"),
                        Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                        FontSize = 13.5, TextWrapping = TextWrapping.Wrap });
                    offer.Children.Add(new TextBlock { Text = LicenseText("LicenseTeamUpgradeIncludesTitle"),
                        FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
                    // Enum.GetValues walks every TeamCapability value. Support is always listed,
                    // while any other capability is listed only if its bit is set in the quote's
                    // AddedCapabilities mask.
                    foreach (var benefit in Enum.GetValues<TeamCapability>())
                    {
                        if (benefit != TeamCapability.Support &&
                            (LicenseVisualState.UpgradeQuote.AddedCapabilities & benefit) == 0) continue;
                        var name = TeamEditionHelper.BenefitText(benefit)!;
                        var benefitText = new TextBlock { Text = name, TextWrapping = TextWrapping.Wrap };
                        Grid.SetColumn(benefitText, 1);
                        offer.Children.Add(new Grid
                        {
                            ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                            ColumnSpacing = 8,
                            Children =
                            {
                                new FontIcon { Glyph = "\uE73E", Foreground =
                                    (Brush)Microsoft.UI.Xaml.Application.Current.Resources[
                                        "SystemFillColorSuccessBrush"],
                                    VerticalAlignment = VerticalAlignment.Top, FlowDirection = FlowDirection },
                                benefitText
                            }
                        });
                    }
                    offer.Children.Add(new TextBlock { Text =
                        LicenseText("LicenseTeamUpgradeReceiptNotice"),
                        Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                        FontSize = 12.5, TextWrapping = TextWrapping.Wrap });
                    offer.Children.Add(new TextBlock { Text =
                        LicenseVisualState.UpgradeQuote.TermsText ?? LicenseText("LicenseUpgradeQuoteBound"),
                        Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                        FontSize = 12.5, TextWrapping = TextWrapping.Wrap });
                    var teamTerms = new HyperlinkButton { Content = LicenseText("LicenseTeamUpgradeTerms"),
                        HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(0) };
                    TipHelper.SetToolTip(teamTerms, LicenseText("LicenseTeamUpgradeTermsTip"));
                    AutomationProperties.SetName(teamTerms, LicenseText("LicenseTeamUpgradeTerms"));
                    AutomationProperties.SetItemStatus(teamTerms,
                        LicenseText("LicenseTeamUpgradeTermsTip"));
                    var currentTermsUri = Signer.TermsUri(_licenseManager.CurrentItemId);
                    // The terms link uses the quote's own terms URI when it has one, and otherwise
                    // the URI built from the current item id.
                    teamTerms.Click += async (_, _) =>
                        await global::Windows.System.Launcher.LaunchUriAsync(LicenseVisualState.UpgradeQuote.TermsUri
                            ?? new Uri(currentTermsUri) ?? LicensePurchasePage);
                    offer.Children.Add(teamTerms);
                    var upgradeButton = new Button { Content = LicenseText("LicenseUpgradeNow") };
                    AutomationProperties.SetAutomationId(upgradeButton, "LicenseTeamUpgrade");
                    TipHelper.SetToolTip(upgradeButton, LicenseText("LicenseAutomationPurchaseTip"));
                    if (Application.Current.Resources.TryGetValue("AccentButtonStyle", out var upgradeStyle)
                        && upgradeStyle is Style upgradeAccent) upgradeButton.Style = upgradeAccent;
                    // Starts the paid upgrade flow. The busy and in-flight checks keep it from
                    // overlapping any other licence operation. _windowRestoreLocked stays set for
                    // the whole flow and is cleared in the finally block together with busy.
                    upgradeButton.Click += async (_, _) =>
                    {
                        if (busy || _activationInFlight) return;
                        SetBusy(true); _windowRestoreLocked = true;
                        try
                        {
                            // UpgradeAsync receives a review callback. The callback shows a
                            // confirmation dialog and returns true only when the user presses the
                            // primary confirm-payment button.
                            var result = await _licenseManager.UpgradeAsync(review: async review =>
                            {
                                var feature = TeamEditionHelper.BenefitText(review.AddedCapabilities);
                                // The review text receives the publisher name with URL escapes
                                // decoded, and the formatted amounts. Any missing amount is passed
                                // as an empty string so the format call always gets all six
                                // arguments.
                                var reviewMessage = new TextBlock { Text = LicenseText(
                                    "LicenseTeamUpgradeReviewDetail",
                                    Uri.UnescapeDataString(review.PublisherDisplayName),
                                    review.FormattedSubtotal ?? string.Empty,
                                    review.FormattedProration ?? string.Empty,
                                    review.FormattedTotal ?? string.Empty,
                                    review.FormattedMonthlyEstimate ?? string.Empty,
                                    feature ?? string.Empty), TextWrapping = TextWrapping.Wrap };
                                foreach (var item in new[] { reviewMessage, new TextBlock {
                                    Text = LicenseText("LicenseUpgradePricingNotice"),
                                    Foreground = (Brush)Application.Current.Resources[
                                        "TextFillColorSecondaryBrush"],
                                    FontSize = 12.5, TextWrapping = TextWrapping.Wrap } })
                                    item.FlowDirection = FlowDirection;
                                var reviewButton = new Button { Content = LicenseText("LicenseConfirmPayment") };
                                AutomationProperties.SetAutomationId(reviewButton, "LicenseConfirmTeamUpgrade");
                                AutomationProperties.SetName(reviewButton, reviewButton.Content.ToString());
                                TipHelper.SetToolTip(reviewButton, LicenseText(
                                    "LicenseAutomationPurchaseTip"));
                                if (Application.Current.Resources.TryGetValue("AccentButtonStyle",
                                    out var reviewStyle) && reviewStyle is Style reviewAccent)
                                    reviewButton.Style = reviewAccent;
                                var reviewDialog = new ContentDialog { XamlRoot = root,
                                    Title = LicenseText("LicenseTeamUpgradeReviewTitle"),
                                    Content = new StackPanel { Spacing = 8,
                                        Children = { reviewMessage, new TextBlock { Text =
                                            LicenseText("LicenseTeamUpgradeReviewReceiptNotice"),
                                            Foreground = (Brush)Application.Current.Resources[
                                                "TextFillColorSecondaryBrush"],
                                            FontSize = 12.5, TextWrapping = TextWrapping.Wrap },
                                        new TextBlock { Text =
                                            LicenseText("LicenseTeamUpgradeMonthlyNotice",
                                                review.FormattedMonthlyEstimate ?? string.Empty),
                                            Foreground = (Brush)Application.Current.Resources[
                                                "TextFillColorSecondaryBrush"],
                                            FontSize = 12.5, TextWrapping = TextWrapping.Wrap,
                                            FlowDirection = FlowDirection },
                                        new TextBlock { Text = LicenseText(
                                            "LicenseUpgradeRevocationNotice"),
                                            Foreground = (Brush)Application.Current.Resources[
                                                "TextFillColorSecondaryBrush"],
                                            FontSize = 12.5, TextWrapping = TextWrapping.Wrap } } },
                                    CloseButtonText = LicenseText("LicenseRemoveCancel"),
                                    DefaultButton = ContentDialogButton.Close,
                                    PrimaryButtonText = reviewButton.Content.ToString() };
                                var reviewTerms = new HyperlinkButton { Content =
                                    LicenseText("LicenseTeamUpgradeTerms"),
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    Padding = new Thickness(0) };
                                reviewTerms.Click += async (_, _) =>
                                    await global::Windows.System.Launcher.LaunchUriAsync(review.TermsUri
                                        ?? new Uri(Signer.TermsUri(review.AddedCapabilities))
                                        ?? LicensePurchasePage);
                                reviewDialog.Content = new StackPanel { Spacing = 8,
                                    Children = { reviewMessage, new TextBlock { Text =
                                        LicenseText("LicenseTeamUpgradeReviewReceiptNotice"),
                                        Foreground = (Brush)Application.Current.Resources[
                                            "TextFillColorSecondaryBrush"],
                                        FontSize = 12.5, TextWrapping = TextWrapping.Wrap },
                                    new TextBlock { Text = LicenseText("LicenseUpgradeRevocationNotice"),
                                        Foreground = (Brush)Application.Current.Resources[
                                            "TextFillColorSecondaryBrush"],
                                        FontSize = 12.5, TextWrapping = TextWrapping.Wrap },
                                    reviewTerms } };
                                AutomationProperties.SetAutomationId(reviewDialog,
                                    "LicenseUpgradeReview");
                                // ShowAsync results other than Primary, such as Close or a
                                // dismissal with no button, all count as a refusal of the upgrade.
                                return await reviewDialog.ShowAsync() == ContentDialogResult.Primary;
                            });
                            // Unless the result is StartedPurchase, a team-activated message stays
                            // visible for 2.5 seconds before the dialog hides. A started purchase
                            // hides the dialog at once.
                            if (result != LicenseActivationResult.StartedPurchase)
                            {
                                title.Text = LicenseText("LicenseTeamActivatedTitle");
                                detail.Text = LicenseText("LicenseTeamActivatedDetail");
                                await Task.Delay(2500);
                            }
                            dialog.Hide();
                        }
                        catch (OperationCanceledException) when (_windowClosed) { }
                        finally { SetBusy(false); _windowRestoreLocked = false; }
                    };
                    offer.Children.Add(upgradeButton);
                }
                ((SolidColorBrush)title.Foreground).Color = activated || LicenseVisualState.IsAllowed && !showActivation
                    ? (Color)Application.Current.Resources["SystemFillColorSuccessColor"]
                    : LicenseVisualState.RequiresActivation
                        || LicenseVisualState.State == LicenseState.LifetimeOnly
                        || LicenseVisualState.State == LicenseState.PortableShowingLicenseCenter
                        ? (Color)Application.Current.Resources["SystemFillColorCautionColor"]
                        : LicenseVisualState.State is LicenseState.DeviceLimitReached or LicenseState.Unlicensed
                            or LicenseState.SupportEnded or LicenseState.ChallengeRequired or LicenseState.Revoked
                            ? (Color)Application.Current.Resources["SystemFillColorCriticalColor"]
                            : (Color)Application.Current.Resources["TextFillColorPrimaryColor"];
                // The countdown line uses the first matching case: renewal date, grace end,
                // lifetime eligibility end, support end, offline grace end, then trial work grace.
                // It is empty when none apply.
                var status = LicenseVisualState;
                if (status.State == LicenseState.SubscriptionActive && status.Expiration is { } subscriptionEnd)
                    trialCountdown.Text = LicenseText("LicenseSubscriptionRenewOn", RelativeDate(subscriptionEnd));
                else if (status.State == LicenseState.SubscriptionPastDue && status.Grace is { } graceEnd)
                    trialCountdown.Text = LicenseText("LicenseSubscriptionGraceUntil", RelativeDate(graceEnd));
                else if (status.State == LicenseState.LifetimeOnly && status.Expiration is { } updateEnd)
                    trialCountdown.Text = LicenseText("LicenseLifetimeSubscriptionEligibilityEnds", RelativeDate(updateEnd));
                else if (status.State == LicenseState.SupportEnded && status.Grace is { } supportEnd)
                    trialCountdown.Text = LicenseText("LicenseSupportEnds", RelativeDate(supportEnd));
                else if (status.State is LicenseState.PortableOffline or LicenseState.PortablePeriodicCheckDue
                    or LicenseState.IoFailure && status.Grace is { } portableEnd)
                    trialCountdown.Text = LicenseText("LicenseOfflineUntil", RelativeDate(portableEnd));
                else if (status.TrialEnd is { } graceUntil && (status.State == LicenseState.TrialPeriodicCheckDue
                    || !activated && (status.State == LicenseState.TrialExpiredLocked
                        || status.RequiresActivation && !showActivation)))
                    trialCountdown.Text = LicenseText("LicenseTrialWorkGraceUntil", RelativeDate(graceUntil));
                else trialCountdown.Text = string.Empty;
                // Width is recalculated from the current email visibility before the message and
                // width limits are updated.
                resizeDialog();
                // When an upgrade offer exists, the included-benefits lines are added to the
                // message as inlines after a line break.
                if (offer is not null)
                {
                    message.Inlines.Add(new LineBreak());
                    message.Inlines.Add(new Run { Text = LicenseText(
                        "LicenseTeamUpgradeIncludesTitle"), FontWeight = FontWeights.SemiBold });
                    message.Inlines.Add(new LineBreak());
                    message.Inlines.Add(new Run { Text = LicenseText("LicenseTeamUpgradeIncludedBenefits") });
                    message.Inlines.Add(new LineBreak());
                    message.Inlines.Add(new Run { Text = LicenseText("LicenseUpgradeIncludedLayer",
                        _licenseManager.BaseOnlyLabel) });
                }
                // Outside the activation form, an allowed status and one that needs activation
                // both show the benefits heading. Otherwise the message is mapped from the state,
                // except for the two portable states handled in the last branch.
                if (LicenseVisualState.IsAllowed && !showActivation ||
                    LicenseVisualState.RequiresActivation && !showActivation)
                    message.Text = LicenseText("LicenseBenefitsTitle");
                else if (LicenseVisualState.State != LicenseState.PortableShowingLicenseCenter
                    && LicenseVisualState.State != LicenseState.PortableRequiresNetwork)
                {
                    var storeInstall = StorePurchaseToken.HasToken;
                    // States not listed here fall through to the default arm, which keeps the
                    // current message text.
                    message.Text = LicenseVisualState.State switch
                    {
                        LicenseState.Unknown => storeInstall
                            ? LicenseText("LicenseStoreDetailPurchased")
                            : LicenseText("LicenseStoreDetail"),
                        LicenseState.SubscriptionActive =>
                            LicenseText("LicenseSubscriptionActiveDetail"),
                        LicenseState.SubscriptionPastDue =>
                            LicenseText("LicenseSubscriptionGraceDetail"),
                        LicenseState.LifetimeOnly =>
                            LicenseText("LicenseLifetimeUpgradeDetail"),
                        LicenseState.Unlicensed => storeInstall
                            ? LicenseText("LicenseUnlicensedDetailPurchased")
                            : LicenseText("LicenseUnlicensedDetail"),
                        LicenseState.DeviceLimitReached =>
                            LicenseText("LicenseDeviceLimitDetail"),
                        LicenseState.RequiresActivation =>
                            LicenseText("LicenseActivationDetail"),
                        LicenseState.TrialPeriodicCheckDue =>
                            LicenseText("LicenseTrialPeriodicDetail"),
                        LicenseState.ChallengeRequired => storeInstall
                            ? LicenseText("LicenseReverifyPurchasedDetail")
                            : LicenseText("LicenseReverifyDetail"),
                        LicenseState.PortablePeriodicCheckDue =>
                            LicenseText("LicensePeriodicCheckDetail"),
                        LicenseState.PortableRollbackDetected => storeInstall
                            ? LicenseText("LicenseRollbackPurchasedDetail")
                            : LicenseText("LicenseRollbackDetail"),
                        LicenseState.SupportEnded =>
                            LicenseText("LicenseSupportEndedDetail"),
                        LicenseState.IoFailure => LicenseText("LicenseIoFailureDetail"),
                        _ => message.Text
                    };
                }
                else if (!status.LocalCommerceAvailable)
                    message.Text = LicenseText("LicenseStoreUnavailableDetail");
                formMessage.FlowDirection = FlowDirection;
                var emailHeader = email.Header?.ToString();
                // Portable builds that show the licence center mark email as optional. When the
                // header text actually changes, NormalizeKeyInput runs so that stale validation
                // and key flags are cleared.
                email.Header = LicenseVisualState.State == LicenseState.PortableShowingLicenseCenter
                    ? LicenseText("LicenseEmailOptional") : LicenseText("LicenseEmail");
                if (email.Header?.ToString() != emailHeader) NormalizeKeyInput();
                message.TextAlignment = teamOffer ? Microsoft.UI.Xaml.TextAlignment.Center
                    : Microsoft.UI.Xaml.TextAlignment.Left;
                // Uses the XamlRoot width when it is positive and the dialog width otherwise,
                // minus 96. For example, a root width of 1000 gives 904, which is multiplied by
                // LicenseScaleFactor and capped at UnscaledMaxLicenseWidth.
                var width = (root.Size.Width is > 0 and var actual ? actual : dialog.Width) - 96;
                // While viewRevision is 0 the content width is left unbounded. For any other
                // value, content and removalDetail are capped by the width computed above.
                foreach (var element in new FrameworkElement[] { content, removalDetail }) element.MaxWidth =
                     viewRevision == 0
                        ? double.PositiveInfinity : Math.Min(UnscaledMaxLicenseWidth, width * LicenseScaleFactor);
            }

            // Fills the activation form from the manager's saved portable values and reports
            // whether the form was changed. It does nothing when the email box is already hidden.
            bool recordFields()
            {
                if (!email.Visibility.Equals(Visibility.Visible)) return false;
                key.PlaceholderText = LicenseText("LicenseKeyPlaceholder",
                    _licenseManager.DisplaySourcePrefix);
                email.Text = _licenseManager.PortableCustomerEmail;
                emailAgain.Text = _licenseManager.PortableCustomerEmailConfirmation;
                // An oversized key entry shows the form with only the key field: both email boxes
                // are collapsed and true is returned.
                if (_licenseManager.KeyEntryTooLarge) {
                    fields.Visibility = Visibility.Visible;
                    email.Visibility = emailAgain.Visibility = Visibility.Collapsed;
                    return true;
                } else if (email.Visibility == Visibility.Visible == (email.Header?.ToString()
                    == LicenseText("LicenseEmailOptional"))) return false;
                // The two portable states hide both email boxes. All other states show them, and
                // the dialog is resized for the new width.
                email.Visibility = emailAgain.Visibility = LicenseVisualState.State
                    == LicenseState.PortableShowingLicenseCenter
                    || LicenseVisualState.State == LicenseState.PortableRequiresNetwork
                    ? Visibility.Collapsed : Visibility.Visible;
                resizeDialog();
                return true;
            }

            // Picks the wide activation width when the email box is visible and the narrower
            // licence width otherwise. The chosen width goes to dialog.Width and to the
            // _refreshDialogSurface callback when one is set.
            void resizeDialog()
            {
                var wide = email.Visibility == Visibility.Visible;
                var width = wide ? UnscaledActivationDialogWidth : UnscaledLicenseDialogWidth;
                dialog.Width = width;
                _refreshDialogSurface?.Invoke(width);
            }

            // The first render uses the manager's current status. After it, Render is registered
            // as _refreshLicenseDialog so outside status changes redraw the open dialog. The outer
            // finally block clears the registration.
            Render(_licenseManager.Current);
            _refreshLicenseDialog = Render;
            // The dialog's actions: each runs one licence operation at a time, then redraws.
            async Task RunLicenseActionAsync(Func<Task<LicenseActionError?>> action, bool activating = false)
            {
                // Returns at once if this dialog or another caller already has an operation in
                // flight. The in-flight flag lives on the window, so it also blocks actions
                // started elsewhere.
                if (busy || _activationInFlight) return;
                SetBusy(true); _activationInFlight = true;
                try
                {
                    // The action returns null on success and an error on failure. After the await
                    // the window-closed check returns early, and the finally block still resets
                    // busy and the in-flight flag.
                    var error = await action();
                    if (_windowClosed) return;
                    formMessage.Text = error is null ? string.Empty : DescribeLicenseError(error);
                    // On success the form closes and the key is cleared. activated becomes true
                    // only for the activate action, which drives the success icon, colours and
                    // title handling in Render.
                    if (error is null) { activated = activating; showActivation = false; key.Password = string.Empty; }
                    Render(_licenseManager.Current);
                }
                catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) { }
                finally { SetBusy(false); _activationInFlight = false; }
            }
            // A single lifetime token is captured for every action, so closing the window cancels
            // whichever operation is running.
            var token = _lifetimeCancellation.Token;
            enter.Click += (_, _) => { showActivation = true; Render(_licenseManager.Current); };
            back.Click += (_, _) => { showActivation = false; Render(_licenseManager.Current); };
            activate.Click += async (_, _) =>
            {
                // ValidationResource returns a resource key for the first problem it finds, or
                // null when the input is acceptable. On failure the localized message is shown and
                // no network call is made.
                if (LicenseActivationForm.ValidationResource(email.Text.Trim(), emailAgain.Text.Trim(),
                    key.Password.Trim(), oversizedKey) is { } invalid)
                {
                    formValidation = true;
                    formMessage.Text = LicenseText(invalid);
                    return;
                }
                await RunLicenseActionAsync(() => _licenseManager.ActivateAsync(email.Text.Trim(), key.Password, token), true);
            };
            retry.Click += async (_, _) => await RunLicenseActionAsync(() => _licenseManager.RetryActivationAsync(token));
            release.Click += async (_, _) => await RunLicenseActionAsync(() => _licenseManager.ReleaseAsync(token));
            previousRelease.Click += async (_, _) =>
                await RunLicenseActionAsync(() => _licenseManager.RetryPreviousDeviceReleaseAsync(token));
            // Removal is a two-step action. This click only sets the pending flag and renders the
            // confirmation panel, and the removal runs only from confirm.
            remove.Click += (_, _) => { _removalConfirmationPending = true; Render(_licenseManager.Current); };
            confirm.Click += async (_, _) =>
            {
                // The pending flag is cleared before the removal starts, so the render after the
                // operation shows the normal layout instead of the confirmation.
                _removalConfirmationPending = false;
                await RunLicenseActionAsync(() => _licenseManager.RemoveAsync(token));
            };
            // cancel serves as Close or Continue outside confirmation and as Cancel inside it.
            // Without a pending confirmation it hides the dialog; with one it only returns to the
            // previous layout.
            cancel.Click += (_, _) =>
            {
                if (!_removalConfirmationPending) { dialog.Hide(); return; }
                _removalConfirmationPending = false;
                Render(_licenseManager.Current);
            };
            // Only this button sets deliveryConfirmed, so the method returns true only when the
            // user chooses to continue the delivery.
            done.Click += (_, _) => { deliveryConfirmed = true; dialog.Hide(); };
            purchase.Click += async (_, _) => await OpenExternalUriAsync(LicensePurchasePage);
            store.Click += async (_, _) => await OpenExternalUriAsync(LicensePurchasePage);
            manage.Click += async (_, _) => await OpenExternalUriAsync(LicenseManagementPage);
            manageAccount.Click += async (_, _) => await OpenExternalUriAsync(LicenseManagementPage);
            // _removalConfirmationPending is a window field, so it is cleared on close to keep the
            // next dialog from opening in confirmation mode.
            dialog.Closed += (_, _) => _removalConfirmationPending = false;
            await ShowScrollableDialogAsync(dialog, scroll, 548, 145, dialogSize =>
                {
                    // The larger of LicenseRasterScaleFactor and the rendered window scale is
                    // used, so sizing never uses a scale below that factor.
                    var rasterScale = Math.Max(LicenseRasterScaleFactor, GetRenderedWindowScale());
                    message.Visibility = message.Inlines.Count == 1
                        && message.Inlines[0] is Run { Text.Length: 0 } ? Visibility.Collapsed : Visibility.Visible;
                    // Each listed element is fixed at its measured width, or at MinWidth if it has
                    // not been measured yet.
                    foreach (var item in new FrameworkElement[] { retry, release, previousRelease, remove, confirm, done,
                        manage, purchase, email, emailAgain, key, activate, cancel, back,
                        enter, trialCountdown, enterLabel, store, manageAccount, hero })
                        item.Width = item.ActualWidth > 0 ? item.ActualWidth : item.MinWidth;
                    // The height target depends on two things: whether the email form is visible
                    // and whether an upgrade offer is shown. That gives four fixed heights.
                    var tallest = (email.Visibility == Visibility.Visible,
                        LicenseVisualState.CanUpgrade && LicenseVisualState.UpgradeQuote.Available) switch
                    {
                        (true, true) => UnscaledWideLicenseWithOfferHeight,
                        (true, false) => UnscaledWideLicenseDialogHeight,
                        (false, true) => UnscaledLicenseWithOfferHeight,
                        _ => UnscaledLicenseDialogHeight
                    };
                    // The height is capped by the minimum image height scaled up, then divided by
                    // the scale. For example, a target of 700 with 600 available and a scale of
                    // 1.5 gives a height of 600 and a dialog height of 400.
                    var availableHeight = _minimumImageSize.Height * rasterScale;
                    var height = Math.Min(tallest, availableHeight);
                    dialog.Height = height / rasterScale;
                    var visibleContent = Math.Max(1, height - 145d);
                    scroll.Height = dialog.Height - 145 + visibleContent;
                    // Elements without a finite positive MaxWidth inherit content's MaxWidth.
                    // Elements that already have one keep it.
                    foreach (var element in new FrameworkElement[] { title, detail, seats, email, emailAgain, key,
                        activate, cancel, back, done, retry, release, previousRelease, remove,
                        message, trialCountdown, enterLabel, store, manageAccount, purchase, manage,
                        removalDetail, confirm, benefits, seatDetails })
                        element.MaxWidth = element.MaxWidth is > 0 and < double.PositiveInfinity
                             ? element.MaxWidth : content.MaxWidth;
                });
            // Runs after the dialog closes. The password box is cleared so the key does not stay
            // in the discarded control.
            viewRevision++;
            key.Password = string.Empty;
            return deliveryConfirmed;
        }
        finally
        {
            // Always unregisters the redraw callback and releases the re-entry flag, whether the
            // dialog closed normally, returned early or threw.
            _refreshLicenseDialog = null;
            _licenseDialogOpen = false;
        }
    }

    /// <summary>
    /// Puts a centred, wrapping TextBlock into a button, reusing an existing TextBlock content if
    /// there is one. It then stretches the button, sets MinHeight to 36 and uses the label as its
    /// automation name. The control is returned so calls can be chained.
    /// </summary>
    private static T SetLicenseActionText<T>(T control, string label) where T : ContentControl
    {
        var content = control.Content as TextBlock ?? new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center
        };
        content.Text = label;
        control.Content = content;
        control.MinHeight = 36;
        control.HorizontalAlignment = HorizontalAlignment.Stretch;
        control.VerticalAlignment = VerticalAlignment.Stretch;
        control.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        control.VerticalContentAlignment = VerticalAlignment.Center;
        AutomationProperties.SetName(control, label);
        return control;
    }

    /// <summary>
    /// Places two elements in equal star columns with 8 pixels between them, left in column 0 and
    /// right in column 1. Render depends on this two-column shape when it resets the enter-code
    /// row.
    /// </summary>
    private static Grid LicenseActionPair(FrameworkElement left, FrameworkElement right)
    {
        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.Children.Add(left);
        Grid.SetColumn(right, 1);
        grid.Children.Add(right);
        return grid;
    }

    /// <summary>
    /// Fills the settings licence section with localized text and a benefits panel, and wires its
    /// buttons. Purchase and manage open external pages, and activate opens the licence dialog
    /// directly in activation mode.
    /// </summary>
    private void InitializeSettingsLicense()
    {
        SettingsLicenseTitle.Text = LicenseText("LicenseTitle");
        SettingsLicensePlanTitle.Text = LicenseText("SettingsLicensePlanTitle");
        SettingsLicenseActivationTitle.Text = LicenseText("SettingsLicenseActivationTitle");
        SettingsLicenseActivationDetail.Text = LicenseText("SettingsLicenseActivationDetail");
        SetLicenseActionText(SettingsLicensePurchaseButton,
            LicenseText("SettingsLicensePurchase"));
        SetLicenseActionText(SettingsLicenseActivateButton,
            LicenseText("SettingsLicenseActivate"));
        SettingsLicenseManageTitle.Text = LicenseText("SettingsLicenseManageTitle");
        SettingsLicenseManageDetail.Text = LicenseText("SettingsLicenseManageDetail");
        SetLicenseActionText(SettingsLicenseManageButton,
            LicenseText("LicenseManage"));
        SettingsLicenseBenefitsTitle.Text = LicenseText("LicenseBenefitsTitle");
        SettingsLicenseBenefits.Child = BuildLicenseBenefits();

        SettingsLicensePurchaseButton.Click += async (_, _) =>
            await LaunchActivationLinkAsync(LicensePurchasePage);
        SettingsLicenseManageButton.Click += async (_, _) =>
            await LaunchActivationLinkAsync(LicenseManagementPage);
        SettingsLicenseActivateButton.Click += async (_, _) =>
        {
            // The dialog's return value is ignored here. Cancellation is swallowed only when the
            // window's lifetime has ended.
            try
            {
                await ShowLicenseCenterAsync(startsInActivation: true);
            }
            catch (OperationCanceledException) when
                (_lifetimeCancellation.IsCancellationRequested) { }
        };
    }
}
