/*
 * Wires a single-key keyboard shortcut and a click handler to an annotation tool toggle button, so
 * both select the same tool kind.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Media.Editing;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Both the accelerator and the click call `SelectProjectAnnotationTool` with the same kind,
    /// which may be null. The accelerator uses no modifiers, so it fires on the bare key.
    /// </summary>
    private void WireProjectAnnotationToolShortcut(
        VirtualKey key,
        AnnotationKind? kind,
        ToggleButton button)
    {
        var accelerator = new KeyboardAccelerator
        {
            Key = key,
            Modifiers = VirtualKeyModifiers.None
        };
        accelerator.Invoked += (_, args) =>
        {
            // The shortcut is ignored while the button is disabled or while a control that accepts
            // text has focus, so typing that letter into a text box does not switch tools. In
            // those cases the key is left unhandled.
            if (!button.IsEnabled || FocusedControlAcceptsText())
            {
                return;
            }
            SelectProjectAnnotationTool(kind);
            args.Handled = true;
        };
        button.Click += (_, _) => SelectProjectAnnotationTool(kind);
        button.KeyboardAccelerators.Add(accelerator);
    }
}
