using System.Windows;
using SOLVARIO.Common.Logging;
using System.IO;

namespace SOLVARIO.Core.Models
{
	/// <summary>
	/// Represents page in documentation
	/// </summary>
	public class ExportedSlide
	{
		/// <summary>
		/// Title of page
		/// </summary>
		public string Title
		{
			get;
			set;
		}

		/// <summary>
		/// Description of page
		/// </summary>
		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Path to rendered image
		/// </summary>
		public string RenderedImagePath
		{
			get;
			set;
		}

		/// <summary>
		/// Represents original size of captured screenshot
		/// </summary>
		public Size Size
		{
			get;
			set;
		}
	}
}
