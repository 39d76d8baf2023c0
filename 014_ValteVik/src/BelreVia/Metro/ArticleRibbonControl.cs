/*
 * Exposes a user control whose Article, Step and DrawingOptions dependency properties, set by
 * binding or code, are copied into its own ArticleRibbonControlViewModel. Each property's change
 * callback casts the sender back to the control and passes only the new value to the matching
 * view-model property. The view model therefore mirrors the control's inputs in one direction
 * only. The constructor creates that view model right after InitializeComponent. Every forwarding
 * method returns early while Model is still null, so a change raised before then is not passed on.
 */
using SOLVARIO.Controls.Buttons;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;
using System.Windows;
using System.Windows.Controls;

namespace BelreVia.Metro
{
    /// <summary>
    /// Interaction logic for ArticleRibbonControl.xaml
    /// </summary>
    public partial class ArticleRibbonControl : UserControlBase
    {
        //-----------------------------------------------------------------
        #region dependency properties

        public static readonly DependencyProperty ArticleProperty = DependencyProperty.Register("Article",
                                         typeof(SOLVARIO.UI.Data.ArticleViewModel),
                                         typeof(ArticleRibbonControl),
                                         new PropertyMetadata(null,
                                             (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
                                             {
                                                 ((ArticleRibbonControl)o).OnArticleChanged(args.OldValue as SOLVARIO.UI.Data.ArticleViewModel,
                                                     args.NewValue as SOLVARIO.UI.Data.ArticleViewModel);
                                             }
                                         ));

        /// <summary>
        /// Registered the same way as Article. The default is null, and the static callback sends
        /// each change to the instance's OnStepChanged with the old and new values cast with as.
        /// </summary>
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step",
                                                                typeof(SOLVARIO.UI.Data.ArticleStepViewModel),
                                                                typeof(ArticleRibbonControl),
                                                                new PropertyMetadata(null,
                                                                    (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
                                                                    {
                                                                        ((ArticleRibbonControl)o).OnStepChanged(args.OldValue as SOLVARIO.UI.Data.ArticleStepViewModel,
                                                                            args.NewValue as SOLVARIO.UI.Data.ArticleStepViewModel);
                                                                    }
                                                                ));

        /// <summary>
        /// Same pattern again for DrawingOptions. The property system rejects values of any other
        /// type on set, so the as casts only ever see a Controls.DrawingOptionsModel or null.
        /// </summary>
        public static readonly DependencyProperty DrawingOptionsProperty = DependencyProperty.Register("DrawingOptions",
                                                                typeof(Controls.DrawingOptionsModel),
                                                                typeof(ArticleRibbonControl),
                                                                new PropertyMetadata(null,
                                                                    (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
                                                                    {
                                                                        ((ArticleRibbonControl)o).OnDrawingOptionsChanged(args.OldValue as Controls.DrawingOptionsModel,
                                                                            args.NewValue as Controls.DrawingOptionsModel);
                                                                    }
                                                                ));

        //-----------------------------------------------------------------
        public SOLVARIO.UI.Data.ArticleViewModel Article
        {
            // Reads through GetValue, so values supplied by bindings or styles for ArticleProperty
            // appear here. Setting through SetValue runs the change callback only when the
            // effective value actually changes.
            get { return (SOLVARIO.UI.Data.ArticleViewModel)GetValue(ArticleProperty); }
            set { SetValue(ArticleProperty, value); }
        }

        //-----------------------------------------------------------------
        public SOLVARIO.UI.Data.ArticleStepViewModel Step
        {
            get { return (SOLVARIO.UI.Data.ArticleStepViewModel)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        //-----------------------------------------------------------------
        public Controls.DrawingOptionsModel DrawingOptions
        {
            get { return (Controls.DrawingOptionsModel)GetValue(DrawingOptionsProperty); }
            set { SetValue(DrawingOptionsProperty, value); }
        }

        #endregion
        //-----------------------------------------------------------------
        #region methods

        private void OnArticleChanged(SOLVARIO.UI.Data.ArticleViewModel oldValue, SOLVARIO.UI.Data.ArticleViewModel newValue)
        {
            // Model is assigned only after InitializeComponent returns, so this guard covers
            // changes raised while the XAML loads. A value that arrives then is not copied into
            // the view model later.
            if (Model == null) { return; }
            ((ArticleRibbonControlViewModel)Model).Article = newValue;
        }

        private void OnStepChanged(SOLVARIO.UI.Data.ArticleStepViewModel oldValue, SOLVARIO.UI.Data.ArticleStepViewModel newValue)
        {
            if (Model == null) { return; }
            ((ArticleRibbonControlViewModel)Model).Step = newValue;
        }

        private void OnDrawingOptionsChanged(Controls.DrawingOptionsModel oldValue, Controls.DrawingOptionsModel newValue)
        {
            if (Model == null) { return; }
            ((ArticleRibbonControlViewModel)Model).DrawingOptions = newValue;
        }

        public ArticleRibbonControl()
        {
            InitializeComponent();
            // Created after InitializeComponent so the XAML-built elements exist first. From here
            // on, each of the three change callbacks writes straight into this instance.
            Model = new ArticleRibbonControlViewModel();
        }

        #endregion
    }
}
