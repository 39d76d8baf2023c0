/*
 * Input handed to the WordPress browse dialog when it is shown: the account, an optional title and
 * preselected post, and two callbacks that judge a chosen post.
 */
using System;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.Wordpress.Models;

namespace BelreVia.Metro.Dialogs.WordPress
{
    public class WordPressBrowseDialogContext
    {
        public WordPressBrowseDialogContext(WordPressAccount account, Func<Post, bool> canDoOk, Func<Post, bool> onOk)
        {
            Account = account;
            // CanDoOk decides whether OK is enabled for a selection; OnOk gets the chosen post and
            // returns true to close the dialog.
            CanDoOk = canDoOk;
            OnOk = onOk;
        }

        #region Variables
        public WordPressAccount Account { get; protected set; }
        public Func<Post, bool> CanDoOk { get; protected set; }
        public Func<Post, bool> OnOk { get; protected set; }

        public string Title { get; set; }

        public Post Selected { get; set; }

        #endregion
    }
}
