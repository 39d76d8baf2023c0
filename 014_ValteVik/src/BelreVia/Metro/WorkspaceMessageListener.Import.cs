using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Core.UI;
using PdFile = SOLVARIO.Common.FileSystem.PdFile;

namespace BelreVia.Metro
{
  public partial class WorkspaceMessageListener
  {
    /// <summary>
    /// Copies a guide file (asked for when the message names none) into the workspace's singles folder and
    /// lists it there.
    /// </summary>
    private void ImportArticleAsSingle(UserActionMsg.ImportArticleAsSingleMessage e) {
      var source = e.ArticleFileName;
      if (string.IsNullOrEmpty(source)) {
        // Each supported extension becomes a "*"-prefixed pattern, and the patterns are joined
        // with ";" as the dialog filter expects.
        var allExt = string.Join(";", PdFileConstants.Article.AllSupportedExt.Select(ext => "*" + ext));
        var dialog = new OpenFileDialog { Filter = string.Format("Guide Files|{0}", allExt) };
        if (dialog.ShowDialog() != DialogResult.OK) return;
        source = dialog.FileName;
      }
      try {
        var workspace = CoreGlobal.Workspace;
        var name = Path.GetFileNameWithoutExtension(source);
        var ext = Path.GetExtension(source);
        var target = Path.Combine(workspace.SinglesDir, name + ext);
        // File.Copy below does not overwrite, so a free name is found first: "Guide.ext", then
        // "Guide (2).ext", "Guide (3).ext" and so on.
        for (int i = 2; File.Exists(target); i++) target = Path.Combine(workspace.SinglesDir, name + " (" + i + ")" + ext);
        File.Copy(source, target);

        // Metadata is read from the copy, so a damaged source fails here and is reported by the
        // catch below.
        var meta = PdFile.GetMetadata(target);
        workspace.Singles = workspace.Singles
          .Concat(new[] { new DocumentWorkspaceArticleReference(meta.Title, target, meta.ModifiedAt) }).ToArray();
        // Flushed only after Singles includes the new entry, so the saved workspace lists it
        // before subscribers hear of it.
        PdFile.Flush(workspace);
        _messenger.Publish(new UIMsg.OnSingleAddedMessage(target));
      } catch (Exception exception) {
        PDLog.Error(exception);
        PDMessageBox.Error("ValteVik", "Cannot import guide. File could be damaged.");
      }
    }
  }
}
