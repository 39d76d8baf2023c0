/*
 * Carries the settings for a browse dialog over how-to posts: the account to browse and two
 * post-to-bool callbacks, given as CanDoOk and OnOk, that are fixed at construction. It also holds
 * a settable title and the currently selected post.
 */
using System;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.Wordpress.Models;

namespace BelreVia.Metro.Dialogs.HowTo
{
	public class HowToBrowseDialogContext
	{
		public HowToBrowseDialogContext( HowToAccount account, Func<Post, bool> canDoOk, Func<Post, bool> onOk )
		{
			Account = account;
			CanDoOk = canDoOk;
			OnOk = onOk;
		}
		public HowToAccount Account
		{
			get;
			protected set;
		}
		public Func<Post, bool> CanDoOk
		{
			get;
			protected set;
		}
		public Func<Post, bool> OnOk
		{
			get;
			protected set;
		}

		public string Title { get; set; }
		public Post Selected { get; set; }
	}
}
