/*
 * Image media for a step: the image file's path, its format and the drawings laid over it.
 */
using System.Drawing.Imaging;

namespace SOLVARIO.Common.Data
{
    public class DocumentArticleMediaImage : DocumentArticleMedia
    {
        public DocumentArticleMediaImage(string mediaPath, ImageFormat imageFormat, MediaDrawingBase[] drawings)
        {
            MediaPath = mediaPath;
            ImageFormat = imageFormat;
            // A null drawings argument becomes an empty array.
            Drawings = drawings ?? new MediaDrawingBase[0];
        }

        public string MediaPath { get; protected internal set; }

        public ImageFormat ImageFormat { get; protected internal set; }

        public MediaDrawingBase[] Drawings { get; set; }
    }
}
