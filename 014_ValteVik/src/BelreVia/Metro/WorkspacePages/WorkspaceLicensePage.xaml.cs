using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace BelreVia.Metro.WorkspacePages
{
    /// <summary>
    ///     Interaction logic for WorkspaceLicensePage.xaml
    /// </summary>
    public partial class WorkspaceLicensePage
    {
        /// <summary>
        /// Each page gets its own view model at construction; the license panels in the XAML are
        /// named so code can address them.
        /// </summary>
        public WorkspaceLicensePage()
        {
            InitializeComponent();

            Model = new WorkspaceLicensePageViewModel();
        }
    }
}
