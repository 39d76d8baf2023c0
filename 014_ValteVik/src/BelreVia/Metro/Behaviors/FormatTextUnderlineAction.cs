/*
 * Underline toggle for FormatTextToggleAction. Any text decoration counts as formatted, and the
 * toggle switches between no decorations and a plain underline.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Interactivity;

    public class FormatTextUnderlineAction : FormatTextToggleAction<RichTextBox>
    {
        protected override bool ApplyFormatting(TextSelection selection)
        {
            // Clearing sets decorations to null, which also removes strikethrough or other
            // decorations, not only the underline.
            var newTextDecorations = IsTextFormatted(selection)
                ? null
                : TextDecorations.Underline;
            selection.ApplyPropertyValue(Inline.TextDecorationsProperty, newTextDecorations);

            return Equals(newTextDecorations, TextDecorations.Underline);
        }

        protected override bool IsTextFormatted(TextSelection selection)
        {
            var value = selection.GetPropertyValue(Inline.TextDecorationsProperty);
            // Mixed decorations give UnsetValue and count as not underlined, so the next click
            // underlines the whole selection.
            if (value == DependencyProperty.UnsetValue)
            {
                return false;
            }

            // Any non-empty collection counts, so text with only a strikethrough also reads as
            // formatted.
            return value is TextDecorationCollection && (value as TextDecorationCollection).Count > 0;
        }
    }
}
