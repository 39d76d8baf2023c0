/*
 * RichTextBox with a watermark. Watermark and WatermarkTemplate hold content a template can show,
 * and HasText is recomputed on every text change, so a template can show or hide that content.
 */
namespace BelreVia.Metro.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        /// <summary>
        /// Template used to render Watermark; null by default.
        /// </summary>
        public static readonly DependencyProperty WatermarkTemplateProperty =
            DependencyProperty.Register("WatermarkTemplate", typeof(DataTemplate),
            typeof(RichTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Untyped, so the watermark may be a string or any other content.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object),
            typeof(RichTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// Registered as attached but read through the instance getter. The CLR property has no
        /// setter, and only OnTextChanged writes it.
        /// </summary>
        public static readonly DependencyProperty HasTextProperty =
            DependencyProperty.RegisterAttached(
                "HasText",
                typeof(bool),
                typeof(RichTextBox),
                new FrameworkPropertyMetadata( /*DefaultValue*/false));

        /// <summary>
        ///     Initializes a new instance of the <see cref="RichTextBox" /> class.
        /// </summary>
        public RichTextBox()
        {
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public DataTemplate WatermarkTemplate
        {
            get { return (DataTemplate)GetValue(WatermarkTemplateProperty); }
            set { SetValue(WatermarkTemplateProperty, value); }
        }

        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
        }

        /// <summary>
        ///     When implemented in a derived class, is called when the <see cref="E:System.Windows.Documents.TextElement.TextChanged" />
        ///     event occurs.
        /// </summary>
        /// <param name="e">Event-specific arguments.</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // The range spans the whole document, not only the selection.
            TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
            // Trim makes whitespace-only content count as empty. An empty box whose text is only a
            // paragraph break, "\r\n", trims to "" and gives false.
            this.SetValue(HasTextProperty, !string.IsNullOrEmpty(textRange.Text.Trim()));
        }
    }
}
