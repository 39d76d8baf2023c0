/*
 * Keeps one side of an element in proportion to the other. The size is recomputed on every size
 * change and once at attach. HeightMultiplier wins when set: Height follows ActualWidth, and
 * WidthMultiplier is then ignored. Otherwise Width follows ActualHeight. With neither set, nothing
 * changes.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Interactivity;

    public class ProportionalSizeBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty WidthMultiplierProperty =
            DependencyProperty.Register("WidthMultiplier", typeof(double?), typeof(ProportionalSizeBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty HeightMultiplierProperty =
            DependencyProperty.Register("HeightMultiplier", typeof(double?), typeof(ProportionalSizeBehavior), new PropertyMetadata(null));

        public double? HeightMultiplier
        {
            get { return (double?)GetValue(HeightMultiplierProperty); }
            set { SetValue(HeightMultiplierProperty, value); }
        }

        public double? WidthMultiplier
        {
            get { return (double?)GetValue(WidthMultiplierProperty); }
            set { SetValue(WidthMultiplierProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.SizeChanged += OnSizeChanged;
            // Called with null arguments to apply the ratio at once; the handler never reads its
            // arguments.
            OnSizeChanged(AssociatedObject, null);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SizeChanged -= OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The multipliers have no change callback, so a new value takes effect only at the
            // next size change.
            if (HeightMultiplier.HasValue)
            {
                // Example: ActualWidth 200 and HeightMultiplier 0.5 give Height 100. The resize
                // this causes raises SizeChanged again, but the same width yields the same height,
                // so it settles.
                AssociatedObject.Height = AssociatedObject.ActualWidth * HeightMultiplier.Value;
            }
            else if (WidthMultiplier.HasValue)
            {
                // Example: ActualHeight 120 and WidthMultiplier 1.5 give Width 180.
                AssociatedObject.Width = AssociatedObject.ActualHeight * WidthMultiplier.Value;
            }
        }
    }
}
