using System;
using GalaSoft.MvvmLight.Messaging;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Common;
using SOLVARIO.Core.Services;
using static SOLVARIO.Common.AppMessages;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro.WorkspacePages
{
    /// <summary>Licence page: the licence service's state and its text, refreshed when the licence changes.</summary>
    public class WorkspaceLicensePageViewModel : PageViewModel
    {
        private ILicenseService _licenseService;
        private string _licenseTitle;
        private string _licenseMoreInfo;

        public string LicenseTitle
        {
            get { return _licenseTitle; }
            set { Set(ref _licenseTitle, value); }
        }

        public string LicenseMoreInfo
        {
            get { return _licenseMoreInfo; }
            set { Set(ref _licenseMoreInfo, value); }
        }

        public string FreeFeaturesCountLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            var ioc = PDRuntimeContext.Current.IoC;
            _licenseService = ioc.Resolve<ILicenseService>();
            // Dispatcher.Invoke runs Refresh on the view model's dispatcher thread, because change
            // messages may be published from another thread.
            ioc.Resolve<IMessenger>().Subscribe<OnLicenseChangedMessage>(this, e => Dispatcher.Invoke(new Action(Refresh)));
            // The first fill happens here, before any change message arrives.
            Refresh();
        }

        private void Refresh()
        {
            string title, info;
            LicenseUIHelper.GetLicenseText(_licenseService, out title, out info);
            LicenseTitle = title;
            LicenseMoreInfo = info;
            FreeFeaturesCountLabel = LicenseUIHelper.GetFreeFeaturesCountLabelText(_licenseService);
            // This property has a plain setter, so it raises its own change notification; the
            // other two notify through Set.
            RaisePropertyChanged("FreeFeaturesCountLabel");
        }
    }
}
