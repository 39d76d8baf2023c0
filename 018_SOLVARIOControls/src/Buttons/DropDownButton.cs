using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SOLVARIO.Controls.Buttons
{
    /// <summary>
    /// Button with an icon and caption that opens a popup; a mouse-up inside the popup closes it.
    /// </summary>
    [TemplatePart(Name = PART_Popup, Type = typeof(Popup))]
    [TemplatePart(Name = PART_PopupContent, Type = typeof(ContentPresenter))]
    public class DropDownButton : Control
    {
        /// <summary>
        /// These names must match the x:Name of the parts in the control template.
        /// </summary>
        public const string PART_Popup = "PART_Popup";
        public const string PART_PopupContent = "PART_PopupContent";

        protected Popup _partPopup;
        protected ContentPresenter _partPopupContent;

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(DropDownButton), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(DropDownButton), new PropertyMetadata(null));

        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register("PopupContent", typeof(object), typeof(DropDownButton), new PropertyMetadata(null));

        /// <summary>
        /// Binds two-way by default, so a template popup bound to IsOpen writes its closing back
        /// here.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(DropDownButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static DropDownButton()
        {
            // The default style is looked up under DropDownButton, so the theme must provide one
            // with the parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Unhooks the previous template's popup first. Otherwise a stale popup would still
            // close this button.
            if (_partPopup != null)
                _partPopup.MouseUp -= OnPopupMouseUp;
            _partPopup = GetTemplateChild<Popup>(PART_Popup);
            // A template may lack either part. The as-cast then yields null, and the popup hook is
            // skipped.
            _partPopupContent = GetTemplateChild<ContentPresenter>(PART_PopupContent);
            if (_partPopup != null)
                _partPopup.MouseUp += OnPopupMouseUp;
        }

        protected T GetTemplateChild<T>(string childName) where T : class
        {
            return GetTemplateChild(childName) as T;
        }

        protected virtual void OnPopupMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any mouse-up in the popup closes it, content clicks included. Override to keep it
            // open.
            IsOpen = false;
        }
    }
}
