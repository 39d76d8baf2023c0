/*
 * Switches the main window's chrome between the library and the project editor and manages window
 * placement around opening the editor. ApplyProjectEditorShell hides navigation in the editor,
 * settings or onboarding, and moves WorkspaceFeedback and MainGlobalActions into the host that
 * fits the current view. UpdateEditorFeedbackVisibility decides whether the editor's feedback
 * strip shows. PresentNewProjectWindow asks for a maximize that ApplyPendingEditorWindowPlacement
 * carries out once conditions allow, saving the library placement first.
 * RestoreLibraryWindowPlacement puts that placement back and clears the pending flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using global::Windows.ApplicationModel.Activation;
using global::Windows.Storage;
using global::Windows.System;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Storage;
using ValteVik.Windows.VideoCompositing;
using CaptureMode = ValteVik.Contracts.CaptureMode;
using Microsoft.Graphics.Canvas;
using System.Numerics;
using Windows.Graphics;
using Windows.UI;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void ApplyProjectEditorShell()
    {
        bool editorOpen = ProjectPanel.Visibility == Visibility.Visible;
        bool showNavigation = !editorOpen && !SettingsViewIsOpen && OnboardingPanel.Visibility == Visibility.Collapsed;
        var toolbarChrome = showNavigation ? Visibility.Visible : Visibility.Collapsed;
        MainSidebar.Visibility = MainToolbar.Visibility = MainToolbarDivider.Visibility =
            CapturePanel.Visibility = toolbarChrome;
        // The first root column holds the sidebar, so it is 220 wide with navigation and 0
        // without.
        RootLayout.ColumnDefinitions[0].Width = new GridLength(showNavigation ? 220 : 0);
        MainWorkspaceArea.Margin = editorOpen ? default : new Thickness(24);
        Grid feedbackHost = editorOpen ? EditorFeedbackHost : LibraryFeedbackHost;
        // A XAML element can have only one parent, so the feedback host is removed from the other
        // host before it is added to the new one.
        if (!feedbackHost.Children.Contains(WorkspaceFeedback))
        {
            (editorOpen ? LibraryFeedbackHost : EditorFeedbackHost).Children.Remove(WorkspaceFeedback);
            feedbackHost.Children.Add(WorkspaceFeedback);
        }
        // A MaxLines of 0 removes the line limit, so the library shows the full status while the
        // editor caps it at 2.
        StatusText.MaxLines = editorOpen ? 2 : 0;
        UpdateEditorFeedbackVisibility();
        bool editingVideoChrome = editorOpen && ShowingProjectVideo;
        Grid actionHost = editingVideoChrome ? VideoToolbarGlobalActions : LibraryGlobalActions;
        // Returns when the actions are already in the right host, so the style properties below
        // change only when the actions move.
        if (actionHost.Children.Contains(MainGlobalActions))
        {
            return;
        }
        // Any open settings flyout is closed before its button is moved to another host.
        SettingsButton.Flyout?.Hide();
        (editingVideoChrome ? LibraryGlobalActions : VideoToolbarGlobalActions).Children.Remove(MainGlobalActions);
        // In the video toolbar the actions lie in a horizontal row with smaller buttons and no
        // settings label.
        MainGlobalActions.Orientation = editingVideoChrome ? Orientation.Horizontal : Orientation.Vertical;
        MainGlobalActions.Spacing = editingVideoChrome ? 8 : 0;
        OpenSettingsLabel.Visibility = editingVideoChrome ? Visibility.Collapsed : Visibility.Visible;
        SettingsButton.Margin = editingVideoChrome ? default : new Thickness(8, 6, 8, 6);
        SettingsButton.MinHeight = editingVideoChrome ? 32 : 44;
        LicenseVersionButton.Margin = editingVideoChrome ? default : new Thickness(12, 0, 8, 8);
        actionHost.Children.Add(MainGlobalActions);
    }

    private void UpdateEditorFeedbackVisibility()
    {
        bool hasContent = !string.IsNullOrWhiteSpace(StatusText.Text) ||
            ResumeProjectOpenButton.Visibility == Visibility.Visible ||
            OpenSavedCaptureButton.Visibility == Visibility.Visible;
        bool editorOpen = ProjectPanel.Visibility == Visibility.Visible;
        bool captureControls = PauseButton.IsEnabled || StopButton.IsEnabled;
        OpenRecordingButton.Visibility = editorOpen ? Visibility.Collapsed : Visibility.Visible;
        // In the editor, pause and stop are hidden only while neither of them is enabled.
        PauseButton.Visibility = StopButton.Visibility = editorOpen && !captureControls
            ? Visibility.Collapsed
            : Visibility.Visible;
        EditorFeedbackHost.Visibility = editorOpen && !VideoIsFullScreen && (hasContent || captureControls)
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void PresentNewProjectWindow(bool fromLibrary)
    {
        _pendingEditorMaximize = true;
        // Uses |= so a later call with false cannot cancel a pending request to remember the
        // library placement.
        _rememberLibraryPlacement |= fromLibrary;
        ApplyPendingEditorWindowPlacement();
    }

    private void ApplyPendingEditorWindowPlacement()
    {
        // While any condition blocks, the pending flag stays set so a later call can complete the
        // maximize.
        if (!_pendingEditorMaximize || _windowClosed ||
            _windowStateBeforeCapture.HasValue || !AppWindow.IsVisible ||
            ProjectPanel.Visibility != Visibility.Visible || VideoIsFullScreen ||
            AppWindow.Presenter is not OverlappedPresenter presenter ||
            presenter.State == OverlappedPresenterState.Minimized)
        {
            return;
        }
        _pendingEditorMaximize = false;
        if (_rememberLibraryPlacement)
        {
            _rememberLibraryPlacement = false;
            // If the library placement cannot be read, the editor is not maximized and the pending
            // request is already cleared.
            _libraryWindowPlacement = WindowPlacement.ReadVisiblePlacement(_windowHandle);
            if (_libraryWindowPlacement is null)
            {
                return;
            }
        }
        if (presenter.State == OverlappedPresenterState.Maximized)
        {
            return;
        }
        try
        {
            presenter.Maximize();
        }
        catch (COMException exception)
        {
            // A failed maximize is only logged, and the editor stays at its current size.
            Trace.TraceWarning("Could not maximize the project editor: {0}", exception.Message);
        }
    }

    private void RestoreLibraryWindowPlacement()
    {
        _pendingEditorMaximize = false;
        _rememberLibraryPlacement = false;
        WindowPlacement.NativePlacement? placement = _libraryWindowPlacement;
        _libraryWindowPlacement = null;
        // The saved placement is cleared before it is restored, so each saved placement is applied
        // at most once.
        if (placement is { } ready && !WindowPlacement.RestorePlacement(_windowHandle, ready))
        {
            Trace.TraceWarning("Could not restore the project library window placement.");
        }
    }

}
