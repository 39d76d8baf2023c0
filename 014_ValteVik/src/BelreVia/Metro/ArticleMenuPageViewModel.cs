using System;
using System.Collections.Generic;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.UI.Data;

namespace BelreVia.Metro
{
    /// <summary>
    /// Reads the article, target and extra data the article page navigates with, and shows the target's page.
    /// </summary>
    public class ArticleMenuPageViewModel : PageViewModel
    {
        public const string CommandBack = "back";
        public const string CommandGoTo = "goto";

        private object _extraData;

        public ArticleViewModel Article { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            // Goes back only when the outer navigation has history; otherwise the command does
            // nothing.
            AddCommand(CommandBack, () => { if (Page.NavigationService != null && Page.NavigationService.CanGoBack) Page.NavigationService.GoBack(); });
            // The parameter must be an exact, case-sensitive UINavArticleTarget name. A null or
            // unknown value throws.
            AddCommand<object>(CommandGoTo, t => GoTo((UINavArticleTarget)Enum.Parse(typeof(UINavArticleTarget), t.ToString())));
        }

        public override void OnNavigatedTo(object extraData = null)
        {
            base.OnNavigatedTo(extraData);
            // Any data other than a dictionary leaves Article unchanged and shows no page.
            var data = extraData as IDictionary<string, object>;
            if (data == null) return;
            // The indexer throws when "article", "extraData" or "target" is missing. "target" must
            // hold a boxed UINavArticleTarget, or the cast throws.
            Article = data["article"] as ArticleViewModel;
            _extraData = data["extraData"];
            GoTo((UINavArticleTarget)data["target"]);
        }

        private void GoTo(UINavArticleTarget target)
        {
            var frame = ((ArticleMenuPage)Page).MenuFrame;
            // Targets other than these four leave the frame unchanged.
            switch (target)
            {
                case UINavArticleTarget.Info: frame.Navigate(new ArticleMenuInfoPage(), Article); break;
                case UINavArticleTarget.SaveAs: frame.Navigate(new ArticleMenuSaveAsPage(), Article); break;
                case UINavArticleTarget.Export:
                    // The extra data is passed only when it is an ExportOption; otherwise the
                    // default value is passed.
                    frame.Navigate(new ArticleMenuExportPage(), new { Document = Article, ExportOption = _extraData is ExportOption ? _extraData : default(ExportOption) });
                    break;
                case UINavArticleTarget.Publish:
                    // The extra data is passed only when it is a SharingOption; otherwise the
                    // default value is passed.
                    frame.Navigate(new ArticleMenuPublishPage(), new { Document = Article, PublishOption = _extraData is SharingOption ? _extraData : default(SharingOption) });
                    break;
            }
        }
    }
}
