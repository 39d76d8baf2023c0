/*
 * Shared state for drawings rendered as lines: stroke colour, thickness, dash pattern and shadow
 * type, each bindable through Set. Subclasses supply all four through the protected constructor.
 * DrawEffects extends the base effect step and adds a drop shadow whose opacity comes from the
 * stroke colour when a shadow type is chosen.
 */
using System;
using enum_WpfColors = System.Windows.Media.Colors; 
using enum_WpfColor = System.Windows.Media.Color;
using enum_WpfDashStyle = System.Windows.Media.DashStyle;

namespace SOLVARIO.UI.Data
{
    /// <summary>
    /// Base class for all line oriented media drawings.
    /// </summary>
    public abstract class UIMediaDrawingLineBase : UIMediaDrawing
    {
        /// <summary>
        /// WPF Color is a struct, so Set compares by value and assigning the same colour raises
        /// nothing.
        /// </summary>
        private System.Windows.Media.Color _stroke;
        private double _strokeThickness;
        private UIMediaDashStyle _strokeDash;
        private UIMediaShadowType _effectShadow;

        protected UIMediaDrawingLineBase(Guid id, enum_WpfColor stroke, double strokeThickness, UIMediaDashStyle strokeDash, UIMediaShadowType effectShadow)
            : base(id)
        {
            _stroke = stroke;
            _strokeThickness = strokeThickness;
            _strokeDash = strokeDash;
            _effectShadow = effectShadow;
        }

        /// <summary>
        /// Achieves or sets the value of line's color.
        /// </summary>
        public enum_WpfColor Stroke
        {
            get { return _stroke; }
            set
            {
                this.Set("Stroke", ref _stroke, value);
            }
        }

        /// <summary>
        /// Achieves or sets the width of the line.
        /// </summary>
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                this.Set("StrokeThickness", ref _strokeThickness, value);
            }
        }

        /// <summary>
        /// Achieves or sets the style of the line. 
        /// </summary>
        public UIMediaDashStyle StrokeDash
        {
            get { return _strokeDash; }
            set
            {
                this.Set("StrokeDash", ref _strokeDash, value);
            }
        }

        public UIMediaShadowType EffectShadow
        {
            get { return _effectShadow; }
            set
            {
                this.Set("EffectShadow", ref _effectShadow, value);
            }
        }

        /// <summary>
        /// The base step runs first. When a shadow is chosen, its result replaces any Effect the
        /// base assigned; with None, Effect is left as the base set it.
        /// </summary>
        public override void DrawEffects()
        {
            base.DrawEffects();

            if (EffectShadow != UIMediaShadowType.None)
            {
                // Fill is passed as Transparent so that GetEffect takes opacity from the stroke's
                // alpha. For example, alpha 128 gives about 0.5, and alpha 255 is capped to 0.7.
                Effect = UIMediaDrawingEffect.GetEffect(EffectShadow, enum_WpfColors.Transparent, this.Stroke );
            }
        }
     }
}
