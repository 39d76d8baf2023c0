/*
 * Shows blog posts as a tree in which each node wraps one Post and takes its name and link. A node
 * finds its children by scanning a shared array of all posts for entries whose ParentId equals its
 * own Id. Every node keeps a reference to that same array, so the whole tree is built from one
 * list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SOLVARIO.Common;
using SOLVARIO.Outputs.Remote.Wordpress.Models;
using BelreVia.Metro.Dialogs.GenericBrowseDialogs;

namespace BelreVia.Metro.Dialogs.HowTo
{
	public class HowToResourceViewModel : TreeViewItemViewModel
	{
		private readonly Post[] _allBlogPosts;
		private string _name;

		public HowToResourceViewModel( Post[] allBlogPosts, Post container )
			: base( TreeViewItemType.Container, null, container )
		{
			_allBlogPosts = allBlogPosts;
			Name = container.Name;
			Path = container.Link;
		}

		public HowToResourceViewModel( Post[] allBlogPosts, Post container, TreeViewItemViewModel parent )
			: base( TreeViewItemType.Container, parent, container )
		{
			_allBlogPosts = allBlogPosts;
			Name = container.Name;
			Path = container.Link;
		}

		public HowToResourceViewModel( Post[] allBlogPosts, Post container, TreeViewItemViewModel parent, TreeViewItemType type )
			: base( type, parent, container )
		{
			_allBlogPosts = allBlogPosts;
			Name = container.Name;
			Path = container.Link;
		}

		public override object Id
		{
			get
			{
				return Content.Id;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				Set( "Name", ref _name, value );
			}
		}

		public string Path
		{
			get;
			protected internal set;
		}

		public new Post Content
		{
			get
			{
				return (Post)base.Content;
			}
			set
			{
				base.Content = value;
			}
		}

		public override string ToString()
		{
			return Content.Name;
		}

		public override Task LoadChildren( bool force = true )
		{
			try
			{
				Children.Clear();

				Children.Add( DummyChild );

				var subBlogPost = _allBlogPosts.Where( p => p.ParentId == Content.Id ).ToArray();

				Children.Remove( DummyChild );
				foreach ( var blogPostChild in subBlogPost )
				{
					var child = new HowToResourceViewModel( _allBlogPosts, blogPostChild, this, TreeViewItemType.Container );
					Children.Add( child );
					// Loading is eager and recursive: each child's LoadChildren is waited on at
					// once, so one call on the root builds the full subtree below it.
					child.LoadChildren( force ).Wait();
				}
				OnChildrenLoaded();
			}
			catch ( Exception ex )
			{
				// Any exception is logged and swallowed, which leaves the children added so far in
				// place, and the base LoadChildren result is still returned.
				PDLog.Error( ex );
			}
			return base.LoadChildren( force );
		}
	}
}
