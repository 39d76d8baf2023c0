/*
 * Builds size-prefixed, big-endian binary atoms as byte arrays: Atom writes an 8-byte header of
 * total length and four-character type, then copies the payload parts, which U32 and U64 encode
 * from integers.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;

namespace ValteVik.Windows.Project;

static class IsoMediaAtoms {
    internal const int MaximumIndexBytes = 32 * 1048576;
    /// <summary>
    /// The first four ASCII bytes are read big-endian as one uint; text shorter than four bytes
    /// throws.
    /// </summary>
    internal static uint FourCC(string text) => BinaryPrimitives.ReadUInt32BigEndian(Encoding.ASCII.GetBytes(text));
    internal static byte[] Atom(string type, params byte[][] payload) => Atom(FourCC(type), payload);
    internal static byte[] Atom(uint type, params byte[][] payload) {
        byte[] atom = new byte[8 + payload.Sum(static part => part.Length)];
        // The length counts the header itself, e.g. one 12-byte payload gives 20.
        BinaryPrimitives.WriteUInt32BigEndian(atom, (uint)atom.Length);
        BinaryPrimitives.WriteUInt32BigEndian(atom.AsSpan(4), type);
        int offset = 8;
        foreach (byte[] part in payload) { part.CopyTo(atom, offset); offset += part.Length; }
        return atom;
    }
    internal static byte[] U32(params uint[] values) {
        byte[] bytes = new byte[values.Length * 4];
        // Each value takes four bytes at index * 4, in order.
        for (int index = 0; index < values.Length; index++) { BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(index * 4), values[index]); }
        return bytes;
    }
    internal static byte[] U64(params ulong[] values) {
        byte[] bytes = new byte[values.Length * 8];
        for (int index = 0; index < values.Length; index++) { BinaryPrimitives.WriteUInt64BigEndian(bytes.AsSpan(index * 8), values[index]); }
        return bytes;
    }
}
