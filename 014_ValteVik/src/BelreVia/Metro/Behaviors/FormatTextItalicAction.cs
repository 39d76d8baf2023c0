/*
 * Italic toggle on a RichTextBox selection, used through FormatTextToggleAction, which calls
 * ApplyFormatting when invoked and IsTextFormatted to update its button.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Interactivity;
    

    public class FormatTextItalicAction : FormatTextToggleAction<RichTextBox>
    {
        protected override bool ApplyFormatting(TextSelection selection)
        {
            // Only a selection that is wholly italic goes back to Normal. Normal, oblique or mixed
            // styles all become italic.
            var newFontStyle = IsTextFormatted(selection) ? FontStyles.Normal : FontStyles.Italic;
            selection.ApplyPropertyValue(TextElement.FontStyleProperty, newFontStyle);
            return newFontStyle == FontStyles.Italic;
        }

        protected override bool IsTextFormatted(TextSelection selection)
        {
            var formattingValue = selection.GetPropertyValue(TextElement.FontStyleProperty);
            // A mixed selection yields a value that is not a FontStyle, so it counts as not
            // italic.
            return formattingValue is FontStyle && (FontStyle)formattingValue == FontStyles.Italic;
        }
    }
}
