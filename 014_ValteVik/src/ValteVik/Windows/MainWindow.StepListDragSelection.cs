/*
 * Drives drag reordering, multi-selection, batch step edits and press-and-hold entry into step
 * editing for the project step list. A list drag stores the dragged ids and the visible order in
 * _projectStepDrag. Each row's DragOver and Drop turn the pointer position into a ProjectStepMove,
 * show a before or after drop line, and pass the move to EditProjectStepAsync. The selection mode
 * is Single while video is shown, Multiple while editing and Extended otherwise, and
 * _updatingProjectStepSelection is raised while code changes the selection. Pointer handlers
 * record a plain left press, and a long, still release queues BeginProjectStepEditingAsync.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Web.WebView2.Core;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Storage;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using Windows.ApplicationModel.DataTransfer;
using ValteVik.Contracts;
using SkiaSharp;
using Windows.Media.Editing;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
	/// <summary>
	/// Cancels the drag unless step editing is allowed and every dragged item is a visible
	/// ProjectStepItem whose skip status is collapsed. The length comparison catches items of other
	/// types.
	/// </summary>
	private void ProjectStepList_DragItemsStarting(
		object sender,
		DragItemsStartingEventArgs args)
	{
		// Drops any pending hold so a row that starts dragging cannot also open step editing on
		// release.
		_projectStepPress = null;
		ClearProjectStepDrag();
		var steps = args.Items.OfType<ProjectStepItem>().ToArray();
		if (_editingProjectSteps
			|| ShowingProjectVideo
			|| !CanEditProjectSteps()
			|| _openedProject is not { } project
			|| steps.Length == 0
			|| steps.Length != args.Items.Count
			|| steps.Any(row => row.SkipStatusVisibility != Visibility.Collapsed
				|| !_visibleProjectStepItems.Contains(row)))
		{
			args.Cancel = true;
			return;
		}

		// The visible order is captured once at drag start and copied into every ProjectStepMove,
		// so each drop position is computed against that order.
		_projectStepDrag = new ProjectStepDrag(
			project,
			steps.Select(row => row.Id).ToHashSet(),
			ProjectStepVisibility.VisibleOrder(project.Manifest));
		// The row handlers only check that this format is present, never its value, so drags from
		// other sources are ignored.
		args.Data.SetData(ProjectStepDragFormat, "1");
		args.Data.RequestedOperation = DataPackageOperation.Move;
	}

	private void ProjectStepList_DragItemsCompleted(
		ListViewBase sender,
		DragItemsCompletedEventArgs args)
		=> ClearProjectStepDrag();

	private void ClearProjectStepDrag()
	{
		_projectStepDrag = null;
		SetProjectStepDropLine(null);
	}

	/// <summary>
	/// AcceptedOperation is reset to None first, so every early return below refuses the drop. Only
	/// a valid row that is not one of the dragged steps gets Move.
	/// </summary>
	private void ProjectStepRow_DragOver(object sender, DragEventArgs args)
	{
		if (_projectStepDrag is not { } drag || !args.DataView.Contains(ProjectStepDragFormat))
			return;
		args.Handled = true;
		args.AcceptedOperation = DataPackageOperation.None;
		if (sender is not Grid row || GetProjectStepDrop(drag, row, args) is not { } move)
		{
			SetProjectStepDropLine(null);
			return;
		}

		// Auto-scroll runs before the dragged-row check, so hovering over a dragged row near an
		// edge still scrolls the list.
		ScrollProjectStepDrag(row, args);
		if (drag.StepIds.Contains(move.TargetId))
		{
			SetProjectStepDropLine(null);
			return;
		}

		args.AcceptedOperation = DataPackageOperation.Move;
		args.DragUIOverride.IsCaptionVisible = false;
		// The lower half of the row picks the after line and the upper half the before line. For
		// example, with a 48-high row and the pointer at y 30, 30 > 24 shows ProjectStepDropAfter.
		SetProjectStepDropLine(row.FindName(move.AfterTarget
			? "ProjectStepDropAfter"
			: "ProjectStepDropBefore") as Rectangle);
	}

	private void ProjectStepRow_DragLeave(object sender, DragEventArgs args)
		=> SetProjectStepDropLine(null);

	private async void ProjectStepRow_Drop(object sender, DragEventArgs args)
	{
		// Hidden first because every exit path, accepted or not, must leave no line visible.
		SetProjectStepDropLine(null);
		if (sender is not Grid row
			|| _projectStepDrag is not { } drag
			|| !args.DataView.Contains(ProjectStepDragFormat)
			|| GetProjectStepDrop(drag, row, args) is not { } move
			|| drag.StepIds.Contains(move.TargetId))
		{
			return;
		}
		// Cleared before the await so later drag events for this gesture are ignored while the
		// move is saved.
		_projectStepDrag = null;
		args.AcceptedOperation = DataPackageOperation.Move;
		args.Handled = true;
		await EditProjectStepAsync(null, DocumentStepEdit.Move, move, move.StepIds);
	}

	/// <summary>
	/// Rechecks the edit gates on each event because the project can change or close during a drag.
	/// The CreatedAt comparison rejects a drag that began on a different opened project.
	/// </summary>
	private ProjectStepMove? GetProjectStepDrop(
		ProjectStepDrag drag,
		Grid row,
		DragEventArgs args)
	{
		if (ShowingProjectVideo
			|| _editingProjectSteps
			|| !CanEditProjectSteps()
			|| !TryGetCurrentProject(drag.Project, out var project)
			|| project.Manifest.CreatedAt != drag.Project.Manifest.CreatedAt
			|| row.DataContext is not ProjectStepItem target
			|| target.SkipStatusVisibility != Visibility.Collapsed
			|| !_visibleProjectStepItems.Contains(target))
			return null;
		// A pointer exactly on the midpoint counts as before the target, because the comparison is
		// strict.
		var point = args.GetPosition(row);
		return new ProjectStepMove(
			drag.StepIds,
			drag.Order,
			target.Id,
			point.Y > row.ActualHeight / 2);
	}

	/// <summary>
	/// Walks up from the focused element and returns true if ProjectStepList is that element or one
	/// of its ancestors. With no XamlRoot, the result is false.
	/// </summary>
	private bool ProjectStepListHasFocus()
	{
		var focused = RootLayout.XamlRoot is { } root
			? FocusManager.GetFocusedElement(root) as DependencyObject : null;
		for (; focused is not null; focused = VisualTreeHelper.GetParent(focused))
		{
			if (ReferenceEquals(focused, ProjectStepList))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Throttled to at most one step every 40 ms. The edge band is min(VideoMusicTrackPitch,
	/// viewport/3). For example, a 300 viewport with a pitch of 40 gives a 40 band: y 20 scrolls up
	/// 16 and y 270 scrolls down 16.
	/// </summary>
	private void ScrollProjectStepDrag(Grid row, DragEventArgs args)
	{
		var now = Environment.TickCount64;
		if (now - _lastProjectStepDragScroll < 40)
			return;
		var owner = row as DependencyObject;
		while (owner is not null && owner is not ScrollViewer)
			owner = VisualTreeHelper.GetParent(owner);
		if (owner is not ScrollViewer scroll)
			return;

		var margin = Math.Min(VideoMusicTrackPitch, scroll.ViewportHeight / 3);
		var point = args.GetPosition(scroll).Y;
		var current = scroll.VerticalOffset;
		var next = point < margin
			? current - 16
			: point > scroll.ViewportHeight - margin
				? current + 16
				: current;
		// The clamp keeps the offset within [0, ScrollableHeight]. At either end next equals
		// current, so nothing scrolls and the throttle timestamp stays unchanged.
		next = Math.Clamp(next, 0, scroll.ScrollableHeight);
		if (next == current)
			return;

		_lastProjectStepDragScroll = now;
		// The last argument disables animation, so each 16-pixel step applies at once.
		scroll.ChangeView(null, next, null, true);
	}

	/// <summary>
	/// Keeps at most one drop line visible. Passing the current line does nothing, and passing null
	/// hides the current line.
	/// </summary>
	private void SetProjectStepDropLine(Rectangle? line)
	{
		if (ReferenceEquals(line, _projectStepDropLine))
			return;
		if (_projectStepDropLine is not null)
			_projectStepDropLine.Visibility = Visibility.Collapsed;
		_projectStepDropLine = line;
		if (line is not null)
			line.Visibility = Visibility.Visible;
	}

	private void InitializeProjectStepSelection()
	{
		ToolTipService.SetToolTip(ProjectStepsEditButton, LicenseText("LibraryEditHelp"));
		SetAccessibleLabel(AddProjectScreenshotButton, "ScreenshotAdd");
		ProjectStepsDeleteSelectedLabel.Text = LicenseText("LibraryDelete");
		SetAccessibleLabel(ProjectStepsDeleteSelectedButton, "LibraryDelete");
		ProjectStepSelectionHint.Text = LicenseText("ProjectStepSelectionHint");
		ProjectStepSelectionMergeHint.Text = LicenseText("ProjectStepSelectionMergeHint");
		// handledEventsToo is true so these handlers still run after the ListView's own item
		// handling marks the pointer events handled.
		ProjectStepList.AddHandler(
			UIElement.PointerPressedEvent,
			new PointerEventHandler(ProjectStepList_PointerPressed),
			true);
		ProjectStepList.AddHandler(
			UIElement.PointerMovedEvent,
			new PointerEventHandler(ProjectStepList_PointerMoved),
			true);
		ProjectStepList.AddHandler(
			UIElement.PointerReleasedEvent,
			new PointerEventHandler(ProjectStepList_PointerReleased),
			true);
		ProjectStepList.AddHandler(
			UIElement.PointerCanceledEvent,
			new PointerEventHandler(ProjectStepList_PointerCanceled),
			true);
		// Losing capture is treated the same as a cancel and drops the pending press.
		ProjectStepList.AddHandler(
			UIElement.PointerCaptureLostEvent,
			new PointerEventHandler(ProjectStepList_PointerCanceled),
			true);
		// Scrolling with the wheel abandons a pending hold.
		ProjectStepList.AddHandler(
			UIElement.PointerWheelChangedEvent,
			new PointerEventHandler((_, _) => _projectStepPress = null),
			true);
	}

	/// <summary>
	/// Single mode never counts as multiple, even though SelectedItems may hold an item.
	/// </summary>
	private bool HasMultipleProjectSteps => !ShowingProjectVideo
		&& ProjectStepList.SelectionMode is ListViewSelectionMode.Multiple
			or ListViewSelectionMode.Extended
		&& ProjectStepList.SelectedItems.Count > 1;

	private bool UsingProjectStepBatchActions => _editingProjectSteps
		|| HasMultipleProjectSteps;

	/// <summary>
	/// Single mode yields zero or one id. Otherwise every selected row's id goes into a set.
	/// </summary>
	private HashSet<Guid> ReadProjectStepSelection()
	{
		if (ProjectStepList.SelectionMode == ListViewSelectionMode.Single)
			return ProjectStepList.SelectedItem is ProjectStepItem item
				? [item.Id] : [];
		return ProjectStepList.SelectedItems.OfType<ProjectStepItem>()
			.Select(item => item.Id)
			.ToHashSet();
	}

	/// <summary>
	/// With several rows selected, ProjectStepVisibility.PrimarySelection picks the id from the
	/// manifest steps and the skipped-steps setting, and that id is mapped back to a selected row.
	/// The result is null if that row is not among the selected items.
	/// </summary>
	private ProjectStepItem? PrimaryProjectStepRow()
	{
		if (ProjectStepList.SelectionMode == ListViewSelectionMode.Single)
			return ProjectStepList.SelectedItem as ProjectStepItem;
		var selectedItems = ProjectStepList.SelectedItems;
		if (selectedItems.Count <= 1)
			return selectedItems.FirstOrDefault() as ProjectStepItem;
		if (_openedProject is not { } project)
			return null;
		var primary = ProjectStepVisibility.PrimarySelection(
			project.Manifest.Steps,
			ReadProjectStepSelection(),
			_showSkippedProjectSteps);
		return selectedItems.OfType<ProjectStepItem>()
			.FirstOrDefault(row => row.Id == primary);
	}

	/// <summary>
	/// The primary row is read before the selection is cleared, and only a non-editing mode
	/// restores it. Entering editing starts with an empty selection, which the caller then sets.
	/// Check boxes show only in Multiple mode.
	/// </summary>
	private void ConfigureProjectStepSelectionMode()
	{
		var mode = ShowingProjectVideo
			? ListViewSelectionMode.Single
			: _editingProjectSteps ? ListViewSelectionMode.Multiple
			: ListViewSelectionMode.Extended;
		if (ProjectStepList.SelectionMode == mode)
			return;
		var primary = PrimaryProjectStepRow();
		_updatingProjectStepSelection = true;
		try
		{
			SetProjectStepRowSelection(null);
			ProjectStepList.IsMultiSelectCheckBoxEnabled
				= mode == ListViewSelectionMode.Multiple;
			ProjectStepList.SelectionMode = mode;
			if (!_editingProjectSteps)
				SetProjectStepRowSelection(primary);
		}
		finally { _updatingProjectStepSelection = false; }
	}

	/// <summary>
	/// Single mode sets SelectedItem; other modes replace SelectedItems with at most this row.
	/// </summary>
	private void SetProjectStepRowSelection(ProjectStepItem? row)
	{
		if (ProjectStepList.SelectionMode == ListViewSelectionMode.Single)
		{
			ProjectStepList.SelectedItem = row;
			return;
		}
		ProjectStepList.SelectedItems.Clear();
		if (row is not null)
			ProjectStepList.SelectedItems.Add(row);
	}

	/// <summary>
	/// RefreshProjectStepSelection runs after the flag is lowered, so it sees a normal state.
	/// </summary>
	private void SelectProjectStep(ProjectStepItem? row)
	{
		_updatingProjectStepSelection = true;
		try { SetProjectStepRowSelection(row); }
		finally { _updatingProjectStepSelection = false; }
		RefreshProjectStepSelection();
	}

	/// <summary>
	/// The selection is saved as ids and restored by matching ids in the items returned by
	/// ReplaceProjectStepItems. Focus is given back to the list only if it held focus before and
	/// lost it.
	/// </summary>
	private ProjectStepItem[] BindProjectStepItems(
		OpenedProject project,
		bool preserveSelection = true)
	{
		var selection = preserveSelection ? ReadProjectStepSelection() : null;
		var hadFocus = preserveSelection && ProjectStepListHasFocus();
		_updatingProjectStepSelection = true;
		try
		{
			var items = ReplaceProjectStepItems(project);
			if (selection is not null)
			{
				// Single mode reselects only the first matching item in list order.
				if (ProjectStepList.SelectionMode == ListViewSelectionMode.Single)
					SetProjectStepRowSelection(
						items.FirstOrDefault(item => selection.Contains(item.Id)));
				else
				{
					ProjectStepList.SelectedItems.Clear();
					foreach (var item in items.Where(item =>
						selection.Contains(item.Id)))
						ProjectStepList.SelectedItems.Add(item);
				}
			}
			if (hadFocus && !ProjectStepListHasFocus())
				ProjectStepList.Focus(FocusState.Programmatic);
			return items;
		}
		finally { _updatingProjectStepSelection = false; }
	}

	/// <summary>
	/// Offers skip or restore depending on SelectionWouldSkip, and offers merge only when
	/// ProjectStepMerge.SurvivorId finds a survivor. Delete comes after a separator. The selection
	/// is captured when the menu is built, not when it is clicked.
	/// </summary>
	private MenuFlyout CreateProjectStepSelectionMenu(
		OpenedProject project,
		IReadOnlySet<Guid> selection)
	{
		var menu = new MenuFlyout();
		var steps = project.Manifest.Steps;
		var skipped = ProjectStepVisibility
			.SelectionWouldSkip(steps, selection);
		AddMenuItem(
			skipped
				? "ProjectStepSkipSelection"
				: "ProjectStepRestoreSelection",
			skipped
				? DocumentStepEdit.SkipSelection
				: DocumentStepEdit.RestoreSelection);
		if (ProjectStepMerge.SurvivorId(steps, selection).HasValue)
			AddMenuItem(
				"ProjectStepMergeSelection",
				DocumentStepEdit.MergeSelection);

		menu.Items.Add(new MenuFlyoutSeparator());
		AddMenuItem(
			"ProjectStepDeleteSelection",
			DocumentStepEdit.DeleteSelection);
		return menu;

		void AddMenuItem(string key, DocumentStepEdit edit)
		{
			// IsEnabled is evaluated once, when the menu is built. The click handler rechecks
			// batch mode and that the project is still current.
			var item = new MenuFlyoutItem { Text = LicenseText(key, selection.Count), IsEnabled = CanEditProjectSteps() };
			item.Click += async (_, _) =>
			{
				if (UsingProjectStepBatchActions && TryGetCurrentProject(project, out _))
					await EditProjectStepAsync(null, edit, selection: selection);
			};
			menu.Items.Add(item);
		}
	}

	private async void ProjectStepSelectionVisibilityButton_Click(
		object sender,
		RoutedEventArgs e)
	{
		if (!UsingProjectStepBatchActions || _openedProject is not { } project)
			return;
		var selection = ReadProjectStepSelection();
		var skipped = ProjectStepVisibility.SelectionWouldSkip(
			project.Manifest.Steps,
			selection);
		await EditProjectStepAsync(
			null,
			skipped
				? DocumentStepEdit.SkipSelection
				: DocumentStepEdit.RestoreSelection,
			selection: selection);
	}

	private async void ProjectStepSelectionMergeButton_Click(
		object sender,
		RoutedEventArgs e)
	{
		if (!UsingProjectStepBatchActions)
			return;
		await EditProjectStepAsync(
			null,
			DocumentStepEdit.MergeSelection,
			selection: ReadProjectStepSelection());
	}

	/// <summary>
	/// Ignored while a text control has focus so the shortcut does not interrupt typing. With fewer
	/// than two steps selected, the primary row is paired with RecordingStepMerge.NextStepId; for
	/// example, selecting A with next step B merges {A, B}.
	/// </summary>
	private async void MergeProjectStepsAccelerator_Invoked(
		KeyboardAccelerator sender,
		KeyboardAcceleratorInvokedEventArgs args)
	{
		if (ProjectPanel.Visibility != Visibility.Visible
			|| ShowingProjectVideo
			|| FocusedControlAcceptsText()
			|| _openedProject is not { } project
			|| !CanEditProjectSteps())
			return;
		var selection = ReadProjectStepSelection();
		if (selection.Count < 2
			&& PrimaryProjectStepRow() is { } primary
			&& RecordingStepMerge.NextStepId(
				project.Manifest.Steps,
				primary.Id) is { } partnerId)
			selection = [primary.Id, partnerId];
		if (ProjectStepMerge.SurvivorId(
			project.Manifest.Steps,
			selection) is not { } survivorId)
			return;
		// Handled is set only when a merge survivor exists, so otherwise the key press passes on.
		args.Handled = true;
		await EditProjectStepAsync(
			null,
			DocumentStepEdit.MergeSelection,
			selection: selection);
	}

	private async void ProjectStepsEditButton_Click(
		object sender,
		RoutedEventArgs e)
	{
		// Ignored while a step is being saved, so the toggle cannot overlap the save that runs
		// before editing begins.
		if (_savingDocumentStep)
			return;
		if (_editingProjectSteps)
			FinishProjectStepEditing();
		else await BeginProjectStepEditingAsync();
	}

	/// <summary>
	/// Pending text changes are saved first, and a failed save leaves editing off. After the await,
	/// the closed-window, video and current-project checks are repeated. A stepId that is not among
	/// the visible rows aborts. A null stepId matches no row, so editing starts with nothing
	/// selected.
	/// </summary>
	private async Task BeginProjectStepEditingAsync(Guid? stepId = null)
	{
		if (!CanEditProjectSteps()
			|| _editingProjectSteps
			|| ShowingProjectVideo
			|| ProjectPanel.Visibility != Visibility.Visible
			|| _openedProject is not { } initial
			|| initial.Manifest.Steps.Count == 0)
			return;
		if (ReadPendingStepText(initial) is { HasChanges: true })
		{
			_savingDocumentStep = true;
			try
			{
				if (!await SaveSelectedStepAsync())
					return;
			}
			finally { _savingDocumentStep = false; }
		}
		if (_windowClosed
			|| ShowingProjectVideo
			|| !TryGetCurrentProject(initial, out _))
			return;
		var row = _visibleProjectStepItems.FirstOrDefault(item =>
			item.Id == stepId);
		if (stepId.HasValue && row is null)
			return;
		if (CropStepButton.IsChecked == true)
			CropStepButton.IsChecked = false;
		_editingProjectSteps = true;
		ConfigureProjectStepSelectionMode();
		SelectProjectStep(row);
	}

	/// <summary>
	/// The press and hold state is cleared even when editing is already off. Leaving editing keeps
	/// the primary row, or falls back to the first visible row.
	/// </summary>
	private void FinishProjectStepEditing()
	{
		_projectStepPress = null;
		_releasedProjectStepHold = null;
		if (!_editingProjectSteps)
			return;
		var row = PrimaryProjectStepRow()
			?? _visibleProjectStepItems.FirstOrDefault();
		_editingProjectSteps = false;
		ConfigureProjectStepSelectionMode();
		SelectProjectStep(row);
	}

	private void ProjectStepsSelectAllButton_Click(
		object sender,
		RoutedEventArgs e)
	{
		if (!_editingProjectSteps || !CanEditProjectSteps())
			return;
		// Acts as a toggle. When the selected count equals the visible row count, the selection is
		// cleared; otherwise every row is selected.
		if (ProjectStepList.SelectedItems.Count
			== _visibleProjectStepItems.Length)
		{
			ProjectStepList.SelectedItems.Clear();
			return;
		}
		ProjectStepList.SelectAll();
	}

	private async void ProjectStepsDeleteSelectedButton_Click(
		object sender,
		RoutedEventArgs e)
		=> await DeleteProjectStepSelectionAsync();

	/// <summary>
	/// Does nothing unless steps are being edited or several steps are selected.
	/// </summary>
	private Task DeleteProjectStepSelectionAsync()
		=> !UsingProjectStepBatchActions
			? Task.CompletedTask
			: EditProjectStepAsync(
				null,
				DocumentStepEdit.DeleteSelection,
				selection: ReadProjectStepSelection());

	/// <summary>
	/// Records a hold candidate only for a primary left-button press on a step row outside editing.
	/// Presses with Ctrl or Shift are left to extended selection.
	/// </summary>
	private void ProjectStepList_PointerPressed(
		object sender,
		PointerRoutedEventArgs e)
	{
		_projectStepPress = null;
		_releasedProjectStepHold = null;
		if (_editingProjectSteps
			|| ShowingProjectVideo
			|| !CanEditProjectSteps()
			|| _openedProject is not { } project
			|| (e.KeyModifiers & (global::Windows.System.VirtualKeyModifiers.Control
				| global::Windows.System.VirtualKeyModifiers.Shift)) != 0
			|| LibraryContainerFromSource(ProjectStepList, e.OriginalSource)
				?.Content is not ProjectStepItem item)
			return;
		var point = e.GetCurrentPoint(ProjectStepList);
		if (!point.Properties.IsPrimary
			|| !point.Properties.IsLeftButtonPressed)
			return;
		_projectStepPress = new ProjectStepPress(
			project,
			item.Id,
			e.Pointer.PointerId,
			point.Position,
			point.Timestamp);
	}

	/// <summary>
	/// Movement beyond the hold tolerance ends the candidate. Events from other pointers are
	/// ignored.
	/// </summary>
	private void ProjectStepList_PointerMoved(
		object sender,
		PointerRoutedEventArgs e)
	{
		if (_projectStepPress is { } candidate
			&& e.Pointer.PointerId == candidate.PointerId
			&& !IsWithinListHoldMovement(
				candidate.Origin,
				e.GetCurrentPoint(ProjectStepList).Position))
			_projectStepPress = null;
	}

	private void ProjectStepList_PointerCanceled(
		object sender,
		PointerRoutedEventArgs e)
	{
		if (_projectStepPress?.PointerId == e.Pointer.PointerId)
			_projectStepPress = null;
	}

	/// <summary>
	/// The release counts as a hold only if its timestamp is not earlier than the press and at
	/// least ListHoldDurationMicroseconds later, still within the movement tolerance. Handled stops
	/// the list from treating the release as a click.
	/// </summary>
	private void ProjectStepList_PointerReleased(
		object sender,
		PointerRoutedEventArgs e)
	{
		if (_projectStepPress is not { } press
			|| e.Pointer.PointerId != press.PointerId)
			return;
		_projectStepPress = null;
		var point = e.GetCurrentPoint(ProjectStepList);
		if (point.Timestamp < press.StartedAt
			|| point.Timestamp - press.StartedAt < ListHoldDurationMicroseconds
			|| !IsWithinListHoldMovement(press.Origin, point.Position))
			return;
		e.Handled = true;
		_releasedProjectStepHold = press;
		// Editing starts from a low-priority queued callback. The reference check lets a newer
		// press or FinishProjectStepEditing, which both reset _releasedProjectStepHold, cancel
		// this start. If queuing fails, the field is cleared.
		var queued = DispatcherQueue.TryEnqueue(
			Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
			async () =>
			{
				if (!ReferenceEquals(_releasedProjectStepHold, press))
					return;
				_releasedProjectStepHold = null;
				if (TryGetCurrentProject(press.Project, out _))
					await BeginProjectStepEditingAsync(press.StepId);
			});
		if (!queued)
			_releasedProjectStepHold = null;
	}

	/// <summary>
	/// The timer is created with a 33 ms interval that calls SynchronizePlaybackCamera, but it is
	/// not started here. The toggle calls UpdatePlaybackCamera.
	/// </summary>
	private void InitializePlaybackCamera()
	{
		PlaybackCameraToggle.Header = LicenseText("CaptureCamera");
		PlaybackCameraToggle.Toggled += (_, _) => UpdatePlaybackCamera();
		_playbackCameraTimer = DispatcherQueue.CreateTimer();
		_playbackCameraTimer.Interval = TimeSpan.FromMilliseconds(33);
		_playbackCameraTimer.Tick += (_, _) =>
			SynchronizePlaybackCamera();
	}
}
