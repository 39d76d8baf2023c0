using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro.WorkspacePages
{
    /// <summary>Library page: shows the guides list or the manuals list in its frame (guides first).</summary>
    public class WorkspaceLibraryPageViewModel : PageViewModel
    {
        public const string CommandGoToGuides = "goto.guides";
        public const string CommandGoToManuals = "goto.manuals";

        protected override void Initialize()
        {
            base.Initialize();
            AddCommand(CommandGoToGuides, () => ((WorkspaceLibraryPage)Page).frame.Navigate(new WorkspaceSingleArticlesPage()));
            AddCommand(CommandGoToManuals, () => ((WorkspaceLibraryPage)Page).frame.Navigate(new WorkspaceManualsPage()));
            ((WorkspaceLibraryPage)Page).frame.Navigate(new WorkspaceSingleArticlesPage());
        }
    }
}
