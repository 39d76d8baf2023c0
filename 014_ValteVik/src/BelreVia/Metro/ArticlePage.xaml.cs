/*
 * Code-behind for the article page. The constructor builds the page's ArticlePageViewModel from
 * the given article and hands the slide view's context-menu builder to the outline. It also
 * restores the outline column width from the saved UI options. Dragging the splitter or resizing
 * the page writes that width back, and Cleanup passes teardown on to the ribbon, outline and slide
 * view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLVARIO.Common;
using SOLVARIO.UI.Data;
using SOLVARIO.UI.Drawing;
using BelreVia.Metro.Controls;
using Se7enRedLines.UI;
using Se7enRedLines.UI.MVVM;

namespace BelreVia.Metro
{
    /// <summary>
    /// Interaction logic for ArticlePage.xaml
    /// </summary>
    public partial class ArticlePage
    {

        public ArticlePage() : this(null)
        {
        }

        public ArticlePage(ArticleViewModel article)
        {
            InitializeComponent();

            Model = new ArticlePageViewModel(article);

            // Any mouse press in the slide view, caught in the tunnelling preview phase, scrolls
            // the outline so its selected item sits at the top.
            slideView.PreviewMouseDown += OnArticleStepViewMouseDown;

            outline.BuildImageContextMenu = slideView.Model.BuildContextMenu;

            Initialize();
        }

        
        public override void Cleanup()
        {
            base.Cleanup();
            ribbon.Cleanup();
            outline.Cleanup();
            slideView.Cleanup();
        }

        protected void Initialize()
        {
            // In the designer the options store is left alone, so the width hooks and the restored
            // width are both skipped.
            if (UIEnvironment.IsInDesignMode)
            {
                return;
            }

            word_area_splitter.DragCompleted += (sender, args) =>
            {
                CoreGlobal.AppData.Options.UI.OutlineWidth = (int)outline_area.ActualWidth;
            };

            this.SizeChanged += (sender, args) =>
            {
                CoreGlobal.AppData.Options.UI.OutlineWidth = (int)outline_area.ActualWidth;
            };

            SOLVARIO.Common.Data.UIParameters uiVisibility = CoreGlobal.AppData.Options.UI;
            // The width is read from the options only here; after this, values flow the other way,
            // from outline_area.ActualWidth into the options.
            outline_column.Width = new GridLength(uiVisibility.OutlineWidth);
        }

        private void OnArticleStepViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            outline.listbox.ScrollIntoViewToTop(outline.listbox.SelectedItem);
        }
    }
}
