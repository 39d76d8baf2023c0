using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Capturing;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.UndoManager;
using SOLVARIO.Core.Messaging;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.Collections;
using DocArticleMessages = SOLVARIO.Common.DocArticleMessages;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro
{
	/// <summary>
	/// Runs the article window's captures and turns captured screenshots into steps: a capture that names a step
	/// ("Id") replaces that step's image, any other is added after the current steps.
	/// </summary>
	public class CapturingMessageListener : BaseMessageListener
	{
		private readonly IScreenshotProvider _provider;

		public CapturingMessageListener(IMessenger messenger, IUndoManager undoManager, IScreenshotProvider provider) : base(messenger, undoManager)
		{
			_provider = provider;
		}

		protected override void Subscribe()
		{
			_messenger.SubscribeInContext<CapturingMsg.CaptureScreenshotMessage>(this, DoCapture);
			// A null screenshot becomes an empty array, so AddScreenshots returns without adding
			// anything.
			_messenger.SubscribeInContext<CapturingMsg.ScreenshotCapturedMessage>(this, e => AddScreenshots(e.Screenshot == null ? new Screenshot[0] : new[] { e.Screenshot }, e.Properties));
			// A batch has no properties, so it always adds new steps and never replaces an image.
			_messenger.SubscribeInContext<CapturingMsg.ScreenshotCapturedBatchMessage>(this, e => AddScreenshots(e.Screenshots ?? new Screenshot[0], null));
		}

		protected override void Unsubscribe()
		{
			_messenger.Unregister(this);
		}

		private void DoCapture(CapturingMsg.CaptureScreenshotMessage e)
		{
			Screenshot shot = null;
			var config = new ScreenshotConfig();
			try
			{
				_messenger.PublishInContext(new CapturingMsg.PreCaptureMessage());
				// Single resolves to the standalone capture type from the options; any other type
				// is used as it is.
				var type = e.CaptureType == CaptureType.Single ? CoreGlobal.AppData.Options.Capturing.StandaloneCaptureType : e.CaptureType;
				switch (type)
				{
					case CaptureType.ActiveMonitor:
					// Monitor captures the active monitor and Window the active window; every
					// other type captures the full screen.
					case CaptureType.Monitor: shot = _provider.CaptureActiveMonitor(config); break;
					case CaptureType.ActiveWindow:
					case CaptureType.Window: shot = _provider.CaptureActiveWindow(config); break;
					default: shot = _provider.CaptureFullscreen(config); break;
				}
			}
			catch (Exception ex)
			{
				// A failed capture is only logged; shot stays null and the code below still runs.
				PDLog.Error(ex);
			}
			finally
			{
				// PostCapture always follows PreCapture, even after an exception.
				_messenger.PublishInContext(new CapturingMsg.PostCaptureMessage());
			}
			// Sent even without a screenshot, so the window takes its hotkeys back.
			_messenger.PublishInContext(shot == null ? new CapturingMsg.ScreenshotCapturedMessage() : new CapturingMsg.ScreenshotCapturedMessage(shot, e.Properties));
		}

		private void AddScreenshots(Screenshot[] shots, DataValueDictionary<object> properties)
		{
			// Screenshots that cannot be turned into a file are dropped; if none remain, nothing
			// is published.
			var files = shots.Select(SaveToFile).Where(f => f != null).ToArray();
			if (files.Length == 0) return;
			// A Guid "Id" property names the step whose image is replaced; a missing Id or
			// Guid.Empty means the shots are added as new steps.
			var stepId = properties == null ? Guid.Empty : properties.GetValue("Id", Guid.Empty);
			if (stepId != Guid.Empty)
			{
				// When replacing, only the first file is used.
				_messenger.PublishInContext(new DocArticleMessages.ChangeMediaImageInStepMessage(stepId, files[0].Item1, files[0].Item2));
				return;
			}
			// Each file becomes a step with a new id, the shot's title or an empty string, empty
			// notes and no drawings.
			var steps = files.Select((f, i) => new DocumentArticleStep(Guid.NewGuid(), shots[i].Title ?? string.Empty, string.Empty,
				new DocumentArticleMediaImage(f.Item1, f.Item2, new MediaDrawingBase[0]), null)).ToArray();
			var article = ((ArticleWindow)PDRuntimeContext.Current.Window).Model.Document;
			// The insert index is the current step count, so the new steps go after the last one.
			_messenger.PublishInContext(new DocArticleMessages.AddStepsMessage(steps, article.Steps.Count));
		}

		private static Tuple<string, System.Drawing.Imaging.ImageFormat> SaveToFile(Screenshot shot)
		{
			if (shot == null) return null;
			var format = shot.ImageFormat ?? System.Drawing.Imaging.ImageFormat.Png;
			// A shot whose file already exists is used as it is, with its own format or Png if it
			// has none.
			if (!string.IsNullOrEmpty(shot.FileName) && File.Exists(shot.FileName)) return Tuple.Create(shot.FileName, format);
			var source = shot.ImageSource as BitmapSource;
			// A shot with neither an existing file nor a BitmapSource yields null and is skipped.
			if (source == null) return null;
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			using (var stream = File.Create(path))
			{
				var encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(source));
				encoder.Save(stream);
			}
			return Tuple.Create(path, System.Drawing.Imaging.ImageFormat.Png);
		}
	}
}
