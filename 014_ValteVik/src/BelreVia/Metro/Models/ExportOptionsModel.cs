/*
 * Holds the image quality and scale chosen for export; each setter goes through Set, which raises
 * a change notification only when the value differs.
 */
using GalaSoft.MvvmLight;
using SOLVARIO.Common;

namespace BelreVia.Metro.Models
{
    public class ExportOptionsModel : ObservableObject
    {
        private ImageQuality _imageQuality;
        private double _imageScale;

        public ImageQuality ImageQuality
        {
            get { return _imageQuality; }
            set { Set("ImageQuality", ref _imageQuality, value); }
        }

        public double ImageScale
        {
            get { return _imageScale; }
            set { Set("ImageScale", ref _imageScale, value); }
        }
    }
}
