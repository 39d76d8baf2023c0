/*
 * Code-behind for a page that builds its XAML content and then sets a new
 * ArticleMenuSaveAsPageViewModel as its Model.
 */
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro
{
    public partial class ArticleMenuSaveAsPage : PageBase
    {
        #region Constructor

        public ArticleMenuSaveAsPage()
        {
            InitializeComponent();

            Model = new ArticleMenuSaveAsPageViewModel();
        }
        #endregion
    }
}
