/*
 * Backs the input dialog: caption, text, input, button set, top comment and options are bindable,
 * ok and cancel pass the current Input and the chosen result to Callback, and OnInputChanged
 * enables ok only for input with some non-whitespace character. Unlike the hyperlink model,
 * Initialize doesn't run that check itself; the window calls it after filling Input.
 */
using System;
using System.Windows.Controls;
using SOLVARIO.Core.UI;
using SOLVARIO.UI.Data;
using Se7enRedLines.UI.MVVM; 

namespace BelreVia.Metro.MessageBoxes
{
    public class MessageBoxInputWindowViewModel : WindowViewModel
    {
        #region Constants

        public const string CommandOk = "ok";

        public const string CommandCancel = "cancel";

        public const string EventInputChanged = "input.changed";

        #endregion

        #region Fields

        private string _caption;
        private string _text;
        private string _input;        
        private MessageBoxButton _button;
        private string _topComment;
        private MessageBoxOptions _options;

        #endregion

        #region Constructors

        public MessageBoxInputWindowViewModel()
        {
        }

        #endregion

        #region Properties

        public string Caption
        {
            get { return _caption; }
            set { Set("Caption", ref _caption, value); }
        }

        public string Text 
        {
            get { return _text; }
            set { Set("Text", ref _text, value); }
        }

        public string Input 
        {
            get { return _input; }
            set { Set("Input", ref _input, value); }
        }

        /// <summary>
        /// Button, TopComment and Options are only stored and announced here; their effect lies
        /// with whatever binds to them.
        /// </summary>
        public MessageBoxButton Button 
        { 
            get { return _button; } 
            set { Set("Button", ref _button, value); }
        }

        public string TopComment 
        { 
            get { return _topComment; } 
            set { Set("TopComment", ref _topComment, value); }
        }

        public MessageBoxOptions Options 
        { 
            get { return _options; } 
            set { Set("Options", ref _options, value); }
        }

        /// <summary>
        /// Required before a command runs: ok and cancel both call it without a null check and
        /// close the window only when it returns true.
        /// </summary>
        protected internal Func<string, MessageBoxResult, bool> Callback { get; set; }

        #endregion

        #region Implementation

        protected override void Initialize()
        {
            base.Initialize();

            AddCommand(CommandOk, DoOk);
            AddCommand(CommandCancel, DoCancel);

            AddEvent(EventInputChanged, OnInputChanged);
        }

        /// <summary>
        /// Null, "" and "   " all disable ok; " a " enables it, since one non-space character is
        /// enough and Input is not trimmed.
        /// </summary>
        internal void OnInputChanged()
        {
            if (string.IsNullOrWhiteSpace(Input))
            {
                ChangeCommandState(CommandOk, false);
                return;
            }

            ChangeCommandState(CommandOk, true);
        }

        private void DoOk()
        {
            var result = Callback(Input, MessageBoxResult.OK);
            if (result)
            {
                Window.Close();
            }
        }

        /// <summary>
        /// Cancel passes the current Input too, so the callback sees what was typed even when the
        /// user backs out.
        /// </summary>
        private void DoCancel()
        {
            var result = Callback(Input, MessageBoxResult.Cancel);
            if (result)
            {
                Window.Close();
            }
        }

        /// <summary>
        /// Design-time sample data; the designer shows these instead of real values.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            Caption = "caption";
            Text = "text";
            Button = MessageBoxButton.OkCancel;
            TopComment = "To ensure compatibility with other tools easyDITA can only allow letters, numbers, underscores and dashes in folder names. Unallowed characters will be automatically removed, and spaces converted to underscores";
            Input = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent vel molestie justo, a faucibus tortor.";
            Options = new MessageBoxOptions();

        }

        #endregion
    }
}
