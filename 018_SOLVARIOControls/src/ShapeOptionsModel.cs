/*
 * Observable view model for a shape's fill, outline, dash, shadow and arrow settings, plus flags
 * for which of these groups can be applied. Map() packs the six style values into a ShapeOptions,
 * and Map(options) copies them back. The applyable flags take part in neither direction.
 */
using System.Windows.Media;
using Bobasoft;
using SOLVARIO.Common.FileSystem.Data;

namespace SOLVARIO.Controls
{
	public class ShapeOptionsModel : ObservableObject
	{
		Color _fillColor;
		Color _outlineColor;
		double _outlineWeight;
		DashStyle _dashStyle;
		ShadowStyle _effectShadow;
		ArrowStyle _arrowStyle;
		private bool _isFillApplyable;
		private bool _isOutlineApplyable;
		private bool _isArrowApplyable;
		private bool _isDashApplyable;
		private bool _isEffectApplyable;
		private bool _isArrangeApplyable;
		private bool _isApplyable;

		/// <summary>
		/// Outline weight starts at 3 and the dash style at solid. The colors and the shadow and
		/// arrow styles keep their type defaults.
		/// </summary>
		public ShapeOptionsModel()
		{
			_outlineWeight = 3;
			_dashStyle = DashStyles.Solid;
			_isArrowApplyable = false;
			_isApplyable = false;
		}

		public Color FillColor
		{
			get { return _fillColor; }
			// The style setters raise PropertyChanged on every set, even when the value is
			// unchanged, while the flag setters below go through SetProperty.
			set { _fillColor = value; RaisePropertyChanged("FillColor"); }
		}

		public Color OutlineColor
		{
			get { return _outlineColor; }
			set { _outlineColor = value; RaisePropertyChanged("OutlineColor"); }
		}

		public double OutlineWeight
		{
			get { return _outlineWeight; }
			set { _outlineWeight = value; RaisePropertyChanged("OutlineWeight"); }
		}

		public DashStyle DashStyle
		{
			get { return _dashStyle; }
			set { _dashStyle = value; RaisePropertyChanged("DashStyle"); }
		}

		public ShadowStyle EffectShadow
		{
			get { return _effectShadow; }
			set { _effectShadow = value; RaisePropertyChanged("EffectShadow"); }
		}

		public ArrowStyle ArrowStyle
		{
			get { return _arrowStyle; }
			set { _arrowStyle = value; RaisePropertyChanged("ArrowStyle"); }
		}

		public bool IsFillApplyable
		{
			get { return _isFillApplyable; }
			set { SetProperty(ref _isFillApplyable, value, "IsFillApplyable"); }
		}

		public bool IsOutlineApplyable
		{
			get { return _isOutlineApplyable; }
			set { SetProperty(ref _isOutlineApplyable, value, "IsOutlineApplyable"); }
		}

		public bool IsArrowApplyable
		{
			get { return _isArrowApplyable; }
			set { SetProperty(ref _isArrowApplyable, value, "IsArrowApplyable"); }
		}

		public bool IsDashApplyable
		{
			get { return _isDashApplyable; }
			set { SetProperty(ref _isDashApplyable, value, "IsDashApplyable"); }
		}

		public bool IsEffectApplyable
		{
			get { return _isEffectApplyable; }
			set { SetProperty(ref _isEffectApplyable, value, "IsEffectApplyable"); }
		}

		public bool IsArrangeApplyable
		{
			get { return _isArrangeApplyable; }
			set { SetProperty(ref _isArrangeApplyable, value, "IsArrangeApplyable"); }
		}

		public bool IsApplyable
		{
			get { return _isApplyable; }
			set { SetProperty(ref _isApplyable, value, "IsApplyable"); }
		}

		public ShapeOptions Map()
		{
            // Arguments follow the ShapeOptions constructor's order, in which the shadow comes
            // before the dash style, unlike the property order here.
            return new ShapeOptions(FillColor, OutlineColor, OutlineWeight, EffectShadow, DashStyle, ArrowStyle);  
		}

		/// <summary>
		/// Each assignment goes through a setter, so one call raises six PropertyChanged
		/// notifications. A null options throws NullReferenceException on the first read.
		/// </summary>
		public void Map(ShapeOptions options)
		{
			FillColor = options.FillColor;
			OutlineColor = options.OutlineColor;
			OutlineWeight = options.OutlineWeight;
			DashStyle = options.DashStyle;
			EffectShadow = options.EffectShadow;
			ArrowStyle = options.ArrowStyle;
		}
	}
}
