using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DocArticleMessages = SOLVARIO.Common.DocArticleMessages;
using ImagingHelper = SOLVARIO.Outputs.Local.ImagingHelper;

namespace BelreVia.Metro
{
    public partial class ArticleMessageListener
    {
        /// <summary>
        /// Crops away the border of the step's image that has the colour of its top-left pixel, through the
        /// ordinary crop (same undo, drawings kept in place). An image with no such border is left as it is.
        /// </summary>
        private void SmartCropMediaImage(DocArticleMessages.SmartCropMediaImageMessage e)
        {
            var step = GetArticleFromCurrentContext().Steps.First(s => s.Id.Equals(e.StepId));
            if (step.Image == null) return;
            var img = new FormatConvertedBitmap(ImagingHelper.LoadImage(step.Image.Path), PixelFormats.Bgra32, null, 0);
            int w = img.PixelWidth, h = img.PixelHeight;
            var px = new int[w * h];
            img.CopyPixels(px, w * 4, 0);
            var bg = px[0];
            Func<int, bool> rowBlank = y => { for (int x = 0; x < w; x++) if (px[y * w + x] != bg) return false; return true; };
            Func<int, bool> colBlank = x => { for (int y = 0; y < h; y++) if (px[y * w + x] != bg) return false; return true; };
            int top = 0, bottom = h - 1, left = 0, right = w - 1;
            while (top < bottom && rowBlank(top)) top++;
            while (bottom > top && rowBlank(bottom)) bottom--;
            while (left < right && colBlank(left)) left++;
            while (right > left && colBlank(right)) right--;
            if (top == 0 && left == 0 && bottom == h - 1 && right == w - 1) return;
            CropMediaImage(new DocArticleMessages.CropMediaImageMessage(e.StepId, new Rect(left, top, right - left + 1, bottom - top + 1)));
        }
    }
}
