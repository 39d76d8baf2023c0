/*
 * Keeps a FontSize property and the font size of a RichTextBox's selection in step, in both
 * directions. When the selection moves, its font size is read into FontSize. When FontSize
 * changes, the new size is applied to the selected text. The handler is hooked up in OnAttached
 * and removed in OnDetaching, and _target is null outside that span.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;

namespace BelreVia.Metro.Behaviors
{
    public class FormatTextFontSizeBehavior : Behavior<RichTextBox>
    {
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(FormatTextFontSizeBehavior),
            new PropertyMetadata(11d, (d, e) => ((FormatTextFontSizeBehavior)d).OnFontSizeChanged((double)e.NewValue)));
        
        private RichTextBox _target;

        protected override void OnAttached()
        {
            _target = AssociatedObject;
            if (_target != null)
            {
                _target.SelectionChanged += OnSelectionChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (_target != null)
            {
                _target.SelectionChanged -= OnSelectionChanged;
            }

            _target = null;
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_target == null)
            {
                return;
            }

            // A selection that mixes several sizes does not return a double, so FontSize keeps its
            // previous value.
            object fontSize = _target.Selection.GetPropertyValue(TextElement.FontSizeProperty);
            if (fontSize is double)
            {
                // Setting the property fires OnFontSizeChanged, which applies this same size back
                // to the current selection.
                FontSize = (double)fontSize;
            }
        }

        private void OnFontSizeChanged(double fontSize)
        {
            var newValue = fontSize as double?;
            if (newValue != null && _target != null)
            {
                ApplyFontSize(newValue.Value);
            }
        }

        private void ApplyFontSize(double fontSize)
        {
            TextSelection selection = _target.Selection;
            // A bare caret has no text, so nothing is formatted and typing keeps its own size.
            if (selection.Text.Length != 0)
            {
                selection.ApplyPropertyValue(TextElement.FontSizeProperty, fontSize);
            }
        }
    }
}
