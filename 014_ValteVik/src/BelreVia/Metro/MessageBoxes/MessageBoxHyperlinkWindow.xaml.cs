/*
 * Sets up the hyperlink dialog: the constructor hands the text, URI and callback to its view
 * model, refreshes OK's state for that URI, and places the keyboard focus.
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
    public partial class MessageBoxHyperlinkWindow
    {
        #region Constructors

        public MessageBoxHyperlinkWindow()
        {
            InitializeComponent();
            Model = new MessageBoxHyperlinkWindowViewModel();
            Owner = PDRuntimeContext.Current.Window;
        }

        public MessageBoxHyperlinkWindow(string text, string uri, Func<string, string, MessageBoxResult, bool> callback)
            : this()
        {
            var model = (MessageBoxHyperlinkWindowViewModel)Model;
            model.Text = text;
            model.CanEditText = string.IsNullOrEmpty(text);
            model.Uri = uri;
            model.Callback = callback;
            model.OnUriChanged();

            // With no text, focus goes to the text box and the URI box is left alone.
            if (string.IsNullOrEmpty(text))
            {
                textinput.Focus();
                return;
            }
            else if (!string.IsNullOrEmpty(uri))
            {
                // The handler removes itself on the first change to the URI box, so only that
                // first change re-selects the whole URI and later typing isn't disturbed.
                TextChangedEventHandler handler = null;
                handler = (sender, args) =>
                {
                    uriinput.TextChanged -= handler;
                    uriinput.Focus();
                    uriinput.SelectAll();
                };
                uriinput.TextChanged += handler;
            }

            uriinput.Focus();
            uriinput.SelectAll();

        }

        #endregion
    }
}
