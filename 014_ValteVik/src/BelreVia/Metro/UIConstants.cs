using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using SOLVARIO.UI.Data;

namespace BelreVia.Metro
{
    /// <summary>Fixed UI values: editor font sizes, keys offered for hotkeys, notification time, default drawing styles.</summary>
    public static class UIConstants
    {
        public static readonly TimeSpan AppNotificationTime = TimeSpan.FromSeconds(5);

        public static readonly int[] EditorFontSize = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 28, 36, 48, 72 };

        /// <summary>
        /// 26 letters, the digits 0–9 and F1–F12, plus Snapshot: 49 keys. This depends on each of
        /// those Key ranges being contiguous.
        /// </summary>
        public static readonly Key[] Keys = Enumerable.Range((int)Key.A, 26).Concat(Enumerable.Range((int)Key.D0, 10))
            .Concat(Enumerable.Range((int)Key.F1, 12)).Select(k => (Key)k).Concat(new[] { Key.Snapshot }).ToArray();

        /// <summary>
        /// Only "line" has defaults: a red stroke 3 wide over a transparent fill, no shadow and a
        /// flat arrow.
        /// </summary>
        public static readonly Dictionary<string, UIMediaDrawingDefaultParams> DefaultDrawingOptions = new Dictionary<string, UIMediaDrawingDefaultParams>
        {
            { "line", new UIMediaDrawingDefaultParams(null, Colors.Transparent, Colors.Red, 3, default(UIMediaDashStyle), UIMediaShadowType.None, UIMediaArrowType.FlatArrow) }
        };
    }
}
