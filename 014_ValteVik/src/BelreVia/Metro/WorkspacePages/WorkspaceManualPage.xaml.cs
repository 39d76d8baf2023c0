/*
 * Code-behind for the manual page: it builds the view model once the XAML components exist, and
 * the view model loads the manual when the page is navigated to.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Data;
using Se7enRedLines.IoC;

// ReSharper disable once CheckNamespace
namespace BelreVia.Metro.WorkspacePages
{
    /// <summary>
    ///     Interaction logic for WorkspaceManualPage.xaml
    /// </summary>
    public partial class WorkspaceManualPage
    {
        public WorkspaceManualPage()
        {
            InitializeComponent();

            Model = new WorkspaceManualPageViewModel();
        }
    }
}
