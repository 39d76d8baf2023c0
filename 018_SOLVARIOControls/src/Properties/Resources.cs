namespace SOLVARIO.Controls.Properties
{
    /// <summary>
    /// Tool cursors (.cur bytes). The original cursor images are not in the repository: each is a
    /// plain 32x32 crosshair placeholder with its hot spot in the centre.
    /// </summary>
    public class Resources
    {
        private static byte[] _cursor;

        public static byte[] Crop { get { return Cursor; } }
        public static byte[] Line { get { return Cursor; } }
        public static byte[] Sequence { get { return Cursor; } }
        public static byte[] Text { get { return Cursor; } }
        public static byte[] Rectangle { get { return Cursor; } }
        public static byte[] Ellipse { get { return Cursor; } }

        private static byte[] Cursor
        {
            get
            {
                if (_cursor != null) return (byte[])_cursor.Clone();
                // header (6) + entry (16) + BITMAPINFOHEADER (40) + palette (8) + XOR and AND masks (2 x 128)
                var b = new byte[22 + 40 + 8 + 256];
                b[2] = 2; b[4] = 1;
                b[6] = 32; b[7] = 32; b[10] = 15; b[12] = 15;
                b[14] = (byte)(304 & 0xFF); b[15] = (byte)(304 >> 8); b[18] = 22;
                b[22] = 40; b[26] = 32; b[30] = 64; b[34] = 1; b[36] = 1;
                b[66] = b[67] = b[68] = 255;
                for (var i = 0; i < 128; i++) b[198 + i] = 0xFF;
                for (var i = 4; i <= 26; i++)
                {
                    ClearAnd(b, i, 15);
                    ClearAnd(b, 15, i);
                }
                _cursor = b;
                return (byte[])b.Clone();
            }
        }

        // Rows are stored bottom-up; a cleared AND bit with a zero XOR bit draws black.
        private static void ClearAnd(byte[] b, int x, int y)
        {
            b[198 + (31 - y) * 4 + x / 8] &= (byte)~(0x80 >> (x % 8));
        }
    }
}
