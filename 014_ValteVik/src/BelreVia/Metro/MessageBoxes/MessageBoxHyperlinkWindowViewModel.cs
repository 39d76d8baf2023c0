/*
 * Backs the hyperlink dialog: Text, CanEditText and Uri are bindable, the ok and cancel commands
 * report the user's choice to Callback, and OnUriChanged keeps ok enabled only while Uri is empty
 * or parses as an absolute URI.
 */
using System;
using System.Windows.Controls;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM; 

namespace BelreVia.Metro.MessageBoxes
{
    public class MessageBoxHyperlinkWindowViewModel : WindowViewModel
    {
        #region Constants

        public const string CommandOk = "ok";

        public const string CommandCancel = "cancel";

        public const string EventUriChanged = "uri.changed";

        #endregion

        #region Fields

        private string _text;
        private bool _canEditText;
        private string _uri;

        #endregion

        #region Constructors

        public MessageBoxHyperlinkWindowViewModel()
        {
        }

        #endregion

        #region Properties

        public string Text
        {
            get { return _text; }
            set { Set("Text", ref _text, value); }
        }

        public bool CanEditText
        {
            get { return _canEditText; }
            set { Set("CanEditText", ref _canEditText, value); }
        }

        public string Uri
        {
            get { return _uri; }
            set { Set("Uri", ref _uri, value); }
        }

        /// <summary>
        /// Must be set before either command fires; its bool return decides whether the window
        /// closes.
        /// </summary>
        protected internal Func<string, string, MessageBoxResult, bool> Callback { get; set; }

        #endregion

        #region Implementation

        protected override void Initialize()
        {
            base.Initialize();

            AddCommand(CommandOk, DoOk);
            AddCommand(CommandCancel, DoCancel);

            AddEvent(EventUriChanged, OnUriChanged);

            CanEditText = string.IsNullOrEmpty(Text);
            OnUriChanged();
        }

        /// <summary>
        /// Null or empty is valid, so a link may be cleared; otherwise the System.Uri constructor
        /// must accept the string, e.g. "docs/page" is relative and throws, which disables ok.
        /// </summary>
        internal void OnUriChanged()
        {
            var txt = Uri;
            var isValid = false;
            if (string.IsNullOrEmpty(txt))
            {
                isValid = true;
            }
            else
            {
                try
                {
                    new System.Uri(txt);
                    isValid = true;
                }
                catch (Exception)
                {
                }
            }

            ChangeCommandState(CommandOk, isValid);
        }

        private void DoOk()
        {
            // A false return keeps the dialog open, letting the callback reject the values.
            var result = Callback(Text, Uri, MessageBoxResult.OK);
            if (result)
            {
                Window.Close();
            }
        }

        private void DoCancel()
        {
            // Cancel also closes only if the callback agrees.
            var result = Callback(Text, Uri, MessageBoxResult.Cancel);
            if (result)
            {
                Window.Close();
            }
        }

        /// <summary>
        /// Sample values shown only in the designer.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Text = "text";
            Uri = "http://app.example";
        }

        #endregion
    }
}
