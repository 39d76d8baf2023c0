using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro
{
  /// <summary>
  /// Ribbon of the article page: holds the article, the selected step and the drawing options, and sends the
  /// ribbon's actions (undo, redo, capture, delete step) as messages.
  /// </summary>
  public class ArticleRibbonControlViewModel : UserControlViewModel
  {
    /// <summary>
    /// Command names used as keys in AddCommand; views bind to these strings, so renaming one
    /// breaks the binding.
    /// </summary>
    public const string CommandUndo = "undo";
    public const string CommandRedo = "redo";
    public const string CommandCapture = "capture";
    public const string CommandDeleteStep = "step.delete";

    private ArticleViewModel _article;
    private ArticleStepViewModel _step;
    private Controls.DrawingOptionsModel _drawingOptions;
    private IMessenger _messenger;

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

    public Controls.DrawingOptionsModel DrawingOptions
    {
      get { return _drawingOptions; }
      set { Set(ref _drawingOptions, value); }
    }

    protected override void Initialize()
    {
      base.Initialize();
      // The messenger is resolved here, so the commands below only work after Initialize has run.
      _messenger = PDRuntimeContext.Current.IoC.Resolve<IMessenger>();
      AddCommand(CommandUndo, () => _messenger.PublishInContext(new UserActionMsg.DoUndoMessage()));
      AddCommand(CommandRedo, () => _messenger.PublishInContext(new UserActionMsg.DoRedoMessage()));
      // Capture always asks for Single; the capture listener swaps Single for the standalone
      // capture type set in the options.
      AddCommand(CommandCapture, () => _messenger.PublishInContext(new CapturingMsg.CaptureScreenshotMessage(CaptureType.Single)));
      AddCommand(CommandDeleteStep, () =>
      {
        // With no selected step this does nothing; otherwise it sends a one-element array holding
        // the selected step's id.
        if (Step != null) _messenger.PublishInContext(new UserActionMsg.ArticleDeleteStepsMessage(new[] { Step.Id }));
      });
    }
  }
}
