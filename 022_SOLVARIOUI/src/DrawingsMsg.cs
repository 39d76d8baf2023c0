/*
 * Message types for editing drawings, grouped under DrawingsMsg. Each derives from
 * Common.Messages.BaseMessage. Every message names the step it applies to through StepId, plus the
 * drawings, tool or geometry involved. All properties are set only through the constructors.
 */
using System;
using System.Windows;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Drawing;

namespace SOLVARIO.UI
{
    public static class DrawingsMsg
    {
        public class DoRepositionDrawingsMessage : Common.Messages.BaseMessage
        {
            /// <summary>
            /// The drawings are identified by Guid, and Offset is the shift to apply to them.
            /// </summary>
            public DoRepositionDrawingsMessage( Guid stepId, Guid[] drawings, Point offset )
            {
                StepId = stepId;
                Drawings = drawings;
                Offset = offset;
            }

            public Guid StepId { get; protected set; }
            public Guid[] Drawings { get; protected set; }
            public Point Offset { get; protected set; }
        }

        /// <summary>
        /// Carries only the step id, so receivers must look up what changed themselves.
        /// </summary>
        public class OnDrawingsChangedMessage : Common.Messages.BaseMessage
        {
            public OnDrawingsChangedMessage( Guid stepId )
            {
                StepId = stepId;
            }

            public Guid StepId { get; protected set; }
        }

        public class OnDrawingsSelectionChangedMessage : Common.Messages.BaseMessage
        {
            public OnDrawingsSelectionChangedMessage( Guid stepId )
            {
                StepId = stepId;
            }

            public Guid StepId { get; protected set; }
        }

        public class OnDrawingDrownMessage : Common.Messages.BaseMessage
        {
            /// <summary>
            /// toBottom defaults to false. The name suggests true places the new drawing beneath
            /// the others, but that depends on the handler.
            /// </summary>
            public OnDrawingDrownMessage( Guid stepId, DrawingTool tool, UIMediaDrawing drawing, bool toBottom = false )
            {
                StepId = stepId;
                Tool = tool;
                Drawing = drawing;
                ToBottom = toBottom;
            }

            public Guid StepId { get; protected set; }
            public DrawingTool Tool { get; protected set; }
            public UIMediaDrawing Drawing { get; protected set; }
            public bool ToBottom { get; protected set; }
        }

        public class DoRemoveDrawingsMessage : Common.Messages.BaseMessage
        {
            /// <summary>
            /// Unlike the reposition and move messages, this passes the drawing objects themselves
            /// rather than their ids.
            /// </summary>
            public DoRemoveDrawingsMessage( Guid stepId, DrawingTool tool, UIMediaDrawing[] drawings )
            {
                StepId = stepId;
                Tool = tool;
                Drawings = drawings;
            }

            public Guid StepId { get; protected set; }
            public DrawingTool Tool { get; protected set; }
            public UIMediaDrawing[] Drawings { get; protected set; }
        }

        public class OnDrawingsMovedMessage : Common.Messages.BaseMessage
        {
            /// <summary>
            /// This records the drag start point and the total displacement. For example, a drag
            /// from (10,10) to (25,5) gives Dx = 15 and Dy = -5.
            /// </summary>
            public OnDrawingsMovedMessage( Guid stepId, Guid[] drawingIds, Point startPoint, double dx, double dy )
            {
                StepId = stepId;
                DrawingIds = drawingIds;
                StartPoint = startPoint;
                Dx = dx;
                Dy = dy;
            }

            public Guid StepId { get; protected set; }
            public Guid[] DrawingIds { get; protected set; }
            public Point StartPoint { get; protected set; }

            public double Dx { get; protected set; }
            public double Dy { get; protected set; }
        }

        public class DoCropMessage : Common.Messages.BaseMessage
        {
            /// <summary>
            /// The rect describes the crop area for the given step.
            /// </summary>
            public DoCropMessage( Guid stepId, Rect rect )
            {
                StepId = stepId;
                Rect = rect;
            }

            public Guid StepId { get; protected set; }
            public Rect Rect { get; protected set; }
        }

        public class DoChangeDrawingTextMessage : Common.Messages.BaseMessage
        {
            /// <summary>
            /// The drawing is identified by id, and newText replaces its current text.
            /// </summary>
            public DoChangeDrawingTextMessage( Guid stepId, Guid drawingId, string newText )
            {
                StepId = stepId;
                DrawingId = drawingId;
                NewText = newText;
            }

            public Guid StepId { get; protected set; }
            public Guid DrawingId { get; protected set; }
            public string NewText { get; protected set; }
        }
    }
}
