/*
 * Builds the screenshot tool strip and keeps it fitted to the window. AddTools creates one toggle
 * button per tool, with a glyph, an accessible name, a tooltip carrying the shortcut and help
 * text, and a keyboard accelerator on the strip for tools that have a shortcut. Each button is
 * recorded in _tools. ArrangeToolbar uses the count in _tools to move the tool scroller between
 * the first row and a full-width second row whenever the toolbar or its neighbouring panels
 * resize.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using Windows.Foundation;
using Windows.System;
namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow : Window
{
    sealed record StyleRevision(Guid Step, ScreenshotReplyStyle Style, string ScreenshotFile, ProjectFileFingerprint Fingerprint);
    sealed record InspectorTextEdit(CaptureStep Step, StepAnnotation Mark, ProjectFileFingerprint Fingerprint, TextBox Input);
    sealed record StepDrag(Guid Id, uint Pointer, ListViewItem Row, Guid[] Order, Point Start, Point Location, bool Active = false);

    void ArrangeToolbar(Grid toolbar, StackPanel capture, StackPanel canvasActions, ScrollViewer toolScroll)
    {
        // Remembers the current placement, shared by all three handlers, so the grid is only
        // rewritten when the row choice actually flips.
        bool toolsOnSecondRow = false;
        void CompactToolbar()
        {
            // Each tool counts as 35 (a 34-wide button plus a gap), plus two column gaps. With 13
            // tools, capture 200, actions 150 and spacing 8, required is 200+150+455+16 = 821, so
            // an 800-wide toolbar moves the tools to row 1 across all three columns.
            var required = capture.ActualWidth + canvasActions.ActualWidth + _tools.Count * 35 + toolbar.ColumnSpacing * 2;
            bool secondRow = toolbar.ActualWidth < required;
            if (secondRow == toolsOnSecondRow) { return; }
            toolsOnSecondRow = secondRow;
            Grid.SetRow(toolScroll, secondRow ? 1 : 0);
            Grid.SetColumn(toolScroll, secondRow ? 0 : 1);
            Grid.SetColumnSpan(toolScroll, secondRow ? 3 : 1);
        }
        // There is no initial call, so placement is first decided when one of these elements
        // raises SizeChanged.
        capture.SizeChanged += (_, _) => CompactToolbar();
        toolbar.SizeChanged += (_, _) => CompactToolbar();
        canvasActions.SizeChanged += (_, _) => CompactToolbar();
    }

    void AddTools(Panel toolbar)
    {
        // Text selects a TextBlock for plain characters instead of a FontIcon, and a null Key
        // means the tool has no shortcut.
        var toolIcons = new (ScreenshotTool Tool, string Glyph, VirtualKey? Key, bool Text)[]
        {
            (ScreenshotTool.Select, "\uE7C9", VirtualKey.V, false), (ScreenshotTool.MousePointer, "↖", null, true), (ScreenshotTool.Arrow, "\uE724", VirtualKey.A, false), (ScreenshotTool.Rectangle, "\uE739", VirtualKey.R, false),
            (ScreenshotTool.Ellipse, "\uEA3A", VirtualKey.O, false), (ScreenshotTool.Line, "╱", null, true), (ScreenshotTool.Text, "\uE8D2", VirtualKey.T, false),
            (ScreenshotTool.Badge, "①", VirtualKey.N, true), (ScreenshotTool.Highlight, "\uE7E6", VirtualKey.H, false), (ScreenshotTool.TextHighlight, "≡", null, true),
            (ScreenshotTool.Spotlight, "◎", null, true), (ScreenshotTool.Redaction, "\uE72E", VirtualKey.B, false), (ScreenshotTool.Crop, "\uE7A8", VirtualKey.C, false)
        };
        foreach (var (tool, glyph, key, useText) in toolIcons)
        {
            string label = Text($"ScreenshotTool{tool}");
            ToggleButton button = new() { Width = 34, MinHeight = 34, Padding = new Thickness(0), Content = useText ? new TextBlock { Text = glyph, FontSize = 15 } : new FontIcon { Glyph = glyph, FontSize = 14 } };
            AutomationProperties.SetName(button, label);
            // A tool with a shortcut gets the label, two spaces and the key, then the help text on
            // a second line.
            ToolTipService.SetToolTip(button, (key is { } hotkey ? $"{label}  {hotkey}" : label) + "\n" + Text($"ProjectTool{tool}Help"));
            // The shortcut sits on the strip, not the button: a skipped shortcut (left unhandled) must
            // not fall back to clicking the button. A tool without a shortcut gets an accelerator
            // that is never added, so only its click acts.
            KeyboardAccelerator handled = new() { Key = key ?? VirtualKey.None };
            if (key is not null) toolbar.KeyboardAccelerators.Add(handled);
            AddArtworkToolButton(button, tool, handled);
            toolbar.Children.Add(button);
            // The count of these entries feeds the width estimate in ArrangeToolbar.
            _tools.Add(tool, button);
        }
    }
}
