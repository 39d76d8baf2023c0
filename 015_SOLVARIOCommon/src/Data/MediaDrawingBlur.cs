/*
 * Blur drawing over a rectangle with optional text.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class MediaDrawingBlur : MediaDrawingBase
    {
        public MediaDrawingBlur(Guid id, MediaRect rect, string text, MediaDrawingBlurParams @params)
            : base(id, @params)
        {
            Rect = rect;
            Text = text;
        }

        public MediaRect Rect { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Hides the base Params with a cast; through a MediaDrawingBase reference, callers get the
        /// base-typed value instead.
        /// </summary>
        public new MediaDrawingBlurParams Params
        {
            get { return (MediaDrawingBlurParams)base.Params; }
        }
    }
}
