using System.Windows;
using Se7enRedLines.UI.MVVM;
using Vm = BelreVia.Metro.ArticleStepViewControlViewModel;

namespace BelreVia.Metro
{
    /// <summary>Plain view of one step: title and notes editors raise the model's events, the image shows the step's image.</summary>
    public partial class ArticleStepViewControl : UserControlBase
    {
        public ArticleStepViewControl()
        {
            InitializeComponent();
            base.Model = new Vm();
            // The editors are reloaded from HTML only when Step changes to a non-null step; a null
            // step keeps the old content.
            Model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "Step" || Model.Step == null) return;
                title.Document = RichTextboxAssistant.HtmlToFlowDocument(Model.Step.Title);
                notes.Document = RichTextboxAssistant.HtmlToFlowDocument(Model.Step.Description);
            };
            // Only edits made while the editor has keyboard focus are raised, so loading a
            // document in the Step handler is not sent back as a change.
            title.TextChanged += (s, e) => { if (title.IsKeyboardFocusWithin) Raise(Vm.EventTitleChanged, title.Document); };
            notes.TextChanged += (s, e) => { if (notes.IsKeyboardFocusWithin) Raise(Vm.EventDescriptionChanged, notes.Document); };
            foreach (var box in new[] { title, notes })
            {
                var editor = box;
                editor.GotKeyboardFocus += (s, e) => Raise(Vm.EventEditorFocused, editor);
                editor.LostKeyboardFocus += (s, e) => Raise(Vm.EventEditorBlur, editor);
            }
        }

        public new Vm Model { get { return (Vm)base.Model; } }

        private void Raise(string name, object arg)
        {
            // Events the model has not registered are ignored.
            if (Model.Events.ContainsKey(name)) Model.Events[name].Execute(arg);
        }
    }
}
