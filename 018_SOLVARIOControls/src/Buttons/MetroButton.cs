using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SOLVARIO.Controls.Buttons
{
    /// <summary>
    /// Flat button with an icon and a caption.
    /// </summary>
    public class MetroButton : Button
    {
        /// <summary>
        /// Icon and Text are shown only by this control's template, apart from Button.Content.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(MetroButton), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(MetroButton), new PropertyMetadata(null));

        static MetroButton()
        {
            // The default style is looked up under MetroButton instead of Button, so this type
            // gets its own template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroButton), new FrameworkPropertyMetadata(typeof(MetroButton)));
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
    }
}
