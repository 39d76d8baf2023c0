/*
 * Drives sharing, exporting and previewing of a screenshot reply, and starts drag reordering of
 * its steps. Menu items and preview calls lead into ShareScreenshotAsync or PreparePreviewAsync,
 * which save pending edits and block on marks still needing privacy review before building a
 * ScreenshotReplyDelivery. The _busy and _closed flags gate these entry points. A close requested
 * while busy runs in the finally blocks once the work ends. When a delivery reports its sources
 * changed, RefreshStaleDeliveryAsync reloads the project and clears undo history. Drag reordering
 * captures the pointer on the list host and only becomes active after a small movement.
 */
using System.Buffers;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.VideoCompositing;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using WinRT.Interop;
using ShareTransfer = ValteVik.Windows.Export.ScreenshotReplyFileTransfer;

namespace ValteVik.Windows;

/// <summary>The direct reply editor and its ordered screenshot reel.</summary>
internal sealed partial class ScreenshotReplyWindow : Window
{
	/// <summary>Captures the Notion connection and link so a later check can prove both are unchanged.</summary>
	private Action CaptureNotionDestination(OpenedProject project)
	{
		// Both snapshots are taken now. The returned action replays the connection check and
		// rereads the link, throwing DestinationChanged when the current link compares unequal to
		// the one read here.
		Action connection = _notion.CaptureConnectionCheck();
		NotionScreenshotReplyLink link = NotionScreenshotReplyLink.Read(project);
		return () =>
		{
			connection();
			if (link != NotionScreenshotReplyLink.Read(project))
				throw new NotionConnectionException(NotionConnectionError.DestinationChanged);
		};
	}

	/// <summary>True when the current entitlement allows screenshot Pro features.</summary>
	private bool HasScreenshotProAccess() =>
		Export.ExportEntitlementPolicy.AllowsScreenshotProFeatures(_entitlement());

	private void InitializeScreenshotSharing()
	{
		AutomationProperties.SetAutomationId(_share, "ScreenshotReplyShare");
		AutomationProperties.SetAutomationId(_export, "ScreenshotReplyExport");
		var menu = new MenuFlyout();
		// Clearing first keeps repeated openings from stacking duplicate items.
		menu.Opening += (_, _) => {
			menu.Items.Clear();
			// Rebuilt on each opening so the paid items show the current access and Notion link.
			var save = new MenuFlyoutItem { Text = Text("ScreenshotSavePng") };
			save.Click += async (_, _) => await ShareFromEditorAsync(ScreenshotShareAction.Export);
			var notion = new MenuFlyoutItem();
			PresentNotionReplyAction(notion);
			notion.Click += async (_, _) => await ShowNotionPublishAsync();
			var document = new MenuFlyoutItem();
			PresentPaidPublishAction(document, Text("DriveDocumentMenu"));
			document.Click += async (_, _) => await ShowGoogleDocumentAsync();
			menu.Items.Add(save);
			menu.Items.Add(notion);
			menu.Items.Add(document);
		};
		_export.Flyout = menu;
		// Any activation state other than Deactivated hides the flyout.
		Activated += (_, args) => { if (args.WindowActivationState != WindowActivationState.Deactivated) menu.Hide(); };
		// Ctrl+Enter invokes the copy button.
		var copy = new KeyboardAccelerator { Key = VirtualKey.Enter, Modifiers = VirtualKeyModifiers.Control };
		_copy.KeyboardAccelerators.Add(copy);
	}

	internal void RefreshScreenshotShareControls()
	{
		_replyShareProgress.Visibility = _sharingReply ? Visibility.Visible : Visibility.Collapsed;
		_replyShareProgress.IsActive = _sharingReply;
		// The label follows CanCopyWholeReply, and the automation name is set from the same string
		// so screen readers match the visible text.
		string label = Text(CanCopyWholeReply ? "ScreenshotCopyReply" : "ScreenshotCopyImage");
		_copy.Content = label;
		AutomationProperties.SetName(_copy, label);
	}

	private Task ShareFromEditorAsync(ScreenshotShareAction action)
	{
		// A null target means the whole reply. Otherwise the selected step is shared, and with no
		// selection nothing happens.
		if (action == ScreenshotShareAction.System || CanCopyWholeReply)
			return ShareScreenshotAsync(action, null);
		return _selectedId is Guid id ? ShareScreenshotAsync(action, id) : Task.CompletedTask;
	}

	/// <summary>
	/// For example, a single-step reply gives false even with Pro access.
	/// </summary>
	private bool CanCopyWholeReply => _project.Manifest.Steps.Count > 1 && HasScreenshotProAccess();

	/// <summary>
	/// Every item targets the given step id, not the current selection.
	/// </summary>
	private void AddScreenshotStepShareOptions(MenuFlyout menu, Guid id)
	{
		var copy = new MenuFlyoutItem { Text = Text("ScreenshotCopyImage") };
		copy.Click += async (_, _) => await ShareScreenshotAsync(ScreenshotShareAction.Copy, id);
		var save = new MenuFlyoutItem { Text = Text("ScreenshotSavePng") };
		save.Click += async (_, _) => await ShareScreenshotAsync(ScreenshotShareAction.Export, id);
		menu.Items.Add(new MenuFlyoutSeparator());
		menu.Items.Add(copy);
		menu.Items.Add(save);
		var share = new MenuFlyoutItem { Text = Text("ScreenshotSystemShare") };
		share.Click += async (_, _) => await ShareScreenshotAsync(ScreenshotShareAction.System, id);
		menu.Items.Add(share);
	}

	internal bool CanCopyPreviewReply => HasScreenshotProAccess();

	internal Task<(PreparedScreenshotPreview<string>?, string)> PreparePreviewFileAsync(ScreenshotReplyPreviewSource source,
		ShareTransfer transfer) =>
		PreparePreviewAsync<string>(source, (delivery, token) => transfer.StageAsync(delivery, _entitlement, token));

	internal Task<(PreparedScreenshotPreview<byte[]>?, string)> PrepareQuickLookAsync(ScreenshotReplyPreviewSource source) =>
		PreparePreviewAsync<byte[]>(source, async (delivery, token) => {
			// Rendering runs on the thread pool. RequireCurrentSources runs after it finishes, so
			// the check covers the time spent rendering.
			byte[] png = await Task.Run(() => delivery.RenderPngAsync(_entitlement, token), token);
			delivery.RequireCurrentSources();
			return png;
		});

	/// <summary>Saves pending edits, checks privacy marks of the previewed step and prepares its delivery.</summary>
	private async Task<(PreparedScreenshotPreview<T>?, string)> PreparePreviewAsync<T>(ScreenshotReplyPreviewSource source,
		Func<ScreenshotReplyDelivery, CancellationToken, Task<T>> prepare) where T : class
	{
		// The tuple's string is the message for the caller. Empty means no message to show.
		if (_busy || _closed)
			return (null, string.Empty);
		if (!await SaveReplyEditsAsync())
			return (null, _status.Text);
		Guid stepId = source.StepId;
		// The save was awaited, so the window may have closed or become busy meanwhile. The step
		// is also looked up afresh because it may have been removed.
		CaptureStep? step = _closed || _busy
			? null
			: _project.Manifest.Steps.FirstOrDefault(candidate => candidate.Id == stepId);
		if (step is null)
			return (null, string.Empty);
		// Only the previewed step is checked. On failure, CanShareArtwork has already set the
		// status text that is returned.
		if (!CanShareArtwork(new[] { step })) {
			ShowEditor();
			return (null, _status.Text);
		}
		// Setting _busy before the awaits makes overlapping calls return early at the first guard.
		_busy = true;
		RefreshControls();
		try {
			CancellationToken token = _lifetime.Token;
			ScreenshotReplyDelivery delivery = await PrepareReplyDeliveryAsync(_project, stepId, token, source);
			T value = await prepare(delivery, token);
			return (new PreparedScreenshotPreview<T>(value, delivery, token), string.Empty);
		} catch (OperationCanceledException) {
			return (null, string.Empty);
		} catch (ScreenshotReplyDeliveryChangedException) {
			await RefreshStaleDeliveryAsync(stepId);
			if (!_closed)
				ShowEditor();
			return (null, _status.Text);
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException
				or InvalidOperationException or ExternalException) {
			return (null, Text("ScreenshotExportFailed"));
		} finally {
			// A close requested during the work was deferred and runs here once _busy is cleared.
			_busy = false;
			if (!_closed) {
				RefreshControls();
				if (_closeRequested)
					CloseSavingAsync();
			}
		}
	}

	internal async Task<string> ShareFromPreviewAsync(Window owner, ScreenshotReplyPreviewSource source, ScreenshotPreviewAction action)
	{
		// CopyReply, and any other value, maps to Copy. It differs from a single copy only by its
		// null target.
		ScreenshotShareAction share = action switch {
			ScreenshotPreviewAction.Save => ScreenshotShareAction.Export,
			ScreenshotPreviewAction.Share => ScreenshotShareAction.System,
			_ => ScreenshotShareAction.Copy
		};
		bool wholeReply = action == ScreenshotPreviewAction.CopyReply;
		// The status is cleared first, so the returned text reflects only this share.
		_status.Text = string.Empty;
		Guid? target = wholeReply ? null : source.StepId;
		await ShareScreenshotAsync(share, target, owner: owner, preview: source);
		return _status.Text;
	}

	/// <summary>True while the window stays open and the given project is still the current one.</summary>
	private bool CanContinueReplyDelivery(OpenedProject project) =>
		!Volatile.Read(ref _closed) && !Volatile.Read(ref _closeRequested) && !_appLifetime.IsCancellationRequested &&
		ReferenceEquals(project, Volatile.Read(ref _project));

	/// <summary>Shows the Pro notice and runs the license flow; reactivates the owner when it is declined.</summary>
	private async Task<bool> AuthorizeReplyDeliveryAsync(ScreenshotReplyDelivery delivery, string feature,
		Window owner, Func<bool> isCurrent, CancellationToken token)
	{
		// The same notice is shown in the status bar and handed to the license flow.
		string notice = Text("ScreenshotProFeature", feature);
		_status.Text = notice;
		bool licensed = await delivery.AuthorizeAsync(
			canResume => _openLicense(notice, canResume), isCurrent, _entitlement, token);
		// Focus goes back to the owner only when the license was declined and the delivery is
		// still current.
		if (!licensed && isCurrent())
			owner.Activate();
		return licensed;
	}

	/// <summary>Requires a second confirmation before the Pro whole-reply action publishes many grouped artworks.</summary>
	private async Task<bool> ConfirmReplyCopyAsync(Window owner, int count)
	{
		// Close is the default button, so pressing Enter cancels rather than publishing.
		var confirmation = new ContentDialog {
			Title = Text("ScreenshotCopyReplyConfirmationTitle"),
			Content = Text("ScreenshotCopyReplyConfirmationBody", count),
			PrimaryButtonText = Text("ScreenshotConfirm"),
			CloseButtonText = Text("ScreenshotReplyEditCancel"),
			DefaultButton = ContentDialogButton.Close
		};
		// This window's root is used when it has content, and otherwise the owner's.
		confirmation.XamlRoot = Content?.XamlRoot ?? owner.Content?.XamlRoot;
		// Currency is checked after the dialog closes because state can change while it is open.
		return await confirmation.ShowAsync() == ContentDialogResult.Primary && IsCurrent;
	}

	/// <summary>Prepares the delivery for the target together with the selected step's artwork fingerprints.</summary>
	private Task<ScreenshotReplyDelivery> PrepareReplyDeliveryAsync(OpenedProject project, Guid? target,
		CancellationToken token, ScreenshotReplyPreviewSource? preview = null)
	{
		(Guid, ProjectFileFingerprint)? reviewed = _selectedId is Guid id && _artworkFingerprint is { } image
			? (id, image)
			: null;
		// The pair is passed only when a step is selected and its artwork fingerprint is known.
		// The background then goes with the same id, and otherwise both arguments are null.
		return ScreenshotReplyDelivery.PrepareAsync(_library, _item, project, target, token, preview, reviewed,
			reviewed is { } value ? (value.Item1, _artworkBackground) : null);
	}

	/// <summary>Replaces a deleted target deterministically; transient storage failures retain the local draft.</summary>
	private async Task RefreshStaleDeliveryAsync(Guid? target = null)
	{
		if (_closed)
			return;
		try {
			OpenedProject fresh = await _library.OpenScreenshotReplyAsync(_item, _lifetime.Token);
			if (_closed)
				return;
			_project = fresh;
			// Undo and redo entries belong to the replaced project, so they are dropped.
			_replyUndo.Clear();
			_replyRedo.Clear();
			// The requested target is shown only if the reloaded manifest still has it. Otherwise
			// the previous selection is kept.
			ShowProject(target is not null && fresh.Manifest.Steps.Any(step => step.Id == target) ? target : _selectedId);
		} catch (OperationCanceledException) {
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or InvalidOperationException) { }
		// The changed-delivery message appears even when the reload failed, and in that case the
		// current project stays loaded.
		if (!_closed)
			_status.Text = Text("ScreenshotDeliveryChanged");
	}

	internal async Task ReopenAfterPreviewSourceChangedAsync(Guid step)
	{
		if (_closed)
			return;
		// The reload only happens when CanCloseAfterSaving allows it. The message and editor below
		// are shown either way.
		if (CanCloseAfterSaving) {
			_busy = true;
			try {
				await RefreshStaleDeliveryAsync(step);
			} finally {
				_busy = false;
				if (!_closed) {
					RefreshControls();
					if (_closeRequested)
						CloseSavingAsync();
				}
			}
		}
		if (!_closed && !_closeRequested) {
			_status.Text = Text("ScreenshotDeliveryChanged");
			ShowEditor();
		}
	}

	/// <summary>Blocks sharing while any mark still needs a privacy review and selects the first such mark.</summary>
	private bool CanShareArtwork(IReadOnlyList<CaptureStep> steps)
	{
		// Marks are counted across all steps. For example, steps with 1 and 2 pending marks give 3
		// in the message.
		int count = steps.Sum(step => step.Annotations.Count(mark => mark.RequiresPrivacyReview));
		if (count == 0)
			return true;
		// The first pending mark of the first such step becomes the selected mark under the Select
		// tool, and its step is shown if needed.
		CaptureStep first = steps.First(step => step.Annotations.Any(mark => mark.RequiresPrivacyReview));
		_status.Text = Text("ExportPrivacyPending", count);
		_tool = ScreenshotTool.Select;
		_markId = first.Annotations.First(mark => mark.RequiresPrivacyReview).Id;
		if (_selectedId != first.Id)
			ShowProject(first.Id);
		SetObjectInspectorVisible(true);
		RefreshArtworkControls();
		DrawArtworkOutline();
		return false;
	}

	private void InitializeStepList()
	{
		_stepListHost.Children.Add(_steps);
		_stepDragLayer.Children.Add(_stepInsertionLine);
		_stepListHost.Children.Add(_stepDragLayer);
		// Loaded can fire more than once, so the scroll viewer is looked up and subscribed only
		// once.
		_steps.Loaded += (_, _) => {
			if (_stepListScroll is not null)
				return;
			_stepListScroll = FindStepScrollViewer(_steps);
			if (_stepListScroll is not null)
				_stepListScroll.ViewChanged += (_, _) => RefreshStepInsertionLine();
		};
		// Move, release and cancel go to the host because the drag captures the pointer there.
		_stepListHost.PointerMoved += MoveStepPointer;
		_stepListHost.PointerReleased += ReleaseStepPointer;
		_stepListHost.PointerCanceled += CancelStepPointer;
		_stepListHost.PointerCaptureLost += CancelStepPointer;
		_stepScrollTimer.Tick += (_, _) => ScrollDuringStepDrag();
		var escape = new KeyboardAccelerator { Key = VirtualKey.Escape };
		// Escape is marked handled only during a drag, so at other times it passes through.
		escape.Invoked += (_, args) => { if (_stepDrag is null) return; args.Handled = true; ClearStepDrag(); };
		_stepListHost.KeyboardAccelerators.Add(escape);
	}

	/// <summary>Places handling outside the row's ListView hit-test so dragging cannot start list selection.</summary>
	private FrameworkElement StepRowContent(ListViewItem row, StackPanel preview, Guid id, bool hasMultipleSteps)
	{
		// A single step cannot be reordered, so no handle is added.
		if (!hasMultipleSteps) {
			return preview;
		}
		var grid = new Grid { ColumnSpacing = 6 };
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
		grid.ColumnDefinitions.Add(new ColumnDefinition());
		var handle = new Border { Background = new SolidColorBrush(Colors.Transparent),
			Child = new FontIcon { Glyph = "\uE700", FontSize = 12 }, VerticalAlignment = VerticalAlignment.Stretch };
		ToolTipService.SetToolTip(handle, Text("ScreenshotReorderHint"));
		// The handle is hidden from the accessibility tree.
		AutomationProperties.SetAccessibilityView(handle, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
		// handledEventsToo makes the press arrive even when inner elements have already handled
		// it.
		handle.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler((_, args) => BeginStepPointer(handle, row, id, args)),
			handledEventsToo: true);
		grid.Children.Add(handle);
		Grid.SetColumn(preview, 1);
		grid.Children.Add(preview);
		return grid;
	}

	private void BeginStepPointer(UIElement handle, ListViewItem row, Guid id, PointerRoutedEventArgs args)
	{
		Microsoft.UI.Input.PointerPoint point = args.GetCurrentPoint(_stepListHost);
		// A touch pointer may start a drag without the left-button flag. A drag needs at least two
		// steps, no active drag, and an idle, open window.
		if (_busy || _closed || _stepDrag is not null || _project.Manifest.Steps.Count < 2 ||
				(!point.Properties.IsLeftButtonPressed && args.Pointer.PointerDeviceType != Microsoft.UI.Input.PointerDeviceType.Touch))
			return;
		// This keeps an enclosing scroll viewer from claiming a touch drag as panning.
		handle.CancelDirectManipulations();
		if (!_stepListHost.CapturePointer(args.Pointer))
			return;
		// The step order is snapshot at drag start.
		Guid[] ids = _project.Manifest.Steps.Select(step => step.Id).ToArray();
		_stepDrag = new(id, args.Pointer.PointerId, row, ids, point.Position, point.Position, false);
		args.Handled = true;
	}

	private void MoveStepPointer(object sender, PointerRoutedEventArgs args)
	{
		// Only the pointer that started the drag is tracked.
		if (_stepDrag is not { } drag || drag.Pointer != args.Pointer.PointerId)
			return;
		args.Handled = true;
		Point position = args.GetCurrentPoint(_stepListHost).Position;
		// The threshold is 4 pixels on either axis. A move of (3,3) stays inactive and (0,4)
		// activates, and once active a drag stays active.
		bool active = drag.Active ||
			Math.Max(Math.Abs(position.X - drag.Start.X), Math.Abs(position.Y - drag.Start.Y)) >= 4;
		_stepDrag = drag with { Location = position, Active = active };
		// Only the first activation dims the row and starts the auto-scroll timer.
		if (active && !drag.Active) {
			drag.Row.Opacity = 0.55;
			_stepScrollTimer.Start();
		}
		RefreshStepInsertionLine();
	}
}
