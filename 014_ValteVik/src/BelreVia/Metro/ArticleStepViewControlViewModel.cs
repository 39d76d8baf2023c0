/*
 * Backs the view of a single article step. It holds the step, its article, drawing options and
 * share accounts. User actions in the view become messenger messages that carry the step's Id
 * rather than changes made to the step directly. Initialize resolves the messenger, sizes the
 * notes area, registers the string-keyed events and commands, subscribes to step-removal and
 * account messages, and loads share accounts; the action handlers depend on it having run. The
 * right-click menu is rebuilt on each open, so it reflects the current image, clipboard contents
 * and accounts.
 */
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using static SOLVARIO.UI.CapturingMsg;
using SOLVARIO.UI.Data;
using BelreVia.Metro.Controls;
using BelreVia.Metro.Models;
using Se7enRedLines.UI.Command;
using Se7enRedLines.UI.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BelreVia.Metro
{
  public class ArticleStepViewControlViewModel : UserControlViewModel
  {
    /*=================================================================*/
    #region constants

    public const string ValueDrawingHeight = "drawing.height";
    /// <summary>
    /// Value key for the notes area's height limit, which is set to 70% of the root element's
    /// height.
    /// </summary>
    public const string ValueNotesMaxHeight = "notes.maxheight";

    /// <summary>
    /// Event names registered in Initialize. The title and description events pass the edited
    /// FlowDocument, and the focus events pass the editor.
    /// </summary>
    public const string EventTitleChanged = "step.title.changed";
    public const string EventDescriptionChanged = "step.description.changed";
    public const string EventEditorFocused = "step.editor.gotfocus";
    public const string EventEditorBlur = "step.editor.lostfocus";

    /// <summary>
    /// Command keys registered in Initialize and looked up in Commands when the context menu is
    /// built. Each key must be registered before BuildContextMenu runs, or the lookup fails.
    /// </summary>
    public const string CommandCopy = "copy";
    public const string CommandPaste = "paste";
    public const string CommandSaveAs = "saveas";
    public const string CommandDeleteImage = "image.delete";
    public const string CommandReplaceFromFile = "replace.fromfile";
    public const string CommandCapture = "replace.capture";
    public const string CommandShareImage = "image.share";
    public const string CommandContextMenu = "contextmenu";
    public const string CommandContextMenuOpen = "contextmenu.open";

    #endregion
    /*=================================================================*/
    #region fields

    private ArticleViewModel _article = null;
    private ArticleStepViewModel _step = null;
    private DrawingOptionsModel _drawingOptions = null;
    private bool _showNotes = false;
    private double _scale;
    private AppDataOptionsViewModel _appOptions = null;
    private ContextMenu _contextMenu = null;
    /// <summary>
    /// Filled by ReloadAccounts with image-sharing and e-mail accounts. BuildContextMenu reads it
    /// to decide whether a Share Image submenu appears.
    /// </summary>
    private ObservableCollection<AccountViewModel> _shareAccounts;
    private IMessenger _messenger;

    #endregion
    /*=================================================================*/
    #region properties

    public ArticleViewModel Article
    {
      get { return _article; }
      set { Set(ref _article, value); }
    }

    public ArticleStepViewModel Step
    {
      get { return _step; }
      set { Set(ref _step, value); }
    }

    public DrawingOptionsModel DrawingOptions
    {
      get { return _drawingOptions; }
      set { Set(ref _drawingOptions, value); }
    }

    public bool ShowNotes
    {
      get { return _showNotes; }
      set { Set(ref _showNotes, value); }
    }

    public double Scale
    {
      get { return _scale; }
      set { Set(ref _scale, value); }
    }

    public AppDataOptionsViewModel AppOptions
    {
      get { return _appOptions; }
      set { Set(ref _appOptions, value); }
    }

    public ContextMenu ContextMenu
    {
      get { return _contextMenu; }
      set { Set(ref _contextMenu, value); }
    }

    public ObservableCollection<AccountViewModel> ShareAccounts
    {
      get { return _shareAccounts; }
      set { Set(ref _shareAccounts, value); }
    }

    #endregion
    /*=================================================================*/
    #region ctor

    public ArticleStepViewControlViewModel()
    {
      // Created here so ReloadAccounts and BuildContextMenu always find a collection. This class
      // never replaces it after construction; it only clears and refills it, so bindings to it
      // stay attached.
      ShareAccounts = new ObservableCollection<AccountViewModel>();
    }

    #endregion
    /*=================================================================*/
    #region methods
    protected override void Initialize()
    {
      base.Initialize();

      // Every handler below publishes through _messenger, so none of them works until this line
      // has run.
      _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();

      double parentHeight = Control.RootElement.ActualHeight;
      // Caps the notes area at 70% of the root element's current height; for example, a root 1000
      // units high gives 700. OnRelayout repeats the same calculation.
      SetValue<double>(ValueNotesMaxHeight, parentHeight * 0.7);

      AppOptions = UIOptionsMapper.ToViewModel(CoreGlobal.AppData.Options);

      // Lets OnStepsRemoved clear this view's Step once that step is no longer part of the
      // article.
      _messenger.SubscribeInContext<DocArticleMessages.OnStepsRemovedMessage>
        (this, OnStepsRemoved);

      AddEvent<FlowDocument>(EventTitleChanged, OnTitleChanged);
      AddEvent<FlowDocument>(EventDescriptionChanged, OnDescriptionChanged);
      AddEvent<Controls.RichTextBox>(EventEditorFocused, OnEditorFocused);
      AddEvent<Controls.RichTextBox>(EventEditorBlur, OnEditorBlur);

      AddCommand(CommandCopy, DoCopy);
      AddCommand(CommandPaste, DoPaste);
      AddCommand(CommandSaveAs, DoImageSaveAs);
      AddCommand(CommandDeleteImage, DoDeleteImage);
      AddCommand(CommandReplaceFromFile, DoReplaceFromFile);
      AddCommand(CommandCapture, DoInsertRegion);
      AddCommand<AccountViewModel>(CommandShareImage, DoShare);
      AddCommand(CommandContextMenu, OnContextMenu);
      AddCommand(CommandContextMenuOpen, OnContextMenuOpen);

      // Builds the first menu only after the commands above exist, because BuildContextMenu looks
      // them up by key. ShareAccounts is still empty at this point, so this first menu has no
      // Share Image submenu until the menu is rebuilt on open.
      OnContextMenu();

      _messenger.Subscribe<UIMsg.OnAccountAddedMessage>(this,
        (msg) =>
        {
          // Invoke runs the reload on the control's dispatcher thread and waits for it.
          // ShareAccounts is therefore changed only on that thread, whichever thread published the
          // message.
          Dispatcher.Invoke(new Action(ReloadAccounts));
        });

      _messenger.Subscribe<UIMsg.OnAccountChangedMessage>(this,
        (msg) =>
        {
          Dispatcher.Invoke(new Action(ReloadAccounts));
        });

      _messenger.Subscribe<UIMsg.OnAccountRemovedMessage>(this,
        (msg) =>
        {
          Dispatcher.Invoke(new Action(ReloadAccounts));
        });

      ReloadAccounts();
    }

    private void DoCopy()
    {
      // The menu offers Copy only when the step has an image, but this handler itself checks only
      // for a step.
      if (Step != null)
      {
        _messenger.PublishInContext(
            new UserActionMsg.ArticleStepSaveImageToClipMessage(Step.Id));
      }
    }

    private void DoPaste()
    {
      if (Step != null)
      {
        _messenger.PublishInContext(
            new UserActionMsg.ArticleStepReplaceImageFromClipMessage(Step.Id));
      }
    }

    private void DoImageSaveAs()
    {
      // Requires an image path as well as a step, matching the condition under which the menu
      // shows Save Image.
      if (Step?.Image?.Path != null)
      {
        _messenger.PublishInContext(
            new UserActionMsg.ArticleStepSaveImageAsMessage(Step.Id));
      }
    }

    private void OnDescriptionChanged(FlowDocument document)
    {
      if (Step != null)
      {
        // Title and description are published as HTML converted from the editor's FlowDocument,
        // not as plain text.
        string html = RichTextboxAssistant.FlowDocumentToHtml(document);

        _messenger.PublishInContext(
          new UserActionMsg.ArticleChangeStepDescriptionMessage(Step.Id, html));
      }
    }

    private void OnTitleChanged(FlowDocument document)
    {
      if (Step != null)
      {
        string html = RichTextboxAssistant.FlowDocumentToHtml(document);

        _messenger.PublishInContext(
          new UserActionMsg.ArticleChangeStepTitleMessage(Step.Id, html));
      }
    }

    private void OnEditorFocused(Controls.RichTextBox editor)
    {
      if (Step != null)
      {
        // Focus and blur publish the same message type; the boolean tells them apart, and both
        // carry the editor itself.
        _messenger.PublishInContext(
          new UserActionMsg.ArticleStepTextEditorFocusChanged(Step.Id, true, editor));
      }
    }

    private void OnEditorBlur(Controls.RichTextBox editor)
    {
      if (Step != null)
      {
        _messenger.PublishInContext(
          new UserActionMsg.ArticleStepTextEditorFocusChanged(Step.Id, false, editor));
      }
    }

    private void OnStepsRemoved(DocArticleMessages.OnStepsRemovedMessage e)
    {
      // Clears Step when a removal has left it outside Article.Steps, for example when this very
      // step was deleted. Steps that survive keep their view.
      if (Step != null && !Article.Steps.Contains(Step))
      {
        Step = null;
      }
    }

    protected internal void OnRelayout()
    {
      double parentHeight = Control.RootElement.ActualHeight;
      SetValue<double>(ValueNotesMaxHeight, parentHeight * 0.7);
    }

    protected internal void OnNotesSizeChanged()
    {
    }

    protected void OnContextMenu()
    {
      ContextMenu = BuildContextMenu();
    }

    protected void OnContextMenuOpen()
    {
      OnContextMenu();

      // Rebuilding first makes the menu reflect the current clipboard and account state. It is
      // opened only if it is not already open.
      if (ContextMenu != null && ContextMenu.IsOpen == false)
      {
        ContextMenu.IsOpen = true;
      }
    }

    public ContextMenu BuildContextMenu()
    {
      // Returns an empty menu rather than null when there is no step, so ContextMenu is never null
      // after OnContextMenu.
      if (Step == null)
        return new ContextMenu();

      bool isImage = Step.Image?.Path != null;

      ContextMenu menu = new ContextMenu();

      // With an image, the menu reads: Copy, Paste (only when the clipboard holds an image), Save,
      // separator, Replace submenu, optional Share submenu, separator, Delete. Without an image,
      // it shows Paste plus a separator when pasting is possible, then the Insert submenu.
      if (isImage)
      {
        menu.Items.Add(new MenuItem
        {
          Header = "Copy Image",
          ToolTip = "Copy image to clipboard",
          Command = Commands[CommandCopy]
        });

        // CanPasteImage reads the clipboard on each call, up to three times per build, so each
        // menu reflects the clipboard at the moment it is built.
        if (CanPasteImage())
        {
          menu.Items.Add(new MenuItem
          {
            Header = "Paste Image",
            ToolTip = "Paste image from clipboard",
            Command = Commands[CommandPaste]
          });
        }

        menu.Items.Add(new MenuItem
        {
          Header = "Save Image...",
          ToolTip = "Save image to PC",
          Command = Commands[CommandSaveAs]
        });

        menu.Items.Add(new Separator());
      }
      else
      {
        if (CanPasteImage())
        {
          menu.Items.Add(new MenuItem
          {
            Header = "Paste Image",
            ToolTip = "Paste image from clipboard",
            Command = Commands[CommandPaste]
          });
          menu.Items.Add(new Separator());
        }
      }

      MenuItem replaceMenu = new MenuItem
      {
        Header = isImage ? "Replace Image" : "Insert Image"
      };
      menu.Items.Add(replaceMenu);

      // With an image, From File gets the tooltip "Replace image from file"; without one, it gets
      // "Insert image from file".
      string tipTemplate = isImage ? "Replace image {0}" : "Insert image {0}";

      if (CanPasteImage())
      {
        replaceMenu.Items.Add(new MenuItem
        {
          Header = "From Clipboard",
          ToolTip = string.Format(tipTemplate, "from clipboard"),
          Command = Commands[CommandPaste]
        });
      }

      replaceMenu.Items.Add(new MenuItem
      {
        Header = "From File...",
        ToolTip = string.Format(tipTemplate, "from file"),
        Command = Commands[CommandReplaceFromFile]
      });

      replaceMenu.Items.Add(new MenuItem
      {
        Header = "Capture a Screenshot",
        ToolTip = string.Format(tipTemplate, "by capturing a screenshot"),
        Command = Commands[CommandCapture]
      });

      // The submenu is added whenever any share account exists, but only accounts named ImageShack
      // or Email get items in it.
      if (isImage && ShareAccounts.Count > 0)
      {
        MenuItem shareMenu = new MenuItem { Header = "Share Image" };
        menu.Items.Add(shareMenu);

        foreach (AccountViewModel account in ShareAccounts)
        {
          if (account.Name == "ImageShack" || account.Name == "Email")
          {
            shareMenu.Items.Add(new MenuItem
            {
              Header = account.Name,
              ToolTip = string.IsNullOrEmpty(account.UserName) ?
                        account.Info : account.UserName,
              Command = Commands[CommandShareImage],
              CommandParameter = account
            });
          }
        }
      }

      if (isImage)
      {
        menu.Items.Add(new Separator());
        menu.Items.Add(new MenuItem
        {
          Header = "Delete Image",
          Command = Commands[CommandDeleteImage]
        });
      }

      return menu;
    }

    protected bool CanPasteImage()
    {
      try
      {
        // Any exception while reading the clipboard counts as no image, so building the menu does
        // not fail here.
        return ClipboardHelper.GetFromClipboard<System.Drawing.Image>() != null;
      }
      catch (Exception)
      {
        return false;
      }
    }

    private void DoDeleteImage()
    {
      if (Step?.Image?.Path != null)
      {
        // Sends null for both image values of the change message, and only when the step currently
        // has an image path.
        _messenger.PublishInContext(
            new DocArticleMessages.ChangeMediaImageInStepMessage(Step.Id, null, null));
      }
    }

    private void DoReplaceFromFile()
    {
      try
      {
        if (Step != null)
        {
          _messenger.PublishInContext(
              new UserActionMsg.ArticleStepReplaceImageFromFileMessage(Step.Id));
        }
      }
      catch (Exception ex)
      {
        PDLog.Error(ex);
      }
    }

    private void DoInsertRegion()
    {
      SingleReplaceCapture(CaptureType.Region);
    }

    private void SingleReplaceCapture(CaptureType captureType)
    {
      try
      {
        // Step is read once into a local, so the null check and the Id read use the same instance.
        ArticleStepViewModel step = Step;

        if (step == null) return;

        // The payload is an anonymous object that holds only the step's Id.
        _messenger.PublishInContext(
            new CaptureScreenshotMessage(captureType, new { step.Id }));
      }
      catch (Exception)
      {
      }
    }

    private void ReloadAccounts()
    {
      // Cleared and refilled in place so views bound to the collection see the change. The filter
      // keeps accounts of the image-sharing type and any EmailAccount instance, each mapped to a
      // view model.
      ShareAccounts.Clear();

      foreach (ServiceAccount a in CoreGlobal.Workspace.Accounts.Where(a =>
              a.Type == ServiceAccountType.ImageSharing ||
              a is EmailAccount))
      {
        ShareAccounts.Add(ModelMapper.ToViewModel(a));
      }
    }

    private void DoShare(AccountViewModel accountVM)
    {
      if (accountVM != null && Step != null)
      {
        _messenger.PublishInContext(
            new UserActionMsg.ArticleStepImageShareMessage(Step.Id, accountVM.Id));
      }
    }

    protected override void InitializeDesignTime()
    {
      // Sample values for the designer only. No messenger is resolved and no events or commands
      // are registered on this path.
      DrawingOptions = new DrawingOptionsModel();
      ShowNotes = true;
      SetValue<int>(ValueNotesMaxHeight, 400);
      Scale = 1;

      Step = new ArticleStepViewModel(Guid.NewGuid())
      {
        Title = "slide title",
        Description = "slide description",
        Image = new ArticleMediaImageViewModel("C:\\images\\image1.png", ImageFormat.Jpeg)
      };

      AppOptions = UIOptionsMapper.ToViewModel(DocumentAppDataOptions.Default);
    }

    #endregion
  }
}
