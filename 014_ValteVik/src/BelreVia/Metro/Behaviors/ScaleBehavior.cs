/*
 * Sizes an Image target to a percentage of its desired size. A change to Scale, or a size change
 * of the image, recomputes Width and Height from DesiredSize. Invoke does nothing, so firing the
 * trigger has no effect; the work is driven by the property and SizeChanged.
 */
namespace BelreVia.Metro.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    public class ScaleBehavior : TargetedTriggerAction<Image>
    {
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(ScaleBehavior), new PropertyMetadata(0D, 
                 delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
                                                  {
                                                      ((ScaleBehavior)o).OnScaleChanged((double)args.OldValue, (double)args.NewValue);
                                                  }));

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Hooks the image's size changes so that a layout change rescales it.
            Target.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width and Height are NaN until DoScale first sets them, and NaN never compares
            // equal, so before that every resize passes this check.
            if (e.NewSize.Width == Target.Width && e.NewSize.Height == Target.Height) {return;}
            DoScale();
        }

        protected override void Invoke(object parameter)
        {            
        }

        private void OnScaleChanged(double oldValue, double newValue)
        {
            // Scale may be set before the target resolves. That change is dropped here, and the
            // scale is applied at a later size change.
            if (Target == null) {return;}
            DoScale();
        }

        protected void DoScale()
        {
            // The handler is removed while Width and Height are set, and OnSizeChanged skips the
            // resize this causes, so it does not call DoScale again.
            Target.SizeChanged -= OnSizeChanged;

            var width = Target.DesiredSize.Width;
            var height = Target.DesiredSize.Height;

            // A Scale of 0 (the default) or an image not yet measured leaves the size alone. The
            // handler is re-added before returning, so later resizes still work.
            if ( width == 0 || height == 0 || Scale == 0 ) { Target.SizeChanged += OnSizeChanged; return; }

            // Scale is a percentage. For example, DesiredSize 400 x 300 with Scale 50 gives Width
            // 200 and Height 150.
            var scale = Scale/100;

            var newWidth = scale*width;
            var newHeight = scale*height;

            Target.Width = newWidth;
            Target.Height = newHeight;

            Target.SizeChanged += OnSizeChanged;
        }
    }
}
