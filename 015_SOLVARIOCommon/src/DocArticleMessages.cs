/*
 * Groups the message payload types for editing one document article: its steps, step media,
 * sections, drawings on a step, and titles or descriptions. Each nested class derives from
 * Messages.BaseMessage, so it is an EventArgs that also carries the IsUndo flag. Constructors only
 * store their arguments, with no validation, null check or copying, so arrays and dictionaries
 * passed in stay shared with the caller. Properties have protected setters, so outside code can
 * read them but only the constructor or a subclass can change them. Most of the types name their
 * target by Guid: a step, a section or drawings.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;


using SOLVARIO.Common.Data;

namespace SOLVARIO.Common
{
	/// <summary>
	/// A static container only; the nested classes are reached as
	/// DocArticleMessages.AddStepsMessage and so on, and the #region blocks group them without
	/// affecting the code.
	/// </summary>
	public static class DocArticleMessages
	{

		#region Steps

			public class AddStepsMessage : Messages.BaseMessage
			{
				/// <summary>
				/// Neither argument is checked here: a null or empty steps array, or a negative
				/// index, still constructs a message.
				/// </summary>
				public AddStepsMessage( DocumentArticleStep[] steps, int index )
				{
					Steps = steps;
					Index = index;
				}

				public DocumentArticleStep[]	Steps { get; protected set; }
				public int						Index { get; protected set; }
			}

			/// <summary>
			/// RemoveStepsMessage and OnStepsRemovedMessage have the same shape, a Guid array, so
			/// only the class type tells them apart.
			/// </summary>
			public class RemoveStepsMessage : Messages.BaseMessage
			{
				public RemoveStepsMessage( Guid[] steps )
				{
					Steps = steps;
				}
				public Guid[] Steps { get; protected set; }
			}

			public class OnStepsRemovedMessage : Messages.BaseMessage
			{
				public OnStepsRemovedMessage( Guid[] steps )
				{
					Steps = steps;
				}
				public Guid[] Steps { get; protected set; }
			}

		#endregion //Steps


		#region Steps Media

			public class ChangeMediaImageInStepMessage : Messages.BaseMessage
			{
				/// <summary>
				/// The path string and the ImageFormat object are kept together as given; nothing
				/// here checks that the file at the path matches the format.
				/// </summary>
				public ChangeMediaImageInStepMessage( Guid stepId, string imagePath, ImageFormat imageFormat )
				{
					StepId = stepId;
					ImagePath = imagePath;
					ImageFormat = imageFormat;
				}

				public Guid StepId { get; protected set; }
				public string ImagePath { get; protected set; }
				public ImageFormat ImageFormat { get; protected set; }
			}

			public class OnStepMediaImageChangedMessage : Messages.BaseMessage
			{
				public OnStepMediaImageChangedMessage( Guid stepId )
				{
					StepId = stepId;
				}

				public Guid StepId { get; protected set; }
			}

		#endregion //Steps Media


		#region Manual Sections

			public class AddSectionsMessage : Messages.BaseMessage
			{
				/// <summary>
				/// The tuple elements are positional (Item1 to Item4) with no names, so producers
				/// and consumers must agree on the int, Guid, Guid[], string order.
				/// </summary>
				public AddSectionsMessage( Tuple<int, Guid, Guid[], string>[] sections )
				{
					Sections = sections;
				}

				public Tuple<int, Guid, Guid[], string>[] Sections { get; protected set; }
			}

			public class RemoveSectionMessage : Messages.BaseMessage
			{
				public RemoveSectionMessage( Guid sectionId, bool removeSteps )
				{
					SectionId = sectionId;
					RemoveSteps = removeSteps;
				}

				public Guid SectionId { get; protected set; }
				public bool RemoveSteps { get; protected set; }
			}

			/// <summary>
			/// Carries no payload; the type itself is the signal, plus the inherited IsUndo flag.
			/// </summary>
			public class RemoveAllSectionsMessage : Messages.BaseMessage
			{
				public RemoveAllSectionsMessage()
				{
				}
			}

			public class RenameSectionMessage : Messages.BaseMessage
			{
				public RenameSectionMessage( Guid sectionId, string newTitle )
				{
					SectionId = sectionId;
					NewTitle = newTitle;
				}

				public Guid SectionId { get; protected set; }
				public string NewTitle { get; protected set; }
			}

		#endregion //Manual Sections


		#region SectionView

			public class MoveSectionMessage : Messages.BaseMessage
			{
				public MoveSectionMessage( Guid sectionId, int newIndex )
				{
					SectionId = sectionId;
					NewIndex = newIndex;
				}

				public Guid SectionId { get; protected set; }
				public int NewIndex { get; protected set; }
			}

		#endregion //SectionView


		#region SectionBodyView

			public class MoveStepsMessage : Messages.BaseMessage
			{
				/// <summary>
				/// The drag-and-drop context is kept by reference next to the Reverse flag; what it
				/// holds is defined by DataDragDropMoveContext, not here.
				/// </summary>
				public MoveStepsMessage( DataDragDropMoveContext moveContext, bool reverse )
				{
					MoveContext = moveContext;
					Reverse = reverse;
				}

				public DataDragDropMoveContext MoveContext { get; protected set; }
				public bool Reverse { get; protected set; }
			}

			public class OnStepsMovedMessage : Messages.BaseMessage
			{
				public OnStepsMovedMessage()
				{
				}
			}

		#endregion //SectionBodyView

		
		#region StepView

			public class ReArrangeDrawingsMessage : Messages.BaseMessage
			{
				/// <summary>
				/// Both maps are keyed by drawing Guid and kept as given; nothing checks that they
				/// hold the same keys or that the indexes are in range.
				/// </summary>
				public ReArrangeDrawingsMessage( Guid stepId, Dictionary<Guid, int> oldIndexes, Dictionary<Guid, int> newIndexes )
				{
					StepId = stepId;
					OldIndexes = oldIndexes;
					NewIndexes = newIndexes;
				}

				public Guid StepId { get; protected set; }
				public Dictionary<Guid, int> OldIndexes { get; protected set; }
				public Dictionary<Guid, int> NewIndexes { get; protected set; }
			}

			public class AddDrawingsMessage : Messages.BaseMessage
			{
				/// <summary>
				/// The drawings array, insertion index and Select flag are stored unchecked; an
				/// empty array or an out-of-range index is not rejected here.
				/// </summary>
				public AddDrawingsMessage( Guid stepId, MediaDrawingBase[] drawings, int index, bool select )
				{
					StepId = stepId;
					Drawings = drawings;
					Index = index;
					Select = select;
				}

				public Guid StepId { get; protected set; }
				public MediaDrawingBase[] Drawings { get; protected set; }
				public int Index { get; protected set; }
				public bool Select { get; protected set; }
			}

			public class RemoveDrawingsMessage : Messages.BaseMessage
			{
				public RemoveDrawingsMessage( Guid stepId, Guid[] drawings )
				{
					StepId = stepId;
					Drawings = drawings;
				}

				public Guid StepId { get; protected set; }
				public Guid[] Drawings { get; protected set; }
			}

			public class RePositionDrawingsMessage : Messages.BaseMessage
			{
				/// <summary>
				/// Dx and Dy form one offset shared by every drawing Guid in the array, not one
				/// offset per drawing.
				/// </summary>
				public RePositionDrawingsMessage( Guid stepId, Guid[] drawings, double dx,double dy )
				{
					StepId = stepId;
					Drawings = drawings;
					Dx = dx;
					Dy = dy;
				}

				public Guid		 StepId { get; protected set; }
				public Guid[]	 Drawings { get; protected set; }

				public double Dx { get; protected set; }
				public double Dy { get; protected set; }
			}

			public class CropMediaImageMessage : Messages.BaseMessage
			{
				/// <summary>
				/// System.Windows.Rect is a struct, so the message holds its own copy of the
				/// region, and later changes to the caller's variable do not reach it.
				/// </summary>
				public CropMediaImageMessage( Guid stepId, System.Windows.Rect croppingRegion )
				{
					StepId = stepId;
					CroppingRegion = croppingRegion;
				}

				public Guid StepId { get; protected set; }
				public System.Windows.Rect CroppingRegion { get; protected set; }
			}

			/// <summary>
			/// Carries only the step id and no region, unlike CropMediaImageMessage, which carries
			/// an explicit Rect.
			/// </summary>
			public class SmartCropMediaImageMessage : Messages.BaseMessage
			{
				public SmartCropMediaImageMessage( Guid stepId )
				{
					StepId = stepId;
				}

				public Guid StepId { get; protected set; }
			}

			public class ChangeDrawingsPropertiesMessage : Messages.BaseMessage
			{
				/// <summary>
				/// The outer dictionary is keyed by Guid arrays, and the default comparer compares
				/// arrays by reference, so a lookup finds an entry only with that same array
				/// instance, not with an equal copy.
				/// </summary>
				public ChangeDrawingsPropertiesMessage( Guid stepId, Dictionary<Guid[], Dictionary<string, object>> properties )
				{
					StepId = stepId;
					Properties = properties;
				}

				public Guid StepId { get; protected set; }
				public Dictionary<Guid[], Dictionary<string, object>> Properties { get; protected set; }
			}

		#endregion //StepView

		
		#region ManualInfoView

			/// <summary>
			/// Carries no payload, so the type alone is the signal.
			/// </summary>
			public class OnOutlineChanged : Messages.BaseMessage
			{
				public OnOutlineChanged()
				{
				}
			}

		#endregion //ManualInfoView


		#region CaptureInfoView

			public class RenameArticleMessage : Messages.BaseMessage
			{
				/// <summary>
				/// No Guid is carried, unlike ChangeStepTitleMessage; the message holds only the
				/// new title string.
				/// </summary>
				public RenameArticleMessage( string newTitle )
				{
					NewTitle = newTitle;
				}

				public string NewTitle { get; protected set; }
			}

		#endregion //CaptureInfoView

		
		#region StepInfoView

			public class ChangeStepTitleMessage : Messages.BaseMessage
			{
				/// <summary>
				/// The step Guid and the new title are stored as given; null or empty titles are
				/// not rejected here.
				/// </summary>
				public ChangeStepTitleMessage( Guid stepId, string newTitle )
				{
					StepId = stepId;
					NewTitle = newTitle;
				}

				public Guid StepId { get; protected set; }
				public string NewTitle { get; protected set; }
			}

			public class ChangeStepDescriptionMessage : Messages.BaseMessage
			{
				/// <summary>
				/// The step Guid and the new description are stored unchecked, as with the title
				/// message.
				/// </summary>
				public ChangeStepDescriptionMessage( Guid stepId, string newDescription )
				{
					StepId = stepId;
					NewDescription = newDescription;
				}

				public Guid StepId { get; protected set; }
				public string NewDescription { get; protected set; }
			}

		#endregion //StepInfoView

	}
}
