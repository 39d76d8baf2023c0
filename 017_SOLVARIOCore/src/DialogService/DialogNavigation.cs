using System;
using System.Collections.Generic;
using Se7enRedLines.UI.MVVM;

namespace SOLVARIO.Core.DialogService
{
    /// <summary>A choice of a message box: its text and what it does.</summary>
    public class MessageBoxAction
    {
        public MessageBoxAction(string text, Action action = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; protected set; }
        public Action Action { get; protected set; }
    }

    /// <summary>A registered dialog: its type and the page types it shows, in order.</summary>
    public class DialogContext
    {
        public DialogContext(string name, Type dialogType)
        {
            Name = name;
            DialogType = dialogType;
            Pages = new List<Type>();
        }

        public string Name { get; protected set; }
        public Type DialogType { get; protected set; }
        public List<Type> Pages { get; protected set; }

        public IDialog Open(NavigationContext context, bool modal = false)
        {
            // DialogType needs a public parameterless constructor and must implement IDialog, or
            // this throws.
            var dialog = (IDialog)Activator.CreateInstance(DialogType);
            // Pages are copied per open, so pages added later don't reach a dialog already open.
            if (modal) dialog.OpenModal(Pages.ToArray(), context);
            else dialog.Open(Pages.ToArray(), context);
            return dialog;
        }
    }

    /// <summary>Adds the pages of a dialog being registered.</summary>
    public class DialogBuilder
    {
        public DialogBuilder(DialogContext context)
        {
            Context = context;
        }

        public DialogContext Context { get; protected set; }

        public DialogBuilder AddPage<TPage>() where TPage : DialogPage
        {
            Context.Pages.Add(typeof(TPage));
            return this;
        }
    }

    /// <summary>Model of a dialog window; CurrentPage is the page the dialog shows.</summary>
    public abstract class DialogModel : WindowViewModel
    {
        private DialogPage _currentPage;

        public DialogPage CurrentPage
        {
            get { return _currentPage; }
            set { Set("CurrentPage", ref _currentPage, value); }
        }

        public virtual void OnNavigating(NavigationContext context) { }

        public virtual void OnNavigated(NavigationContext context) { }

        public virtual void OnClosing(NavigationContext context) { }
    }

    /// <summary>A page of a dialog; made with the dialog's navigation, to which it adds itself.</summary>
    public class DialogPage : UserControlBase, INavigationTarget
    {
        public DialogPage(IDialogNavigation navigation)
        {
            Navigation = navigation;
            var dialogNavigation = navigation as DialogNavigation;
            // Only a DialogNavigation collects the page. Pages made with any other
            // IDialogNavigation are not stepped through here.
            if (dialogNavigation != null) dialogNavigation.Add(this);
        }

        public IDialogNavigation Navigation { get; private set; }

        public virtual void OnNavigatingFrom(NavigationContext context) { }
        public virtual void OnNavigatingTo(NavigationContext context) { }
        public virtual void OnNavigatedFrom(NavigationContext context) { }
        public virtual void OnNavigatedTo(NavigationContext context) { }
        public virtual void OnClosing(NavigationContext context) { }
    }

    /// <summary>
    /// Steps through the pages made for a dialog since the last Reset, calling the pages'
    /// navigation hooks and the dialog model's, and closes the dialog.
    /// </summary>
    public class DialogNavigation : IDialogNavigation
    {
        private readonly IDialog _dialog;
        private readonly List<DialogPage> _added = new List<DialogPage>();
        private DialogPage[] _pages = new DialogPage[0];
        /// <summary>
        /// -1 means no current page: before the first Reset, or when Reset found no pages.
        /// </summary>
        private int _index = -1;

        public DialogNavigation(IDialog dialog)
        {
            _dialog = dialog;
        }

        public object SharedContext { get; set; }

        public bool CanGoBack { get { return _index > 0; } }

        public bool CanGoForward { get { return _index >= 0 && _index < _pages.Length - 1; } }

        private DialogModel Model
        {
            get { var window = _dialog as WindowBase; return window != null ? window.Model as DialogModel : null; }
        }

        private DialogPage Current { get { return _index >= 0 && _index < _pages.Length ? _pages[_index] : null; } }

        internal void Add(DialogPage page)
        {
            _added.Add(page);
        }

        public void Reset(NavigationContext context)
        {
            // The pages built since the last Reset become the sequence, in construction order. A
            // Reset with none built leaves the dialog without pages.
            _pages = _added.ToArray();
            _added.Clear();
            _index = -1;
            // The first page gets the full hook sequence, with no page to leave.
            if (_pages.Length > 0) MoveTo(0, context);
        }

        public void GoBack(NavigationContext context)
        {
            if (CanGoBack) MoveTo(_index - 1, context);
        }

        public void GoForward(NavigationContext context)
        {
            if (CanGoForward) MoveTo(_index + 1, context);
        }

        /// <summary>
        /// Hooks run page first, then model, and the dialog closes even when there is no current
        /// page.
        /// </summary>
        public void Close(NavigationContext context)
        {
            if (Current != null) Current.OnClosing(context);
            if (Model != null) Model.OnClosing(context);
            _dialog.Close();
        }

        /// <summary>
        /// Hook order: leaving page, entering page, model OnNavigating; then the index and
        /// CurrentPage change; then the same three Navigated hooks.
        /// </summary>
        private void MoveTo(int index, NavigationContext context)
        {
            var from = Current;
            var to = _pages[index];
            // Read once, so every hook of one move reaches the same model.
            var model = Model;
            if (from != null) from.OnNavigatingFrom(context);
            to.OnNavigatingTo(context);
            if (model != null) model.OnNavigating(context);
            // Hooks before this line still see the old page as Current. If one throws, the index
            // stays unchanged.
            _index = index;
            if (model != null) model.CurrentPage = to;
            if (from != null) from.OnNavigatedFrom(context);
            to.OnNavigatedTo(context);
            if (model != null) model.OnNavigated(context);
        }
    }
}
