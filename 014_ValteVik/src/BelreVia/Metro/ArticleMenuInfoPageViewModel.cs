/*
 * Backs an information page about one article, whose file path drives three commands: copy the
 * path to the clipboard, open its folder, and request a rename. Initialize resolves the messenger
 * and registers each handler under its command name. OnNavigatedTo then takes the article from the
 * navigation data. Each handler reads Document.OriginalFilePath, so the commands depend on
 * Document having been set by navigation.
 */
using OSHelper = SOLVARIO.Core.OSHelper;
using System;
using SOLVARIO.Common;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;


namespace BelreVia.Metro
{
    public class ArticleMenuInfoPageViewModel : PageViewModel
    {
        public ArticleViewModel Document
        {
            get { return _document; }
            set { Set("Document", ref _document, value); }
        }

        #region -= fields =-

        ArticleViewModel _document;

        #endregion

        #region -= methods =-

        /// <summary>
        /// These strings are the keys under which Initialize registers each handler through
        /// AddCommand.
        /// </summary>
        internal const string CommandRename = "rename";
        internal const string CommandOpenLocation = "openlocation";
        internal const string CommandCopyPath = "copypath";

        protected override void Initialize()
        {
            base.Initialize();
            // DoRename publishes through this messenger, so renaming depends on Initialize having
            // run first.
            _messenger = PDRuntimeContext.Current.IoC.Resolve<GalaSoft.MvvmLight.Messaging.IMessenger>();
            this.AddCommand(CommandRename, DoRename);
            this.AddCommand(CommandOpenLocation, DoOpenLocation);
            this.AddCommand(CommandCopyPath, DoCopyPath);
        }

        GalaSoft.MvvmLight.Messaging.IMessenger _messenger;

        void DoCopyPath()
        {
            ClipboardHelper.CopyObjectToClipboard(Document.OriginalFilePath);
        }

        void DoOpenLocation()
        {
            OSHelper.OpenFileInFolder(Document.OriginalFilePath);
        }

        void DoRename()
        {
            // The rename is not done here: a message carrying the path is published for a
            // subscriber to handle.
            _messenger.Publish(new UserActionMsg.RenameArticleMessage(Document.OriginalFilePath));
        }

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);
            // The 'as' cast leaves Document null when extraData is missing or is not an
            // ArticleViewModel.
            var vm = extraData as ArticleViewModel;
            Document = vm;
        }

        #endregion

        protected override void InitializeDesignTime()
        {
            // Supplies sample content, marked dirty, so the page can be previewed in the designer.
            this.Document = new ArticleViewModel(@"Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent placerat luctus interdum. Sed lacinia blandit neque. Sed convallis nullam.", "Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s, when an unknown printer took a galley of type and scrambled it to make a type specimen book.", "Author name", DateTime.Now, @"c:\folder1\folder2\new_article.ssx") {IsDirty = true};
        }
    }
}
