using System;

namespace SOLVARIO.Common.Data {
    /// <summary>Colour of a document item, as bytes.</summary>
    [Serializable]
    public struct MediaColor {
        /// <summary>
        /// Chaining to this() zero-fills the struct, so older language rules allow the
        /// auto-properties to be assigned in the constructor.
        /// </summary>
        public MediaColor(byte r, byte g, byte b, byte a) : this() {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }
    }

    [Serializable]
    public struct MediaPoint {
        public MediaPoint(int x, int y) : this() {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    [Serializable]
    public struct MediaSize {
        public static readonly MediaSize Empty = new MediaSize(0, 0);

        public MediaSize(int width, int height) : this() {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Empty only when both sides are zero. A 0×5 size is not empty.
        /// </summary>
        public bool IsEmpty { get { return Width == 0 && Height == 0; } }
    }

    [Serializable]
    public struct MediaRect {
        public MediaRect(int x, int y, int width, int height) : this() {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public MediaRect(MediaPoint location, MediaSize size) : this(location.X, location.Y, size.Width, size.Height) { }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Left { get { return X; } }
        public int Top { get { return Y; } }
        /// <summary>
        /// Derived from X and Width, so X 10 with Width 5 gives Right 15. Bottom works the same way
        /// from Y and Height.
        /// </summary>
        public int Right { get { return X + Width; } }
        public int Bottom { get { return Y + Height; } }
        /// <summary>
        /// Location and Size are computed copies. To move or resize, change X, Y, Width or Height.
        /// </summary>
        public MediaPoint Location { get { return new MediaPoint(X, Y); } }
        public MediaSize Size { get { return new MediaSize(Width, Height); } }
    }

    /// <summary>Author of a document.</summary>
    public class DocumentAuthor {
        public DocumentAuthor(string name) {
            Name = name;
        }

        public string Name { get; set; }
    }
}
