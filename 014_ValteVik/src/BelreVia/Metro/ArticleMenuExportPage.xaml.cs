/*
 * Builds the page's XAML-declared controls and then assigns a new ArticleMenuExportPageViewModel
 * to the inherited Model property; that view model holds all the export state and logic.
 */
using System.Windows;
using System.Windows.Controls;
using BelreVia;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro
{
    /// <summary>
    /// Interaction logic for ArticleMenuExportPage.xaml
    /// </summary>
    public partial class ArticleMenuExportPage : PageBase
    {
        #region Constructor

        public ArticleMenuExportPage()
        {
            InitializeComponent();
            Model = new ArticleMenuExportPageViewModel();
        }

        #endregion
        
    }
}
