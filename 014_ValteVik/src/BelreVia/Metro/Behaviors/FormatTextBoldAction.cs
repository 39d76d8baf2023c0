/*
 * Bold toggle for a RichTextBox selection, used through FormatTextToggleAction, which calls
 * IsTextFormatted to set its button and ApplyFormatting when it is invoked.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Interactivity;

    public class FormatTextBoldAction : FormatTextToggleAction<RichTextBox>
    {
        protected override bool IsTextFormatted(TextSelection selection)
        {
            var value = selection.GetPropertyValue(TextElement.FontWeightProperty);
            // A selection of mixed weights yields DependencyProperty.UnsetValue instead of a
            // FontWeight, so it counts as not bold.
            return value is FontWeight && (FontWeight)value == FontWeights.Bold;
        }

        protected override bool ApplyFormatting(TextSelection selection)
        {
            var newFontWeight = IsTextFormatted(selection) ? FontWeights.Normal : FontWeights.Bold;
            selection.ApplyPropertyValue(TextElement.FontWeightProperty, newFontWeight);
            // Returns the new checked state for the button, true when bold was just applied.
            return newFontWeight == FontWeights.Bold;
        }
    }
}
