/*
 * Hosts a frame and passes its navigation on to page view models. Before the frame leaves a page,
 * that page's model gets OnNavigatingFrom. After the frame arrives, the new page's model gets
 * OnNavigatedTo. Both calls receive the navigation's extra data, and content that is not a
 * PageBase is skipped.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using MVVM = Se7enRedLines.UI.MVVM;

// ReSharper disable once CheckNamespace
namespace BelreVia.Metro.WorkspacePages
{
    /// <summary>
    ///     Interaction logic for WorkspaceLibraryPage.xaml
    /// </summary>
    public partial class WorkspaceLibraryPage
    {
        public WorkspaceLibraryPage()
        {
            InitializeComponent();

            Model = new WorkspaceLibraryPageViewModel();
            frame.NavigationService.Navigating += OnFrameNavigating;
            frame.NavigationService.Navigated += (sender, args) =>
            {
                (args.Content as MVVM.PageBase)?.Model.OnNavigatedTo(args.ExtraData);
            };
        }

        /// <summary>
        /// This handler runs before the frame's content changes, so Content is still the page being
        /// left.
        /// </summary>
        private void OnFrameNavigating(object sender, NavigatingCancelEventArgs args)
        {
            (frame.NavigationService.Content as MVVM.PageBase)?.Model.OnNavigatingFrom(args.ExtraData);
        }
    }
}
