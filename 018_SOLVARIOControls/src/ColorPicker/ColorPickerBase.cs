/*
 * Base templated WPF control for a color picker. It registers dependency properties for the
 * selected color, open state, two labels and an extra content template, and it looks up its named
 * template parts in OnApplyTemplate. A view model is kept as the root part's DataContext. Selected
 * color changes reach the model only after the template is applied, and not when they come through
 * ChangeSelectedColor. SelectedColorChanged is queued on the dispatcher, and only when a change
 * closes the picker or on a refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SOLVARIO.Controls.ColorPicker
{
	[TemplatePart(Name = "PART_Root", Type = typeof (FrameworkElement))]
	[TemplatePart(Name = "PART_Action", Type = typeof (ButtonBase))]
	[TemplatePart(Name = "PART_Toggle", Type = typeof (ToggleButton))]
	[TemplatePart(Name = "PART_Popup", Type = typeof (Popup))]
	[TemplatePart(Name = "PART_Additional", Type = typeof (ContentPresenter))]
	[TemplatePart(Name = "PART_Border", Type = typeof (Border))]
	public class ColorPickerBase : Control
	{
		public const string PART_ROOT = "PART_Root";
		public const string PART_ACTION = "PART_Action";
		public const string PART_TOGGLE = "PART_Toggle";
		public const string PART_POPUP = "PART_Popup";
		public const string PART_ADDITIONAL = "PART_Additional";
		public const string PART_BORDER = "PART_Border";

		private FrameworkElement _partRoot;
		private ButtonBase _partAction;
		private ToggleButton _partToggle;
		private Popup _partPopup;
		private ContentPresenter _partAdditional;
		private Border _partBorder;

		public static readonly DependencyProperty SelectedColorProperty;
		public static readonly DependencyProperty IsOpenProperty;
		public static readonly DependencyProperty TextProperty;
		public static readonly DependencyProperty ActionTextProperty;
		public static readonly DependencyProperty AdditionalContentProperty;

		/// <summary>
		/// Set only after the template parts and model exist. Until then OnSelectedColorChanged
		/// ignores changes, because Model reads _partRoot, which is still null.
		/// </summary>
		protected bool _isInitialized;

		static ColorPickerBase()
		{
			SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof (Color), typeof (ColorPickerBase),
				new PropertyMetadata(default(Color),
					(o, args) => ((ColorPickerBase) o).OnSelectedColorChanged((Color) args.OldValue, (Color) args.NewValue)));
			IsOpenProperty = DependencyProperty.Register("IsOpen", typeof (bool), typeof (ColorPickerBase),
				new PropertyMetadata(false, (o, args) => ((ColorPickerBase) o).OnIsOpenChanged((bool) args.OldValue, (bool) args.NewValue)));
			TextProperty = DependencyProperty.Register("Text", typeof (string), typeof (ColorPickerBase), new PropertyMetadata("Text"));
			ActionTextProperty = DependencyProperty.Register("ActionText", typeof (string), typeof (ColorPickerBase), new PropertyMetadata("Action"));
			AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof (DataTemplate), typeof (ColorPickerBase), new PropertyMetadata(null));

			DefaultStyleKeyProperty.OverrideMetadata(typeof (ColorPickerBase), new FrameworkPropertyMetadata(typeof (ColorPickerBase)));
		}

		/// <summary>
		/// True only inside ChangeSelectedColor, so the property callback does not pass that change
		/// back to Model.
		/// </summary>
		bool _changing;

		[Category("ColorPicker")]
		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		[Category("ColorPicker")]
		public bool IsOpen
		{
			get { return (bool) GetValue(IsOpenProperty); }
			set { SetValue(IsOpenProperty, value); }
		}

		[Category("ColorPicker")]
		public string ActionText
		{
			get { return (string) GetValue(ActionTextProperty); }
			set { SetValue(ActionTextProperty, value); }
		}

		[Category("ColorPicker")]
		public string Text
		{
			get { return (string) GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		[Category("ColorPicker")]
		public DataTemplate AdditionalContent
		{
			get { return (DataTemplate) GetValue(AdditionalContentProperty); }
			set { SetValue(AdditionalContentProperty, value); }
		}

		/// <summary>
		/// Stored as the DataContext of the root part, so both accessors need an applied template.
		/// Assigning the current instance again does nothing. A new model is linked to this control
		/// and its dispatcher and initialized before the old one is detached.
		/// </summary>
		public ColorPickerBaseModel Model
		{
			get { return (ColorPickerBaseModel) _partRoot.DataContext; }
			set
			{
				if (_partRoot.DataContext != value)
				{
					var oldValue = _partRoot.DataContext as ColorPickerBaseModel;
					if (value != null)
					{
						value.Control = this;
						value.Dispatcher = Dispatcher;
						value.InitializeInternal();
					}
					if (oldValue != null)
					{
						oldValue.Control = null;
					}
					_partRoot.DataContext = value;
				}
			}
		}

		public event EventHandler SelectedColorChanged;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_partRoot = GetTemplateChild<FrameworkElement>(PART_ROOT);
			_partAction = GetTemplateChild<ButtonBase>(PART_ACTION);
			_partToggle = GetTemplateChild<ToggleButton>(PART_TOGGLE);
			_partPopup = GetTemplateChild<Popup>(PART_POPUP);
			_partAdditional = GetTemplateChild<ContentPresenter>(PART_ADDITIONAL);
			_partBorder = GetTemplateChild<Border>(PART_BORDER);

			// The model must be attached before _isInitialized is set. The forced call with equal
			// old and new values then hands the model any color set before the template was
			// applied.
			Model = GetViewModel();
			_isInitialized = true;
			OnSelectedColorChanged(SelectedColor, SelectedColor);
		}

		protected T GetTemplateChild<T>(string childName) where T : class
		{
			return GetTemplateChild(childName) as T;
		}

		/// <summary>
		/// Derived pickers override this to supply their own model type.
		/// </summary>
		protected virtual ColorPickerBaseModel GetViewModel()
		{
			return new ColorPickerBaseModel();
		}

		private void OnIsOpenChanged(bool oldValue, bool newValue)
		{
		}

		/// <summary>
		/// Sets the color with _changing raised, so the model is not notified. SelectedColorChanged
		/// fires only when closePicker is true, which also unchecks the toggle.
		/// </summary>
		protected internal void ChangeSelectedColor(Color color, bool closePicker = false)
		{
			_changing = true;
			SelectedColor = color;
			if (closePicker)
			{
				_partToggle.IsChecked = false;
				RaiseSelectedColorChanged();
			}
			_changing = false;
		}

		private void RaiseSelectedColorChanged()
		{
			// Handlers run later on the dispatcher, not inside the current property change. The
			// null check happens when the queued action runs.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (SelectedColorChanged != null)
					SelectedColorChanged(this, EventArgs.Empty);
			}));
		}

		protected internal void RefreshSelectedColor()
		{
			// Setting Transparent and then the old color fires the change callback twice, so the
			// model receives a color it already has. If the color is already Transparent, neither
			// set changes the value and no callback fires, but the event is still raised.
			Color color = SelectedColor;
			SelectedColor = Colors.Transparent;
			SelectedColor = color;
			RaiseSelectedColorChanged();
		}

		private void OnSelectedColorChanged(Color oldValue, Color newValue)
		{
			// Skips changes made before the template is applied or made through
			// ChangeSelectedColor.
			if (!_isInitialized || _changing)
				return;
			Model.OnSelectedColorChanged(oldValue, newValue);
		}
	}
}
