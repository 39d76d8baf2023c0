using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private sealed partial class OnboardingModeChoice
    {
        public Border actionCard;
        public Border recordingCard;
        public bool synchronizing;
        public RadioButton action;
        public MainWindow owner;
        public RadioButton recording;
        public TextBlock feedback;

        internal void OnSizeChanged(object sender, SizeChangedEventArgs size)
        {
            // Below 350 wide, both cards span two columns and stack in column 0, rows 0 and 1.
            // Otherwise they sit side by side in row 0.
            var narrow = size.NewSize.Width < 350;
            Grid.SetColumnSpan(actionCard, narrow ? 2 : 1);
            Grid.SetColumnSpan(recordingCard, narrow ? 2 : 1);
            Grid.SetColumn(recordingCard, narrow ? 0 : 1);
            Grid.SetRow(recordingCard, narrow ? 1 : 0);
        }

        internal void Synchronize()
        {
            // While true, the checks are being set from preferences, not by the user. Setting
            // IsChecked here can raise the Checked handlers.
            synchronizing = true;
            // A mode that is neither one leaves both buttons unchecked.
            action.IsChecked = owner._preferences.Capture.Mode == CaptureMode.RegionScreenshot;
            recording.IsChecked = owner._preferences.Capture.Mode == CaptureMode.ExpandingScreenRecording;
            UpdateOnboardingChoiceCard(actionCard, action.IsChecked == true);
            UpdateOnboardingChoiceCard(recordingCard, recording.IsChecked == true);
            synchronizing = false;
        }

        /// <summary>
        /// async void: an exception from dyn is not returned to the caller, so dyn must handle its
        /// own failures.
        /// </summary>
        internal async void OnActionChecked(object sender, RoutedEventArgs args) =>
            await dyn(CaptureMode.RegionScreenshot, action);

        internal async void OnRecordingChecked(object sender, RoutedEventArgs args) =>
            await dyn(CaptureMode.ExpandingScreenRecording, recording);
    }

    private sealed partial class oo
    {
        public CaptureProjectLocation location;
        public MainWindow owner;
        public OnboardingReadinessView? view;
    }
}
