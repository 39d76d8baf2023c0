/*
 * Document output settings, with defaults of Normal image quality and full image scale.
 */
using System;
using SOLVARIO.Core.BaseImageOperations;

namespace SOLVARIO.Outputs.Local
{
    public class OutputDocumentOptions
    {
        private double _imageScale;

        public OutputDocumentOptions()
        {
            ImageQuality = ImageQuality.Normal;
            ImageScale = 1;
        }

        public ImageQuality ImageQuality { get; set; }

        public double ImageScale
        {
            get { return _imageScale; }
            set
            {
                // The bounds are inclusive: 0 and 1 pass, while 1.5 or -0.1 throws
                // InvalidOperationException and the old value is kept.
                if (value < 0 || value > 1)
                {
                    throw new InvalidOperationException("ImageScale should be from 0 to 1.");
                }
                _imageScale = value;
            }
        }
    }
}
