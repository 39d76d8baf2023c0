/*
 * Code-behind for the manuals list. It filters list items by the view model's Search text.
 */
using System.Linq;
using System.Windows.Data;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;

// ReSharper disable once CheckNamespace
namespace BelreVia.Metro.WorkspacePages
{
    /// <summary>
    ///     Interaction logic for WorkspaceManualsPage.xaml
    /// </summary>
    public partial class WorkspaceManualsPage
    {
        public WorkspaceManualsPage()
        {
            InitializeComponent();

            Model = new WorkspaceManualsPageViewModel();
        }

        /// <summary>
        /// Collection-view filter callback. It runs again for every item whenever the view model
        /// refreshes the listbox's collection view.
        /// </summary>
        private void OnFilter(object sender, FilterEventArgs e)
        {
            var pm = (WorkspaceManualsPageViewModel)Model;
            if (string.IsNullOrEmpty(pm.Search))
            {
                e.Accepted = true;
                return;
            }

            var item = (ManualViewModel)e.Item;
            var keywords = pm.Search.Split(' ');
            // The search is split on spaces, and an item passes when any word occurs in its title,
            // ignoring case. For example, "foo bar" accepts the title "Bar Guide" through "bar".
            e.Accepted = keywords.Any(a => item.Title.ToLowerInvariant().Contains(a.ToLowerInvariant()));
        }
    }
}
