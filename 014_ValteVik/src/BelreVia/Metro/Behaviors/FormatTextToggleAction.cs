/*
 * Base for trigger actions that toggle one format on a RichTextBox target and show the state on
 * the ToggleButton they are attached to. Subclasses supply IsTextFormatted and ApplyFormatting. On
 * Invoke, the format is applied, the button is set from the result, and focus goes back to the
 * box. Selection and text changes re-read the selection, so the button follows the caret. The
 * box's handlers are hooked once, by whichever of OnAttached or OnTargetChanged first sees a
 * target.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Interactivity;

    public abstract class FormatTextToggleAction<TTarget> : TargetedTriggerAction<TTarget>
    where TTarget : RichTextBox
    {
        /// <summary>
        /// UpdateButton writes through this field, so the action needs to sit on a ToggleButton.
        /// </summary>
        private ToggleButton _toggleButton;
        /// <summary>
        /// Set once. A non-null value makes both OnAttached and OnTargetChanged skip subscribing,
        /// which avoids double handlers.
        /// </summary>
        private RichTextBox _target;

        protected abstract bool IsTextFormatted(TextSelection selection);

        protected abstract bool ApplyFormatting(TextSelection selection);

        protected override void OnAttached()
        {
            base.OnAttached();
            _toggleButton = AssociatedObject as ToggleButton;
            // The target may not be resolved when this attaches; OnTargetChanged subscribes once
            // it is, or has already done so during base.OnAttached.
            if (TargetObject == null || _target != null)
            {
                return;
            }

            _target = (RichTextBox) Target;
            _target.SelectionChanged += OnSelectionChanged;
            _target.TextChanged += OnTextChanged;
        }

        /// <summary>
        /// Only the first resolved target is hooked. A later target change keeps the handlers on
        /// the box already stored.
        /// </summary>
        protected override void OnTargetChanged(TTarget oldTarget, TTarget newTarget)
        {
            if (_target != null)
            {
                return;
            }

            _target = (RichTextBox) Target;
            _target.SelectionChanged += OnSelectionChanged;
            _target.TextChanged += OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing can change the formatting at the caret without a selection change, so the
            // button is refreshed here too.
            var isChecked = IsTextFormatted(_target.Selection);
            UpdateButton(isChecked);
        }

        protected override void OnDetaching()
        {
            if (_target != null)
            {
                _target.SelectionChanged -= OnSelectionChanged;
                _target.TextChanged -= OnTextChanged;
            }
            _target = null;
            _toggleButton = null;
        }

        protected override void Invoke(object parameter)
        {
            // Despite its name, this applies whatever format the subclass implements.
            ChangeFontWeight();
            if (_target != null)
            {
                // Focus returns to the box after the button click, so typing continues with the
                // new format.
                _target.Focus();
            }
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            var value = IsTextFormatted(_target.Selection);
            UpdateButton(value);
        }

        private void ChangeFontWeight()
        {
            // ApplyFormatting returns the new state, so the button is set without reading the
            // selection again.
            var isChecked = ApplyFormatting(_target.Selection);
            UpdateButton(isChecked);
        }

        protected void UpdateButton(bool isChecked)
        {
            _toggleButton.IsChecked = isChecked;
        }
    }


}
