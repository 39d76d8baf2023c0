using System.Collections.Generic;
using System.Windows.Input;

namespace SOLVARIO.Common.Localization
{
    /// <summary>Wording of a click on one kind of control, per mouse button.</summary>
    public class RecordingMouseAction<T>
    {
        public T Left { get; set; }
        public T Right { get; set; }
        public T Middle { get; set; }

        public T GetByMouseButton(MouseButton button)
        {
            // Any button other than Right or Middle, including the extra mouse buttons, gets the
            // Left text.
            return button == MouseButton.Right ? Right : button == MouseButton.Middle ? Middle : Left;
        }
    }

    /// <summary>Templates use {name}, {type} and {window}.</summary>
    public class RecordingClickAction : RecordingMouseAction<string>
    {
        /// <summary>
        /// For example, verb "Click" with what "the \"{name}\" button" gives Left "Click the
        /// \"{name}\" button" and Right "Right-click the \"{name}\" button".
        /// </summary>
        public RecordingClickAction(string verb, string what)
        {
            Left = verb + " " + what;
            // Only the Right and Middle forms lower-case the verb after their prefix.
            Right = "Right-" + verb.ToLowerInvariant() + " " + what;
            Middle = "Middle-" + verb.ToLowerInvariant() + " " + what;
        }
    }

    public class RecordingCheckboxAction : RecordingMouseAction<RecordingCheckboxAction.ClickAction>
    {
        public class ClickAction
        {
            public string Checked { get; set; }
            public string Unchecked { get; set; }
            public string Intermidiate { get; set; }
        }
    }

    public class RecordingRadioButtonAction : RecordingMouseAction<RecordingRadioButtonAction.ClickAction>
    {
        public class ClickAction
        {
            public string Checked { get; set; }
        }
    }

    public class RecordingComboboxAction : RecordingMouseAction<RecordingComboboxAction.ClickAction>
    {
        public class ClickAction
        {
            public string Click { get; set; }
            public string Select { get; set; }
        }
    }

    public class RecordingListAction : RecordingMouseAction<RecordingListAction.ClickAction>
    {
        public class ClickAction
        {
            public string Click { get; set; }
            public string Select { get; set; }
        }
    }

    public class RecordingText
    {
        public string Text { get; set; }
    }

    /// <summary>Step texts for recorded clicks in one language.</summary>
    public class RecordingResource
    {
        public RecordingClickAction Unknown { get; set; }
        public RecordingText InWindow { get; set; }
        public RecordingCheckboxAction Checkbox { get; set; }
        public RecordingRadioButtonAction RadioButton { get; set; }
        public RecordingClickAction Hyperlink { get; set; }
        public RecordingClickAction MenuItem { get; set; }
        public RecordingClickAction TabItem { get; set; }
        public RecordingClickAction Button { get; set; }
        public RecordingComboboxAction Combobox { get; set; }
        public RecordingListAction List { get; set; }
    }

    /// <summary>The recording texts by language key ("en").</summary>
    public class LocalizationService
    {
        public LocalizationService()
        {
            Recording = new Dictionary<string, RecordingResource>();
        }

        public Dictionary<string, RecordingResource> Recording { get; protected set; }

        /// <summary>
        /// This must run before GetRecording; until it does, the dictionary is empty and
        /// GetRecording returns null. Calling it again replaces the "en" entry.
        /// </summary>
        public void Initialize()
        {
            // Appended to every template, so every step text ends with the window name.
            const string inWindow = " in \"{window}\"";
            var checkbox = new RecordingCheckboxAction();
            var radio = new RecordingRadioButtonAction();
            var combo = new RecordingComboboxAction();
            var list = new RecordingListAction();
            // Each verb fills one mouse-button slot of all four actions. The verb strings must
            // match the comparisons below exactly.
            foreach (var verb in new[] { "Click", "Right-click", "Middle-click" })
            {
                var c = new RecordingCheckboxAction.ClickAction { Checked = verb + " to check \"{name}\"" + inWindow, Unchecked = verb + " to uncheck \"{name}\"" + inWindow, Intermidiate = verb + " \"{name}\"" + inWindow };
                var r = new RecordingRadioButtonAction.ClickAction { Checked = verb + " to select \"{name}\"" + inWindow };
                var cb = new RecordingComboboxAction.ClickAction { Click = verb + " the \"{name}\" {type}" + inWindow, Select = verb + " to select \"{name}\"" + inWindow };
                var l = new RecordingListAction.ClickAction { Click = verb + " the \"{name}\" {type}" + inWindow, Select = verb + " to select \"{name}\"" + inWindow };
                // The final else takes "Middle-click" and any other verb, so a misspelled verb
                // would land in Middle.
                if (verb == "Click") { checkbox.Left = c; radio.Left = r; combo.Left = cb; list.Left = l; }
                else if (verb == "Right-click") { checkbox.Right = c; radio.Right = r; combo.Right = cb; list.Right = l; }
                else { checkbox.Middle = c; radio.Middle = r; combo.Middle = cb; list.Middle = l; }
            }
            // Only "en" is registered, and it is also the fallback in GetRecording.
            Recording["en"] = new RecordingResource
            {
                Unknown = new RecordingClickAction("Click", "\"{name}\" {type}" + inWindow),
                Checkbox = checkbox,
                RadioButton = radio,
                Hyperlink = new RecordingClickAction("Click", "the \"{name}\" link" + inWindow),
                MenuItem = new RecordingClickAction("Click", "the \"{name}\" menu item" + inWindow),
                TabItem = new RecordingClickAction("Click", "the \"{name}\" tab" + inWindow),
                Button = new RecordingClickAction("Click", "the \"{name}\" button" + inWindow),
                Combobox = combo,
                List = list
            };
        }

        /// <summary>The texts for a language key, English when the key is unknown.</summary>
        public RecordingResource GetRecording(string key)
        {
            RecordingResource resource;
            // A null key skips the lookup, because Dictionary.TryGetValue throws on a null key.
            if (key != null && Recording.TryGetValue(key, out resource)) return resource;
            RecordingResource english;
            return Recording.TryGetValue("en", out english) ? english : null;
        }
    }
}
