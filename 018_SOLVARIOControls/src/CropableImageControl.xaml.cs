/*
 * Shows an image that crops itself in place: assigning CroppedRect runs a change callback that
 * clamps the rectangle to the current Source's pixel bounds, builds a CroppedBitmap and stores it
 * back into Source. Because the result replaces Source, each later rectangle is measured against
 * the already-cropped image, and the uncropped image is no longer held by the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SOLVARIO.Controls
{
    public partial class CropableImageControl : UserControl
    {
        public CropableImageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The callback fires only when the stored value actually changes, so assigning the same
        /// rectangle twice crops once.
        /// </summary>
        public static readonly DependencyProperty CroppedRectProperty =
            DependencyProperty.Register("CroppedRect", typeof(Rect), typeof(CropableImageControl),
                                        new PropertyMetadata(Rect.Empty, (o, args) => ((CropableImageControl)o).OnCroppedRectChanged((Rect)args.OldValue, (Rect)args.NewValue)));


        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(CropableImageControl),new PropertyMetadata(default(ImageSource)));


        public Rect CroppedRect
        {
            get { return (Rect)GetValue(CroppedRectProperty); }
            set { SetValue(CroppedRectProperty, value);  }
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value);  }
        }


        private void OnCroppedRectChanged(Rect oldValue, Rect newValue)
        {
            // Rect.Empty, the default value, means no crop and leaves Source untouched.
            if (newValue == Rect.Empty)
            {
                return;
            }
            
            // The cast accepts any BitmapSource, so a CroppedBitmap left by an earlier crop
            // can be cropped again.
            var bitmapImage = (BitmapSource) Source;

            if (newValue.X < 0)
            {
                newValue.X = 0;
            }
            if (newValue.Y < 0)
            {
                newValue.Y = 0;
            }

            // PixelWidth and PixelHeight are in pixels, matching Int32Rect. Example: a 200-wide
            // image with X = 50 leaves at most 150 for Width.
            var newWidth = bitmapImage.PixelWidth - newValue.X;
            var newHeight = bitmapImage.PixelHeight - newValue.Y;

            if (newValue.Width > newWidth)
            {
                newValue.Width = newWidth;
            }
            if (newValue.Height > newHeight)
            {
                newValue.Height = newHeight;
            }

            // Casting to int truncates fractions: X = 10.7 becomes 10 and Width = 99.9 becomes 99.
            var croppedBitmap = new CroppedBitmap(bitmapImage, new Int32Rect((int)newValue.X, (int)newValue.Y, (int)newValue.Width, (int)newValue.Height));

            // Writing Source does not re-enter this method, since only CroppedRect registers a
            // change callback.
            Source = croppedBitmap;
        }
    }
}
