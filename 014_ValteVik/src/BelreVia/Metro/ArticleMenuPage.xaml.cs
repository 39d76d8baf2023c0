using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro
{
    /// <summary>The article's file menu: Info, Save As, Export and Publish pages shown in its own frame.</summary>
    public partial class ArticleMenuPage : PageBase
    {
        public ArticleMenuPage()
        {
            InitializeComponent();
            // Pages in this frame get their navigation data the way the window's pages do.
            menuframe.NavigationService.Navigated += (sender, args) =>
            {
                var page = args.Content as PageBase;
                if (page != null && page.Model != null) page.Model.OnNavigatedTo(args.ExtraData);
            };
            Model = new ArticleMenuPageViewModel();
        }

        public System.Windows.Controls.Frame MenuFrame { get { return menuframe; } }
    }
}
