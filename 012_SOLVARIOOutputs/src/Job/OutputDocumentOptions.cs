/*
 * Image settings for output documents, with quality defaulting to High and scale to 1.0.
 */
using SOLVARIO.Common;

namespace SOLVARIO.Outputs.Job
{
	public class OutputDocumentOptions
	{
		private double _imageScale;

		public OutputDocumentOptions()
		{
			ImageQuality = ImageQuality.High;
			ImageScale = 1.0;
		}

		public ImageQuality ImageQuality { get; set; }

		public double ImageScale
		{
			get
			{
				return _imageScale;
			}
			set
			{
				// The valid range is 0 to 1 inclusive. Out-of-range values throw and leave the
				// previous scale in place.
				if (value < 0.0 || value > 1.0)
				{
					throw new System.InvalidOperationException("ImageScale should be from 0 to 1.");
				}
				_imageScale = value;
			}
		}
	}
}
