/*
 * Shows status text through a templated control that hands its Text to a StatusBarViewModel. The
 * view model is the DataContext of the template part named "Root". The link is only made once
 * OnApplyTemplate has found Root and created the model. Text changes made before that point are
 * dropped, and the current value is replayed afterwards.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BelreVia.Metro.Controls
{
    public class StatusBar : Control
    {
        public static readonly DependencyProperty TextProperty;
        protected FrameworkElement _rootElement;
        /// <summary>
        /// This is set only in OnApplyTemplate. Until then, OnTextChanged ignores changes because
        /// Root and the model do not exist yet.
        /// </summary>
        protected bool _isInitialized;

        [Category("Status bar")]
        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static StatusBar()
        {
            TextProperty = DependencyProperty.Register(
                "Text", typeof (string), typeof (StatusBar), new PropertyMetadata(null,
                    (o, args) => ((StatusBar) o).OnTextChanged((string) args.OldValue, (string) args.NewValue)));

            // This makes the theme style keyed by the StatusBar type supply the template that
            // contains "Root".
            DefaultStyleKeyProperty.OverrideMetadata(typeof (StatusBar),
                new FrameworkPropertyMetadata(typeof (StatusBar)));
        }

        protected StatusBarViewModel Model
        {
            get { return (StatusBarViewModel) _rootElement.DataContext; }
            set
            {
                // Assigning the model that is already set does nothing, so it is not initialized a
                // second time.
                if (_rootElement.DataContext != value)
                {
                    var model = _rootElement.DataContext as StatusBarViewModel;

                    if (value != null)
                    {
                        // The new model is linked to this control and initialized before the old
                        // model is unlinked and before it becomes the DataContext.
                        value.Control = this;
                        value.InitializeInternal();
                    }

                    if (model != null)
                        model.Control = null;

                    _rootElement.DataContext = value;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _rootElement = GetTemplateChild<FrameworkElement>("Root");
            _isInitialized = true;

            Model = new StatusBarViewModel();
            // Text set before the template was applied was skipped by the _isInitialized guard, so
            // it is forwarded here. For example, Text "Ready" set in XAML reaches the model only
            // at this call.
            if (Text != null) OnTextChanged(null, Text);
        }

        protected T GetTemplateChild<T>(string childName) where T : class
        {
            return GetTemplateChild(childName) as T;
        }

        private void OnTextChanged(string oldValue, string newValue)
        {
            if (!_isInitialized)
                return;

            Model.OnTextChanged(newValue);
        }
    }
}
