/*
 * Rewrites movie and fragment index boxes so absolute file offsets they store stay correct after
 * the movie header changes size. Chunk offsets in stco/co64, base data offsets in tfhd, moof
 * offsets in tfra and the first offset in sidx are read through IsoMediaReader, mapped by Relocate
 * and written big-endian into a byte copy. Relocate keeps offsets at or before the old movie
 * start, rejects ones inside it and moves later ones by the shift.
 */
namespace ValteVik.Windows.Project;

internal static class IsoMediaRelocation
{
   /// <summary>
   /// Subtracting movie.Payload - 8, the absolute position that maps to the new buffer's byte 0,
   /// turns the header's End into a buffer index; next_track_ID fills its last four bytes.
   /// </summary>
   internal static byte[] RewriteMovie(
      IsoMediaReader reader,
      IsoMediaBox movie,
      IsoMediaBox header,
      uint nextTrackId,
      byte[] track,
      long shift)
   {
      var bytes = AppendMovieData(reader, movie, track, shift);
      PutUInt32(
         bytes,
         header.End - 4 - (movie.Payload - 8),
         nextTrackId);
      return bytes;
   }

   /// <summary>
   /// The copy always gets an 8-byte header; only chunk offsets in the original tracks are
   /// relocated, and the appended data is kept as given.
   /// </summary>
   internal static byte[] AppendMovieData(
      IsoMediaReader reader,
      IsoMediaBox movie,
      byte[] data,
      long shift)
   {
      var header = checked((int)movie.Length);
      var bytes = new byte[8 + header + data.Length];
      PutUInt32(bytes, 0, (uint)bytes.Length);
      PutUInt32(bytes, 4, IsoMediaAtoms.FourCC("moov"));
      reader.Read(movie, 0, bytes.AsSpan(8, header));
      data.CopyTo(bytes, 8 + header);
      RelocateMovieOffsets(reader, movie, movie, bytes, movie.Payload - 8, shift);
      return bytes;
   }

   /// <summary>
   /// Reads from and writes into the same array, each entry being read before it is overwritten;
   /// Single throws unless the bytes hold exactly one top-level box. Example: original 1000..1500
   /// and a 600-byte result give shift 100.
   /// </summary>
   internal static void RebaseMovie(
      byte[] movieBytes,
      IsoMediaBox original,
      CancellationToken token)
   {
      using var stream = new MemoryStream(movieBytes, false);
      var reader = new IsoMediaReader(stream, token);
      var layout = reader.Children(0, stream.Length).Single();
      RelocateMovieOffsets(
         reader,
         layout,
         original,
         movieBytes,
         layout.Start,
         movieBytes.Length - (original.End - original.Start));
   }

   private static void RelocateMovieOffsets(
      IsoMediaReader reader,
      IsoMediaBox layout,
      IsoMediaBox original,
      byte[] result,
      long outputOrigin,
      long shift)
   {
      // Copying `moov` changes its byte offset by the total movie
      // growth, while the top-level media payload keeps its original
      // capture offset. References to the old header must be bound to
      // the new output position instead.
      foreach (var track in reader.Children(layout.Payload, layout.End)
         .Where(box => box.Type == "trak"))
      {
         // Missing mdia, minf or stbl yield default boxes with no children, so such tracks are
         // skipped.
         var media = reader.Find(track, "mdia");
         var information = reader.Find(media, "minf");
         var samples = reader.Find(information, "stbl");
         foreach (var table in reader.Children(
                     samples.Payload,
                     samples.End)
            .Where(box => box.Type is "stco" or "co64"))
         {
            var width = table.Type == "co64" ? 8 : 4;
            // The cap of 2^25 / width entries keeps each table within 32 MiB.
            var entries = reader.Count(
               table,
               4,
               8,
               width,
               (1 << 25) / width);
            for (var i = 0; i < entries; ++i)
            {
               RelocateTableOffset(
                  reader,
                  table,
                  8L + i * width,
                  width,
                  result,
                  outputOrigin,
                  original,
                  shift);
            }
         }
      }
   }

   /// <summary>
   /// Box types other than moof, mfra and sidx come back as unchanged copies; writes use positions
   /// relative to box.Start.
   /// </summary>
   internal static byte[] RewriteFragmentIndex(
      IsoMediaReader reader,
      IsoMediaBox box,
      IsoMediaBox movie,
      long shift)
   {
      var length = box.End - box.Start;
      if (length > 1 << 25)
      {
         throw new InvalidDataException(
            "An MP4 fragment index is too large.");
      }

      var bytes = new byte[checked((int)length)];
      reader.Read(new IsoMediaBox(0, box.Start, box.End), 0, bytes);
      switch (box.Type)
      {
         case "moof":
            foreach (var fragment in reader.Children(
                        box.Payload,
                        box.End)
               .Where(child => child.Type == "traf"))
            {
               var header = reader.Require(fragment, "tfhd");
               // The base-data-offset flag decides whether this field exists.
               if ((reader.UInt32(header, 0) & 1) != 0)
               {
                  // base_data_offset lies 8 bytes in, after version/flags and the track ID.
                  RelocateTableOffset(
                     reader,
                     header,
                     8,
                     8,
                     bytes,
                     box.Start,
                     movie,
                     shift);
               }
            }

            break;
         case "mfra":
            foreach (var index in reader.Children(
                        box.Payload,
                        box.End)
               .Where(child => child.Type == "tfra"))
            {
               // Entries hold time and moof offset of time bytes each, then traf, trun and sample
               // numbers sized by their 2-bit codes plus one. Example: version 1 with all codes 0
               // gives 8 * 2 + 3 = 19 bytes per entry.
               var time = IndexWidth(reader, index);
               var packed = reader.UInt32(index, 8);
               var segment = (int)((packed >> 4) & 3);
               var fragment = (int)((packed >> 2) & 3);
               var sample = (int)(packed & 3);
               var stride = time * 2 + 3 + segment + fragment + sample;
               var count = reader.Count(
                  index,
                  12,
                  16,
                  stride,
                  (1 << 25) / stride);
               for (var i = 0; i < count; ++i)
               {
                  RelocateTableOffset(
                     reader,
                     index,
                     16 + (long)i * stride + time,
                     time,
                     bytes,
                     box.Start,
                     movie,
                     shift);
               }
            }

            break;
         case "sidx":
            // Version/flags, reference ID and timescale fill 12 bytes, then earliest presentation
            // time, then first_offset, counted from the byte after the sidx.
            var width = IndexWidth(reader, box);
            const int payload = 12;
            var offsetBytes = payload + width;
            var first = checked(
               (ulong)box.End + ReadUnsigned(reader, box, offsetBytes, width));
            if (box.Start < movie.Start && first <= (ulong)movie.Start)
            {
               throw new InvalidDataException(
                  "An MP4 segment index spans the movie header.");
            }

            // Relocating both ends keeps the relative value right. Example: End 500 and
            // first_offset 700 give 1200; with the movie at 600..1000 and shift 100, 1300 - 500
            // writes 800.
            var delta = Relocate(first, movie, shift)
               - Relocate((ulong)box.End, movie, shift);
            PutOffset(
               bytes,
               box.Payload - box.Start + offsetBytes,
               width,
               delta);
            break;
      }

      return bytes;
   }

   private static int IndexWidth(IsoMediaReader reader, IsoMediaBox box)
   {
      return reader.Version(box) switch
      {
         0 => 4,
         1 => 8,
         _ => throw new InvalidDataException(
            "Unsupported MP4 index version."),
      };
   }

   /// <summary>
   /// origin is the absolute position of destination[0]; the value is read from the source stream.
   /// </summary>
   private static void RelocateTableOffset(
      IsoMediaReader reader,
      IsoMediaBox box,
      long offset,
      int width,
      byte[] destination,
      long origin,
      IsoMediaBox movie,
      long shift)
   {
      var value = ReadUnsigned(reader, box, offset, width);
      PutOffset(
         destination,
         box.Payload + offset - origin,
         width,
         Relocate(value, movie, shift));
   }

   /// <summary>
   /// Record equality compares type and all positions, so only that exact child is replaced and the
   /// others are copied as read.
   /// </summary>
   internal static byte[] ReplaceBox(
      IsoMediaReader reader,
      IsoMediaBox parent,
      IsoMediaBox child,
      byte[] replacement)
   {
      return IsoMediaAtoms.Atom(
         parent.RawType,
         reader.Children(parent.Payload, parent.End)
            .Select(box =>
               box == child ? replacement : ReadBox(reader, box))
            .ToArray());
   }

   /// <summary>
   /// The synthetic box's Payload is the read start, so offset 0 reads from start itself.
   /// </summary>
   internal static byte[] ReadBox(
      IsoMediaReader reader,
      IsoMediaBox box,
      bool payloadOnly = false)
   {
      var start = payloadOnly ? box.Payload : box.Start;
      var length = box.End - start;
      if (length > 1 << 25)
      {
         throw new InvalidDataException(
            "The camera track index is too large.");
      }

      var bytes = new byte[(int)length];
      reader.Read(new IsoMediaBox(0, start, box.End), 0, bytes);
      return bytes;
   }

   internal static ulong ReadUnsigned(
      IsoMediaReader reader,
      IsoMediaBox box,
      long offset,
      int width)
   {
      return width == 8
         ? reader.UInt64(box, offset)
         : reader.UInt32(box, offset);
   }

   /// <summary>
   /// Example with the movie at 1000..1500 and shift 100: 900 and 1000 stay, 1200 throws, 1500
   /// becomes 1600; checked arithmetic throws if the result leaves the unsigned range.
   /// </summary>
   private static ulong Relocate(
      ulong offset,
      IsoMediaBox movie,
      long shift)
   {
      if (offset <= (ulong)movie.Start)
      {
         return offset;
      }

      if (offset < (ulong)movie.End)
      {
         throw new InvalidDataException(
            "An MP4 media index points inside its movie header.");
      }

      return shift < 0
         ? checked(offset - (ulong)-shift)
         : checked(offset + (ulong)shift);
   }

   internal static void PutOffset(
      byte[] bytes,
      long offset,
      int width,
      ulong value)
   {
      if (width == 8)
      {
         System.Buffers.Binary.BinaryPrimitives.WriteUInt64BigEndian(
            bytes.AsSpan(checked((int)offset)),
            value);
      }
      else
      {
         // A relocated value beyond 32 bits makes the checked cast throw instead of truncating.
         PutUInt32(bytes, offset, checked((uint)value));
      }
   }

   internal static void PutUInt32(byte[] bytes, long offset, uint value)
   {
      System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(
         bytes.AsSpan(checked((int)offset)),
         value);
   }
}
