/*
 * Image drawing that embeds the picture as a byte array, kept by reference, and places it in a
 * rectangle.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class MediaDrawingImage : MediaDrawingBase
    {
        public MediaDrawingImage(Guid id, byte[] imageSource, MediaRect rect, MediaDrawingImageParams @params)
            : base(id, @params)
        {
            ImageSource = imageSource;
            Rect = rect;
        }

        public byte[] ImageSource { get; set; }

        public MediaRect Rect { get; set; }

        /// <summary>
        /// The cast matches the typed constructor argument.
        /// </summary>
        public new MediaDrawingImageParams Params
        {
            get { return (MediaDrawingImageParams)base.Params; }
        }
    }
}
