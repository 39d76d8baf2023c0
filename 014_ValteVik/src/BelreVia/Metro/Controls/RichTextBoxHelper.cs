using System.Windows;
using System.Windows.Documents;
using Microsoft.Win32;

namespace BelreVia.Metro.Controls
{
	public static class RichTextBoxHelper
	{
		/// <summary>
		/// Returns the nearest Hyperlink containing the position, or null if none is found among
		/// its Inline ancestors.
		/// </summary>
		public static Hyperlink GetHyperlinkAncestor(TextPointer position)
		{
			// Keep moving towards the root of the tree while we're someplace that's not a Hyperlink.
			Inline parent = position.Parent as Inline;
			while (parent != null && !(parent is Hyperlink))
				parent = parent.Parent as Inline;

			return parent as Hyperlink;
		}
	}
}
