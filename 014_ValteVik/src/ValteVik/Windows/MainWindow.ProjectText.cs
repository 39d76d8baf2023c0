/*
 * Builds the document setup panel: a subtitle, a row of two detail-level toggle buttons and three
 * option combo boxes, each followed by its help text. The button grid is handed back through an
 * out parameter so the caller can reach those buttons.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using System.Collections.Generic;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Children are added in call order, so the panel reads subtitle, detail header, detail
    /// buttons, then the paragraph, heading and language boxes. Only the panel and the button grid
    /// are returned; the combo boxes are reachable only as children of the panel.
    /// </summary>
    private StackPanel DocumentSetupPanel(
        DocumentDetailLevel detail,
        out Grid choices)
    {
        var panel = new StackPanel
        {
            Spacing = 10,
            Margin = new Thickness(0, 0, 0, 14)
        };
        // Every caption is looked up by string concatenation. The key "Paragraph" gives the header
        // "DocumentAIOptionsParagraph", the item "DocumentAIParagraphshort" for the option
        // "short", and the help text "DocumentAIOptionsParagraphHelp". The index selects the
        // initial option by position.
        ComboBox aiComboBox(
            string key,
            IEnumerable<string> options,
            int index)
        {
            var comboBox = new ComboBox
            {
                Header = LicenseText("DocumentAIOptions" + key),
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            foreach (var option in options)
            {
                comboBox.Items.Add(LicenseText("DocumentAI" + key + option));
            }
            comboBox.SelectedIndex = index;
            panel.Children.Add(comboBox);
            panel.Children.Add(new TextBlock
            {
                Text = LicenseText("DocumentAIOptions" + key + "Help"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12
            });
            return comboBox;
        }
        panel.Children.Add(new TextBlock
        {
            Text = LicenseText("DocumentSetupSubtitle"),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = LicenseText("DocumentSetupDetailHeader"),
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        });
        var detailChoices = new Grid
        {
            ColumnSpacing = 8,
            Margin = new Thickness(0, 0, 0, 6)
        };
        // Adds one star-width column per call, so the two calls below split the row evenly. Each
        // button sits in the column given by the caller.
        void addDetailChoice(
            int column,
            DocumentDetailLevel level,
            string title,
            string help)
        {
            detailChoices.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var choice = new ToggleButton
            {
                Content = new StackPanel
                {
                    Spacing = 2,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = title,
                            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                        },
                        new TextBlock { Text = help, TextWrapping = TextWrapping.Wrap, FontSize = 12 }
                    }
                },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(choice, column);
            detailChoices.Children.Add(choice);
        }
        addDetailChoice(
            0,
            DocumentDetailLevel.HighLevel,
            LicenseText("DocumentSetupDetailHigh"),
            LicenseText("DocumentSetupDetailHighHelp"));
        addDetailChoice(
            1,
            DocumentDetailLevel.Detailed,
            LicenseText("DocumentSetupDetailDetailed"),
            LicenseText("DocumentSetupDetailDetailedHelp"));
        panel.Children.Add(detailChoices);
        // The initial selections are "short" for paragraphs (index 1), "long" for headings (index
        // 3) and "same" for language (index 0).
        aiComboBox("Paragraph", new[] { "min", "short", "medium", "long" }, 1);
        aiComboBox("Heading", new[] { "min", "short", "medium", "long", "auto" }, 3);
        aiComboBox(
            "Language",
            new[] { "same", "asSpoken", "en", "sv", "it", "ar", "es" },
            0);
        choices = detailChoices;
        return panel;
    }
}

/// <summary>
/// Pairs document content with an optional title; only the title may be null.
/// </summary>
internal readonly record struct DocumentText(string? Title, string Content);
