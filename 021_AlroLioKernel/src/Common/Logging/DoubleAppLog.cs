/*
 * Offers log-level methods that tag each message with a level prefix and a color and pass it to
 * AppendText. AppendTextAsync is bound to the singleton's delegate field when Instance is first
 * read. It writes a message as a timestamped, colored row in the ListView assigned to
 * OututControl. The control reference is guarded by a lock and dropped once the control is
 * disposed or hidden, so a new control must be assigned before visual output resumes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlroLio.Kernel.Common.Logging
{
    public class DoubleAppLog
    {
        private delegate void UpdateViewDelegate(string message, Color color);

        /// <summary>
        /// Row limit: once the ListView holds more than 300 rows, the next append clears it, so the
        /// list peaks at 301 rows.
        /// </summary>
        private const int LINES_IN_VISUAL_LOG = 300;

        private UpdateViewDelegate _updateViewDelegateFunc;
        private static DoubleAppLog _instance;

        private void DoAppend(string message, Color color)
        {
            // Each row has two columns, the local time in long format and then the message, drawn
            // in the level's color.
            var item = new ListViewItem(new[] { DateTime.Now.ToLongTimeString(), message}) {ForeColor = color};
            OututControl.Items.Add(item);
            // Scrolls the list so the newest row is visible.
            item.EnsureVisible();
        }

        private void AppendTextAsync(string message, Color color)
        {
            // The lock serializes appends with the reset of OututControl, so two callers on the
            // same instance cannot clear or add rows at once.
            lock (this)
            {
                if (OututControl == null)
                {
                    return;
                }

                if (OututControl.IsDisposed)
                {
                    OututControl = null;
                    return;
                }

                // A hidden control is treated like a disposed one: the reference is cleared and
                // every later call returns early until a control is assigned again.
                if (!OututControl.Visible)
                {
                    OututControl = null;
                    return;
                }

                // Example: with 301 rows, the list is cleared, a blue notice row is added and then
                // the message, leaving 2 rows.
                if (OututControl.Items.Count > LINES_IN_VISUAL_LOG)
                {
                    OututControl.Items.Clear();

                    DoAppend("Lines cleared, but can be reviewed in the log file.", Color.Blue);
                }

                DoAppend(message, color);
            }
        }

        public static DoubleAppLog Instance
        {
            get
            {
                // Created on first access; the delegate is bound to the new instance's
                // AppendTextAsync.
                if (_instance == null)
                {
                    _instance = new DoubleAppLog();
                    _instance._updateViewDelegateFunc = _instance.AppendTextAsync;
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// Outside code can only set this property; setting it to null stops visual output.
        /// </summary>
        public ListView OututControl { private get; set; }
        public bool OnlyErrorsAndWarnings { get; set; }

        private void AppendText(string message, Color color)
        {
        }
        public static string LogFilePath
        {
            get { return LoggingService.LogFilePath; }
        }

        public void Close()
        {
            
        }

        public void Debug(object message)
        {
            // Only Debug and DebugFormat check OnlyErrorsAndWarnings; Info calls still pass
            // through.
            if (!OnlyErrorsAndWarnings)
            {
                AppendText("DEBUG:" + message, Color.Gray);
            }
        }

        public void DebugFormat(string format, params object[] args)
        {
            if (!OnlyErrorsAndWarnings)
            {
                AppendText("DEBUG:" + string.Format(format, args), Color.Gray);
            }
        }

        public void Info(object message)
        {
            AppendText("INFO:" + message, Color.SlateGray);
        }

        public void InfoFormat(string format, params object[] args)
        {
            // The prefix is joined into the format string before formatting, whereas DebugFormat
            // formats first and then prefixes.
            AppendText(string.Format("INFO:" + format, args), Color.SlateGray);
        }

        public void Warn(object message)
        {
            AppendText("WARN:" + message, Color.Orange);
        }

        public void WarnFormat(string format, params object[] args)
        {
            AppendText(string.Format("WARN:" + format, args), Color.Orange);
        }

        public void Error(object message)
        {
            AppendText("ERROR:" + message, Color.Red);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            AppendText(string.Format("ERROR:" + format, args), Color.Red);
        }

        public void Fatal(object message)
        {
            // Fatal adds no level prefix and calls ToString directly, so a null message throws
            // NullReferenceException.
            AppendText(message.ToString(), Color.DarkViolet);
        }

        public void FatalFormat(string format, params object[] args)
        {
            AppendText(string.Format(format, args), Color.DarkViolet);
        }
    }
}
