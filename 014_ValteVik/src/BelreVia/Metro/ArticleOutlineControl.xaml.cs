/*
 * This WPF control shows an article's steps in a list box and links two dependency properties to
 * an ArticleOutlineControlViewModel. Setting Article or SelectedStep passes the value into the
 * view model, and a SelectedStep change in the view model is passed back out. The Delete key,
 * drag-drop reordering and the copy and paste commands become a published message or calls on the
 * view model. Each time the context menu opens, the selection is set to whatever lies under the
 * cursor and a new menu is built from the view model's items, sometimes with an "Image actions"
 * submenu copied in front.
 */
using SOLVARIO.Common;
using SOLVARIO.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static BelreVia.Metro.UserActionMsg;

namespace BelreVia.Metro
{
    /// <summary>
    /// Interaction logic for ArticleOutlineControl.xaml
    /// </summary>
    public partial class ArticleOutlineControl : UserControlBase
    {

        #region Dependency Properties

        /// <summary>
        /// The change callback hands the old and new values to OnArticleChanged; the default is
        /// null.
        /// </summary>
        public static readonly DependencyProperty ArticleProperty = DependencyProperty.Register("Article", typeof(ArticleViewModel), typeof(ArticleOutlineControl), new PropertyMetadata(null, (o, args) => ((ArticleOutlineControl)o).OnArticleChanged((ArticleViewModel)args.OldValue, (ArticleViewModel)args.NewValue)));
        /// <summary>
        /// The change callback hands the old and new values to OnSelectedStepChanged, which pushes
        /// the value into the view model.
        /// </summary>
        public static readonly DependencyProperty SelectedStepProperty = DependencyProperty.Register("SelectedStep", typeof(ArticleStepViewModel), typeof(ArticleOutlineControl), new PropertyMetadata(null, (o, args) => ((ArticleOutlineControl)o).OnSelectedStepChanged((ArticleStepViewModel)args.OldValue, (ArticleStepViewModel)args.NewValue)));
        #endregion

        #region Constructor
        
        public ArticleOutlineControl()
        {
            InitializeComponent();

            // The view model takes whatever Article holds at this point; later changes reach it
            // through OnArticleChanged.
            Model = new ArticleOutlineControlViewModel
            {
                Article = Article
            };
            ((ArticleOutlineControlViewModel) Model).PropertyChanged += OnModelPropertyChanged;


            listbox.ContextMenuOpening += OnContextMenuOpening;
            this.listbox.KeyDown += OnListBoxKeyDown;
            listbox.MouseDown += (sender, args) =>
            {
                this.listbox.Focus(); // this is needed since were doing stuff on a mouse down over the empty space of a listbox
            };
            // Keeps the list box selection matched to the current item of the bound collection
            // view.
            listbox.IsSynchronizedWithCurrentItem = true;

            // dragDropBehavior is declared in the XAML; its Drop event leads to a step move in
            // OnDrop.
            dragDropBehavior.Drop += OnDrop;

        }
       
        #endregion

        #region Properties
        public ArticleOutlineControlViewModel Model
        {
            get
            {
                return (ArticleOutlineControlViewModel)base.Model;
            }
            set
            {
                base.Model = value;
            }
        }


        /// <summary>
        /// ApplyContextMenu calls this delegate each time a menu opens over an item; a null or
        /// empty menu adds no submenu.
        /// </summary>
        public Func<ContextMenu> BuildImageContextMenu;

        public ArticleViewModel Article
        {
            get
            {
                return (ArticleViewModel)GetValue(ArticleProperty);
            }
            set
            {
                SetValue(ArticleProperty, value);
            }
        }

        public ArticleStepViewModel SelectedStep
        {
            get { return (ArticleStepViewModel)GetValue(SelectedStepProperty); }
            set { SetValue(SelectedStepProperty, value); }
        }
        #endregion

        #region Event Handlers
        private void OnArticleChanged(ArticleViewModel oldValue, ArticleViewModel newValue)
        {
            // Changes that arrive before the constructor has assigned Model are skipped, since
            // there is nothing to pass them to yet.
            if (Model == null)
            {
                return;
            }
            Model.Article = newValue;
        }

        private void OnSelectedStepChanged(ArticleStepViewModel oldValue, ArticleStepViewModel newValue)
        {
            if (Model == null)
            {
                return;
            }
            Model.SelectedStep = newValue;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The equality check ends the round trip: setting SelectedStep runs
            // OnSelectedStepChanged, which writes the same value back into Model.SelectedStep.
            if (e.PropertyName == "SelectedStep" && !Equals(SelectedStep, Model.SelectedStep))
            {
                SelectedStep = Model.SelectedStep;
            }
        }

        private void OnListBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && listbox.SelectedItems.Count > 0)
            {
                // Sorting by Number sends the ids in list order, not click order; selecting step 5
                // and then step 2 sends the id of step 2 first.
                var selectedStepIds = listbox.SelectedItems.
                    OfType<ArticleStepViewModel>().
                    OrderBy(s => s.Number).
                    Select(s => s.Id).
                    ToArray();
                CoreGlobal.Messenger.PublishInContext(new ArticleDeleteStepsMessage(selectedStepIds));
                // Marking the event handled stops it routing further once the delete message is
                // out.
                e.Handled = true;
            }
            // The control's own key handling runs for every key, whether or not a delete was
            // published.
            base.OnKeyDown(e);
        }

        private void OnDrop(object sender, PDListBoxDropEventArgs e)
        {

            PDListBoxDragDropContext dragDropContext = e.DragDropContext;
            // The raw drop point is turned into a context relative to this list box, which
            // GetItemInsertContext needs.
            PDListBoxDropPointContext dropPointContext = e.RawDropPointContext.ToDropPointContext(listbox);
                
            int steptoMove, newIndex;
            // The drop point and the dragged data give the two integers that DoMoveSteps receives.
            listbox.GetItemInsertContext(dropPointContext, (object[])dragDropContext.Data, out steptoMove, out newIndex);

            // Only step view models from the dragged data are moved; other objects are filtered
            // out.
            ArticleStepViewModel[] steps = ((object[])dragDropContext.Data).OfType<ArticleStepViewModel>().ToArray();

            Model.DoMoveSteps(steps, steptoMove, newIndex);

        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Dispatcher.Invoke runs the work on the control's dispatcher and waits for it to
            // finish.
            Dispatcher.Invoke(new Action(() =>
            {
            this.DoContextMenuOpen(sender, new Point(e.CursorLeft, e.CursorTop), (FrameworkElement)e.OriginalSource);
            
            }));
        }

        public void DoContextMenuOpen(object sender, Point point, FrameworkElement originalSource)
        {
            // One translated point yields both a drop context and a hover context, so both
            // describe the same spot.
            var rawPointContext = listbox.GetTranslatedRawPointContext(point, originalSource);
            var dropContext = rawPointContext.ToRawDropPointContext(listbox).ToDropPointContext(listbox);
            var hoverContext = rawPointContext.ToHoverPointContext(listbox);

            // The selection is replaced by what lies under the cursor: the hovered item's
            // selection, else the hovered group's, else nothing. The menu commands then act on
            // that.
            var itemHoverContext = hoverContext as PDListBoxItemHoverPointContext;
            if (itemHoverContext != null)
            {
                listbox.SetSelectedItems((IEnumerable)itemHoverContext.Selected, false);
            }
            else
            {
                var itemHoverGroupContext = hoverContext as PDListBoxGroupItemHoverPointContext;
                if (itemHoverGroupContext != null)
                {
                    listbox.SetSelectedItems((IEnumerable)itemHoverGroupContext.Selected, false);
                }
                else
                {
                    listbox.SetSelectedItems(null, false);
                }
            }

            // The view model picks the menu entries from where the cursor is.
            ContextMenuItemViewModel[] items = Model.BuildContextMenu(hoverContext, dropContext);
            this.ApplyContextMenu(items, hoverContext);
        }
        #endregion

        #region Methods
        /// <summary>
        /// A WPF element can have only one parent, so the entries of the other menu are rebuilt,
        /// not moved. Only objects whose exact type is MenuItem or Separator are copied; subclasses
        /// and any other content are skipped. Nested submenus are copied by recursion.
        /// </summary>
        private void CopyContextMenuItems(MenuItem destination, ItemCollection childItemsToCopy)
        {
            foreach (var item in childItemsToCopy)
            {
                if (item.GetType() == typeof(MenuItem))
                {
                    var itemToCopy = item as MenuItem;
                    var newMenuItem = new MenuItem
                    {
                        Header = itemToCopy.Header,
                        ToolTip = itemToCopy.ToolTip,
                        Command = itemToCopy.Command,
                        CommandParameter = itemToCopy.CommandParameter,
                        InputGestureText = itemToCopy.InputGestureText
                    };                    
                    destination.Items.Add(newMenuItem);

                    if (itemToCopy.Items.Count > 0)
                    {
                        CopyContextMenuItems(newMenuItem, itemToCopy.Items);
                    }
                }
                else if (item.GetType() == typeof(Separator))
                {
                    destination.Items.Add(new Separator());
                }
            }
        }

        private void ApplyContextMenu(IEnumerable<ContextMenuItemViewModel> items, PDListBoxHoverPointContext context)
        {
            ContextMenu contextMenu = new ContextMenu();

            // The image submenu is only offered when the cursor is over an item, not over a group
            // or empty space.
            if (context is PDListBoxItemHoverPointContext)
            {
                //add the image state context menu if we have one
                ContextMenu imageContextMenu = BuildImageContextMenu();
                if (imageContextMenu != null && imageContextMenu.Items.Count > 0)
                {
                    var subItem = new MenuItem();
                    subItem.Header = "Image actions";
                    contextMenu.Items.Add(subItem);
                    CopyContextMenuItems(subItem, imageContextMenu.Items);
                    contextMenu.Items.Add(new Separator());
                }
            }

            //add the step context meun
            foreach (ContextMenuItemViewModel item in items)
            {
                // A header of "-" marks a separator, not a command.
                if (item.Header == "-")
                {
                    contextMenu.Items.Add(new Separator());
                }
                else
                {
                    contextMenu.Items.Add(new MenuItem
                    {
                        Header = item.Header,
                        ToolTip = item.ToolTip,
                        Command = item.Command,
                        CommandParameter = item.Argument,
                        InputGestureText = item.InputGestureText
                    });
                }
            }
            // The menu is built fresh on each opening and replaces the previous one.
            listbox.ContextMenu = contextMenu;
        }

        private void OnCommandCanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is offered only while at least one step is selected.
            e.CanExecute = this.listbox.SelectedItems.Count > 0;
        }

        private void OnCommandCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike delete, the steps are passed in selection order, not sorted by Number.
            ArticleStepViewModel[] steps = listbox.SelectedItems.OfType<ArticleStepViewModel>().ToArray();
            ((ICommand)Model.Commands["copy"]).Execute(steps);
        }

        /// <summary>
        /// Paste gets no argument, and focus then returns to the control.
        /// </summary>
        private void OnCommandPaste(object sender, ExecutedRoutedEventArgs e)
        {
            ((ICommand)Model.Commands["paste"]).Execute(null);
            this.Focus();
        }
        #endregion

    }
}
