/*
 * Holds the state shared by onboarding readiness: a capture project location, the owning window
 * and an optional view.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private sealed partial class OnboardingReadinessState
    {
        public CaptureProjectLocation location;
        public MainWindow owner;
        public OnboardingReadinessView? view;
    }
}
