/*
 * Untyped holders of two, three or four values. Every item is a settable object, so readers must
 * cast each value to its actual type.
 */
namespace SOLVARIO.Controls.UITuples
{
    public class UITuple2
    {
        public object Item1 { get; set; }
        public object Item2 { get; set; }
    }

    public class UITuple3
    {
        public object Item1 { get; set; }
        public object Item2 { get; set; }
        public object Item3 { get; set; }
    }    
    
    public class UITuple4
    {
        public object Item1 { get; set; }
        public object Item2 { get; set; }
        public object Item3 { get; set; }
        public object Item4 { get; set; }
    }
}
