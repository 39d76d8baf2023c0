/*
 * Settings and callbacks a caller hands to WorkspaceBrowseSaveDialog.ShowDialog: a title, a
 * default name, and two functions that take the chosen node and the entered name and decide
 * whether OK is enabled and whether OK closes.
 */
using System;
using SOLVARIO.Common;

namespace BelreVia.Metro.Dialogs
{
  public class WorkspaceBrowseSaveDialogContext
  {
    public WorkspaceBrowseSaveDialogContext(string title, string defaultName, Func<WorkspaceTreeItemViewModel, string, bool> canDoOk, Func<WorkspaceTreeItemViewModel, string, bool> onOk)
    {
      CanDoOk = canDoOk;
      OnOk = onOk;
      Title = title;
      DefaultName = defaultName;
    }

    public Func<WorkspaceTreeItemViewModel, string, bool> CanDoOk { get; protected set; }
    public Func<WorkspaceTreeItemViewModel, string, bool> OnOk { get; protected set; }
    public string Title { get; protected set; }
    public string DefaultName { get; protected set; }
    public WorkspaceBrowseTargetType TargetType { get; protected set; }
  }
}
