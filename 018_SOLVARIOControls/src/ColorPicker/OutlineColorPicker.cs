/*
 * Exposes an outline colour picker's line weight, dash style, arrow type and two on/off switches
 * for arrows and dashes as WPF dependency properties, and mirrors them into an
 * OutlineColorPickerModel. The static constructor registers each property with a change callback
 * that forwards the new value to a private handler. Each handler copies the value into Model only
 * once the base class's _isInitialized flag is set, and OnApplyTemplate copies all five in one
 * pass. The model writes Weight, Dash and Arrow back onto the control, so those three values can
 * travel in either direction.
 */
using System.Windows.Controls.Primitives;
using SOLVARIO.UI.Data;
using System.Windows;
using System.Windows.Media;

namespace SOLVARIO.Controls.ColorPicker
{
  public class OutlineColorPicker : ColorPickerBase
  {
    public static readonly DependencyProperty IsArrowsEnabledProperty; 
    public static readonly DependencyProperty IsDashesEnabledProperty;
    public static readonly DependencyProperty WeightProperty;
    public static readonly DependencyProperty DashProperty;
    public static readonly DependencyProperty ArrowProperty;

    static OutlineColorPicker()
    {
      // Default false; the callback casts the sender back to this control and passes on only the
      // new value.
      var propMetadata = new PropertyMetadata(false, (o, args) =>
      {
        var control = (OutlineColorPicker)o;
        control.OnIsArrowsEnabledChanged((bool)args.NewValue);
      });

      IsArrowsEnabledProperty = DependencyProperty.Register("IsArrowsEnabled", typeof(bool), typeof(OutlineColorPicker), propMetadata);

      propMetadata = new PropertyMetadata(false, (o, args) =>
      {
        var control = (OutlineColorPicker)o;
        control.OnIsDashesEnabledChanged((bool)args.NewValue);
      });

      IsDashesEnabledProperty = DependencyProperty.Register("IsDashesEnabled", typeof(bool), typeof(OutlineColorPicker), propMetadata);

      // The default must be the double literal 0.0, because Register checks the default against
      // typeof(double) and an int 0 would be rejected.
      propMetadata = new PropertyMetadata(0.0, (o, args) =>
      {
        var control = (OutlineColorPicker)o;
        control.OnWeightChanged((double)args.OldValue, (double)args.NewValue);
      });

      WeightProperty = DependencyProperty.Register("Weight", typeof(double), typeof(OutlineColorPicker), propMetadata);

      // The default dash is the WPF solid dash style converted to the UI data type, created once
      // here and shared as the default by every instance.
      var defaultUIStyle = UIMediaTransformer.ToUIMedia(DashStyles.Solid);
      propMetadata = new PropertyMetadata(defaultUIStyle, (o, args) =>
      {
        var control = (OutlineColorPicker)o;
        control.OnDashChanged((UIMediaDashStyle)args.OldValue, (UIMediaDashStyle)args.NewValue);
      });

      DashProperty = DependencyProperty.Register("Dash", typeof(UIMediaDashStyle), typeof(OutlineColorPicker), propMetadata);

      // Defaults to no arrow; unlike the two flag callbacks, this one and the Weight and Dash
      // callbacks also pass the old value, which the handlers ignore.
      propMetadata = new PropertyMetadata(UIMediaArrowType.None, (o, args) =>
      {
        var control = (OutlineColorPicker)o;
        control.OnArrowChanged((UIMediaArrowType)args.OldValue, (UIMediaArrowType)args.NewValue);
      });

      ArrowProperty = DependencyProperty.Register("Arrow", typeof(UIMediaArrowType), typeof(OutlineColorPicker), propMetadata);

      // Makes WPF look up a style keyed by OutlineColorPicker rather than the base type, and that
      // style supplies the template whose application triggers OnApplyTemplate.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(OutlineColorPicker), new FrameworkPropertyMetadata(typeof(OutlineColorPicker)));
    }

    [System.ComponentModel.Category("ColorPicker Outline")]
    public double Weight
    {
      get
      {
        return (double)GetValue(WeightProperty);
      }
      set
      {
        SetValue(WeightProperty, value);
      }
    }

    [System.ComponentModel.Category("ColorPicker Outline")]
    public UIMediaDashStyle Dash
    {
      get
      {
        return (UIMediaDashStyle)GetValue(DashProperty);
      }
      set
      {
        SetValue(DashProperty, value);
      }
    }

    [System.ComponentModel.Category("ColorPicker Outline")]
    public bool IsArrowsEnabled
    {
      get
      {
        return (bool)GetValue(IsArrowsEnabledProperty);
      }
      set
      {
        SetValue(IsArrowsEnabledProperty, value);
      }
    }

    [System.ComponentModel.Category("ColorPicker Outline")]
    public bool IsDashesEnabled
    {
      get
      {
        return (bool)GetValue(IsDashesEnabledProperty);
      }
      set
      {
        SetValue(IsDashesEnabledProperty, value);
      }
    }

    [System.ComponentModel.Category("ColorPicker Outline")]
    public UIMediaArrowType Arrow
    {
      get
      {
        return (UIMediaArrowType)GetValue(ArrowProperty);
      }
      set
      {
        SetValue(ArrowProperty, value);
      }
    }

    /// <summary>
    /// Hides base.Model with a typed view; the cast expects the model created by GetViewModel
    /// below.
    /// </summary>
    public new OutlineColorPickerModel Model
    {
      get
      {
        return (OutlineColorPickerModel)base.Model;
      }
    }

    protected override ColorPickerBaseModel GetViewModel()
    {
      return new OutlineColorPickerModel();
    }

    /// <summary>
    /// Pushes Weight, Dash, Arrow, IsArrowsEnabled and IsDashesEnabled into the model once the
    /// template is applied, because changes made before then are dropped by the _isInitialized guards.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      Model.Weight = Weight;
      Model.Dash = Dash;
      Model.Arrow = Arrow;
      Model.IsArrowsEnabled = IsArrowsEnabled;
      Model.IsDashesEnabled = IsDashesEnabled;
    }

    /// <summary>
    /// Before _isInitialized is set the change is dropped here and picked up later by
    /// OnApplyTemplate. Once it is set, Model.Weight writes the same value back to Weight. WPF
    /// skips the callback when the value is unchanged, so the round trip ends after one pass.
    /// </summary>
    private void OnWeightChanged(double oldValue, double newValue)
    {
      if (!_isInitialized) return;

      Model.Weight = newValue;
    }

    private void OnDashChanged(UIMediaDashStyle oldValue, UIMediaDashStyle newValue)
    {
      if (!_isInitialized) return;

      Model.Dash = newValue;
    }

    private void OnArrowChanged(UIMediaArrowType oldValue, UIMediaArrowType newValue)
    {
      if (!_isInitialized) return;

      Model.Arrow = newValue;
    }

    /// <summary>
    /// Unlike Weight, Dash and Arrow, the model keeps this flag without writing it back to the
    /// control.
    /// </summary>
    private void OnIsArrowsEnabledChanged(bool newValue)
    {
      if (!_isInitialized) return;

      Model.IsArrowsEnabled = newValue;
    }

    private void OnIsDashesEnabledChanged(bool newValue)
    {
      if (!_isInitialized) return;

      Model.IsDashesEnabled = newValue;
    }
  }
}
