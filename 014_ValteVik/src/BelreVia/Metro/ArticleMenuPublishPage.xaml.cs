using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro
{
    public partial class ArticleMenuPublishPage : PageBase
    {
        public ArticleMenuPublishPage()
        {
            InitializeComponent();
            // Each page gets its own view model. The article and publish option arrive later as
            // navigation data.
            Model = new ArticleMenuPublishPageViewModel();
        }
    }
}
