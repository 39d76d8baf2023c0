/*
 * Handles workspace-level user actions that arrive through the messenger: opening and moving a
 * workspace, creating, cloning, moving, renaming and deleting single guides, adding, removing,
 * importing and exporting manuals, converting older guide files and keeping the account list. Most
 * handlers follow the same order: change the shared CoreGlobal.Workspace or a manual by building a
 * new reference array, persist it with PdFile.Flush, then publish a UI or document message so
 * views refresh. Open guide windows are found through PDRuntimeContext.ArticleContexts, and their
 * view models are read on each window's own dispatcher. Opening a workspace runs on background
 * tasks and returns to the UI thread through the captured synchronization context, with PushBusy
 * and PopBusy on the main window view model around it.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Humanizer;
using GalaSoft.MvvmLight.Messaging;
using BelreVia.Metro.Data;
using Se7enRedLines;
using Se7enRedLines.UI.Command;
using SOLVARIO.Common;
using SOLVARIO.Common.App;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using static SOLVARIO.Common.DocArticleMessages;
using static SOLVARIO.Common.DocManualMsg;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Common.UndoManager;
using SOLVARIO.Core;
using SOLVARIO.Core.Messaging;
using SOLVARIO.Core.UI;
using SOLVARIO.Outputs;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using PdFile = SOLVARIO.Common.FileSystem.PdFile;
using MessageBoxResult = SOLVARIO.Core.UI.MessageBoxResult;
using Application = System.Windows.Application;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

#endregion

namespace BelreVia.Metro {
  public partial class WorkspaceMessageListener : BaseMessageListener {
    public WorkspaceMessageListener(IMessenger messenger, IUndoManager undoManager) :
      base(messenger, undoManager) {
    }

    /// <summary>
    /// Each line binds one message type to one private handler. Some handlers feed others:
    /// DoArticleOpenDialog publishes ArticleOpenByPathMessage, which reaches DoOpenArticle, and
    /// DoOpenWorkspace publishes UIMsg.WorkspaceOpenedMessage, which reaches OnWorkspaceOpened.
    /// </summary>
    protected override void Subscribe() {
      _messenger.Subscribe <UserActionMsg.OpenWorkspaceMessage>(this, DoOpenWorkspace);
      _messenger.Subscribe <UserActionMsg.WorkspaceAddSingleMessage>(this, DoAddSingle);
      _messenger.Subscribe <UserActionMsg.WorkspaceDeleteSingleMessage>(this, DoDeleteSingle);
      _messenger.Subscribe <UserActionMsg.WorkspaceMoveSingleToManualMessage>(this, DoMoveSingleToManual);
      _messenger.Subscribe <UserActionMsg.WorkspaceSaveArticleToManualMessage>(this, DoSaveArticleToManual);
      _messenger.Subscribe <UserActionMsg.WorkspaceCloneSingleMessage>(this, DoCloneSingle);
      _messenger.Subscribe <UserActionMsg.WorkspaceSaveArticleToSinglesMessage>(this, DoSaveArticleToSingles);
      _messenger.Subscribe <UserActionMsg.WorkspaceAddManualMessage>(this, DoAddManual);
      _messenger.Subscribe <UserActionMsg.WorkspaceRemoveManualMessage>(this, DoRemoveManual);
      _messenger.Subscribe <UserActionMsg.WorkspaceAddAccountMessage>(this, DoAddAccount);
      _messenger.Subscribe <UserActionMsg.WorkspaceAccountChangedMessage>(this, OnAccountChanged);
      _messenger.Subscribe <UserActionMsg.WorkspaceRemoveAccountMessage>(this, DoRemoveAccount);
      _messenger.Subscribe <UserActionMsg.ManualOpenByPathMessage>(this, DoOpenManual);
      _messenger.Subscribe <UserActionMsg.ArticleOpenByPathMessage>(this, DoOpenArticle);
      _messenger.Subscribe <UIMsg.WorkspaceOpenedMessage>(this, OnWorkspaceOpened);
      _messenger.Subscribe <UserActionMsg.MoveWorkspaceMessage>(this, DoMoveWorkspace);
      _messenger.Subscribe <UserActionMsg.ImportManualPackageMessage>(this, ImportManualPackage);
      _messenger.Subscribe <UserActionMsg.ExportManualAsPackageMessage>(this, ExportManualAsPackage);
      _messenger.Subscribe <UserActionMsg.ImportArticleAsSingleMessage>(this, ImportArticleAsSingle);
      _messenger.Subscribe <UserActionMsg.ArticleOpenDialogMessage>(this, DoArticleOpenDialog);
      _messenger.Subscribe <SOLVARIO.UI.CapturingMsg.QuickCaptureScreenshotMessage>(this, DoQuickScreenshot);
      _messenger.Subscribe <SOLVARIO.UI.CapturingMsg.QuickCaptureScreenshotSessionMessage>(this, DoQuickSession);
      _messenger.Subscribe <UserActionMsg.RenameArticleMessage>(this, DoRenameArticle);
    }

    protected override void Unsubscribe() {
      // Unregister(this) drops every registration this instance holds at once, so it pairs with
      // all the Subscribe calls above without listing them.
      _messenger.Unregister(this);
    }

    /// <summary>
    /// Does the actual rename for DoRenameArticle's dialog. When a window has the guide open, the
    /// rename is published inside that window's context on its dispatcher and the window is brought
    /// forward. Otherwise the file is loaded, retitled, flushed and announced with
    /// OnArticleFlushedMessage.
    /// </summary>
    private void DoRenameArticle(string articlePath, string newTitle) {
      try {
        if (IsArticleOpened(articlePath)) {
          // get opened article
          var articleCtx = GetArticleRuntimeContext(articlePath);
          // A context with no dispatcher gets neither the rename nor the activation, so the call
          // ends without effect.
          if (articleCtx.Dispatcher != null) {
            articleCtx.Dispatcher.Invoke(
              (Action)
                (() =>
                 _messenger.PublishInContext(
                   new RenameArticleMessage(newTitle))));
            articleCtx.Dispatcher.Invoke((Action)(() => ((Window)articleCtx.Window).Activate()));
          }
        } else {
          try {
            // load and simple rename article
            var articleNotOpened = PdFile.Open <DocumentArticle>(articlePath);
            articleNotOpened.Title = newTitle;
            PdFile.Flush(articleNotOpened);
            _messenger.Publish(new UserActionMsg.OnArticleFlushedMessage(articleNotOpened));
          } catch (Exception e) {
            // The inner catch logs load and save failures of a closed guide; the outer catch
            // covers the context lookup, which calls into window dispatchers.
            PDLog.Error(e);
          }
        }
      } catch (Exception e) {
        PDLog.Error(e);
      }
    }
    /// <summary>
    /// Asks for a new title, prefilled with the current one. The title comes from the open window's
    /// view model when the guide is open and from file metadata when it is not.
    /// </summary>
    private void DoRenameArticle(UserActionMsg.RenameArticleMessage e) {
      try {
        var currentTitle = string.Empty;

        if (IsArticleOpened(e.ArticlePath)) {
          // get opened article
          currentTitle = GetArticleFromContext(GetArticleRuntimeContext(e.ArticlePath)).Title;
        } else {
          // get title from metadata
          currentTitle = PdFile.GetMetadata(e.ArticlePath).Title;
        }

        // A null or empty current title ends the handler before any dialog is shown.
        if (string.IsNullOrEmpty(currentTitle)) return;

        // The callback returns false for a blank or whitespace entry and true otherwise, including
        // Cancel. A blank entry never triggers a rename.
        PDMessageBox.Input("Guide rename",
                           "Please provide a new title for the guide:",
                           currentTitle,
                           (s, result) =>
                           {
                             if (result == MessageBoxResult.OK) {
                               if (string.IsNullOrWhiteSpace(s)) return false;
                               // The entry is trimmed before use, so "  Setup  " becomes the title
                               // "Setup".
                               DoRenameArticle(e.ArticlePath, s.Trim());
                             }
                             return true;
                           });

      } catch (Exception e1) {
        PDLog.Error(e1);
      }
    }

    /// <summary>
    /// Creates a guide titled "New Guide" in the singles folder, registers and saves it, minimises
    /// the main window and opens the guide with a capture command built from the message's
    /// CaptureType.
    /// </summary>
    private void DoQuickScreenshot(SOLVARIO.UI.CapturingMsg.QuickCaptureScreenshotMessage e) {

      var articleName = "New Guide";

      var workspace = CoreGlobal.Workspace;
      var articleMeta = PdFile.CreateArticle(CoreGlobal.Workspace.SinglesDir, articleName.Trim());
      // Singles is replaced by a new array one element longer, and the workspace file is written
      // before any listener is told about the new guide.
      workspace.Singles =
        workspace.Singles.Concat(
          new[] { new DocumentWorkspaceArticleReference(articleMeta.Title, articleMeta.Path, articleMeta.ModifiedAt) })
                 .ToArray();

      PdFile.Flush(workspace);

      _messenger.Publish(new UIMsg.OnSingleAddedMessage(articleMeta.Path));

      // The main window belongs to the main context's thread, so its state is changed through that
      // context's dispatcher.
      PDRuntimeContext.GetMainContext().Dispatcher.Invoke((Action)(() => {
        ((Window)PDRuntimeContext.GetMainContext().Window).WindowState = WindowState.Minimized;
      }));


      PDWindowManager.OpenArticle(articleMeta.Path, new PdArticleCaptureCommand(e.CaptureType, false));
      // ActivateWorkspace = false switches the workspace view to Guides without asking for the
      // workspace to be activated.
      _messenger.Publish(new UINavigationMsg.GoToWorkspaceMessage(UINavWorkspaceTarget.Guides) { ActivateWorkspace = false });
    }

    /// <summary>
    /// Follows the same steps as DoQuickScreenshot. The only difference is that the second argument
    /// of PdArticleCaptureCommand is true here instead of false.
    /// </summary>
    private void DoQuickSession(SOLVARIO.UI.CapturingMsg.QuickCaptureScreenshotSessionMessage e) {
      var articleName = "New Guide";

      var workspace = CoreGlobal.Workspace;
      var articleMeta = PdFile.CreateArticle(CoreGlobal.Workspace.SinglesDir, articleName.Trim());
      workspace.Singles =
        workspace.Singles.Concat(
          new[] { new DocumentWorkspaceArticleReference(articleMeta.Title, articleMeta.Path, articleMeta.ModifiedAt) })
                 .ToArray();

      PdFile.Flush(workspace);

      _messenger.Publish(new UIMsg.OnSingleAddedMessage(articleMeta.Path));

      PDRuntimeContext.GetMainContext().Dispatcher.Invoke((Action)(() => {
        ((Window)PDRuntimeContext.GetMainContext().Window).WindowState = WindowState.Minimized;
      }));

      PDWindowManager.OpenArticle(articleMeta.Path, new PdArticleCaptureCommand(e.CaptureType, true));
      _messenger.Publish(new UINavigationMsg.GoToWorkspaceMessage(UINavWorkspaceTarget.Guides) { ActivateWorkspace = false });
    }
    private void DoArticleOpenDialog(UserActionMsg.ArticleOpenDialogMessage e) {
      try {
        // Turns every supported guide extension into a wildcard and joins them. Extensions ".gd"
        // and ".gdx" give "*.gd;*.gdx" and the filter "Guide Files|*.gd;*.gdx".
        var allExt = string.Join(";", PdFileConstants.Article.AllSupportedExt.Select(ext1 => "*" + ext1));
        var filter = string.Format("Guide Files|{0}", allExt);

        var dialog = new OpenFileDialog {
          DefaultExt = allExt,
          Filter = filter
        };

        if (dialog.ShowDialog() == DialogResult.OK) {
          // The picked file goes out as ArticleOpenByPathMessage, so files chosen here pass the
          // same version checks in DoOpenArticle as any other open request.
          _messenger.Publish(new UserActionMsg.ArticleOpenByPathMessage(dialog.FileName));
        }

      } catch (Exception exception) {
        PDLog.Error(exception);
        PDMessageBox.Error("ValteVik", "Cannot open guide. File could be damaged.");
      }
    }

    /// <summary>
    /// Exports a manual. The save dialog proposes the manual's title made file-name safe. After OK,
    /// the manual is loaded, its articles are listed, and a DocumentManualPackage is saved to the
    /// chosen path, whose folder is then shown.
    /// </summary>
    private void ExportManualAsPackage(UserActionMsg.ExportManualAsPackageMessage e) {
      try {
        var metadata = PdFile.GetMetadata(e.ManualPath);
        var packageExt = PdFileConstants.Manual.CurrentPackageExt;
        var filter = string.Format("Manual Package Files (*{0})|*{0}", packageExt);


        var dialog = new SaveFileDialog {
          DefaultExt = packageExt,
          Filter = filter,
          FileName = PathExtensions.NormalizeForFileName(metadata.Title)
        };

        if (dialog.ShowDialog() == DialogResult.OK) {
          var manual = PdFile.Open <DocumentManual>(metadata.Path);
          var meta = new DocumentPackageItemReference(metadata.Title, metadata.Path);

          // SelectMany flattens chapters in their order, so chapters holding 2 and 3 articles give
          // 5 package items.
          var articles = manual.Chapters.SelectMany(c => c.Articles)
                               .Select(article =>
                                       new DocumentPackageItemReference(article.Title, article.Path))
                               .ToArray();

          var metaManual = new DocumentMetadata(metadata.Path, metadata.Title, PdFileType.Manual, metadata.Version);


          var manualPackage = new DocumentManualPackage(meta, articles, metaManual, manual.RootDir);
          // Save returns the metadata of the written package, and its Path is what gets revealed
          // in the folder.
          metaManual = PdFile.Save(dialog.FileName, manualPackage);
          OSHelper.OpenFileInFolder(metaManual.Path);
        }
      } catch (Exception exception) {
        PDLog.Error(exception);
        PDMessageBox.Error("ValteVik", "Couldn't export manual as package.");
      }
    }

    private void ImportManualPackage(UserActionMsg.ImportManualPackageMessage e) {
      // With AskToImport set, the import runs only after a Yes answer; without it, the import
      // starts at once.
      if (e.AskToImport) {
        PDMessageBox.Ask("ValteVik - Manual import", "Do you want to import that manual to workspace?", (result) => {
          if (result == MessageBoxResult.Yes)
            ImportManualPackageWithoutAsk(e);
        });
      } else {
        ImportManualPackageWithoutAsk(e);
      }
    }
    /// <summary>
    /// Imports a manual package into the current workspace as a new manual with its own folder,
    /// then registers, saves, announces and opens it.
    /// </summary>
    private void ImportManualPackageWithoutAsk(UserActionMsg.ImportManualPackageMessage e) {
      try {

        // The current window is activated on its own dispatcher before any dialog appears.
        PDRuntimeContext.Current.Window.Dispatcher.Invoke((Action)(() => {
          ((Window)PDRuntimeContext.Current.Window).Activate();
        }));

        var file = e.ManualPackageFileName;

        // With no file name in the message, the user picks one. Cancelling the dialog ends the
        // import with nothing changed.
        if (string.IsNullOrEmpty(file)) {
          var packageExt = PdFileConstants.Manual.CurrentPackageExt;
          var filter = string.Format("Manual Package Files (*{0})|*{0}", packageExt);

          var dialog = new OpenFileDialog {
            DefaultExt = packageExt,
            Filter = filter
          };

          if (dialog.ShowDialog() == DialogResult.OK) {
            file = dialog.FileName;
          } else {
            return;
          }
        }

        if (string.IsNullOrEmpty(file)) return;

        var metadata = PdFile.GetMetadata(file);

        // A null metadata result stops the import silently, with no message shown.
        if (metadata == null) return;

        // Together these three checks refuse any older package, whether convertible or not, and
        // any newer one. Only packages that are neither older nor newer go on.
        if (metadata.IsOlder && !metadata.CanBeConverted) {
          PDMessageBox.Error("ValteVik", "You are trying to open older version of manual package file. It's not supporter by this ValteVik version.");
          return;
        }

        if (metadata.IsNewer) {
          PDMessageBox.Error("ValteVik", "You are trying to open newer version of manual package file. It's not supported by this ValteVik version.");
          return;
        }

        if (metadata.IsOlder && metadata.CanBeConverted) {
          PDMessageBox.Error("ValteVik", "You are trying to open older version of manual package file. It's not supporter by this ValteVik version.");
          return;
        }

        // One new GUID names both the manual folder and the manual file: a folder named from the
        // GUID under ManualsDir, holding a file named by the GUID with the current manual
        // extension. The folder name passes through NextAvailableDirectoryName first.
        var workspace = CoreGlobal.Workspace;
        var uid = Guid.NewGuid();
        var manualRootDir = Path.Combine(workspace.ManualsDir, uid.ToString().NormalizeForFileName());
        manualRootDir = manualRootDir.NextAvailableDirectoryName();

        var manualFileExt = PdFileConstants.Manual.CurrentExt;
        var manualFileName = Path.ChangeExtension(uid.ToString(), manualFileExt);
        var manualFilePath = Path.Combine(manualRootDir, manualFileName);

        // The package is opened before any directory is created, so a package that fails to open
        // leaves nothing on disk.
        var package = PdFile.Open <DocumentManualPackage>(file);

        // create manual directory
        Directory.CreateDirectory(manualRootDir);

        // put manual file
        File.Copy(package.Manual.Path, manualFilePath);
        // File.Copy keeps the source's last write time, so the copied manual's time is set to now
        // here.
        File.SetLastWriteTime(manualFilePath, DateTime.Now);

        // copy articles
        foreach (var packageItemReference in package.Articles) {
          // Every packaged article is copied into the new manual folder, overwriting files of the
          // same name.
          PdFile.CopyTo(packageItemReference.Path, manualRootDir, true);
        }

        // Metadata read back from the copied manual file supplies the title, path and modified
        // time for the workspace reference.
        var meta = PdFile.GetMetadata(manualFilePath);
        // update workspace
        workspace.Manuals = workspace.Manuals.Concat(new[] { new DocumentWorkspaceManualReference(meta.Title, meta.Path, meta.ModifiedAt) }).ToArray();
        PdFile.Flush(workspace);

        // fire events
        _messenger.Publish(new ManualCreatedMessage(meta.Path));
        _messenger.Publish(new UIMsg.ManualOpenByPathMessage(meta.Path));

      } catch (Exception e1) {
        PDLog.Error(e1);
        // Any failure after the version checks lands here with a log entry and a generic error;
        // files already written are not removed.
        PDMessageBox.Error("ValteVik", "Cannot import manual package. File could be damaged.");
      }
    }

    /// <summary>
    /// Refused while any guide window is open. After a Yes answer and a folder choice, the
    /// workspace file and its singles and manuals folders are copied to the target. The app data
    /// entry is then pointed at the new file and saved, the old copies are deleted, and the
    /// workspace is reopened from its new location.
    /// </summary>
    private void DoMoveWorkspace(UserActionMsg.MoveWorkspaceMessage e) {
      if (PDRuntimeContext.ArticleContexts.Length > 0) {
        PDMessageBox.Warning("ValteVik", "Cannot move workspace while guides opened.");
        return;
      }

      PDMessageBox.Ask("ValteVik", "Do you want to move workspace to another location?", (result) => {
        if (result == MessageBoxResult.Yes) {
          var workspace = CoreGlobal.Workspace;
          using (
            var browser = new FolderBrowserDialog {
              Description = "Select folder where to move workspace",
              SelectedPath = workspace.RootDir
            }) {
            if (browser.ShowDialog() == DialogResult.OK) {
              try {
                var from = workspace.RootDir;
                var to = browser.SelectedPath;

                // Picking the current root returns without a message.
                if (from == to) return;

                // cannot move workspace inside itself
                if (to.StartsWith(from)) {
                  PDMessageBox.Warning("ValteVik",
                                       "Cannot move workspace into inner workspace directory.");
                  return;
                }

                // new folder should be empty
                if (Directory.EnumerateFileSystemEntries(to).Any()) {
                  PDMessageBox.Warning("ValteVik", "Cannot move workspace. New workspace directory should be empty.");
                  return;
                }

                // This PushBusy is matched by PopBusy on both the success path and the catch
                // below; the early returns above come before it.
                SetInWorkspaceVM(vm => vm.PushBusy());

                var workspaceFileOld = workspace.OriginalFilePath;
                var workspaceFileNew = Path.Combine(to, Path.GetFileName(workspaceFileOld));
                // Everything is copied before app data is changed or anything is deleted, so a
                // failed copy leaves the old workspace registered and intact.
                File.Copy(workspaceFileOld, workspaceFileNew, true);
                var dirName = Path.GetFileName(workspace.SinglesDir);
                workspace.SinglesDir.Copy(Path.Combine(to, dirName), true);
                dirName = Path.GetFileName(workspace.ManualsDir);
                workspace.ManualsDir.Copy(Path.Combine(to, dirName), true);

                // First needs an AppData entry whose Path equals the old workspace file; that
                // entry's Path is rewritten in place and then saved.
                CoreGlobal.AppData.Workspaces.First(w => w.Path == workspaceFileOld).Path = workspaceFileNew;
                PdFile.Flush(CoreGlobal.AppData);
                // Deleting the old location is best effort: a failure is only logged and the move
                // still goes on to reopen. The old root is removed only when it is empty after its
                // file and two folders are gone.
                try {
                  File.Delete(workspaceFileOld);
                  Directory.Delete(workspace.SinglesDir, true);
                  Directory.Delete(workspace.ManualsDir, true);
                  if (!Directory.EnumerateFileSystemEntries(from).Any()) {
                    Directory.Delete(from, true);
                  }
                } catch (Exception e1) {
                  PDLog.Error("Couldn't delete old workspace dir", e1);
                }
                // Reopening goes through OpenWorkspaceMessage, so DoOpenWorkspace rescans the
                // moved folders and replaces CoreGlobal.Workspace.
                _messenger.Publish(new UserActionMsg.OpenWorkspaceMessage(workspaceFileNew));
                SetInWorkspaceVM(vm => vm.PopBusy());
              } catch (Exception e1) {
                SetInWorkspaceVM(vm => vm.PopBusy());
                PDLog.Error(e1);
                PDMessageBox.Error("ValteVik", "Couldn't move workspace.");
              }
            }
          }
        }
      });
    }
    /// <summary>
    /// Copies an article into the singles folder without overwriting, registers and saves it, then
    /// writes the resulting path back into the message so the sender can read where the copy
    /// landed.
    /// </summary>
    private void DoSaveArticleToSingles(UserActionMsg.WorkspaceSaveArticleToSinglesMessage e) {
      var workspace = CoreGlobal.Workspace;
      var savedPath = PdFile.CopyTo(e.SinglePath, workspace.SinglesDir, false);
      var artMeta = PdFile.GetMetadata(savedPath);
      workspace.Singles = workspace.Singles.Concat(new[] { new DocumentWorkspaceArticleReference(artMeta.Title, artMeta.Path, artMeta.ModifiedAt) }).ToArray();
      PdFile.Flush(workspace);
      //save
      e.SavedPath = savedPath;
      _messenger.Publish(new UIMsg.OnSingleAddedMessage(artMeta.Path));
    }

    /// <summary>
    /// Chooses by metadata. A null result or a non-article type gets a format error; newer files
    /// are refused; older convertible files are converted after a Yes answer; older unconvertible
    /// files are refused; current files are opened directly.
    /// </summary>
    private void DoOpenArticle(UserActionMsg.ArticleOpenByPathMessage e) {
      var metadata = PdFile.GetMetadata(e.Path);

      if (metadata != null && metadata.Type == PdFileType.Article) {
        if (metadata.IsNewer) {
          PDMessageBox.Error("No supported", "File version is newer then ValteVik version. Please update ValteVik software.");
          return;
        } else if (metadata.IsOlder) {
          if (metadata.CanBeConverted) {
            PDMessageBox.Ask("File version is older",
                             "To use this file ValteVik need to convert it to newer version. Do you want to convert it? (backup file will be created)",
                             result => {
                               if (result == MessageBoxResult.Yes) {
                                 var origPath = e.Path;
                                 // The backup sits next to the original, for example "guide.gd"
                                 // gets "guide.gd.backup", and NextAvailableFileName supplies
                                 // another name if that one exists.
                                 var backFile = (origPath + ".backup").NextAvailableFileName();

                                 try {
                                   // The document is loaded before the backup is made, so a file
                                   // that cannot be read leaves no backup behind.
                                   var doc = PdFile.Open <DocumentArticle>(origPath);
                                   File.Copy(origPath, backFile);
                                   // The converted file takes the V3 extension, and
                                   // NextAvailableFileName keeps it from landing on an existing
                                   // file.
                                   var newPath = Path.ChangeExtension(origPath, PdFileConstants.Article.V3.FileExt).NextAvailableFileName();

                                   // Only the V1 and V2 versions are migrated here; a document of
                                   // any other older version is saved under the new path as
                                   // loaded.
                                   if (metadata.Version == PdFileConstants.Article.V1.Version) {
                                     doc = DocumentMigration.V1ToV3(doc);
                                   } else if (metadata.Version == PdFileConstants.Article.V2.Version) {
                                     doc = DocumentMigration.V2ToV3(doc);
                                   }

                                   PdFile.Save(newPath, doc);

                                   // The original is deleted only after the converted file has
                                   // been saved.
                                   File.Delete(origPath);
                                   PDWindowManager.OpenArticle(newPath);
                                 } catch (Exception exception) {
                                   // The backup is moved back only if the original was already
                                   // deleted. Otherwise the original is intact and the backup is
                                   // removed.
                                   if (File.Exists(backFile)) {
                                     if (File.Exists(origPath)) {
                                       File.Delete(backFile);
                                     } else {
                                       File.Move(backFile, origPath);
                                     }
                                   }
                                   PDLog.Error(exception);

                                   PDMessageBox.Error("ValteVik", "Cannot convert guide file to newer version. File is corrupted.");
                                 }
                               }
                             });
            // The dialog only starts the conversion, which continues in the callback above; the
            // handler returns right away.
            return;
          } else {
            PDMessageBox.Error("ValteVik", "File version is too old and not supported by current ValteVik version.");
            return;
          }
        } else if (metadata.IsCurrent) {
          PDWindowManager.OpenArticle(metadata.Path);
          return;
        }
      } else {
        PDMessageBox.Error("ValteVik", "Invalid guide file format.");
      }
    }

    /// <summary>
    /// Brings the current window forward, then passes the request on as
    /// UIMsg.ManualOpenByPathMessage only when the path is listed in the current workspace;
    /// otherwise it shows an info box.
    /// </summary>
    private void DoOpenManual(UserActionMsg.ManualOpenByPathMessage e) {
      var workspace = CoreGlobal.Workspace;
      //open workspace window
      var window = ((Window)PDRuntimeContext.Current.Window);
      window.Activate();
      if (workspace.Manuals.Any(m => m.Path == e.Path)) {
        _messenger.Publish(new UIMsg.ManualOpenByPathMessage(e.Path));
      } else {
        PDMessageBox.Info("ValteVik", "Manual you trying to open is not in current workspace.");
      }
    }

    private void OnWorkspaceOpened(UIMsg.WorkspaceOpenedMessage e) {
      // When the main window is already a MainWindow, for example on reopening after a move,
      // nothing is replaced.
      if (Application.Current.MainWindow is MainWindow) return;

      var curCtx = PDRuntimeContext.GetMainContext();

      var curWin = Application.Current.MainWindow;
      // The new window becomes Application.MainWindow and the context's window before the old one
      // is closed. Under WPF's OnMainWindowClose shutdown mode, closing the window that is still
      // MainWindow would end the application.
      Application.Current.MainWindow = null;

      var newWin = new MainWindow();
      curCtx.Window = newWin;
      Application.Current.MainWindow = newWin;

      if (curWin != null) {
        curWin.Close();
      }
      newWin.Show();
    }

    /// <summary>
    /// Saves the workspace and relays the change only for an account Id that exists; an unknown Id
    /// is ignored without writing.
    /// </summary>
    private void OnAccountChanged(UserActionMsg.WorkspaceAccountChangedMessage e) {
      var workspace = CoreGlobal.Workspace;
      if (workspace.Accounts.Any(a => a.Id == e.AccountId)) {
        PdFile.Flush(workspace);
        _messenger.Publish(new UIMsg.OnAccountChangedMessage(e.AccountId));
      }
    }

    private void DoAddAccount(UserActionMsg.WorkspaceAddAccountMessage e) {
      var workspace = CoreGlobal.Workspace;
      // No check for an existing Id is made; the account is appended and the workspace saved.
      workspace.Accounts.Add(e.NewAccount);
      PdFile.Flush(workspace);
      _messenger.Publish(new UIMsg.OnAccountAddedMessage(e.NewAccount.Id));
    }

    private void DoRemoveAccount(UserActionMsg.WorkspaceRemoveAccountMessage e) {
      var workspace = CoreGlobal.Workspace;
      if (workspace.Accounts.Any(a => a.Id == e.AccountId)) {
        // Removes the first account with the Id. An unknown Id leaves the workspace unsaved and
        // publishes nothing.
        workspace.Accounts.Remove(workspace.Accounts.First(a => a.Id == e.AccountId));
        PdFile.Flush(workspace);
        _messenger.Publish(new UIMsg.OnAccountRemovedMessage(e.AccountId));
      }
    }

    private void DoAddManual(UserActionMsg.WorkspaceAddManualMessage e) {

      // The default name carries the day, short month name and short time in the current culture's
      // format.
      var manualName = string.Format("New Manual ({0:d MMM} at {0:t})", DateTime.Now); ;

      PDMessageBox.Input("New Manual", "Please enter a manual name:", manualName, (s, result) => {
        if (result == MessageBoxResult.OK) {
          // A blank entry returns false and creates nothing. Cancel returns true without creating
          // anything.
          if (string.IsNullOrWhiteSpace(s)) return false;
          var workspace = CoreGlobal.Workspace;

          // CreateManual writes the new manual under ManualsDir and returns its metadata, whose
          // title, path and time form the new workspace reference.
          var manualMeta = PdFile.CreateManual(workspace.ManualsDir, s.Trim());
          workspace.Manuals =
            workspace.Manuals.Concat(
              new[] { new DocumentWorkspaceManualReference(manualMeta.Title, manualMeta.Path, manualMeta.ModifiedAt) })
                     .ToArray();

          PdFile.Flush(workspace);

          _messenger.Publish(new ManualCreatedMessage(manualMeta.Path));
          _messenger.Publish(new UIMsg.ManualOpenByPathMessage(manualMeta.Path));

          return true;
        } else
          return true;
      });
    }

    private void DoRemoveManual(UserActionMsg.WorkspaceRemoveManualMessage e) {
      var workspace = CoreGlobal.Workspace;

      // Refused while any open guide window belongs to this manual, judged by its
      // ManualOriginalFilePath.
      if (IsManualInUse(e.Path)) {
        PDMessageBox.Error("ValteVik", "Please close all guides to delete this manual.");
        return;
      }

      // First needs the path to be listed. The reference is removed and the workspace saved before
      // the folder is deleted.
      var manualsRef = workspace.Manuals.First(m => m.Path == e.Path);
      workspace.Manuals = workspace.Manuals.Except(new[] { manualsRef }).ToArray();

      try {
        PdFile.Flush(workspace);
        // Deletes the whole directory holding the manual file, which is the manual's root folder
        // with its copied articles.
        Directory.Delete(Path.GetDirectoryName(manualsRef.Path), true);
        _messenger.Publish(new ManualRemovedMessage(e.Path));
      } catch (Exception e1) {
        PDLog.Error(e1);

        // If the delete failed but the manual file is gone anyway, the removal is still announced.
        // Otherwise an error is shown, though the workspace entry was already removed and saved
        // above.
        if (!File.Exists(manualsRef.Path)) {
          _messenger.Publish(new ManualRemovedMessage(e.Path));
        } else {
          PDMessageBox.Error("ValteVik", "ValteVik couldn't remove manual. It may be locked.");
        }
      }
    }

    /// <summary>
    /// Clones a single guide. A background task loads it, appends " Copy" to the title (so "Intro"
    /// becomes "Intro Copy") and saves it under a new GUID file name with the same extension in the
    /// singles folder. The continuation then registers and saves the copy on the captured
    /// synchronization context.
    /// </summary>
    private void DoCloneSingle(UserActionMsg.WorkspaceCloneSingleMessage e) {
      //do not block UI thread
      Task.Factory.StartNew(() => {
        //доооолгий тяжелый метод
        var singleArticle = PdFile.Open <DocumentArticle>(e.SinglePath);
        singleArticle.Title = singleArticle.Title + " Copy";
        var fileId = Guid.NewGuid();
        var fileName = Path.ChangeExtension(fileId.ToString(), Path.GetExtension(e.SinglePath));
        var metadata = PdFile.Save(Path.Combine(CoreGlobal.Workspace.SinglesDir, fileName), singleArticle);

        return metadata;
      })
           .ContinueWith(t => {
             //вернулись в UI thread
             var metadata = t.Result;

             var workspace = CoreGlobal.Workspace;
             workspace.Singles =
               workspace.Singles.Concat(
                 new[] { new DocumentWorkspaceArticleReference(metadata.Title, metadata.Path, metadata.ModifiedAt) })
                        .ToArray();

             PdFile.Flush(workspace);

             _messenger.Publish(new UIMsg.OnSingleAddedMessage(metadata.Path));

           }, TaskScheduler.FromCurrentSynchronizationContext());

    }
    /// <summary>
    /// Copies an article into a manual's folder and appends it to one chapter. When the target is
    /// CoreGlobal.CurrentManual, that in-memory instance is changed, so the current manual sees the
    /// new article.
    /// </summary>
    private void DoSaveArticleToManual(UserActionMsg.WorkspaceSaveArticleToManualMessage e) {
      DocumentManual manual;

      if (CoreGlobal.CurrentManual != null && CoreGlobal.CurrentManual.OriginalFilePath == e.ManualPath) {
        manual = CoreGlobal.CurrentManual;
      } else {
        manual = PdFile.Open <DocumentManual>(e.ManualPath);
      }

      // First needs a chapter with the given Id.
      var chapter = manual.Chapters.First(ch => ch.Id == e.ChapterId);
      var artMeta = PdFile.GetMetadata(e.ArticlePath);
      // The article is copied with overwrite on, and the copied file's UTC write time becomes the
      // reference's modified time.
      var saved = PdFile.CopyTo(artMeta.Path, manual.RootDir, true);
      var savedFile = new FileInfo(saved);

      chapter.Articles =
        chapter.Articles.Concat(
          new[] {
            new DocumentArticleReference(artMeta.Title, saved, savedFile.LastWriteTimeUtc, false)
          }).ToArray();

      PdFile.Flush(manual);
      // The saved path is written back into the message for the sender.
      e.SavedPath = saved;

      _messenger.Publish(new ManualChangedMessage(manual.OriginalFilePath));
    }
    /// <summary>
    /// Moves a single guide into a chapter of a manual. The file is moved, not copied, and keeps
    /// its title. The manual is chosen the same way as in DoSaveArticleToManual, and the single's
    /// entry leaves the workspace.
    /// </summary>
    private void DoMoveSingleToManual(UserActionMsg.WorkspaceMoveSingleToManualMessage e) {
      var workspace = CoreGlobal.Workspace;
      DocumentManual manual;
      if (CoreGlobal.CurrentManual != null && CoreGlobal.CurrentManual.OriginalFilePath == e.ManualPath) {
        manual = CoreGlobal.CurrentManual;
      } else {
        manual = PdFile.Open <DocumentManual>(e.ManualPath);
      }

      var chapter = manual.Chapters.First(ch => ch.Id == e.ChapterId);
      var single = workspace.Singles.First(s => s.Path == e.SinglePath);
      var moved = PdFile.MoveTo(single.Path, manual.RootDir, true);
      var movedFile = new FileInfo(moved);

      chapter.Articles =
        chapter.Articles.Concat(new[] { new DocumentArticleReference(single.Title, moved, movedFile.LastWriteTimeUtc, false) }).ToArray();

      // Except removes the reference taken from Singles by First above, so that very entry is the
      // one dropped.
      workspace.Singles = workspace.Singles.Except(new[] { single }).ToArray();


      // The manual is saved before the workspace, and both are saved before the two messages go
      // out.
      PdFile.Flush(manual);
      PdFile.Flush(workspace);

      _messenger.Publish(new UIMsg.OnSingleDeletedMessage(single.Path));
      _messenger.Publish(new ManualChangedMessage(manual.OriginalFilePath));
    }

    /// <summary>
    /// Refused for a guide that is open in a window. Otherwise the reference is removed and saved
    /// before the file is deleted. An unlisted path makes First throw, and that is caught and
    /// logged.
    /// </summary>
    private void DoDeleteSingle(UserActionMsg.WorkspaceDeleteSingleMessage e) {
      try {
        var workspace = CoreGlobal.Workspace;

        if (IsArticleOpened(e.Path)) {
          PDMessageBox.Error("ValteVik", "Cannot delete opened guide.");
          return;
        }

        var single = workspace.Singles.First(s => s.Path == e.Path);
        workspace.Singles = workspace.Singles.Except(new[] { single }).ToArray();
        PdFile.Flush(workspace);
        PdFile.Delete(single.Path);
        _messenger.Publish(new UIMsg.OnSingleDeletedMessage(single.Path));

      } catch (Exception exception) {
        PDLog.Error(exception);
      }
    }
    private void DoAddSingle(UserActionMsg.WorkspaceAddSingleMessage e) {
      var workspace = CoreGlobal.Workspace;

      // Shared by both paths below: called as the input dialog's callback or directly with a name
      // from the message. A blank name returns false and creates nothing; the new guide is
      // announced with Open = true.
      Func<string, MessageBoxResult, bool> finishSingleCreation = (s, result) =>
      {
        if (result == MessageBoxResult.OK) {
          if (string.IsNullOrWhiteSpace(s)) return false;

          var artMeta = PdFile.CreateArticle(CoreGlobal.Workspace.SinglesDir, s.Trim());
          workspace.Singles =
            workspace.Singles.Concat(new[] { new DocumentWorkspaceArticleReference(artMeta.Title, artMeta.Path, artMeta.ModifiedAt) })
                     .ToArray();

          PdFile.Flush(workspace);
          _messenger.Publish(new UIMsg.OnSingleAddedMessage(artMeta.Path) { Open = true });

          return true;
        } else
          return true;
      };

      // With no name in the message the user is asked, with a default of "New Guide" plus the day,
      // month and time. A supplied name skips the dialog and is treated as an OK answer.
      if (string.IsNullOrEmpty(e.ArticleName)) {
        var articleName = string.Format("New Guide ({0:d MMM} at {0:t})", DateTime.Now);


        PDMessageBox.Input("New Guide", "Please enter a guide name:", articleName, finishSingleCreation);
      } else {
        finishSingleCreation(e.ArticleName, MessageBoxResult.OK);
      }

    }

    /// <summary>
    /// Opens a workspace in three stages. A background task loads the file. A continuation without
    /// an explicit scheduler syncs its singles and manuals with the disk and loads templates. A
    /// last continuation on the captured synchronization context installs the result or reports
    /// failure.
    /// </summary>
    private void DoOpenWorkspace(UserActionMsg.OpenWorkspaceMessage e) {
      SetInWorkspaceVM(vm => vm.PushBusy());

      string path = e.Path;

      Task.Factory.StartNew(() => {
        return PdFile.Open <DocumentWorkspace>(path);
      })
          .ContinueWith(t => {
            //read articles, find new and outdated ones 
            var workspace = t.Result;
            var changed = false;
            //find new articles  
            var files = Directory.EnumerateFiles(workspace.SinglesDir, ("*" + PdFileConstants.Article.CurrentExt).With(),
                                                 SearchOption.TopDirectoryOnly);
            var oldArticles = workspace.Singles;
            var newArticles = new List <DocumentWorkspaceArticleReference>();
            foreach (var file in files) {
              // The list is rebuilt in disk order. Known files keep their reference, with title
              // and time refreshed when the write time differs. New files are added only if they
              // are of the current version. References whose file is gone drop out.
              var article = oldArticles.FirstOrDefault(a => a.Path == file);
              if (article != null) {
                //check modified time
                var fi = new FileInfo(file);
                if (article.ModifiedAt != fi.LastWriteTimeUtc) {
                  //modified, update metadata
                  var metadata = PdFile.GetMetadata(file);
                  article.Title = metadata.Title;
                  article.ModifiedAt = metadata.ModifiedAt;
                  changed = true;
                }

                newArticles.Add(article);

              } else {
                //new doc
                var metadata = PdFile.GetMetadata(file);
                if (metadata.IsCurrent) {
                  article = new DocumentWorkspaceArticleReference(metadata.Title, metadata.Path, metadata.ModifiedAt);
                  newArticles.Add(article);

                  changed = true;
                }
              }
            }

            // A count mismatch catches removals. Four references with three files on disk, all
            // known and unchanged, give three entries and mark the workspace changed.
            if (workspace.Singles.Length != newArticles.Count) {
              changed = true;
            }

            workspace.Singles = newArticles.ToArray();
            //repeat the same for manuals
            files = Directory.EnumerateFiles(workspace.ManualsDir, ("*" + PdFileConstants.Manual.CurrentExt).With(),
                                                 SearchOption.AllDirectories);
            var oldMans = workspace.Manuals;
            var newMans = new List <DocumentWorkspaceManualReference>();
            foreach (var file in files) {
              var man = oldMans.FirstOrDefault(a => a.Path == file);
              if (man != null) {
                //check modified time
                var fi = new FileInfo(file);
                if (man.ModifiedAt != fi.LastWriteTimeUtc) {
                  //modified, update metadata

                  var metadata = PdFile.GetMetadata(file);
                  man.Title = metadata.Title;
                  man.ModifiedAt = metadata.ModifiedAt;
                }

                newMans.Add(man);

              } else {
                //new doc
                var metadata = PdFile.GetMetadata(file);
                if (metadata.IsCurrent) {
                  man = new DocumentWorkspaceManualReference(metadata.Title, metadata.Path, metadata.ModifiedAt);
                  newMans.Add(man);

                  changed = true;
                }
              }
            }

            if (workspace.Manuals.Length != newMans.Count) {
              changed = true;
            }

            workspace.Manuals = newMans.ToArray();

            // Templates are loaded synchronously on each open and are not part of the changed
            // check.
            var templates = TemplateReader.GetAllTemplatesAsync().Result;
            workspace.Templates = templates; 

            // The workspace file is rewritten only when a list differs from what was stored.
            if (changed) {
              PdFile.Flush(workspace);
            }

            return workspace;
          })

          // continue on UI thread
          .ContinueWith(t => {
                          // On failure CoreGlobal is left unchanged, so the previous workspace
                          // stays current. On success the current manual is cleared before the new
                          // workspace is installed and announced.
                          if (t.IsFaulted) {
                            SetInWorkspaceVM(vm => vm.PopBusy());
                            PDLog.Error(t.Exception);
                            PDMessageBox.Error("ValteVik", "Cannot open workspace. File could be damaged.");
                          } else {
                            CoreGlobal.CurrentManual = null;
                            CoreGlobal.Workspace = t.Result;
                            _messenger.Publish(new UIMsg.WorkspaceOpenedMessage(t.Result));

                            SetInWorkspaceVM(vm => vm.PopBusy());
                          }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
    }


    /// <summary>
    /// Matches on exact string equality of OriginalFilePath and calls into every open guide
    /// window's dispatcher for each check.
    /// </summary>
    public static bool IsArticleOpened(string articlePath) {
      return PDRuntimeContext.ArticleContexts.Any(context => GetArticleFromContext(context).OriginalFilePath == articlePath);
    }

    /// <summary>
    /// Returns null when no window has the path; DoRenameArticle calls it only after
    /// IsArticleOpened returned true.
    /// </summary>
    public static PDRuntimeContext GetArticleRuntimeContext(string articlePath) {
      return PDRuntimeContext.ArticleContexts.FirstOrDefault(context => GetArticleFromContext(context).OriginalFilePath == articlePath);
    }

    public static bool IsManualInUse(string manualPath) {
      return PDRuntimeContext.ArticleContexts.Any(context => GetArticleFromContext(context).ManualOriginalFilePath == manualPath);
    }

    /// <summary>
    /// Dispatcher.Invoke reads the document on the window's own thread and blocks the caller until
    /// it returns. The context's window is cast to ArticleWindow.
    /// </summary>
    private static ArticleViewModel GetArticleFromContext(PDRuntimeContext context) {
      return (ArticleViewModel)context.Dispatcher
                    .Invoke((Func <ArticleViewModel>)(() => ((ArticleWindow)context.Window).Model.Document));
    }

    /// <summary>
    /// Does nothing when the main context has no window. Otherwise the action runs synchronously on
    /// the main dispatcher against the window's MainWindowViewModel.
    /// </summary>
    private static void SetInWorkspaceVM(Action <MainWindowViewModel> action) {
      var mainCtx = PDRuntimeContext.GetMainContext();
      if (mainCtx.Window != null) {
        mainCtx.Dispatcher.Invoke((Action)(() => {
                                             action((MainWindowViewModel)((Se7enRedLines.UI.MVVM.WindowBase)mainCtx.Window).Model);
                                           }));
      }
    }
  }
}
