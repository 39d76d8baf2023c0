/*
 * Turns a drop-down button into a split button whose face shows the last item picked from its
 * popup. When the template is applied, each MetroButton in the popup's StackPanel is indexed by
 * its Tag. Picking a button, either by clicking it in the popup or by setting SelectedItem, copies
 * that button's Icon, Command and Text onto this control, stores its Tag in SelectedItem and
 * raises SelectedItemChanged. Changes to SelectedItem made before the template is applied are held
 * back by _isInitialized and replayed at the end of OnApplyTemplate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SOLVARIO.Controls.Helpers;

namespace SOLVARIO.Controls.Buttons
{
    [TemplatePart(Name = "PART_Action", Type = typeof(MetroButton))]
    public class ContextualDropDownButton : DropDownButton
    {
        public const string PART_Action = "PART_Action";
        private EventHandler selectedItemChanged;

        private MetroButton _partAction;
        /// <summary>
        /// Popup buttons keyed by their Tag. The dictionary is filled in OnApplyTemplate and used
        /// to turn a SelectedItem value back into its button.
        /// </summary>
        private Dictionary<object, MetroButton> _buttons;
        /// <summary>
        /// Stays false until OnApplyTemplate has built _buttons, so property-change callbacks that
        /// arrive earlier do nothing.
        /// </summary>
        private bool _isInitialized;

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(ContextualDropDownButton),
            new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter",
            typeof(object),
            typeof(ContextualDropDownButton),
            new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem",
                typeof(object),
                typeof(ContextualDropDownButton),
                new PropertyMetadata(null, (o, args) => ((ContextualDropDownButton)o).OnSelectedItemChanged(args.NewValue)));

        static ContextualDropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContextualDropDownButton),
                                                     new FrameworkPropertyMetadata(typeof(ContextualDropDownButton)));
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public event EventHandler SelectedItemChanged
        {
            add
            {
                var save = selectedItemChanged;

                EventHandler newEvent;
                // Lock-free add: the delegate is combined onto a snapshot and published only if
                // the field still holds that snapshot. If another thread changed the field in the
                // meantime, CompareExchange returns the newer value and the loop retries on it.
                // Remove works the same way.
                do
                {
                    newEvent = save;
                    var comb = (EventHandler)Delegate.Combine(newEvent, value);
                    save = System.Threading.Interlocked.CompareExchange(ref selectedItemChanged, comb, newEvent);
                }
                while (save != newEvent);
            }

            remove
            {
                var save = selectedItemChanged;

                EventHandler newEvent;
                do
                {
                    newEvent = save;
                    var calc = (EventHandler)Delegate.Remove(newEvent, value);
                    save = System.Threading.Interlocked.CompareExchange(ref selectedItemChanged, calc, newEvent);
                }
                while (save != newEvent);
            }
        }


        public override void OnApplyTemplate()
        {
          

            base.OnApplyTemplate();

            _partAction = this.GetTemplateChild<MetroButton>(PART_Action);
            _partPopupContent.ApplyTemplate();
            var panel = _partPopupContent.ChildByType<System.Windows.Controls.StackPanel>();
            if (panel != null)
            {
                // ToDictionary throws if two buttons share a Tag or if a Tag is null, so each
                // button in the panel needs a distinct non-null Tag.
                _buttons = panel.Children.OfType<MetroButton>().ToDictionary(b => b.Tag, b => b);
                // Shows the current SelectedItem's button, or the first button when none is set. A
                // SelectedItem that matches no Tag makes the indexer throw. The property callback
                // fired inside this call is ignored because _isInitialized is still false.
                DoSelectItem(SelectedItem != null ? _buttons[SelectedItem] : _buttons.Values.FirstOrDefault());
            }
            _isInitialized = true;
            // Replays a value that was set before the template existed, now that _buttons can
            // resolve it.
            if (SelectedItem != null)
                OnSelectedItemChanged(SelectedItem);
        }

        protected override void OnPopupMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnPopupMouseUp(sender, e);
            // A mouse-up selects only when its original source is itself a MetroButton; anything
            // else casts to null and is ignored.
            DoSelectItem(e.OriginalSource as MetroButton);
        }

        private void DoSelectItem(MetroButton button)
        {
            // On object, != compares references, so selecting the same Tag instance again does
            // nothing. Setting SelectedItem below re-enters through the property callback, where
            // this check stops the second pass before the event could be raised twice.
            if (button != null && SelectedItem != button.Tag)
            {
                Icon = button.Icon;
                Command = button.Command;
                Text = button.Text;
                SelectedItem = button.Tag;

                RaiseSelectedItemChanged();
            }
        }

        private void OnSelectedItemChanged(object newValue)
        {
            // Before the template is applied, _buttons is not built yet; OnApplyTemplate picks up
            // the stored value later.
            if (!_isInitialized)
                return;
            DoSelectItem(newValue != null ? _buttons[newValue] : _buttons.Values.FirstOrDefault());
        }

        protected void RaiseSelectedItemChanged()
        {
            if (selectedItemChanged != null)
                selectedItemChanged(this, EventArgs.Empty);
        }
    }
}
