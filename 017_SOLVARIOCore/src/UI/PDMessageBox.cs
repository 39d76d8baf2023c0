using System;
using SOLVARIO.Common;

namespace SOLVARIO.Core.UI
{
    /// <summary>Options of the input box (none are needed by the callers yet).</summary>
    public class MessageBoxOptions
    {
    }

    /// <summary>
    /// Message boxes shown through the IMessageBoxService of the current runtime context; answers
    /// come back through the callbacks.
    /// </summary>
    public static class PDMessageBox
    {
        private static IMessageBoxService Service
        {
            get { return PDRuntimeContext.Current.IoC.Resolve<IMessageBoxService>(); }
        }

        public static void Info(string caption, string text, Action<MessageBoxResult> callback = null)
        {
            Service.ShowMsg(caption, text, MessageBoxButton.OK, MessageBoxIcon.Information, callback);
        }

        public static void Warning(string caption, string text, Action<MessageBoxResult> callback = null)
        {
            Service.ShowMsg(caption, text, MessageBoxButton.OK, MessageBoxIcon.Warning, callback);
        }

        public static void Error(string caption, string text, Action<MessageBoxResult> callback = null)
        {
            Service.ShowMsg(caption, text, MessageBoxButton.OK, MessageBoxIcon.Error, callback);
        }

        /// <summary>Yes/No question; the callback gets Yes or No.</summary>
        public static void Ask(string caption, string text, Action<MessageBoxResult> callback)
        {
            Service.ShowMsg(caption, text, MessageBoxButton.YesNo, MessageBoxIcon.Information, callback);
        }

        /// <summary>Text input with OK/Cancel; the callback returns whether the box may close.</summary>
        public static void Input(string caption, string text, string input, Func<string, MessageBoxResult, bool> callback,
            string topComment = null, MessageBoxOptions options = null)
        {
            Service.ShowInput(caption, text, input, MessageBoxButton.OkCancel, callback, topComment, options ?? new MessageBoxOptions());
        }
    }
}
