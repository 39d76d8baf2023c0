/*
 * Message contract for drawing operations, grouped into the Document and Drawings nested classes.
 * Each string key constant is paired with the payload class sent under it. Every payload class
 * here derives directly from BaseMessage, so each carries an IsUndo flag. CancelMessage and
 * FaultableMessage add a Cancel or IsFailed flag for messages built on them.
 */
using System.Windows;
using Bobasoft;
using SOLVARIO.Controls;
using DrawingTool = SOLVARIO.UI.Drawing.DrawingTool;

namespace SOLVARIO.Core
{
	public static class Messages
	{
		public class BaseMessage
		{
			public bool IsUndo { get; set; }
		}

		public class CancelMessage : BaseMessage
		{
			public bool Cancel { get; set; }
		}
		
		public class FaultableMessage : BaseMessage
		{
			public bool IsFailed { get; set; }
		}
		
		#region Document

		/// <summary>
		/// All keys in both groups share the msg.drawings. prefix, so the group a class sits in is
		/// not part of its key.
		/// </summary>
		public static class Document
		{
			public const string DoCrop = "msg.drawings.docrop";
			public class DoCropMessage : BaseMessage
			{
				public DoCropMessage(Rect rect)
				{
					Rect = rect;
				}

				public Rect Rect { get; protected set; }
			}

			public const string DoDraw = "msg.drawings.dodraw";
			/// <summary>
			/// toBottom defaults to false when omitted, and the values are fixed once built because
			/// the setters are protected.
			/// </summary>
			public class DoDrawMessage : BaseMessage
			{
				public DoDrawMessage(DrawingTool tool, GraphicsBase g, bool toBottom = false)
				{
					Tool = tool;
					Graphics = g;
					ToBottom = toBottom;
				}

				public DrawingTool Tool { get; protected set; }
				public GraphicsBase Graphics { get; protected set; }
				public bool ToBottom { get; protected set; }
			}

			public const string DoRemoveDrawings = "msg.drawings.doremovedrawings";
			/// <summary>
			/// Unlike the other payloads, Tool and Graphics have public setters and can be replaced
			/// after construction.
			/// </summary>
			public class DoRemoveDrawingsMessage : BaseMessage
			{
				public DoRemoveDrawingsMessage(DrawingTool tool, GraphicsBase[] graphics)
				{
					Tool = tool;
					Graphics = graphics;
				}

				public DrawingTool Tool { get; set; }
				public GraphicsBase[] Graphics { get; set; }
			}

			public const string DrawingsMoved = "msg.drawings.drawingsmoved";
			public class DrawingsMovedMessage : BaseMessage
			{
				/// <summary>
				/// Carries the ids of the moved drawings together with the start point and the x
				/// and y offsets of the move.
				/// </summary>
				public DrawingsMovedMessage(int[] drawingIds, Point startPoint, double dx, double dy)
				{
					DrawingIds = drawingIds;
					StartPoint = startPoint;
					Dx = dx;
					Dy = dy;
				}

				public int[] DrawingIds { get; protected set; }
				public Point StartPoint { get; protected set; }
				public double Dx { get; protected set; }
				public double Dy { get; protected set; }
			}

			public const string DoDrawingsArrange = "msg.drawings.dodrawingsarrange";
			public class DoDrawingsArrangeMessage : BaseMessage
			{
				/// <summary>
				/// None is the first member, so an ArrangeAction left at its default value is None.
				/// </summary>
				public enum ArrangeAction
				{
					None,
					BringToFront,
					SendToBack
				}

				public DoDrawingsArrangeMessage(int[] drawingIds, ArrangeAction action)
				{
					DrawingIds = drawingIds;
					Action = action;
				}

				public int[] DrawingIds { get; protected set; }
				public ArrangeAction Action { get; protected set; }
			}
		}
		
		#endregion

		#region Drawings

		public static class Drawings
		{
			public const string DoRepositionDrawings = "msg.drawings.dorepositiondrawings";
			public class DoRepositionDrawingsMessage : BaseMessage
			{
				public DoRepositionDrawingsMessage(Point offset)
				{
					Offset = offset;
				}

				public Point Offset { get; protected set; }
			}

			public const string DrawingsChanged = "msg.drawings.drawingsremoved";
			public class DrawingsChangedMessage : BaseMessage
			{
				public DrawingsChangedMessage(int slideId)
				{
					SlideId = slideId;
				}

				public int SlideId { get; protected set; }
			}

			public const string SelectionChanged = "msg.drawings.selectionchanged";
			/// <summary>
			/// Carries no data beyond IsUndo, so the key alone signals the change.
			/// </summary>
			public class SelectionChangedMessage : BaseMessage
			{
			}
		}
		
		#endregion
	}
}
