/*
 * Declares an init-only snapshot of where to return in the project library: a context, an optional
 * selected project ID, a stable-selection flag and a vertical scroll offset.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Windows.Project;
using System;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private sealed class LibraryReturnPosition
    {
        public LibraryContextIdentity? Context { get; init; }
        public Guid? SelectedProjectId { get; init; }
        public bool HoldsStableSelection { get; init; }
        public double VerticalOffset { get; init; }
    }
}
