using SOLVARIO.Common.Localization;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI;
using Se7enRedLines.UI.MVVM;
using System.Windows;

namespace BelreVia.Metro.WorkspacePages
{
    /// <summary>
    /// Interaction logic for WorkspaceSettingsPage.xaml
    /// </summary>
    public partial class WorkspaceSettingsPage
    {
        /// <summary>
        /// The page builds its own view model rather than taking one from the caller, so each page
        /// instance gets a fresh settings model.
        /// </summary>
        public WorkspaceSettingsPage()
        {
            InitializeComponent();

            // custom pagemodel to bind
            Model = new WorkspaceSettingsPageViewModel();
        }
    }
}
