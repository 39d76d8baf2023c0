/*
 * Links a bindable FontFamily property with the font of a RichTextBox selection, in both
 * directions. On each selection change, the selection's font is written into FontFamily. When
 * FontFamily changes, the new value is applied to a non-empty selection. Writing FontFamily from
 * the selection also fires the change callback, which can reapply the same family to the selection
 * it was just read from. A mixed selection sets FontFamily to null, and null is never applied.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Interactivity;  using System.Windows.Media;



    public class FormatTextFontFamilyBehavior : Behavior<RichTextBox>
    {
        /// <summary>
        /// The change callback forwards to OnFontFamilyChanged. With the default of null, nothing
        /// is applied until a family is set.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
          DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(FormatTextFontFamilyBehavior),
          new PropertyMetadata( /*DefaultValue*/null,
              delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
              {
                  ((FormatTextFontFamilyBehavior)d).OnFontFamilyChanged((FontFamily)e.NewValue);
              }));

        /// <summary>
        /// Kept so both handlers can reach the box, and cleared on detach so any later property
        /// change returns early.
        /// </summary>
        private RichTextBox _target;

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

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

            var value = _target.Selection.GetPropertyValue(TextElement.FontFamilyProperty);
            // Mixed fonts in the selection give a value that is not a FontFamily, so FontFamily
            // becomes null instead of keeping the last font.
            if (value is FontFamily)
            {
                FontFamily = (FontFamily)value;
            }
            else
            {
                FontFamily = null;
            }
        }

        protected void OnFontFamilyChanged(FontFamily fontFamily)
        {
            if (_target == null)
            {
                return;
            }

            // The argument is not used; the current property value is read instead, which is the
            // value the callback passed.
            ApplyFontFamily(FontFamily);
        }

        private void ApplyFontFamily(FontFamily fontFamily)
        {
            var selection = _target.Selection;
            // A bare caret (empty selection) is left untouched, and null never clears a font.
            if (selection.Text.Length != 0 && fontFamily != null)
            {
                selection.ApplyPropertyValue(TextElement.FontFamilyProperty, fontFamily);
            }
        }
    }
}
