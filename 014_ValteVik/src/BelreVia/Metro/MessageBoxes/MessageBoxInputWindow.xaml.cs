/*
 * Sets up the input dialog: the constructor copies its arguments into the view model, updates ok's
 * state for the initial input and selects the input box's text.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using SOLVARIO.Core.UI;
using SOLVARIO.Common;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM;
using Color = System.Windows.Media.Color;

namespace BelreVia.Metro.MessageBoxes
{
    public partial class MessageBoxInputWindow
    {
        #region Constructors


        public MessageBoxInputWindow()
        {
            InitializeComponent();
            Model = new MessageBoxInputWindowViewModel();
            Owner = PDRuntimeContext.Current.Window;
        }

        public MessageBoxInputWindow(string caption, string text, string input, MessageBoxButton button,
            Func<string, MessageBoxResult, bool> callback, string topComment, MessageBoxOptions options)
            : this()
        {
            var model = (MessageBoxInputWindowViewModel)Model;
            model.Caption = caption;
            model.Text = text;
            model.Input = input;
            model.Button = button;
            model.Callback = callback;
            model.TopComment = topComment;
            model.Options = options;
            model.OnInputChanged();

            // Only a non-empty starting value needs the one-off reselect; an empty box has nothing
            // to select.
            if (!string.IsNullOrEmpty(input))
            {
                inputtext.TextChanged += OnTextChanged;
            }

            inputtext.Focus();
            inputtext.SelectAll();
        }

        #endregion

        #region Events

        /// <summary>
        /// Runs once: it reselects all text on the first change and then unsubscribes, so the
        /// user's own edits aren't reselected.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            inputtext.Focus();
            inputtext.SelectAll();
            inputtext.TextChanged -= OnTextChanged;
        }

        #endregion

    }
}
