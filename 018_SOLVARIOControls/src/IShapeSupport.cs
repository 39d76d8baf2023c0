namespace SOLVARIO.Controls
{
    /// <summary>
    /// Which shape options (fill, outline, dash, arrow, effect, arrange) a drawing accepts.
    /// </summary>
    public interface IShapeSupport
    {
        bool Applyable { get; }
        bool ArrowSupport { get; }
        bool OutlineSupport { get; }
        bool FillSupport { get; }
        bool EffectSupport { get; }
        bool ArrangeSupport { get; }
        bool DashSupport { get; }
    }
}
