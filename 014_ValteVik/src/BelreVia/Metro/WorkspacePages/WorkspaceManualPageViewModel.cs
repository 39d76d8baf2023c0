/*
 * Shows one manual chosen by navigation. On arrival, the extra data is read as the manual's path.
 * The matching workspace entry is opened and made CoreGlobal.CurrentManual, and the page starts on
 * its articles section. A GoToManualMessage then switches the shown section by setting Option.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Data;
using Se7enRedLines.IoC;
using MVVM = Se7enRedLines.UI.MVVM;

// ReSharper disable once CheckNamespace
namespace BelreVia.Metro.WorkspacePages
{
    public class WorkspaceManualPageViewModel : MVVM.PageViewModel
    {
        private ManualViewModel _manual;
        /// <summary>
        /// The manual section currently shown; each load resets it to Articles.
        /// </summary>
        private UINavManualTarget _option;
        private IMessenger _messenger;

        public WorkspaceManualPageViewModel()
        {
        }

        public ManualViewModel Manual
        {
            get { return _manual; }
            set { Set(() => Manual, ref _manual, value); }
        }

        public UINavManualTarget Option
        {
            get { return _option; }
            set { Set(() => Option, ref _option, value); }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The messenger is only set here, so OnNavigatedTo relies on Initialize having run
            // first.
            _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();
        }

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);

            // Each navigation re-subscribes below, so earlier registrations are dropped first to
            // keep one GoToManualMessage handler per arrival.
            _messenger.Unregister(this);

            LoadManual(extraData.ToString());

            // The subscription comes after LoadManual, so section requests take effect only once a
            // manual is in place.
            _messenger.SubscribeInContext<UINavigationMsg.GoToManualMessage>(this, GoToManualMenu);
        }

        private void GoToManualMenu(UINavigationMsg.GoToManualMessage e)
        {
            Option = e.Target;
        }

        /// <summary>
        /// Opens the manual whose workspace reference has the given path and exposes it as Manual.
        /// If the file's metadata timestamp differs from the reference's, the reference's title and
        /// timestamp are updated first.
        /// </summary>
        private void LoadManual(string fileName)
        {
            DocumentWorkspaceManualReference manualReference = CoreGlobal.Workspace.Manuals.First(m => m.Path == fileName);
            if (manualReference == null)
            {
                throw new InvalidOperationException("Invalid manual id");
            }

            var manual = (DocumentManual)global::SOLVARIO.Common.FileSystem.PdFile.Open(manualReference.Path);
            CoreGlobal.CurrentManual = manual;

            // For example, a reference stored with an older ModifiedAt than the file's metadata
            // takes the file's title and time, and the workspace is saved. The change is then
            // announced so that lists such as the manuals page refresh that entry.
            if (manualReference.ModifiedAt != manual.Metadata.ModifiedAt)
            {
                manualReference.Title = manual.Title;
                manualReference.ModifiedAt = manual.Metadata.ModifiedAt;
                global::SOLVARIO.Common.FileSystem.PdFile.Flush(CoreGlobal.Workspace);
                _messenger.Publish(new DocManualMsg.ManualChangedMessage(manual.OriginalFilePath));
            }

            Manual = manual.ToViewModel();
            Option = UINavManualTarget.Articles;
        }

        protected override void InitializeDesignTime()
        {
            Manual = new ManualViewModel("New Manual", "Default Description", "Anonimous", DateTime.Now, string.Empty);
            Option = UINavManualTarget.Articles;
        }
    }
}
