/*
 * Abstract serializable snapshot of a graphic that CreateGraphics rebuilds into a live graphic;
 * the constructor that takes a graphic rejects null.
 */
using System;

namespace SOLVARIO.Controls
{
    public abstract class PropertiesGraphicsBase
    {
        public abstract GraphicsBase CreateGraphics();

        protected PropertiesGraphicsBase()
        {
        }

        protected PropertiesGraphicsBase(GraphicsBase g)
        {
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
        }
    }
}
