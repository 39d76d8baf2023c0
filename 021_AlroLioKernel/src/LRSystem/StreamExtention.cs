/*
 * Copies the rest of a source stream into a destination. Two overloads work directly on a
 * MemoryStream's internal buffer instead of an intermediate array.
 */
using System.IO;

namespace AlroLio.Kernel.LRSystem {
    public static class StreamExtention {
        public static void CopyTo(this Stream src, Stream dest) {
            // The buffer is the remaining length capped at 0x2000 bytes. At the end of a seekable
            // stream it is 0, Read returns 0 and the loop stops.
            var size = (src.CanSeek) ? System.Math.Min((int) (src.Length - src.Position), 0x2000) : 0x2000;
            var buffer = new byte[size];
            int n;
            do {
                n = src.Read(buffer, 0, buffer.Length);
                dest.Write(buffer, 0, n);
            } while (n != 0);
        }

        public static void CopyTo(this MemoryStream src, Stream dest) {
            dest.Write(src.GetBuffer(), (int) src.Position, (int) (src.Length - src.Position));
        }

        public static void CopyTo(this Stream src, MemoryStream dest) {
            if (src.CanSeek) {
                var pos = (int) dest.Position;
                // Example: dest at 10 with 100 bytes left in src gives length 110, and the bytes
                // land at 10 to 109.
                var length = (int) (src.Length - src.Position) + pos;
                dest.SetLength(length);

                while (pos < length)
                    pos += src.Read(dest.GetBuffer(), pos, length - pos);
                dest.Position = length;
            } else
                src.CopyTo((Stream) dest);
        }
    }
}
