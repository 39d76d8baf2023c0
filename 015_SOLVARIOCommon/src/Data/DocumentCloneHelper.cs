/*
 * Duplicates an article step with a new id, giving image media its own copy of the file in the
 * target media directory.
 */
using System;
using System.Drawing.Imaging;
using System.IO;

namespace SOLVARIO.Common.Data
{
    public static class DocumentCloneHelper
    {
        public static DocumentArticleStep Clone(this DocumentArticleStep step, String mediaDir)
        {
            var clone = step.Copy(true);

            if (clone.Media is DocumentArticleMediaImage)
            {
                var image = clone.Media as DocumentArticleMediaImage;
                if (String.IsNullOrEmpty(image.MediaPath) == false)
                {
                    // The new name comes from PdFileHelper, and File.Copy throws if the source is
                    // missing or the target exists. Drawings stays the same array, and non-image
                    // or pathless media stays shared with the original step.
                    var newMediaPath = Path.Combine(mediaDir, FileSystem.PdFileHelper.GetValidMediaImageFileName(image.ImageFormat));

                    File.Copy(image.MediaPath, newMediaPath);
                    clone.Media = new DocumentArticleMediaImage(newMediaPath, image.ImageFormat, image.Drawings);
                }
            }

            return clone;
        }
    }
}
