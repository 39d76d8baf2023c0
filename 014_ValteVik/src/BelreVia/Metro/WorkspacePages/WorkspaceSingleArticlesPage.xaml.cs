/*
 * Code-behind for an article list page whose view filter keeps an article when its title contains
 * any space-separated word of the search text, ignoring case.
 */
#region

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;

#endregion

namespace BelreVia.Metro.WorkspacePages
{
  /// <summary>
  /// Interaction logic for WorkspaceSingleArticlesPage.xaml
  /// </summary>
  public partial class WorkspaceSingleArticlesPage : PageBase
  {
    public WorkspaceSingleArticlesPage()
    {
      InitializeComponent();
      Model = new WorkspaceSingleArticlesPageViewModel();
    }

    /// <summary>
    /// With search "intro setup", an article titled "Setup Guide" is kept because its title
    /// contains "setup"; a null or empty search keeps every item.
    /// </summary>
    void OnFilter(object sender, FilterEventArgs e)
    {
        var model = (WorkspaceSingleArticlesPageViewModel)Model;
        if (string.IsNullOrEmpty(model.Search))
        {
            e.Accepted = true;
            return;
        }

      var item = (WorkspaceArticleViewModel) e.Item;
      var contains = model.Search.Split(' ');
      e.Accepted = contains.Any(a => item.Title.ToLowerInvariant().Contains(a.ToLowerInvariant()));
    }
  }
}
