/*
 * Abstract window that hosts a sequence of dialog pages and shows them modeless or modal. On open,
 * each page type is created with the dialog's navigation object, and navigation is reset to the
 * given context. Navigation events are forwarded to the dialog's model. The window centres itself
 * after its content first renders. Subclasses supply which page is current.
 */
namespace BelreVia.Metro.DialogService
{
    using System;
    using System.Linq;
    using System.Windows;

    using SOLVARIO.Core.DialogService;

    using Se7enRedLines.UI.MVVM;

    public abstract class Dialog : WindowBase, IDialog
    {
        #region Props

        /// <summary>
        /// Hides the base Model with a DialogModel-typed view. Reading it throws
        /// InvalidCastException if the base model is some other type.
        /// </summary>
        public new DialogModel Model
        {
            get
            {
                return (DialogModel)base.Model;
            }

            set
            {
                base.Model = value;
            }
        }

        protected internal DialogPage[] Pages { get; private set; }

        protected internal IDialogNavigation Navigation { get; private set; }

        protected internal abstract DialogPage CurrentPage { get; set; }

        #endregion

        #region ctor

        protected Dialog()
        {
            // Navigation is created before any pages, because every page constructor in SetPages
            // receives it.
            this.Navigation = new DialogNavigation(this);
        }

        #endregion

        #region NavigationWindow

        /// <summary>
        /// A null context becomes one wrapping an empty anonymous object, so navigation always has
        /// a context. Repositioning waits for ContentRendered because the rendered size is known
        /// only then.
        /// </summary>
        public void Open(Type[] pages, NavigationContext context)
        {
            if (context == null)
            {
                context = new NavigationContext(new { });
            }

            this.SetPages(pages, context);

            this.ContentRendered += (sender, args) => this.Reposition();

            base.Show();
        }

        public void OpenModal(Type[] pages, NavigationContext context)
        {
            if (context == null)
            {
                context = new NavigationContext(new { });
            }

            this.SetPages(pages, context);

            this.ContentRendered += (sender, args) => this.Reposition();

            base.ShowDialog();
        }

        public void Reposition()
        {
            // Manual placement is left alone. CenterOwner with an owner centres on the owner using
            // the rendered size: owner Left 100, Width 800, ActualWidth 400 gives Left 100 + 200 =
            // 300. All other cases centre in the work area using the set Width and Height.
            if (WindowStartupLocation == WindowStartupLocation.Manual)
            {
                return;
            }

            if (this.WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                if (this.Owner != null)
                {
                    this.Left = this.Owner.Left + (this.Owner.Width - ActualWidth) / 2.0;
                    this.Top = this.Owner.Top + (this.Owner.Height - ActualHeight) / 2.0;
                }
                else
                {
                    var workArea = SystemParameters.WorkArea;

                    this.Left = ((workArea.Width - Width) / 2) + workArea.Left;
                    this.Top = ((workArea.Height - Height) / 2) + workArea.Top;
                }
            }
            else
            {
                var workArea = SystemParameters.WorkArea;

                this.Left = ((workArea.Width - Width) / 2) + workArea.Left;
                this.Top = ((workArea.Height - Height) / 2) + workArea.Top;
            }
        }

        #endregion

        #region IDialogService

        protected internal void SetPages(Type[] pages, NavigationContext context)
        {
            // Each page type must have a constructor taking the navigation object. A type not
            // derived from DialogPage yields a null entry because of the as cast.
            this.Pages = pages.Select(page => Activator.CreateInstance(page, this.Navigation) as DialogPage).ToArray();

            this.Navigation.Reset(context);
        }

        protected internal virtual void OnNavigating(NavigationContext context)
        {
            this.Model.OnNavigating(context);
        }

        protected internal virtual void OnNavigated(NavigationContext context)
        {
            this.Model.OnNavigated(context);
        }

        protected internal virtual void OnClosing(NavigationContext context)
        {
            this.Model.OnClosing(context);
        }

        void IDialog.Close()
        {
            this.Close();
        }

        #endregion

    }
}
