/*
 * View model for a color picker control. Initialize registers named commands and events, then
 * fills the theme and standard palettes. The "color.icon" value holds the color shown on the
 * picker's icon. Color-changed and no-fill store their color there and pass it to the control's
 * ChangeSelectedColor with true. Color-selected and picker-closed call ChangeSelectedColor with
 * false, and the close case re-sends the stored icon color. Control must be assigned before any
 * handler runs, because every command and event handler except DoMore dereferences it.
 */
using SOLVARIO.Controls.ColorPicker;
using Se7enRedLines.UI.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SOLVARIO.Controls.ColorPicker
{
    public class ColorPickerBaseModel : ViewModel
    {
        /// <summary>
        /// Transparent doubles as the no-fill marker, so a transparent pick cannot be told apart
        /// from no-fill.
        /// </summary>
        public readonly Color NoFillColor = Colors.Transparent;
        /// <summary>
        /// Key of the icon color in the view model's value store. The key is read back by
        /// OnPickerClosed.
        /// </summary>
        public const string ValueColorIcon = "color.icon";

        public const string CommandNoFill = "color.nofill";
        public const string CommandSelect = "color.select";
        public const string CommandMore = "color.more";
        public const string CommandClose = "picker.close";

        public const string EventColorChanged = "color.changed";
        public const string EventColorSelected = "color.selected";
        public const string EventColorSelectedNoFill = "color.selectednofill";
        public const string EventPickerClosed = "picker.closed";

        public ColorPickerBaseModel()
        {
            RecentColors = new ObservableCollection<Color>();
        }

        Color[] _themeBaseColors;
        public Color[] ThemeBaseColors
        {
            get { return _themeBaseColors; }
            set { Set("ThemeBaseColors", ref _themeBaseColors, value); }
        }

        Color[] _themeColors;
        public Color[] ThemeColors
        {
            get { return _themeColors; }
            set { Set("ThemeColors", ref _themeColors, value); }
        }

        Color[] _standardColors;
        public Color[] StandardColors
        {
            get { return _standardColors; }
            set { Set("StandardColors", ref _standardColors, value); }
        }      

        /// <summary>
        /// Starts empty at runtime; InitializeDesignTime replaces it with a fixed sample list.
        /// </summary>
        public ObservableCollection<Color> RecentColors { get; protected set; }        

        protected internal ColorPickerBase Control { get; set; }

        /// <summary>
        /// Re-declares Dispatcher with a public getter and setter that pass straight through to the
        /// base property.
        /// </summary>
        public new System.Windows.Threading.Dispatcher Dispatcher { get { return base.Dispatcher; } set { base.Dispatcher = value; } }

        protected override void Initialize()
        {
            base.Initialize();

            AddCommand(CommandNoFill, DoNoFill);
            AddCommand(CommandSelect, DoSelect);
            AddCommand(CommandMore, DoMore, false, true);
            AddCommand(CommandClose, DoClose);

            this.AddEvent<Color>(EventColorChanged, OnColorChanged);
            this.AddEvent<Color>(EventColorSelected, OnColorSelected);
            // No-fill selection reuses OnColorSelected, so unlike DoNoFill it leaves the icon
            // value unchanged and passes false.
            AddEvent(EventColorSelectedNoFill, () => OnColorSelected(NoFillColor));
            AddEvent(EventPickerClosed, OnPickerClosed);

            // Palettes are filled after registration, so the palette properties raise their change
            // notifications through Set.
            InitializeColors();
        }

        private void DoClose()
        {
            Control.IsOpen = false;
        }

        void DoMore()
        {

        }

        void DoSelect()
        {
            Control.RefreshSelectedColor();
        }

        /// <summary>
        /// Sends the last icon color back to the control, so the selection returns to what the icon
        /// shows.
        /// </summary>
        void OnPickerClosed()
        {
            Color color = GetValue<Color>(ValueColorIcon);
            Control.ChangeSelectedColor(color, false);
        }

        /// <summary>
        /// The icon is updated before the control is told, so the control sees the new icon value.
        /// </summary>
        void OnColorChanged(Color color)
        {
            SetValue(ValueColorIcon, color);
            Control.ChangeSelectedColor(color, true);
        }

        void OnColorSelected(Color color)
        {
            Control.ChangeSelectedColor(color, false);
        }

        void DoNoFill()
        {
            SetValue(ValueColorIcon, NoFillColor);
            Control.ChangeSelectedColor(NoFillColor, true);
        }

        /// <summary>
        /// Entry point for the control; it only updates the icon and does not call back into
        /// Control, so no notification loop forms.
        /// </summary>
        public void OnSelectedColorChanged(Color oldValue, Color newValue)
        {
            SetValue(ValueColorIcon, newValue);
        }

        void InitializeColors()
        {
            // addA keeps R, G and B and replaces alpha: Colors.Red with 0x40 gives #40FF0000,
            // alpha 64 of 255; 0x7F is 127 and 0xC0 is 192.
            var addA = new Func<Color, byte, Color>((color, a) => Color.FromArgb(a, color.R, color.G, color.B));
            var add7F = new Func<Color, Color>(color => addA(color, 0x7F));
            var add40 = new Func<Color, Color>(color => addA(color, 0x40));
            var addC0 = new Func<Color, Color>(color => addA(color, 0xC0));

            // Left as an empty array rather than null, so bindings iterating it see no items.
            ThemeBaseColors = new Color[0];

            // Thirty entries in three rows of ten (alpha 0x40, 0x7F, then 0xC0), each row in the
            // StandardColors hue order, so entry i matches StandardColors[i % 10].
            ThemeColors = new[]
                { 
                add40(Colors.Black), add40(Colors.Brown), add40(Colors.Red), add40(Colors.Orange), add40(Colors.Yellow), 
                add40(Colors.Green), add40(Colors.LightBlue), add40(Colors.Blue), add40(Colors.Violet), add40(Colors.White),
                add7F(Colors.Black), add7F(Colors.Brown), add7F(Colors.Red), add7F(Colors.Orange), add7F(Colors.Yellow), 
                add7F(Colors.Green), add7F(Colors.LightBlue), add7F(Colors.Blue), add7F(Colors.Violet), add7F(Colors.White),                               
                addC0(Colors.Black), addC0(Colors.Brown), addC0(Colors.Red), addC0(Colors.Orange), addC0(Colors.Yellow), 
                addC0(Colors.Green), addC0(Colors.LightBlue), addC0(Colors.Blue), addC0(Colors.Violet), addC0(Colors.White),                               
            };

            StandardColors = new[]
            { 
                Colors.Black, Colors.Brown, Colors.Red, Colors.Orange, Colors.Yellow, Colors.Green, Colors.LightBlue, Colors.Blue, Colors.Violet, Colors.White
            };
        }

        /// <summary>
        /// Design time skips Initialize, so it sets a sample icon color, palettes and recent colors
        /// but registers no commands or events.
        /// </summary>
        protected override void InitializeDesignTime()
        {
            SetValue(ValueColorIcon, Colors.Aqua);
            InitializeColors();
            RecentColors = new ObservableCollection<Color>(new[] 
            {
                Colors.White, Colors.Black, Colors.Gray, Colors.DarkRed, Colors.Red, Colors.Orange, Colors.Yellow, Colors.Green, Colors.Aqua, Colors.Blue 
            });
        }
    }
}
