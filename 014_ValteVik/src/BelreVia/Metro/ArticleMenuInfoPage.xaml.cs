using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro
{
    public partial class ArticleMenuInfoPage : PageBase
    {
        public ArticleMenuInfoPage()
        {
            InitializeComponent();
            // Each page gets its own view model. The article reaches it later as navigation data.
            Model = new ArticleMenuInfoPageViewModel();
        }
    }
}
