using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLVARIO.Controls.Input
{
    /// <summary>
    /// Text box for a number: typing keeps only digits (and a decimal point when AllowDecimal),
    /// and a text that parses within Range ("min,max") is written to Value.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(NumericTextBox),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register("Range", typeof(string), typeof(NumericTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty AllowDecimalProperty =
            DependencyProperty.Register("AllowDecimal", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(true));

        /// <summary>
        /// Set while OnTextChanged writes Value. Without it, typing "1." would parse to 1 and write
        /// "1" back to Text, losing the separator.
        /// </summary>
        private bool _updating;

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Range
        {
            get { return (string)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        public bool AllowDecimal
        {
            get { return (bool)GetValue(AllowDecimalProperty); }
            set { SetValue(AllowDecimalProperty, value); }
        }

        /// <summary>
        /// Only changes from outside rewrite Text in the current culture. Changes that came from
        /// typing leave the text as typed.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumericTextBox)d;
            if (!box._updating)
                box.Text = ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// One rejected character rejects the whole input. A decimal separator is taken only when
        /// AllowDecimal is set and the text has none yet.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            foreach (var c in e.Text)
                if (!char.IsDigit(c) && !(AllowDecimal && sep.IndexOf(c) >= 0 && !Text.Contains(sep)))
                    e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Text that does not parse, or lies outside Range, leaves Value unchanged while the text
        /// stays on screen.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double v;
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v) || !InRange(v))
                return;
            // A text of 2.7 gives Value 2.
            if (!AllowDecimal)
                v = Math.Truncate(v);
            _updating = true;
            try { Value = v; }
            finally { _updating = false; }
        }

        /// <summary>
        /// Range is "min,max" in invariant culture, e.g. "0.5,10", with both ends included. An
        /// empty or malformed Range sets no limit.
        /// </summary>
        private bool InRange(double v)
        {
            if (string.IsNullOrEmpty(Range))
                return true;
            var parts = Range.Split(',');
            double min, max;
            return parts.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out min)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out max)
                || (v >= min && v <= max);
        }
    }
}
