/*
 * Parses QuickTime/MP4 box trees from a seekable stream and checks track metadata: edit lists,
 * time scales, durations, track IDs, the data reference and where the first non-empty sample lies.
 * Children walks sibling boxes lazily between two absolute offsets, and Find, Require and Count
 * build on it to locate and size tables. Every primitive read goes through Read, which checks
 * bounds against the box payload and then sets the shared stream's position. Since each read seeks
 * first, box enumeration and field reads can interleave freely, but one reader serves one caller
 * at a time.
 */
using System.Buffers.Binary;

namespace ValteVik.Windows.Project;

/// <summary>
/// Positions are absolute stream offsets: Start is the header's first byte, Payload the first byte
/// after the 8- or 16-byte header, End one past the last byte. The all-zero default is what Find
/// returns for a missing box.
/// </summary>
internal readonly record struct IsoMediaBox(
   uint RawType,
   long Payload,
   long End,
   long Start = 0)
{
   internal long Length => End - Payload;

   /// <summary>
   /// Unpacks RawType big-endian into four characters, e.g. 0x7374636F gives "stco".
   /// </summary>
   internal string Type => string.Create(4, RawType, static (output, raw) =>
   {
      output[0] = (char)(raw >> 24);
      output[1] = (char)(raw >> 16 & 0xff);
      output[2] = (char)(raw >> 8 & 0xff);
      output[3] = (char)(raw & 0xff);
   });
}

internal sealed class IsoMediaReader(
   Stream stream,
   CancellationToken cancellationToken)
{
   internal const int MaximumTableEntries = 4_000_000;
   private readonly Stream source = stream;
   /// <summary>
   /// Counts boxes yielded across every Children call on this reader, so the 65,536 limit covers
   /// all enumerations together, not each one.
   /// </summary>
   private int _boxCount;

   internal CancellationToken CancellationToken { get; } = cancellationToken;

   /// <summary>
   /// The synthetic parent with Payload = start lets header reads use offsets relative to the first
   /// child, while Read's bounds check stops them at end. Example: header 00000010 'free' at 100
   /// gives Payload 108 and End 116, and the next box starts at 116.
   /// </summary>
   internal IEnumerable<IsoMediaBox> Children(long start, long end)
   {
      var parent = new IsoMediaBox(0, start, end);

      while (start < end)
      {
         CancellationToken.ThrowIfCancellationRequested();
         if (++_boxCount > 65_536)
         {
            throw new InvalidDataException("Too many QuickTime boxes.");
         }

         var header = start - parent.Payload;
         long length = UInt32(parent, header);
         var raw = UInt32(parent, header + 4);
         var headerSize = length == 1 ? 16 : 8;

         if (length == 1)
         {
            var extended = UInt64(parent, header + 8);
            if (extended > long.MaxValue)
            {
               throw new InvalidDataException(
                  "Invalid extended QuickTime box size.");
            }

            length = (long)extended;
         }

         if (length == 0)
         {
            length = end - start;
         }

         // A size smaller than its header would put Payload past End.
         if (length < headerSize || length > end - start)
         {
            throw new InvalidDataException(
               "QuickTime box extends beyond its container.");
         }

         yield return new IsoMediaBox(
            raw,
            start + headerSize,
            start + length,
            start);
         start += length;
      }
   }

   /// <summary>
   /// dref entries start after its 4-byte version/flags and 4-byte count; the declared count and
   /// the actual children must both be one, with bit 0 of that entry's flags word set.
   /// </summary>
   internal void RequireLocalDataReference(IsoMediaBox mediaInfo)
   {
      var dataInfo = Require(Require(mediaInfo, "dinf"), "dref");
      var entries = Children(dataInfo.Payload + 8, dataInfo.End).ToArray();
      if (UInt32(dataInfo, 4) != 1 || entries.Length != 1
         || entries[0].Type is not ("url " or "alis")
         || (UInt32(entries[0], 0) & 1) == 0)
      {
         throw new InvalidDataException(
            "The camera track must use media stored inside the recording.");
      }
   }

   /// <summary>
   /// Returns false when stsz lists no samples or all samples are empty; otherwise returns
   /// HasMediaBytes for the first non-empty sample, which is true or throws.
   /// </summary>
   internal bool HasProgressiveSamples(
      IsoMediaBox table,
      IsoMediaBox[] data)
   {
      var sampleSizes = Require(table, "stsz");
      var sampleSize = UInt32(sampleSizes, 4);
      // A non-zero size at payload offset 4 means all samples share it and no table follows, so
      // the stride is 0 and only the count is checked.
      var sampleCount = Count(
         sampleSizes,
         8,
         12,
         sampleSize == 0 ? 4 : 0,
         MaximumTableEntries);
      if (sampleCount == 0)
      {
         return false;
      }

      var offsets = Find(table, "co64");
      var offsetWidth = offsets == default ? 4 : 8;
      offsets = offsets == default ? Require(table, "stco") : offsets;
      var offsetCount = Count(
         offsets,
         4,
         8,
         offsetWidth,
         MaximumTableEntries);
      var chunks = Require(table, "stsc");
      // Each stsc entry is 12 bytes (first chunk, samples per chunk, description index); there
      // cannot be more entries than chunks, and the first must start at chunk 1.
      var chunkCount = Count(chunks, 4, 8, 12, offsetCount);
      if (chunkCount == 0 || UInt32(chunks, 8) != 1)
      {
         throw new InvalidDataException("Missing sample-to-chunk mapping.");
      }

      var chunkIndex = 0;
      var sample = 0;
      var currentSamples = UInt32(chunks, 12);
      for (var chunk = 1; chunk <= offsetCount; ++chunk)
      {
         CancellationToken.ThrowIfCancellationRequested();
         // Example: entries (1,4) and (3,2) give chunks 1 and 2 four samples each and chunk 3
         // onward two.
         if (chunkIndex + 1 < chunkCount
            && UInt32(chunks, 8 + (chunkIndex + 1) * 12) == chunk)
         {
            ++chunkIndex;
            currentSamples = UInt32(chunks, 12 + chunkIndex * 12);
         }

         if (currentSamples == 0 || currentSamples > sampleCount - sample)
         {
            throw new InvalidDataException("Invalid media chunk length.");
         }

         for (uint i = 0; i < currentSamples; ++i, ++sample)
         {
            var size = sampleSize != 0
               ? sampleSize
               : UInt32(sampleSizes, 12 + sample * 4);
            if (size == 0)
            {
               continue;
            }

            // Earlier samples in this chunk were all empty, so this sample begins at the chunk
            // offset itself.
            var entry = 8 + ((long)chunk - 1) * offsetWidth;
            var start = offsetWidth == 8
               ? checked((long)UInt64(offsets, entry))
               : UInt32(offsets, entry);
            return HasMediaBytes(data, start, size);
         }
      }

      if (sample != sampleCount)
      {
         throw new InvalidDataException("Incomplete sample-to-chunk mapping.");
      }

      return false;
   }

   internal static bool HasMediaBytes(
      IsoMediaBox[] data,
      long offset,
      long count)
   {
      var end = checked(offset + count);
      if (!data.Any(box => offset >= box.Payload && end <= box.End))
      {
         throw new InvalidDataException(
            "Samples extend outside the recorded media.");
      }

      return true;
   }

   internal IsoMediaBox Find(IsoMediaBox parent, string type)
   {
      return Children(parent.Payload, parent.End)
         .FirstOrDefault(box => box.Type == type);
   }

   internal IsoMediaBox Require(IsoMediaBox parent, string type)
   {
      var box = Find(parent, type);
      if (box.Length <= 0)
      {
         throw new InvalidDataException(
            "Missing QuickTime " + type + " box.");
      }

      return box;
   }

   /// <summary>
   /// Example: an stco with count 3 at offset 4 needs 8 + 3 * 4 = 20 payload bytes; a stride of 0
   /// checks only the limit and start.
   /// </summary>
   internal int Count(
      IsoMediaBox box,
      long offset,
      long start,
      int stride,
      int maximum)
   {
      var entries = UInt32(box, offset);
      if (entries > maximum || start > box.Length
         || (long)entries * stride > box.Length - start)
      {
         throw new InvalidDataException(
            "QuickTime table exceeds its bounds.");
      }

      return (int)entries;
   }

   /// <summary>
   /// A missing edts makes Find return default, and Find on default enumerates nothing, so the
   /// result is null.
   /// </summary>
   internal MediaTrackEdit[] ReadTrackEdits(IsoMediaBox track)
   {
      var presentation = Find(Find(track, "edts"), "elst");
      if (presentation == default)
      {
         return null;
      }

      var width = Version(presentation) switch
      {
         0 => 4,
         1 => 8,
         _ => throw new InvalidDataException(
            "Unsupported recording edit-list version."),
      };
      // Duration and media time take width bytes each, then a 4-byte rate: 12 bytes per entry in
      // version 0, 20 in version 1.
      var entryWidth = width * 2 + 4;
      var entryCount = Count(
         presentation,
         4,
         8,
         entryWidth,
         32);
      var edits = new MediaTrackEdit[entryCount];
      for (var entry = 0; entry < entryCount; ++entry)
      {
         var offset = 8 + entry * entryWidth;
         var duration = width == 8
            ? UInt64(presentation, offset)
            : UInt32(presentation, offset);
         // Version 0 times are read as signed 32-bit, so 0xFFFFFFFF becomes -1, the only negative
         // accepted; other entries need rate 0x00010000, 1.0 in 16.16 fixed point.
         var media = width == 8
            ? (long)UInt64(presentation, offset + width)
            : unchecked((int)UInt32(presentation, offset + width));
         if (media < -1 || media >= 0
            && UInt32(presentation, offset + width * 2) != 0x0001_0000)
         {
            throw new InvalidDataException(
               "Unsupported recording edit timing.");
         }

         edits[entry] = new(duration, media);
      }

      return edits;
   }

   internal uint TimeScale(IsoMediaBox header)
   {
      // Version/flags and two 4- or 8-byte timestamps precede the time scale, hence offset 12 or
      // 20.
      var value = UInt32(header, TimingOffset(header));
      if (value <= 0)
      {
         throw new InvalidDataException("Missing media time scale.");
      }

      return value;
   }

   internal ulong Duration(IsoMediaBox header)
   {
      return Version(header) == 0
         ? UInt32(header, TimingOffset(header) + 4)
         : UInt64(header, TimingOffset(header) + 4);
   }

   private int TimingOffset(IsoMediaBox header)
   {
      return Version(header) switch
      {
         0 => 12,
         1 => 20,
         _ => throw new InvalidDataException(
            "Unsupported media timing header version."),
      };
   }

   internal uint TrackID(IsoMediaBox track)
   {
      var header = Require(track, "tkhd");
      var offset = Version(header) switch
      {
         0 => 12,
         1 => 20,
         _ => throw new InvalidDataException(
            "Unsupported media track header version."),
      };
      return UInt32(header, offset);
   }

   /// <summary>
   /// The top byte of the first payload word; its low 24 bits are flags.
   /// </summary>
   internal byte Version(IsoMediaBox box)
   {
      return (byte)(UInt32(box, 0) >> 24);
   }

   internal string FourCC(IsoMediaBox box, long offset)
   {
      Span<byte> bytes = stackalloc byte[4];
      Read(box, offset, bytes);
      return System.Text.Encoding.ASCII.GetString(bytes);
   }

   internal uint UInt32(IsoMediaBox box, long offset)
   {
      Span<byte> bytes = stackalloc byte[4];
      Read(box, offset, bytes);
      return BinaryPrimitives.ReadUInt32BigEndian(bytes);
   }

   internal ulong UInt64(IsoMediaBox box, long offset)
   {
      Span<byte> bytes = stackalloc byte[8];
      Read(box, offset, bytes);
      return BinaryPrimitives.ReadUInt64BigEndian(bytes);
   }

   internal void Read(IsoMediaBox box, long offset, Span<byte> buffer)
   {
      if (offset < 0 || offset > box.Length
         || buffer.Length > box.Length - offset)
      {
         throw new InvalidDataException(
            "QuickTime read exceeds its box.");
      }

      source.Position = box.Payload + offset;
      source.ReadExactly(buffer);
   }
}

internal readonly record struct MediaTrackEdit(
   ulong Duration,
   long MediaStart);
