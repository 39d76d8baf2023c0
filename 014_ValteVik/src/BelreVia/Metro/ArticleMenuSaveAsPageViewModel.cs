using System.IO;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Common;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.UI.Data;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro
{
    /// <summary>Save As: writes the article's current state and copies its file to a place the user picks.</summary>
    public class ArticleMenuSaveAsPageViewModel : PageViewModel
    {
        public const string CommandSaveToComputer = "saveas.computer";

        public ArticleViewModel Document { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            AddCommand(CommandSaveToComputer, DoSaveToComputer);
        }

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);
            Document = extraData as ArticleViewModel;
            RaisePropertyChanged("Document");
        }

        private void DoSaveToComputer()
        {
            // Does nothing until navigation has delivered an ArticleViewModel.
            if (Document == null) return;
            var ext = PdFileConstants.Article.CurrentExt;
            // The dialog offers only the current article extension and suggests the title as the
            // file name.
            var dialog = new SaveFileDialog { FileName = Document.Title + ext, Filter = "Guide|*" + ext };
            if (dialog.ShowDialog() != true) return;
            // The flush request goes out before the copy, so the article's current state is asked
            // to be written to its file first.
            PDRuntimeContext.Current.IoC.Resolve<IMessenger>().PublishInContext(new UserActionMsg.ArticleFlushMessage());
            // An existing file at the chosen path is overwritten.
            File.Copy(Document.OriginalFilePath, dialog.FileName, true);
        }
    }
}
