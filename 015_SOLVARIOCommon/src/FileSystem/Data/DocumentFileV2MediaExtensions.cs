/*
 * Pairs of extension methods that convert drawing values between WPF types and their serializable
 * media counterparts, in both directions: colors, shadow and arrow styles, dash styles and points.
 */
using System.Linq;

namespace SOLVARIO.Common.FileSystem.Data
{
    using System.Windows;
    using System.Windows.Media;

    using SOLVARIO.Common.Data;

	/// <summary>
	/// Serialized data converters.
	/// </summary>
	internal static class DocumentFileV2MediaExtensions
	{
		public static MediaColor ToMedia(this Color color)
		{	
			return new MediaColor(color.R, color.G, color.B, color.A);
		}

		public static Color FromMedia(this MediaColor mediaColor)
		{
			return Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
		}

		/// <summary>
		/// Enum conversions cast by underlying number, so each media enum must keep the same
		/// numeric values as its WPF counterpart.
		/// </summary>
		public static MediaShadowType ToMedia(this ShadowStyle shadow)
		{
			return (MediaShadowType) shadow;
		}

		public static ShadowStyle FromMedia(this MediaShadowType shadow)
		{
			return (ShadowStyle) shadow;
		}


		public static MediaDashStyle ToMedia(this DashStyle dashStyle)
		{
			return new MediaDashStyle(dashStyle.Dashes.ToArray(), dashStyle.Offset);
		}

		public static DashStyle FromMedia(this MediaDashStyle dashStyle)
		{
			return new DashStyle(dashStyle.Dashes, dashStyle.Offset);
		}

		public static MediaPoint ToMedia(this Point point)
		{
			// Coordinates are truncated toward zero, so (2.7, -1.5) becomes (2, -1) and does not
			// round-trip exactly.
			return new MediaPoint((int) point.X, (int) point.Y);
		}

		public static Point FromMedia(this MediaPoint point)
		{
			return new Point(point.X, point.Y);
		}

		public static MediaArrowType ToMedia(this ArrowStyle arrow)
		{
			return (MediaArrowType) arrow;
		}

		public static ArrowStyle FromMedia(this MediaArrowType arrow)
		{
			return (ArrowStyle) arrow;
		}
	}
}
