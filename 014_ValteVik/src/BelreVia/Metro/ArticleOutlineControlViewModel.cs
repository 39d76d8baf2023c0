/*
 * Drives the article outline list, which shows steps grouped into sections. It turns list gestures
 * and context-menu choices into user-action messages on the messenger, and does not change the
 * article itself. Each command handler works out where the action applies and publishes a message.
 * That means the insert index, the section id and the ids of the steps involved. Context menus are
 * built from the current hover context and reuse shared command objects, whose enabled flags are
 * set again each time a menu is built. Outline-change and select-steps messages flow the other
 * way: they refresh the list, restore the selection and renumber the steps.
 */
using Se7enRedLines.Collections;
using Se7enRedLines.UI.Command;
using Se7enRedLines.UI.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Windows;
using SOLVARIO.Capturing;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem.Data;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using GalaSoft.MvvmLight.Messaging;

namespace BelreVia.Metro
{
	public class ArticleOutlineControlViewModel : UserControlViewModel
	{
		#region Constants

		/// <summary>
		/// Key passed to AddEvent in Initialize; when that event fires, OnCaptureChanged writes the
		/// two capture types back into the application options.
		/// </summary>
		private const string EventOnCaptureChanged = "ui.oncapturechanged";

		/// <summary>
		/// Inititae capturing screenshot to selected activity step.
		/// </summary>
		public const string CommandRecordingSession = "recording.session";
		/// <summary>
		/// Initiate screenshot capture in stand-alone mode.
		/// </summary>
		public const string CommandRecordingStandalone = "recording.standalone";

		/// <summary>
		/// Each command key below is registered once in InitializeCommands and then looked up
		/// through Commands[...] when the context menus are built, so a key and its registration
		/// must change together.
		/// </summary>
		public const string CommandCopyStep = "slide.copy";
		public const string CommandPasteStep = "slide.paste";
		public const string CommandPasteStepWithSelection = "slide.pastewithselection";
		public const string CommandNewSlide = "slide.new";
		public const string CommandNewEmptySlide = "slide.newempty";
		public const string CommandDuplicateSlide = "slide.duplicate";
		public const string CommandDeleteSlide = "slide.delete";
		public const string CommandAddSection = "section.add";
		public const string CommandRenameSection = "section.rename";
		public const string CommandRemoveSection = "section.remove";
		public const string CommandRemoveSectionAndSlides = "section.remove+slides";
		public const string CommandRemoveAllSections = "section.removeall";
		public const string CommandSectionMoveUp = "section.moveup";
		public const string CommandSectionMoveDown = "section.movedown";

		public const string CommandImportImages = "section.importimages";

		public const string CommandImageToClip = "image.toclip";
		public const string CommandImageSaveAs = "image.saveas";

		public const string CommandCopy = "copy";
		public const string CommandPaste = "paste";

		public const string CommandOpenContextMenu = "contextmenu.open";
		#endregion

		#region Fields
		private ArticleViewModel _article;
		private ArticleStepViewModel _selectedStep;
		/// <summary>
		/// Capture type used by session recording; it is loaded from options in Initialize and
		/// saved back by OnCaptureChanged.
		/// </summary>
		private CaptureType _recordingType;
		private CaptureType _capturingType;
		#endregion

		#region Private data
		private IMessenger _messenger;
		private IScreenshotRecorder _screenshotRecorder;
		#endregion

		#region Properties
		public ArticleViewModel Article
		{
			get { return _article; }
			set
			{
				// Steps are renumbered only when Set reports that the value changed, so assigning
				// the same article again does not renumber.
				if (Set(() => Article, ref _article, value))
				{
					RefreshNumbers();
				}
			}
		}

		public ArticleStepViewModel SelectedStep
		{
			get { return _selectedStep; }
			set
			{
				Set(() => SelectedStep, ref _selectedStep, value);
			}
		}

		/// <summary>
		/// Bound counterpart of the recording option; it is changed locally and persisted only when
		/// the capture-changed event runs.
		/// </summary>
		public CaptureType RecordingType
		{
			get { return _recordingType; }
			set { Set(() => RecordingType, ref _recordingType, value); }
		}

		public CaptureType CapturingType
		{
			get { return _capturingType; }
			set { Set(() => CapturingType, ref _capturingType, value); }
		}

		/// <summary>
		/// Casts the base control, so this view model must be attached to an ArticleOutlineControl;
		/// any other control type throws InvalidCastException on first access.
		/// </summary>
		protected ArticleOutlineControl Control
		{
			get { return (ArticleOutlineControl)base.Control; }
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Detaching from the recorder stops its StateChanged event from keeping this view model
		/// alive after cleanup.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();

			// reset the recording cyclic
			_screenshotRecorder.StateChanged -= OnRecordingStateChanged;
		}

		/// <summary>
		/// Resolves the messenger and the screenshot recorder from the runtime container,
		/// subscribes to outline and selection messages, registers the commands and the
		/// capture-changed event, and then loads both capture types from the options.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			var ioc = PDRuntimeContext.Current.IoC;

			_messenger = ioc.Resolve<IMessenger>();
			_messenger.SubscribeInContext<DocArticleMessages.OnOutlineChanged>(this, OnOutlineChanged);
			_messenger.SubscribeInContext<UIMsg.SelectStepsMessage>(this, DoSelectSteps);

			// reset recording state
			_screenshotRecorder = ioc.Resolve<IScreenshotRecorder>();
			_screenshotRecorder.StateChanged += OnRecordingStateChanged;
			// Called once by hand with a null sender so the recording commands match the
			// recorder's current state.
			OnRecordingStateChanged(null, EventArgs.Empty);

			// init the command
			InitializeCommands();

			AddEvent(EventOnCaptureChanged, OnCaptureChanged);

			// These assignments go through the property setters, so bound views see the stored
			// option values.
			var parameters = CoreGlobal.AppData.Options.Capturing;
			RecordingType = parameters.RecordingCaptureType;
			CapturingType = parameters.StandaloneCaptureType;
		}

		/// <summary>
		/// Handles <see cref="UIMsg.SelectStepsMessage"/>.
		/// </summary>
		/// <param name="e"></param>
		private void DoSelectSteps(UIMsg.SelectStepsMessage e)
		{
			try
			{
				// Keeps the article's step order, not the message's id order, and silently skips
				// ids that are no longer in the article.
				var steps = Article.Steps.Where(s => e.Steps.Contains(s.Id));
				Control.listbox.SetSelectedItems(steps.ToArray(), e.ScrollIntoView);
			}
			catch (Exception ex)
			{
				PDLog.Error(ex);
			}
		}

		/// <summary>
		/// Handles <see cref="DocArticleMessages.OnOutlineChanged"/>.
		/// </summary>
		/// <param name="e"></param>
		private void OnOutlineChanged(DocArticleMessages.OnOutlineChanged e)
		{
			try
			{
				// save selection
				var savedSelection = Control.listbox.SelectedItems.OfType<object>().ToArray();

				// refresh view
				Control.listbox.GetCollectionView().Refresh();

				// restore selection
				Control.listbox.SetSelectedItems(savedSelection, false);

				// numerate steps
				RefreshNumbers();
			}
			catch (Exception ex)
			{
				PDLog.Error(ex);
			}
		}
		#endregion

		#region Functions

		/// <summary>
		/// Refresh numbers.
		/// </summary>
		internal void RefreshNumbers()
		{
			// With no article there is nothing to number; this also covers the first Set during
			// design-time setup.
			if (Article == null)
				return;
			int i = 1;
			foreach (var step in Article.Steps.OfType<ArticleStepViewModel>())
			{
				// Numbers are 1-based and follow the order of the collection. For example, steps
				// A, B and C become "1", "2" and "3"; after B is removed, C becomes "2". The
				// invariant culture keeps the digits independent of the user's locale.
				step.Number = (i++).ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Initialization commands.
		/// </summary>
		private void InitializeCommands()
		{
			// sessions

			AddCommand(CommandRecordingSession, SessionCapture);
			AddCommand(CommandRecordingStandalone, SingleCapture);

			// Typed commands receive the menu item's Argument. Item commands get the hovered item
			// context, and insert-style commands get the drop-point context, which shows where a
			// new element would land.
			AddCommand<PDListBoxItemHoverPointContext>(CommandCopyStep, DoStepCopy);
			AddCommand<PDListBoxDropPointContext>(CommandPasteStep, DoStepPaste);
			AddCommand<PDListBoxItemHoverPointContext>(CommandPasteStepWithSelection, DoStepPasteWithSelection);
			AddCommand<PDListBoxDropPointContext>(CommandNewSlide, DoNewSlide);
			AddCommand<PDListBoxDropPointContext>(CommandNewEmptySlide, DoNewEmptySlide);
			AddCommand<PDListBoxItemHoverPointContext>(CommandDuplicateSlide, DoDuplicateSlide);
			AddCommand<PDListBoxItemHoverPointContext>(CommandDeleteSlide, DoDeleteSlide);

			AddCommand<PDListBoxDropPointContext>(CommandAddSection, DoAddSection);
			AddCommand<PDListBoxGroupItemHoverPointContext>(CommandRenameSection, DoRenameSection);
			AddCommand<PDListBoxGroupItemHoverPointContext>(CommandRemoveSection, DoRemoveSection);
			AddCommand<PDListBoxGroupItemHoverPointContext>(CommandRemoveSectionAndSlides, DoRemoveSectionAndSlides);
			AddCommand<PDListBoxGroupItemHoverPointContext>(CommandRemoveAllSections, DoRemoveAllSections);
			AddCommand<PDListBoxGroupItemHoverPointContext>(CommandSectionMoveUp, DoSectionMoveUp);
			AddCommand<PDListBoxGroupItemHoverPointContext>(CommandSectionMoveDown, DoSectionMoveDown);
			AddCommand<PDListBoxDropPointContext>(CommandImportImages, DoImportImages);

			// A second copy entry takes a plain step array. Both copy paths end in the same
			// DoStepCopy overload.
			AddCommand<ArticleStepViewModel[]>(CommandCopy, DoStepCopy);
			AddCommand(CommandPaste, DoPaste);

			AddCommand<PDListBoxItemHoverPointContext>(CommandImageToClip, DoImageToClip);
			AddCommand<PDListBoxItemHoverPointContext>(CommandImageSaveAs, DoImageSaveAs);

			AddCommand<FrameworkElement>(CommandOpenContextMenu, DoOpenContextMenu);
		}

		/// <summary>
		/// Handles <see cref="IScreenshotRecorder.StateChanged"/>.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRecordingStateChanged(object sender, EventArgs e)
		{
			// Both capture commands are disabled while the recorder is recording and enabled again
			// when it stops, so a second capture cannot be started from this list mid-session.
			var isEnabled = !_screenshotRecorder.Recording;
			ChangeCommandState(CommandRecordingSession, isEnabled);
			ChangeCommandState(CommandRecordingStandalone, isEnabled);
		}

		/// <summary>
		/// Determines if you can paste step.
		/// </summary>
		/// <param name="stepsToPaste"></param>
		/// <returns></returns>
		private bool CanPasteStep(out int stepsToPaste)
		{
			// Paste is offered only when the clipboard holds a non-empty step array of this type;
			// the count picks between the singular and plural menu label.
			var steps = ClipboardHelper.GetFromClipboard<DocumentFile3ArticleStep[]>();
			if (steps != null && steps.Length > 0)
			{
				stepsToPaste = steps.Length;
				return true;
			}
			// -1 marks "nothing to paste" and is only meaningful together with the false return
			// value.
			stepsToPaste = -1;
			return false;
		}

		/// <summary>
		/// Paste document steps from clipboard.
		/// </summary>
		private void DoPaste()
		{
			// By default the paste goes to the end of the article with no section.
			var insertIndex = Article.Steps.Count;
			Guid? sectionId = null;

			var selected = Control.listbox.SelectedItems.OfType<ArticleStepViewModel>().ToArray();
			if (selected.Length > 0)
			{
				var last = selected.Last();
				// With a selection, the paste goes right after the last entry of the selection
				// array and takes that step's section. For example, if steps at indexes 2 and 5
				// are selected in that order, the insert index is 6.
				insertIndex = Article.Steps.IndexOf(last) + 1;
				if (last.Section != null)
					sectionId = last.Section.Id;
			}

			_messenger.PublishInContext(new UserActionMsg.ArticlePasteStepsFromClipboard(insertIndex, sectionId));
		}

		/// <summary>
		/// Paste steps.
		/// </summary>
		/// <param name="ctx"></param>
		private void DoStepPasteWithSelection(PDListBoxItemHoverPointContext ctx)
		{
			var insertIndex = Article.Steps.Count;
			Guid? sectionId = null;

			// Same rule as DoPaste, but it uses the selection carried by the context-menu click
			// rather than the list's live selection.
			var selected = ((object[])ctx.Selected).OfType<ArticleStepViewModel>().ToArray();
			if (selected.Length > 0)
			{
				var last = selected.Last();
				insertIndex = Article.Steps.IndexOf(last) + 1;
				if (last.Section != null)
					sectionId = last.Section.Id;
			}

			// publish message
			_messenger.PublishInContext(new UserActionMsg.ArticlePasteStepsFromClipboard(insertIndex, sectionId));
		}

		/// <summary>
		/// Paste steps.
		/// </summary>
		/// <param name="ctx"></param>
		private void DoStepPaste(PDListBoxDropPointContext ctx)
		{
			int insertIndex, anchorIndex;
			// The drop helper turns the drop point into an insert index for steps and an anchor
			// index into Sections, where -1 means no section.
			PDListBoxDropHelper.GetItemInsertContext(Control.listbox, ctx, new object[0], out insertIndex, out anchorIndex);

			// The anchor index is used directly as a position in Article.Sections, so the helper
			// and the sections collection must agree on order.
			Guid? sectionId = anchorIndex == -1 ? null : (Guid?)Article.Sections[anchorIndex].Id;

			// publish message
			_messenger.PublishInContext(new UserActionMsg.ArticlePasteStepsFromClipboard(insertIndex, sectionId));
		}

		/// <summary>
		/// Handles <see cref="CommandCopyStep"/> in case user uses context menu.
		/// </summary>
		/// <param name="ctx"></param>
		private void DoStepCopy(PDListBoxItemHoverPointContext ctx)
		{
			// Non-step entries in the click selection are dropped before the step ids are
			// published.
			var selectedSteps = ((object[])ctx.Selected).OfType<ArticleStepViewModel>().ToArray();
		    DoStepCopy(selectedSteps);
		}

        /// <summary>
        /// Handles copy steps request.
        /// </summary>
        /// <param name="selectedSteps"></param>
        private void DoStepCopy(ArticleStepViewModel[] selectedSteps)
        {
            // publish msg
            _messenger.PublishInContext(new UserActionMsg.ArticleCopyStepsToClipboard(selectedSteps.Select(s => s.Id).ToArray()));
        }

		/// <summary>
		/// Build the context menu.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="dropContext"></param>
		/// <returns></returns>
		protected internal ContextMenuItemViewModel[] BuildContextMenu(PDListBoxHoverPointContext context, PDListBoxDropPointContext dropContext)
		{
			// Checks run in this order and the first type match wins; any other context type
			// throws InvalidOperationException.
			if (context is PDListBoxGlobalHoverPointContext)
				return BuildGlobalContextMenu(context as PDListBoxGlobalHoverPointContext, dropContext);

			if (context is PDListBoxGroupItemHoverPointContext)
				return BuildHeaderContextMenu(context as PDListBoxGroupItemHoverPointContext, dropContext);

			if (context is PDListBoxItemHoverPointContext)
				return BuildItemContextMenu(context as PDListBoxItemHoverPointContext, dropContext);

			throw new InvalidOperationException("Unsupported context type " + context);
		}

		protected internal ContextMenuItemViewModel[] BuildItemContextMenu(PDListBoxItemHoverPointContext clickContext, PDListBoxDropPointContext dropContext)
		{
			// The count covers every selected object, while the section grouping below counts only
			// step view models.
			var selectedCount = ((object[])clickContext.Selected).Length;
			var isMultiSelect = selectedCount > 1;
			// Groups by section reference, so steps with no section form their own group. For
			// example, one step in section 1 and one with no section give two groups.
			var multiSections = ((object[])clickContext.Selected).OfType<ArticleStepViewModel>().GroupBy(s => s.Section).Count() > 1;

			// there could be different sections

			Commands[CommandAddSection].IsEnabled = !multiSections;

			// Entries whose header is "-" carry no command. Copy, Duplicate and Delete get the
			// click context, which holds the selection. New, Add Section and Import get the drop
			// context, which holds the position.
			var items = new List<ContextMenuItemViewModel>
			{
				new ContextMenuItemViewModel
				{
					Header = isMultiSelect ? "Copy Steps" : "Copy Step",
					Command = Commands[CommandCopyStep],
					Argument = clickContext,
				},
				new ContextMenuItemViewModel
				{
					Header = "-"
				},
				new ContextMenuItemViewModel
				{
					Header = "New Step",
					Command = Commands[CommandNewSlide],
					Argument = dropContext,
				},
				new ContextMenuItemViewModel
				{
					Header = "New Step (empty)",
					Command = Commands[CommandNewEmptySlide],
					Argument = dropContext,
				},
				new ContextMenuItemViewModel
				{
					Header = "Duplicate Step",
					Command = Commands[CommandDuplicateSlide],
					Argument = clickContext
				},
				new ContextMenuItemViewModel
				{
					Header = isMultiSelect ? "Delete Steps" : "Delete Step",
					Command = Commands[CommandDeleteSlide],
					Argument = clickContext,
					InputGestureText = "Del"
				},
				new ContextMenuItemViewModel
				{
					Header = "-"
				},
				new ContextMenuItemViewModel
				{
					Header = "Add Section",
					Command = Commands[CommandAddSection],
					Argument = dropContext
				},
				new ContextMenuItemViewModel
				{
					Header = "-"
				},
				new ContextMenuItemViewModel
				{
					Header = "Import images...",
					Command = Commands[CommandImportImages],
					Argument = dropContext
				},
			};

			int stepsToPaste;
			if (CanPasteStep(out stepsToPaste))
			{
				// Paste goes at index 1, directly after Copy, and uses the click selection to
				// decide where the steps land.
				items.Insert(1, new ContextMenuItemViewModel
				{
					Header = stepsToPaste > 1 ? "Paste Steps" : "Paste Step",
					Command = Commands[CommandPasteStepWithSelection],
					Argument = clickContext
				});
			}

			return items.ToArray();
		}

		protected internal ContextMenuItemViewModel[] BuildHeaderContextMenu(PDListBoxGroupItemHoverPointContext clickContext, PDListBoxDropPointContext dropContext)
		{
			// Enabled flags are set on the shared command objects before the items are built, so
			// the menu shows the state computed for this header.
			var sections = this.Article.Sections;
			var steps = this.Article.Steps;
			var groupItem = (ArticleSectionViewModel)clickContext.ClickedGroupDataItem;
			var isFirst = sections.IndexOf(groupItem) == 0;
			var isLast = sections.IndexOf(groupItem) == (sections.Count - 1);
			// A section counts as empty when no step's section id matches it; steps with no
			// section are never counted.
			var isEmpty = steps.Count(s => s.Section != null && s.Section.Id.Equals(groupItem.Id)) == 0;
			var isOnly = sections.Count == 1;

			// The non-short-circuit ORs mean removal is disabled only when the section is first,
			// holds steps and is not the only section. For example, the first of three sections
			// with two steps cannot be removed alone.
			Commands[CommandRemoveSection].IsEnabled = !isFirst | isEmpty | isOnly;
			Commands[CommandRemoveSectionAndSlides].IsEnabled = !isEmpty;
			// Moving up is disabled for the first section and moving down for the last; a single
			// section gets both disabled.
			Commands[CommandSectionMoveUp].IsEnabled = !isFirst;
			Commands[CommandSectionMoveDown].IsEnabled = !isLast;

			var ctx = clickContext;
			return new[]
			{
				new ContextMenuItemViewModel
				{
					Header = "Rename Section...",
					Command = Commands[CommandRenameSection],
					Argument = ctx
				},
				new ContextMenuItemViewModel
				{
					Header = "Remove Section",
					Command = Commands[CommandRemoveSection],
					Argument = ctx
				},
				new ContextMenuItemViewModel
				{
					Header = "Remove Section & Steps",
					Command = Commands[CommandRemoveSectionAndSlides],
					Argument = ctx
				},
				new ContextMenuItemViewModel
				{
					Header = "Remove All Sections",
					Command = Commands[CommandRemoveAllSections],
					Argument = ctx
				},
				new ContextMenuItemViewModel
				{
					Header = "-"
				},
				new ContextMenuItemViewModel
				{
					Header = "Move Up",
					Command = Commands[CommandSectionMoveUp],
					Argument = ctx
				},
				new ContextMenuItemViewModel
				{
					Header = "Move Down",
					Command = Commands[CommandSectionMoveDown],
					Argument = ctx
				},
			};
		}

		protected internal ContextMenuItemViewModel[] BuildGlobalContextMenu(PDListBoxGlobalHoverPointContext clickContext, PDListBoxDropPointContext dropContext)
		{
			// Turns Add Section back on, because an earlier item menu may have disabled the shared
			// command for a selection that spans several sections.
			Commands[CommandAddSection].IsEnabled = true;

			var ctx = dropContext;
			var items = new List<ContextMenuItemViewModel>
			{
				new ContextMenuItemViewModel
				{
					Header = "New Step",
					Command = Commands[CommandNewSlide],
					Argument = ctx,
				},
				new ContextMenuItemViewModel
				{
					Header = "New Step (empty)",
					Command = Commands[CommandNewEmptySlide],
					Argument = ctx,
				},
				new ContextMenuItemViewModel
				{
					Header = "-"
				},
				new ContextMenuItemViewModel
				{
					Header = "Add Section",
					Command = Commands[CommandAddSection],
					Argument = ctx
				},
				new ContextMenuItemViewModel
				{
					Header = "-"
				},
				new ContextMenuItemViewModel
				{
					Header = "Import images...",
					Command = Commands[CommandImportImages],
					Argument = ctx
				},
			};

			int stepsToPaste;
			if (CanPasteStep(out stepsToPaste))
			{
				// When pasting is possible, Paste and a following "-" entry are put in front of
				// the menu, and the paste lands at the drop point.
				items.Insert(0, new ContextMenuItemViewModel
				{
					Header = stepsToPaste > 1 ? "Paste Steps" : "Paste Step",
					Command = Commands[CommandPasteStep],
					Argument = dropContext,
				});
				items.Insert(1, new ContextMenuItemViewModel
				{
					Header = "-"
				});
			}

			return items.ToArray();
		}

		#region Doers


		/// <summary>
		/// Handle <see cref="CommandNewSlide"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoNewSlide(PDListBoxDropPointContext ctx)
		{
			DoNewSlide(ctx, false);
		}

		/// <summary>
		/// Handle <see cref="CommandNewEmptySlide"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoNewEmptySlide(PDListBoxDropPointContext ctx)
		{
			DoNewSlide(ctx, true);
		}

		/// <summary>
		/// Shared body for both new-step commands; isEmpty is passed through so the receiver of the
		/// message can tell the two apart.
		/// </summary>
		private void DoNewSlide(PDListBoxDropPointContext ctx, bool isEmpty)
		{
			int insertIndex, anchorIndex;
			PDListBoxDropHelper.GetItemInsertContext(Control.listbox, ctx, new object[0], out insertIndex, out anchorIndex);

			// An anchor of -1 sends a null section id; any other value selects the section at that
			// position.
			Guid? sectionId = anchorIndex == -1 ? null : (Guid?)Article.Sections[anchorIndex].Id;
			_messenger.PublishInContext(new UserActionMsg.ArticleNewStepMessage(insertIndex, sectionId, isEmpty));
		}

		/// <summary>
		/// Handle <see cref="CommandDuplicateSlide"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoDuplicateSlide(PDListBoxItemHoverPointContext ctx)
		{
			// The duplicates go right after the last step of the selection array and take its
			// section. With no step selected, Last() throws.
			var steps = ((object[])ctx.Selected).OfType<ArticleStepViewModel>().ToArray();
			var last = steps.Last();
			Guid? sectionId = last.Section == null ? null : (Guid?)last.Section.Id;

			var ids = steps.Select(s => s.Id).ToArray();
			// For example, duplicating a selection whose last step is at index 3 publishes insert
			// index 4.
			var insertIndex = Article.Steps.IndexOf(last) + 1;

			_messenger.PublishInContext(new UserActionMsg.ArticleDuplicateStepsMessage(ids, sectionId, insertIndex));
		}

		/// <summary>
		/// Handle <see cref="CommandDeleteSlide"/> for selected step.
		/// </summary>
		/// <param name="ctx"></param>
		private void DoDeleteSlide(PDListBoxItemHoverPointContext ctx)
		{
			var ids = ((object[])ctx.Selected).OfType<ArticleStepViewModel>().Select(s => s.Id).ToArray();
			_messenger.PublishInContext(new UserActionMsg.ArticleDeleteStepsMessage(ids));
		}

		/// <summary>
		/// Handle <see cref="CommandAddSection"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoAddSection(PDListBoxDropPointContext ctx)
		{
			// selects group of steps related to the same section

			Func<int, Guid[]> getStepGroup = index =>
			{
				// An index of -1 or one past the end gives an empty group, so the new section
				// starts with no steps.
				if (index == -1 || index >= Article.Steps.Count)
					return new Guid[0];

				var step = Article.Steps.ElementAt(index);
				var group = new List<Guid> { step.Id };

				// Collects the step at the index and the steps right after it that share the same
				// section reference, stopping at the first change. For example, with A(s1), B(s1),
				// C(s2), index 0 gives A and B.
				for (var i = index + 1; i < Article.Steps.Count; i++)
				{
					var s = Article.Steps[i];
					if (s.Section != step.Section)
						break;

					group.Add(s.Id);
				}

				return group.ToArray();
			};

			// add/expand sections
			int insertIndex, anchorIndex;
			PDListBoxDropHelper.GetGroupInsertContext(Control.listbox, ctx, out insertIndex, out anchorIndex);
			// The group insert index selects which run of steps moves into the new section, and
			// anchorIndex is passed on as the section position.
			var ids = getStepGroup(insertIndex);

			_messenger.PublishInContext(new UserActionMsg.ArticleAddSectionMessage(anchorIndex, ids));
		}

		/// <summary>
		/// Handle <see cref="CommandRenameSection"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoRenameSection(PDListBoxGroupItemHoverPointContext ctx)
		{
			var section = (ArticleSectionViewModel)ctx.ClickedGroupDataItem;
			_messenger.PublishInContext(new UserActionMsg.ArticleRenameSectionMessage(section.Id));
		}

		/// <summary>
		/// Handle <see cref="CommandRemoveSection"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoRemoveSection(PDListBoxGroupItemHoverPointContext ctx)
		{
			// get item
			var section = (ArticleSectionViewModel)ctx.ClickedGroupDataItem;
			_messenger.PublishInContext(new UserActionMsg.ArticleRemoveSectionMessage(section.Id, false));
		}

		/// <summary>
		/// Handle <see cref="CommandRemoveSectionAndSlides"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoRemoveSectionAndSlides(PDListBoxGroupItemHoverPointContext ctx)
		{
			// get item
			var section = (ArticleSectionViewModel)ctx.ClickedGroupDataItem;
			_messenger.PublishInContext(new UserActionMsg.ArticleRemoveSectionMessage(section.Id, true));
		}

		/// <summary>
		/// Handle <see cref="CommandRemoveAllSections"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoRemoveAllSections(PDListBoxGroupItemHoverPointContext ctx)
		{
			// raise
			_messenger.PublishInContext(new UserActionMsg.ArticleRemoveAllSectionsMessage());
		}

		/// <summary>
		/// Handle <see cref="CommandSectionMoveUp"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoSectionMoveUp(PDListBoxGroupItemHoverPointContext ctx)
		{
			// get item
			var section = (ArticleSectionViewModel)ctx.ClickedGroupDataItem;
			// The target is one position earlier, clamped at 0. For example, the section at index
			// 2 is sent with target 1, and index 0 is sent unchanged.
			var insertIndex = Article.Sections.IndexOf(section);

			if (insertIndex > 0) insertIndex--;
			_messenger.PublishInContext(new UserActionMsg.ArticleMoveSectionMessage(section.Id, insertIndex));
		}

		/// <summary>
		/// Handle <see cref="CommandSectionMoveDown"/>
		/// </summary>
		/// <param name="ctx"></param>
		private void DoSectionMoveDown(PDListBoxGroupItemHoverPointContext ctx)
		{
			// get item
			var section = (ArticleSectionViewModel)ctx.ClickedGroupDataItem;
			var insertIndex = Article.Sections.IndexOf(section);

			// The target is one position later, clamped at the last index. For example, with 3
			// sections, index 2 stays 2.
			if (insertIndex < Article.Sections.Count - 1) insertIndex++;
			_messenger.PublishInContext(new UserActionMsg.ArticleMoveSectionMessage(section.Id, insertIndex));
		}

		/// <summary>
		/// Handle <see cref="CommandImportImages"/>.
		/// </summary>
		/// <param name="ctx"></param>
		private void DoImportImages(PDListBoxDropPointContext ctx)
		{
			// calculate where to insert step
			int insertIndex, anchorIndex;
			// This call passes null rather than an empty array as the item list; the section
			// lookup below follows the same -1 rule as the other insert commands.
			PDListBoxDropHelper.GetItemInsertContext(Control.listbox, ctx, null, out insertIndex, out anchorIndex);

			Guid? sectionId = anchorIndex == -1 ? null : (Guid?)Article.Sections[anchorIndex].Id;

			_messenger.PublishInContext(new UserActionMsg.ArticleImportImagesMessages(insertIndex, sectionId));
		}

		/// <summary>
		/// Move steps.
		/// </summary>
		/// <param name="steps"></param>
		/// <param name="stepIndex"></param>
		/// <param name="sectionIndex"></param>
		internal void DoMoveSteps(ArticleStepViewModel[] steps, int stepIndex, int sectionIndex)
		{
			// Section position -1 means the moved steps end up with no section; the step ids keep
			// the order of the array passed in.
			Guid? sectionId = sectionIndex == -1 ? null : (Guid?)Article.Sections[sectionIndex].Id;
			var ids = steps.Select(s => s.Id).ToArray();

			_messenger.PublishInContext(new UserActionMsg.ArticleMoveStepsMessage(ids, stepIndex, sectionId));
		}

		/// <summary>
		/// Handle <see cref="CommandImageToClip"/>.
		/// </summary>
		/// <param name="ctx"></param>
		private void DoImageToClip(PDListBoxItemHoverPointContext ctx)
		{
			// get item
			try
			{
				// Only the first selected step's image is used. If no step is selected, First()
				// throws, the empty catch swallows it, and nothing is published.
				var item = ((object[])ctx.Selected).OfType<ArticleStepViewModel>().First();
				_messenger.PublishInContext(new UserActionMsg.ArticleStepSaveImageToClipMessage(item.Id));
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Handle <see cref="CommandImageSaveAs"/>.
		/// </summary>
		/// <param name="ctx"></param>
		private void DoImageSaveAs(PDListBoxItemHoverPointContext ctx)
		{
			// get item
			try
			{
				var item = ((object[])ctx.Selected).OfType<ArticleStepViewModel>().First();
				_messenger.PublishInContext(new UserActionMsg.ArticleStepSaveImageAsMessage(item.Id));
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Start screenshot session
		/// </summary>
		private void SessionCapture()
		{
			// Reads the recording type straight from the options rather than the RecordingType
			// property, so the value last written there by OnCaptureChanged is the one used.
			var mode = (CaptureType)CoreGlobal.AppData.Options.Capturing.RecordingCaptureType;
			_messenger.PublishInContext(new CapturingMsg.CaptureScreenshotSessionMessage(mode));
		}

		/// <summary>
		/// Stand-alone screenshot capture
		/// </summary>
		private void SingleCapture()
		{
			// Stand-alone capture always requests CaptureType.Single, whatever CapturingType
			// holds.
			_messenger.PublishInContext(new CapturingMsg.CaptureScreenshotMessage(CaptureType.Single, null));
		}

		private void OnCaptureChanged()
		{
			// Copies both bound capture types into the shared options object, and that object is
			// what SessionCapture reads later.
			var parameters = CoreGlobal.AppData.Options.Capturing;
			parameters.RecordingCaptureType = RecordingType;
			parameters.StandaloneCaptureType = CapturingType;
		}

		/// <summary>
		/// Open context menu.
		/// </summary>
		/// <param name="el"></param>
		private void DoOpenContextMenu(FrameworkElement el)
		{
			// The menu is placed at the current cursor position within the screen bounds, not at
			// the element, and the element is passed along to the control's opening logic.
			var cursorStartPosition = SOLVARIO.Capturing.CursorInfo.GetCursorPosition(CaptureHelpers.GetScreenBounds());

			Control.DoContextMenuOpen(null, cursorStartPosition, el);
			if (Control != null && Control.listbox != null)
				Control.listbox.ContextMenu.IsOpen = true;
		}
		#endregion

		#endregion

		#region Design data

		/// <summary>
		/// Builds sample data for the designer: three sections, with the second and third steps
		/// sharing section 2 and section 3 left empty.
		/// </summary>
		protected override void InitializeDesignTime()
		{
			RecordingType = CaptureType.Fullscreen;
			CapturingType = CaptureType.Region;

			var section1 = new ArticleSectionViewModel(Guid.NewGuid(), "section 1") {Title = "section 1"};
			var section2 = new ArticleSectionViewModel(Guid.NewGuid(), "section 2") {Title = "section 2"};
			var section3 = new ArticleSectionViewModel(Guid.NewGuid(), "section 3") {Title = "section 3"};

			var step1 = new ArticleStepViewModel(Guid.NewGuid())
			{
				Number = "1",
				Title = "step 1",
				Description = "step 1 description",
				Image = new ArticleMediaImageViewModel(@"C:\images\image1.png", ImageFormat.Jpeg),
				Section = section1
			};
			var step2 = new ArticleStepViewModel(Guid.NewGuid())
			{
				Number = "2",
				Title = "step 2",
				Description = "step 2 description",
				Image = new ArticleMediaImageViewModel(@"C:\images\image2.png", ImageFormat.Jpeg),
				Section = section2
			};
			var step3 = new ArticleStepViewModel(Guid.NewGuid())
			{
				Number = "3",
				Title = "step 3",
				Description = "step 3 description",
				Image = new ArticleMediaImageViewModel(@"C:\images\image3.png", ImageFormat.Jpeg),
				Section = section2
			};

			// Setting Article runs RefreshNumbers, which rewrites the numbers "1" to "3" in
			// collection order, giving the same values as the literals above.
			Article = new ArticleViewModel("Title", string.Empty, string.Empty, DateTime.Now, string.Empty)
			{
				Steps = new ObservableCollection<ArticleStepViewModel>(new[]
				{
					step1,step2,step3
				}),
				Sections = new ObservableCollection<ArticleSectionViewModel>(new[]
				{
					section1,section2,section3
				})
			};
			// Selects the second sample step so the designer shows a selected item.
			SelectedStep = Article.Steps[1];
		}

		#endregion
	}
}
