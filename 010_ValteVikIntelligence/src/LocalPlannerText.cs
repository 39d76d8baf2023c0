/*
 * Supplies the local planner's user-facing strings in English, Japanese or Chinese, with the
 * language chosen once from a tag given at construction. Every property calls Localize on each
 * read and returns one of three literal texts. Many of these texts are composite format templates
 * with {0}, {1} or {2} slots for callers to fill. The short direction words at the end fit the
 * direction slot of the drag templates, so Drag filled with Up reads "Drag the item up." As a
 * readonly struct holding one string, it is cheap to pass by value.
 */
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

internal readonly struct LocalPlannerText
{
    /// <summary>
    /// Holds only the primary subtag, lower-cased. In a default-constructed struct it is null, and
    /// the discard arm of the switch in Localize sends null to English.
    /// </summary>
    private readonly string _language;

    /// <summary>
    /// Keeps the text before the first '-' or '_'. For example, "zh-Hans" gives "zh", "ja_JP" gives
    /// "ja" and "en-US" gives "en". Script and region subtags are dropped, so every Chinese variant
    /// shares one text.
    /// </summary>
    public LocalPlannerText(string language) =>
        _language = language.Split(['-', '_'])[0].ToLowerInvariant();

    /// <summary>
    /// Only an exact "ja" or "zh" selects a translation. Any other code, including an empty string,
    /// falls through to English.
    /// </summary>
    private string Localize(string english, string japanese, string chinese) =>
        _language switch { "ja" => japanese, "zh" => chinese, _ => english };

    internal string Duplicate => Localize("Same target as the previous action with too little time between them", "直前と同じ対象への操作で、間隔が短すぎます", "与上一操作目标相同且间隔过短");
    internal string Disabled => Localize("The control was disabled, so the click could not perform an action", "コントロールが無効なため、クリックしても操作は実行されません", "控件处于禁用状态，点击不会产生有效操作");
    internal string AlreadySelected => Localize("The option was already selected, so clicking it again would not change the result", "この項目はすでに選択されているため、再度クリックしても結果は変わりません", "该选项已经处于选中状态，重复点击不会改变结果");
    internal string ConfirmedNoChange => Localize("A repeat check confirmed that the switch did not change", "再確認してもスイッチの状態は変わりませんでした", "重复检查后，该开关状态没有变化");
    internal string NavigationOnly => Localize("Scrolling only navigated to the next action and is not a standalone step", "スクロールは次の操作位置への移動のみのため、単独の手順にはしません", "滚动仅用于到达下一操作位置，不单独生成步骤");
    internal string UnrecognizedControl => Localize("No specific actionable control was identified.", "操作できる特定のコントロールを識別できませんでした。", "未识别到可执行操作的具体控件。");
    /// <summary>
    /// This template is the same in every language and joins two values with a middle dot, as in
    /// "App · Window".
    /// </summary>
    internal string AppAndWindow => "{0} · {1}";
    /// <summary>
    /// {0} takes a label supplied by the caller. The curly quotes around it in English become
    /// corner brackets in the Japanese and Chinese texts.
    /// </summary>
    internal string TurnedOn => Localize("“{0}” is now on.", "「{0}」がオンになりました。", "「{0}」已开启。");
    internal string TurnedOff => Localize("“{0}” is now off.", "「{0}」がオフになりました。", "「{0}」已关闭。");
    internal string Expanded => Localize("“{0}” is now expanded.", "「{0}」が展開されました。", "「{0}」已展开。");
    internal string Collapsed => Localize("“{0}” is now collapsed.", "「{0}」が折りたたまれました。", "「{0}」已收起。");
    internal string NewApplication => Localize("The task has moved to “{0}”.", "「{0}」に移動しました。", "已进入「{0}」。");
    internal string NewWindow => Localize("The interface is now showing “{0}”.", "画面が「{0}」に切り替わりました。", "界面已进入「{0}」。");
    internal string ControlChanged => Localize("The control state changed.", "コントロールの状態が変わりました。", "控件状态已发生变化。");
    internal string Navigated => Localize("The interface moved to a new task location.", "画面が新しい操作位置へ移動しました。", "界面已进入新的操作位置。");
    internal string VisualChange => Localize("A visible interface change followed the action.", "操作後に画面上の変化が確認されました。", "操作后界面出现了可见变化。");
    internal string NoVisibleChange => Localize("Repeated observation found no visible change.", "繰り返し確認しても画面上の変化はありませんでした。", "重复观察未发现可见变化。");
    internal string CurrentScreen => Localize("Current screen", "現在の画面", "当前画面");
    internal string Typing => Localize("Enter the content needed for this step.", "この手順に必要な内容を入力します。", "输入本步骤需要的内容。");
    internal string TypingIn => Localize("Enter the required content in “{0}”.", "「{0}」に必要な内容を入力します。", "在「{0}」中输入所需内容。");
    internal string Delete => Localize("Remove the unwanted entered text.", "不要な入力内容を削除します。", "删除不需要的输入内容。");
    internal string DeleteFrom => Localize("Remove the unwanted text from “{0}”.", "「{0}」から不要な内容を削除します。", "删除「{0}」中不需要的内容。");
    internal string Manual => Localize("Keep this screen as an explanatory step.", "この画面を説明用の手順として残します。", "保留此画面作为说明步骤。");
    /// <summary>
    /// {0} takes the key combination. The five variants below keep the same slot and differ only in
    /// the stated purpose.
    /// </summary>
    internal string Shortcut => Localize("Press {0} to perform this action.", "{0} を押してこの操作を実行します。", "按下 {0} 执行此操作。");
    internal string SaveShortcut => Localize("Press {0} to save the current changes.", "{0} を押して現在の変更を保存します。", "按下 {0} 保存当前更改。");
    internal string CopyShortcut => Localize("Press {0} to copy the selection.", "{0} を押して選択内容をコピーします。", "按下 {0} 复制所选内容。");
    internal string PasteShortcut => Localize("Press {0} to paste the content.", "{0} を押して内容を貼り付けます。", "按下 {0} 粘贴内容。");
    internal string UndoShortcut => Localize("Press {0} to undo the previous action.", "{0} を押して直前の操作を取り消します。", "按下 {0} 撤销上一步操作。");
    internal string RedoShortcut => Localize("Press {0} to redo the previous action.", "{0} を押して直前の操作をやり直します。", "按下 {0} 重做上一步操作。");
    internal string Dwell => Localize("Review the current screen before continuing.", "続行する前に現在の画面を確認します。", "查看当前界面，确认下一步操作前的状态。");
    internal string DwellAt => Localize("Review “{0}” and confirm the screen state.", "「{0}」を確認し、画面の状態を把握します。", "查看「{0}」相关内容，确认界面状态。");
    /// <summary>
    /// {0} takes a whole instruction clause, which in English follows "and".
    /// </summary>
    internal string FromTitle => Localize("Follow the screenshot and {0}.", "スクリーンショットの通りに、{0}。", "按截图所示，{0}。");
    internal string Drag => Localize("Drag the item {0}.", "対象を{0}へドラッグします。", "{0}拖动对象。");
    /// <summary>
    /// The argument order differs from the reading order: {0} is the direction and {1} is the item
    /// label. English therefore shows the label first, while Chinese puts the direction first.
    /// </summary>
    internal string DragFrom => Localize("Drag “{1}” {0}.", "「{1}」を{0}へドラッグします。", "{0}拖动「{1}」。");
    /// <summary>
    /// {0} is the dragged item, {1} the direction and {2} the drop target. The Japanese text places
    /// the direction just before the target.
    /// </summary>
    internal string DragTo => Localize("Drag “{0}” {1} onto “{2}”.", "「{0}」を{1}の「{2}」までドラッグします。", "将「{0}」{1}拖到「{2}」。");
    /// <summary>
    /// The Chinese fragments already carry their directional prefix, because the Chinese drag
    /// templates place {0} directly before the verb.
    /// </summary>
    internal string Up => Localize("up", "上", "向上");
    internal string Down => Localize("down", "下", "向下");
    internal string Left => Localize("left", "左", "向左");
    internal string Right => Localize("right", "右", "向右");
    internal string UpLeft => Localize("up and left", "左上", "向左上方");
    internal string UpRight => Localize("up and right", "右上", "向右上方");
    internal string DownLeft => Localize("down and left", "左下", "向左下方");
    internal string DownRight => Localize("down and right", "右下", "向右下方");
}
