/*
 * Backs a browse dialog that shows How-To posts as a tree and lets the user pick one or create a
 * new post. OnShow takes the dialog context and resolves a WordPress client for its account. On a
 * background task it pages through every post; the UI-thread continuation then builds root nodes
 * from posts whose ParentId is "0" and selects the context's preselected post. Selection changes
 * enable or disable OK through the context's CanDoOk. OK passes the selected post to the context's
 * OnOk and closes the window only when it returns true. Creating a post prompts for a title, saves
 * and re-reads it off the UI thread, then inserts the new node under its parent or at the root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs.Remote.HowTo;
using SOLVARIO.Outputs.Remote.Wordpress;
using SOLVARIO.Outputs.Remote.Wordpress.Constants;
using SOLVARIO.Outputs.Remote.Wordpress.Models;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;

namespace BelreVia.Metro.Dialogs.HowTo
{
	public class HowToBrowseDialogViewModel : BrowseDialogViewModel
	{
		public const string EventSelectionChanged = "selection.changed";
		public const string EventSelectionClear = "selection.clear";
		public const string CommandCreatePage = "page.create";
		public const string CommandCreatePageBtn = "page.create_asbtn";

		private string _title;
		private HowToBrowseDialogContext _context;

		/// <summary>
		/// Set in OnShow from the context's account and reused when a post is created.
		/// </summary>
		private WordPressClient _provider;

		public string Title
		{
			get { return _title; }
			set { Set("Title", ref _title, value, false); }
		}

		public HowToBrowseDialogContext Context
		{
			get { return _context; }
			set { Set("Context", ref _context, value, false); }
		}

		protected override void Initialize()
		{
			base.Initialize();
			this.AddEvent<TreeViewItemViewModel>(EventSelectionChanged, OnSelectionChanged);
			this.AddEvent(EventSelectionClear, DoSelectionClear);
			this.AddCommand<HowToResourceViewModel>(CommandCreatePage, DoCreateBlogPost);
			// The menu and button variants share one handler; its argument is the parent node, and
			// null creates the post at the top level.
			this.AddCommand<HowToResourceViewModel>(CommandCreatePageBtn, DoCreateBlogPost);
			RefreshButtons();
		}

		private void OnSelectionChanged(TreeViewItemViewModel treeItem)
		{
			// The "as" cast yields null for nodes of another type, which leaves nothing selected
			// and disables OK.
			HowToResourceViewModel item = treeItem as HowToResourceViewModel;
			SelectedNode = item;
			RefreshButtons();

			if (SelectedNode == null)
			{
				this.ChangeCommandState(CommandOk, false);
				return;
			}

			bool canAdvance = Context.CanDoOk(item.Content);
			this.ChangeCommandState(CommandOk, canAdvance);
		}

		private void DoSelectionClear()
		{
			if (SelectedNode != null)
				SelectedNode.IsSelected = false;
		}

		private void RefreshButtons()
		{
			// The create button stays enabled whatever is selected.
			this.ChangeCommandState(CommandCreatePageBtn, true);
		}

		protected override void DoOk()
		{
			if (SelectedNode == null)
			{
				PDMessageBox.Info("Incorrect", "You need to select a folder");
				return;
			}

			// Content is cast to Post, and the context's result decides whether the dialog closes.
			if (Context.OnOk((Post)SelectedNode.Content))
				Window.Close();
		}

		private void DoCreateBlogPost(HowToResourceViewModel parent)
		{
			PDMessageBox.Input("Create post", "Post name:", "", (newTitle, result) =>
			{
				if (result == MessageBoxResult.OK)
				{
					// A null ParentId marks a top-level post.
					var newPost = new Post
					{
						Title = newTitle,
						ParentId = parent != null ? parent.Content.Id : null,
						Content = "<p>Created In ValteVik</p>"
					};

					// NewPost returns the id as a string; it is parsed and the post is fetched
					// again so the node holds the stored version. A non-numeric id throws, which
					// faults the task and is reported below.
					Task<Post> task = Task.Factory.StartNew(() =>
					{
						string postId = _provider.NewPost(newPost);
						newPost = _provider.GetPost(Int32.Parse(postId));
						return newPost;
					});

					PushBusy("creating...", true);
					// The continuation runs on the UI context, so tree changes and message boxes
					// happen on the dispatcher thread.
					task.ContinueWith((t) =>
					{
						PopBusy("creating...");
						if (t.IsFaulted)
						{
							PDMessageBox.Error("Create post", "Failed while creating post.");
						}
						else
						{
							var child = new HowToResourceViewModel(
								new[] {t.Result},
								t.Result,
								parent,
								TreeViewItemType.Leaf);

							if (parent != null)
							{
								// The parent's children are force-loaded first, and the new node
								// is added, expanded and selected only after that load completes.
								parent.LoadChildren(true).ContinueWith((t1) =>
								{
									parent.Children.Add(child);
									parent.IsExpanded = true;
									child.IsSelected = true;
								}, TaskScheduler.FromCurrentSynchronizationContext());
							}
							else
							{
								Root.Add(child);
								child.IsSelected = true;
							}
						}
					}, TaskScheduler.FromCurrentSynchronizationContext());
				}
				// The callback returns true whether or not the user pressed OK.
				return true;
			}, "To ensure compatibility with other tools unallowed characters will be automatically removed or converted to underscores.", null);
		}

		protected internal override void OnShow(object navContext)
		{
			Context = (HowToBrowseDialogContext)navContext;
			var opt = Context;

			Title = opt.Title;

			_provider = PDRuntimeContext.Current.IoC.Resolve<IHowToProviderFactory>().GetProvider(opt.Account);

			PushBusy("loading...", true);

			// Posts are fetched in pages of 500, ordered by title, until a page comes back short.
			// For example, 1,203 posts are read at offsets 0, 500 and 1000, the last page holding
			// 203; exactly 1,000 posts need a third, empty request.
			Task.Factory.StartNew<Post[]>(() =>
			{
				var allPosts = new List<Post>();

				int offset = 0;
				int count = 500;

				while (true)
				{
					var posts = _provider.GetPosts(new PostFilter
					{
						Order = Order.Ascending,
						OrderBy = PostOrderBy.Title,
						Offset = offset,
						Number = count
					});

					// A post already collected with the same Id is skipped, so overlap between
					// pages adds no duplicate nodes.
					foreach (var post in posts)
						if (!allPosts.Any(p => p.Id.Equals(post.Id)))
							allPosts.Add(post);

					if (posts.Length < count)
						break;
					offset += count;
				}
				return allPosts.ToArray();
			}).
				ContinueWith(t =>
				{
					PopBusy("loading...");

					if (!t.IsFaulted)
					{
						// Only posts with ParentId "0" become roots; every node also receives the
						// full post array, from which its children are built.
						foreach (var cat in t.Result.OrderBy(r => r.Title).Where(r => r.ParentId == "0"))
						{
							var folderVm = new HowToResourceViewModel(t.Result, cat);
							Root.Add(folderVm);
							// Each root's children are loaded synchronously before the next root
							// is added.
							folderVm.LoadChildren(true).Wait();
						}

						// Declared as null first so the lambda can call itself recursively.
						Func<ObservableCollection<TreeViewItemViewModel>, Post, TreeViewItemViewModel> findSelection = null;

						// Depth-first search by Id: it checks the current level first, then loads
						// each node's children and recurses, expanding every ancestor on the path
						// to the match.
						findSelection = (posts, post) =>
						{
							var match = posts.FirstOrDefault(p => p.Id.Equals(post.Id));
							if (match != null)
								return match;

							foreach (var p in posts)
							{
								p.LoadChildren(true).Wait();
								match = findSelection(p.Children, post);
								if (match != null)
								{
									p.IsExpanded = true;
									return match;
								}
							}
							return null;
						};

						if (Context.Selected != null)
						{
							var selected = findSelection(Root, Context.Selected);
							if (selected != null)
								selected.IsSelected = true;
						}
					}
					else
					{
						// On any load failure the dialog shows an error and cancels itself.
						PDMessageBox.Error("Internet connection",
							"Repositories couldn't be loaded. Please check your Internet connection.");
						DoCancel();
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Builds a static sample tree for the designer, with one nested node preselected.
		/// </summary>
		protected override void InitializeDesignTime()
		{
			Title = "Please chhose name";
			ObservableCollection<TreeViewItemViewModel> list;
			list = new ObservableCollection<TreeViewItemViewModel>
				   {
					   new HowToResourceViewModel(null, new Post { Title = "Blog Post 1", Link = "http://wordpress.org/blog/post1" })
						   {
							   IsExpanded = true,
						   },
					   new HowToResourceViewModel(null, new Post { Title = "Blog Post 2", Link = "http://wordpress.org/blog/post2" })
						   {
							   IsExpanded = true,
						   },
					   new HowToResourceViewModel(null, new Post { Title = "Blog Post 3", Link = "http://wordpress.org/blog/post3" })
						   {
							   IsExpanded = false,
						   },
				   };

			Root = list;

			var item = (HowToResourceViewModel)list[0];
			item.Children.Clear();
			item.Children.Add(new HowToResourceViewModel(
				null,
				new Post { Title = "Blog Post 1.1", Link = "http://wordpress.org/blog/post11" }, item, TreeViewItemType.Container)
			{
				IsExpanded = true,
			});
			item.Children.Add(new HowToResourceViewModel(
				null,
				new Post { Title = "Blog Post 1.2", Link = "http://wordpress.org/blog/post12" }, item, TreeViewItemType.Container)
			{
				IsExpanded = true,
			});

			item = (HowToResourceViewModel)list[1];
			item.Children.Clear();
			item.Children.Add(new HowToResourceViewModel(
				null,
				new Post { Title = "Blog Post 2.1", Link = "http://wordpress.org/blog/post21" }, item, TreeViewItemType.Container)
			{
				IsExpanded = true,
			});
			item.Children.Add(new HowToResourceViewModel(
				null,
				new Post { Title = "Blog Post 2.2", Link = "http://wordpress.org/blog/post22" }, item, TreeViewItemType.Container)
			{
				IsExpanded = true,
			});

			item = (HowToResourceViewModel)item.Children[0];
			item.Children.Clear();
			item.Children.Add(new HowToResourceViewModel(
				null,
				new Post { Title = "Blog Post 2.2.1", Link = "http://wordpress.org/blog/post221" }, item, TreeViewItemType.Container)
			{
				IsExpanded = true,
			});
			item.Children.Add(new HowToResourceViewModel(
				null,
				new Post { Title = "Blog Post 2.2.2", Link = "http://wordpress.org/blog/post222" }, item, TreeViewItemType.Container)
			{
				IsExpanded = true,
				IsSelected = true,
			});
		}
	}
}
