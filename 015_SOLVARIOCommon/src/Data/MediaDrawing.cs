/*
 * Drawing element types built on shared bases: shapes with a rectangle and text, sequence markers
 * with a number and start and end points, and a text shape that adds nothing to the shape. Each
 * subclass re-declares Params with its own narrower type by casting the base value.
 */
namespace SOLVARIO.Common.Data
{
	using System;

	public abstract class MediaDrawingShape : MediaDrawingBase
    {
        protected MediaDrawingShape(Guid id, MediaRect rect, String text, MediaDrawingShapeParams @params)
			: base(id, @params)
		{
			this.Rect = rect;
            this.Text = text;
		}

        public MediaRect Rect { get; set; }
        
        public String Text { get; set; }

        /// <summary>
        /// Hides the base Params; the cast throws InvalidCastException if the base holds any other
        /// params type.
        /// </summary>
        public new MediaDrawingShapeParams Params { get { return (MediaDrawingShapeParams)base.Params; } }
	}


    public class MediaDrawingSequence : MediaDrawingLineBase
    {
        public MediaDrawingSequence(Guid id, int sequenceId, MediaPoint start, MediaPoint end, MediaDrawingSequenceParams @params)
            : base(id, @params)
        {
            this.SequenceId = sequenceId;
            this.Start = start;
            this.End = end;
        }

        public int SequenceId { get; set; }

        public MediaPoint Start { get; set; }

        public MediaPoint End { get; set; }
        
        public new MediaDrawingSequenceParams Params { get { return (MediaDrawingSequenceParams)base.Params; } }
    }


    public class MediaDrawingText : MediaDrawingShape
    {
        public MediaDrawingText(Guid id, MediaRect rect, String text, MediaDrawingShapeParams @params)
            : base(id, rect, text, @params)
        {
        }
    }
}
