using System.Collections.Generic;
using SOLVARIO.Common.Logging;
using SOLVARIO.Controls;
using System.IO;

namespace SOLVARIO.Core.Models
{
	/// <summary>
	/// Represents screenshot with annotation data
	/// </summary>
	public class SlideImage
	{
		/// <summary>
        /// Path to source image
		/// </summary>
        public string Path
		{
			get;
			set;
		}

		/// <summary>
		/// Collection of annotations (shapes) linked to this image
		/// </summary>
		public List<GraphicsBase> Annotations
		{
			get;
			set;
		}
	}
}
