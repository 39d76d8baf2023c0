using System;
using System.IO;
using System.Linq;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.UndoManager;
using SOLVARIO.Core.Messaging;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using DocArticleMessages = SOLVARIO.Common.DocArticleMessages;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro
{
	/// <summary>
	/// Turns the article window's user actions into the article messages handled by ArticleMessageListener,
	/// and runs undo/redo.
	/// </summary>
	public class ArticleUserActionMessageListener : BaseMessageListener
	{
		public ArticleUserActionMessageListener(IMessenger messenger, IUndoManager undoManager) : base(messenger, undoManager) { }

		protected override void Subscribe()
		{
			// Undo and redo go straight to the undo manager and produce no article message.
			_messenger.SubscribeInContext<UserActionMsg.DoUndoMessage>(this, e => _undoManager.Undo());
			_messenger.SubscribeInContext<UserActionMsg.DoRedoMessage>(this, e => _undoManager.Redo());
			_messenger.SubscribeInContext<UserActionMsg.ArticleChangeStepTitleMessage>(this, e => Publish(new DocArticleMessages.ChangeStepTitleMessage(e.StepId, e.NewTitle)));
			_messenger.SubscribeInContext<UserActionMsg.ArticleChangeStepDescriptionMessage>(this, e => Publish(new DocArticleMessages.ChangeStepDescriptionMessage(e.StepId, e.NewDescription)));
			_messenger.SubscribeInContext<UserActionMsg.ArticleDeleteStepsMessage>(this, e => Publish(new DocArticleMessages.RemoveStepsMessage(e.Steps)));
			_messenger.SubscribeInContext<UserActionMsg.ArticleRemoveSectionMessage>(this, e => Publish(new DocArticleMessages.RemoveSectionMessage(e.SectionId, e.WithSteps)));
			_messenger.SubscribeInContext<UserActionMsg.ArticleRemoveAllSectionsMessage>(this, e => Publish(new DocArticleMessages.RemoveAllSectionsMessage()));
			_messenger.SubscribeInContext<UserActionMsg.ArticleMoveSectionMessage>(this, e => Publish(new DocArticleMessages.MoveSectionMessage(e.SectionId, e.NewIndex)));
			// A new section gets a new id and the title "New Section"; null Steps becomes an empty
			// array, so the section starts empty.
			_messenger.SubscribeInContext<UserActionMsg.ArticleAddSectionMessage>(this, e => Publish(new DocArticleMessages.AddSectionsMessage(new[] { Tuple.Create(e.Index, Guid.NewGuid(), e.Steps ?? new Guid[0], "New Section") })));
			_messenger.SubscribeInContext<UserActionMsg.ArticleRenameSectionMessage>(this, DoRenameSection);
			_messenger.SubscribeInContext<UserActionMsg.ArticleStepReplaceImageFromFileMessage>(this, DoReplaceImageFromFile);
			_messenger.SubscribeInContext<UserActionMsg.ArticleStepReplaceImageFromClipMessage>(this, DoReplaceImageFromClip);
			_messenger.SubscribeInContext<UserActionMsg.ArticleStepSaveImageAsMessage>(this, DoSaveImageAs);
			_messenger.SubscribeInContext<UserActionMsg.ArticleStepSaveImageToClipMessage>(this, DoSaveImageToClip);
		}

		protected override void Unsubscribe()
		{
			_messenger.Unregister(this);
		}

		private void Publish<T>(T message) where T : SOLVARIO.Common.Messages.BaseMessage
		{
			_messenger.PublishInContext(message);
		}

		private static ArticleViewModel CurrentArticle
		{
			// Assumes the current window is an ArticleWindow; the cast throws for any other
			// window.
			get { return ((ArticleWindow)PDRuntimeContext.Current.Window).Model.Document; }
		}

		private static ArticleStepViewModel FindStep(Guid stepId)
		{
			// Returns null when no step has the id; every caller returns early on null.
			return CurrentArticle.Steps.FirstOrDefault(s => s.Id == stepId);
		}

		private void DoRenameSection(UserActionMsg.ArticleRenameSectionMessage e)
		{
			var section = CurrentArticle.Sections.FirstOrDefault(s => s.Id == e.SectionId);
			// For an unknown section id the input starts empty, and a rename is still published
			// with that id.
			var title = section != null ? section.Title : string.Empty;
			PDMessageBox.Input("Rename section", "Section name:", title, (s, r) =>
			{
				// Cancel closes with no change. Blank or whitespace-only input returns false and
				// publishes nothing. Otherwise the name is published trimmed.
				if (r != SOLVARIO.Core.UI.MessageBoxResult.OK) return true;
				if (string.IsNullOrWhiteSpace(s)) return false;
				Publish(new DocArticleMessages.RenameSectionMessage(e.SectionId, s.Trim()));
				return true;
			});
		}

		private void DoReplaceImageFromFile(UserActionMsg.ArticleStepReplaceImageFromFileMessage e)
		{
			var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif" };
			if (dlg.ShowDialog() != true) return;
			var ext = Path.GetExtension(dlg.FileName).ToLowerInvariant();
			// The format comes from the lower-cased extension, so ".PNG" gives Png; ".jpg",
			// ".jpeg" and anything else give Jpeg.
			var format = ext == ".png" ? ImageFormat.Png : ext == ".bmp" ? ImageFormat.Bmp : ext == ".gif" ? ImageFormat.Gif : ImageFormat.Jpeg;
			Publish(new DocArticleMessages.ChangeMediaImageInStepMessage(e.StepId, dlg.FileName, format));
		}

		private void DoReplaceImageFromClip(UserActionMsg.ArticleStepReplaceImageFromClipMessage e)
		{
			if (!Clipboard.ContainsImage()) return;
			// The clipboard image is written as PNG to a temp file with a fresh name. Only its
			// path goes into the message, and the file is not deleted here.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			using (var stream = File.Create(path))
			{
				var encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(Clipboard.GetImage()));
				encoder.Save(stream);
			}
			Publish(new DocArticleMessages.ChangeMediaImageInStepMessage(e.StepId, path, ImageFormat.Png));
		}

		private void DoSaveImageAs(UserActionMsg.ArticleStepSaveImageAsMessage e)
		{
			var step = FindStep(e.StepId);
			// Does nothing when the step, its image or the image file is missing.
			if (step == null || step.Image == null || !File.Exists(step.Image.Path)) return;
			var ext = Path.GetExtension(step.Image.Path);
			// The suggested name keeps the source extension, and the copy overwrites an existing
			// target.
			var dlg = new Microsoft.Win32.SaveFileDialog { FileName = "image" + ext, Filter = "Image|*" + ext };
			if (dlg.ShowDialog() == true) File.Copy(step.Image.Path, dlg.FileName, true);
		}

		private void DoSaveImageToClip(UserActionMsg.ArticleStepSaveImageToClipMessage e)
		{
			var step = FindStep(e.StepId);
			if (step == null || step.Image == null || !File.Exists(step.Image.Path)) return;
			var image = new BitmapImage();
			image.BeginInit();
			// OnLoad reads the whole file during EndInit, so the file is not held open while the
			// image is on the clipboard.
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.UriSource = new Uri(step.Image.Path);
			image.EndInit();
			Clipboard.SetImage(image);
		}
	}
}
