/*
 * Holds an OutlineColorPicker's outline settings and raises PropertyChanged for each of them. The
 * Weight, Dash and Arrow setters also write onto the owning control's dependency properties, while
 * the two enable flags go through the base Set helper and stay on the model.
 */
using SOLVARIO.UI.Data;

namespace SOLVARIO.Controls.ColorPicker
{
  public class OutlineColorPickerModel : ColorPickerBaseModel
  {
    private double _weight;
    private UIMediaDashStyle _dash;
    private UIMediaArrowType _arrow;
    private bool _isArrowsEnabled;
    private bool _isDashesEnabled;

    public double Weight
    {
      get
      {
        return _weight;
      }
      set
      {
        _weight = value;

        // When the control is initialized and its value differs, the control's callback sets this
        // property again with the same value. That second write stops at the control, so
        // PropertyChanged is raised twice.
        Control.Weight = value;

        RaisePropertyChanged("Weight");
      }
    }

    public UIMediaDashStyle Dash
    {
      get
      {
        return _dash;
      }
      set
      {
        _dash = value;

        Control.Dash = value;

        RaisePropertyChanged("Dash");
      }
    }

    public UIMediaArrowType Arrow
    {
      get
      {
        return _arrow;
      }
      set
      {
        _arrow = value;

        Control.Arrow = value;

        RaisePropertyChanged("Arrow");
      }
    }

    public bool IsArrowsEnabled
    {
      get
      {
        return _isArrowsEnabled;
      }
      set
      {
        Set("IsArrowsEnabled", ref _isArrowsEnabled, value);
      }
    }

    public bool IsDashesEnabled
    {
      get
      {
        return _isDashesEnabled;
      }
      set
      {
        Set("IsDashesEnabled", ref _isDashesEnabled, value);
      }
    }

    /// <summary>
    /// Typed view of base.Control, which the setters above need in order to reach the outline
    /// properties.
    /// </summary>
    protected new OutlineColorPicker Control
    {
      get
      {
        return (OutlineColorPicker)base.Control;
      }
    }
  }
}
