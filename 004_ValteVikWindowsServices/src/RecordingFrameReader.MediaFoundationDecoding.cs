using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using global::Windows.Graphics.Imaging;
using global::Windows.Storage.Streams;

namespace ValteVik.Windows.Services;

/// <summary>The Media Foundation half: opening the source reader, choosing the video stream and
/// reading decoded RGB32 samples, through the COM vtables of IMFAttributes, IMFSourceReader,
/// IMFSample and IMFMediaBuffer/IMF2DBuffer2.</summary>
public sealed partial class RecordingFrameReader
{
    private const uint MediaFoundationVersion = 0x00020070;
    /// <summary>
    /// VT_I8, the variant type of a 64-bit position.
    /// </summary>
    private const ushort VariantInt64 = 20;

    private static RecordingFrameReader Open(
        string path,
        int videoTrack,
        (uint Width, uint Height)? maximumSize,
        IRandomAccessStream? input,
        CancellationToken token)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(videoTrack);
        token.ThrowIfCancellationRequested();
        using var apartment = new MediaApartment();
        // Once the reader is returned it owns this startup and the reader pointer; on any failure
        // both are undone in the finally block.
        Check(MFStartup(MediaFoundationVersion, 0));
        nint attributes = 0, reader = 0;
        var owned = false;
        try
        {
            Check(MFCreateAttributes(out attributes, 1));
            // Lets the source reader convert to the RGB32 type and size requested in
            // SetOutputType.
            SetUInt32(attributes, AdvancedVideoProcessing, 1);
            if (input is not null)
            {
                reader = CreateSourceReader(input, path, attributes);
            }
            else
            {
                Check(MFCreateSourceReaderFromURL(path, attributes, out reader));
            }
            var (stream, rotation) = FindVideoStream(reader, videoTrack);
            // Only the chosen stream stays selected, so reads are not held up by other streams.
            Check(SourceReaderSetStreamSelection(reader, AllStreams, false));
            Check(SourceReaderSetStreamSelection(reader, stream, true));
            var limit = maximumSize ?? ((uint)MaximumVideoDimension, (uint)MaximumVideoDimension);
            SetOutputType(reader, stream, limit);
            // Last cancellation point; after this the returned object owns the native resources.
            token.ThrowIfCancellationRequested();
            var opened = new RecordingFrameReader(reader, stream, rotation, limit, input);
            owned = true;
            return opened;
        }
        finally
        {
            Release(attributes);
            if (!owned)
            {
                Release(reader);
                MFShutdown();
            }
        }
    }

    private static (uint Stream, BitmapRotation Rotation) FindVideoStream(nint reader, int videoTrack)
    {
        // Counts video streams only, so videoTrack indexes among video streams, not all streams.
        var seen = 0;
        for (uint index = 0; ; index++)
        {
            var result = GetNativeMediaType(reader, index, 0, out var type);
            // Running past the last stream means the requested track does not exist.
            if (result == InvalidStreamNumber)
            {
                throw new InvalidDataException("The recording has no such video track.");
            }
            if (result == NoMoreMediaTypes)
            {
                // A stream with no media types is skipped.
                continue;
            }
            Check(result);
            try
            {
                if (GetGuid(type, MajorType) == Video && seen++ == videoTrack)
                {
                    // A missing rotation reads as 0; angles other than 90, 180 and 270 give no
                    // rotation.
                    var degrees = GetUInt32(type, Rotation, out var value) >= 0 ? value : 0;
                    return (index, degrees switch
                    {
                        90 => BitmapRotation.Clockwise90Degrees,
                        180 => BitmapRotation.Clockwise180Degrees,
                        270 => BitmapRotation.Clockwise270Degrees,
                        _ => BitmapRotation.None
                    });
                }
            }
            finally
            {
                Release(type);
            }
        }
    }

    /// <summary>Asks for RGB32, shrunk to fit the maximum size with even sides; never enlarged.</summary>
    private static void SetOutputType(nint reader, uint stream, (uint Width, uint Height) maximum)
    {
        Check(GetNativeMediaType(reader, stream, 0, out var native));
        ulong size;
        try
        {
            Check(GetUInt64(native, FrameSize, out size));
        }
        finally
        {
            Release(native);
        }
        // FrameSize packs width in the high 32 bits and height in the low.
        uint width = (uint)(size >> 32), height = (uint)size;
        if (width == 0 || height == 0)
        {
            throw new InvalidDataException("The recording has no video frame size.");
        }
        // Capped at 1 so frames are never enlarged: 3840×2160 into 1920×1920 gives min(0.5, 0.889)
        // = 0.5, so 1920×1080.
        var scale = Math.Min(1, Math.Min(maximum.Width / (double)width, maximum.Height / (double)height));
        Check(MFCreateMediaType(out var type));
        try
        {
            SetGuid(type, MajorType, Video);
            SetGuid(type, Subtype, Rgb32);
            // Without scaling, FrameSize is left unset and the native size is kept.
            if (scale < 1)
            {
                // Rounded down to an even size and at least 2; a width of 1001 at scale 0.333
                // becomes 333, then 332.
                var scaledWidth = Math.Max(2u, (uint)Math.Round(width * scale) & ~1u);
                var scaledHeight = Math.Max(2u, (uint)Math.Round(height * scale) & ~1u);
                SetUInt64(type, FrameSize, ((ulong)scaledWidth << 32) | scaledHeight);
            }
            Check(SourceReaderSetCurrentMediaType(reader, stream, type));
        }
        finally
        {
            Release(type);
        }
    }

    private void UpdateFormat()
    {
        Check(GetCurrentMediaType(_reader, _stream, out var type));
        try
        {
            Check(GetUInt64(type, FrameSize, out var size));
            int width = (int)(uint)(size >> 32), height = (int)(uint)size;
            if (width <= 0 || height <= 0 || width > MaximumVideoDimension || height > MaximumVideoDimension)
            {
                throw new InvalidDataException("The recording frame size is unsupported.");
            }
            // Stride may be negative for bottom-up rows, hence the unchecked cast; without the
            // attribute it is 4 bytes per RGB32 pixel.
            var stride = GetUInt32(type, DefaultStride, out var value) >= 0 ? unchecked((int)value) : width * 4;
            _format = new FrameFormat(width, height, stride);
        }
        finally
        {
            Release(type);
        }
    }

    /// <summary>Seeks preroll before the time, then reads forward. The displayed frame is the last
    /// one at or before the time (or the first one when none precedes it); the nearest frame is the
    /// closer of the two around it. Only the chosen sample is copied out.</summary>
    private unsafe DecodedRecordingFrame? ReadFrame(
        TimeSpan time,
        TimeSpan preroll,
        bool displayedFrame,
        Func<TimeSpan, bool>? includesTime,
        CancellationToken token)
    {
        ObjectDisposedException.ThrowIf(_reader == 0, this);
        using var apartment = new MediaApartment();
        var target = time.Ticks;
        // Seeks to time minus preroll, never below zero: 5 s with 1 s of preroll starts at 4 s.
        var position = new PositionVariant { Type = VariantInt64, Value = Math.Max(0, target - preroll.Ticks) };
        var timeFormat = Guid.Empty;
        // Slot 8 of IMFSourceReader is SetCurrentPosition; an empty time-format GUID means 100-ns
        // units. Slot 9 below is ReadSample.
        Check(((delegate* unmanaged[Stdcall]<nint, Guid*, PositionVariant*, int>)Method(_reader, 8))(
            _reader, &timeFormat, &position));
        nint best = 0;
        long bestTime = 0, bestDistance = long.MaxValue;
        // Holds a frame decoded before a format change, since its pixels must be copied with the
        // old format.
        DecodedRecordingFrame? earlier = null;
        try
        {
            while (true)
            {
                token.ThrowIfCancellationRequested();
                uint actual, flags;
                long timestamp;
                nint sample;
                Check(((delegate* unmanaged[Stdcall]<nint, uint, uint, uint*, uint*, long*, nint*, int>)Method(_reader, 9))(
                    _reader, _stream, 0, &actual, &flags, &timestamp, &sample));
                if ((flags & StreamError) != 0)
                {
                    Release(sample);
                    throw new InvalidDataException("The recording video could not be decoded.");
                }
                if ((flags & FormatChanged) != 0)
                {
                    if (best != 0)
                    {
                        earlier = Decode(best, bestTime);
                        Release(best);
                        best = 0;
                    }
                    SetOutputType(_reader, _stream, _maximumSize);
                    UpdateFormat();
                }
                // A read can return flags without a sample; only end of stream stops the loop.
                if (sample == 0)
                {
                    if ((flags & EndOfStream) != 0) break;
                    continue;
                }
                var distance = SampleDistance(target, timestamp, displayedFrame);
                // A null filter accepts every time; a filter returning false skips the sample.
                var included = includesTime?.Invoke(TimeSpan.FromTicks(timestamp)) != false;
                var after = timestamp > target;
                // Displayed mode takes samples within preroll at or before the target, and a later
                // one only when nothing earlier was found. Nearest mode replaces only on a
                // strictly smaller distance, so ties keep the earlier frame.
                var take = included && (displayedFrame
                    ? distance <= preroll.Ticks && (!after || best == 0 && earlier is null)
                    : distance < bestDistance);
                if (take)
                {
                    Release(best);
                    best = sample;
                    bestTime = timestamp;
                    bestDistance = distance;
                }
                else
                {
                    Release(sample);
                }
                // Stops once past the target with a frame in hand or beyond the preroll window, or
                // at end of stream.
                if (after && (best != 0 || earlier is not null || timestamp - target > preroll.Ticks) ||
                    (flags & EndOfStream) != 0)
                {
                    break;
                }
            }
            return best != 0 ? Decode(best, bestTime) : earlier;
        }
        finally
        {
            // The chosen sample is released on every path, including after it has been decoded.
            Release(best);
        }
    }

    private unsafe DecodedRecordingFrame Decode(nint sample, long timestamp)
    {
        nint buffer;
        // Slot 41 of IMFSample is ConvertToContiguousBuffer.
        Check(((delegate* unmanaged[Stdcall]<nint, nint*, int>)Method(sample, 41))(sample, &buffer));
        byte[] pixels;
        try
        {
            var id = Buffer2D;
            // IMF2DBuffer2's Lock2DSize (slot 10, read flag 1) gives the real pitch and first
            // scanline; Unlock2D is slot 4.
            if (Marshal.QueryInterface(buffer, in id, out var twoD) >= 0)
            {
                try
                {
                    byte* first, start;
                    int pitch;
                    uint length;
                    Check(((delegate* unmanaged[Stdcall]<nint, int, byte**, int*, byte**, uint*, int>)Method(twoD, 10))(
                        twoD, 1, &first, &pitch, &start, &length));
                    try { pixels = CopyRows(first, pitch, start, length, _format); }
                    finally { ((delegate* unmanaged[Stdcall]<nint, int>)Method(twoD, 4))(twoD); }
                }
                finally
                {
                    Release(twoD);
                }
            }
            else
            {
                byte* data;
                uint maximum, current;
                Check(((delegate* unmanaged[Stdcall]<nint, byte**, uint*, uint*, int>)Method(buffer, 3))(
                    buffer, &data, &maximum, &current));
                try
                {
                    // With a negative stride the first row is the last in memory: stride −7680 and
                    // height 1080 put it at offset 7680 × 1079.
                    var first = _format.Stride < 0 ? data + (long)-_format.Stride * (_format.Height - 1) : data;
                    pixels = CopyRows(first, _format.Stride, data, current, _format);
                }
                finally
                {
                    ((delegate* unmanaged[Stdcall]<nint, int>)Method(buffer, 4))(buffer);
                }
            }
        }
        finally
        {
            Release(buffer);
        }
        return new DecodedRecordingFrame(TimeSpan.FromTicks(timestamp), _format.Width, _format.Height, pixels, _rotation);
    }

    /// <summary>
    /// Slot numbers index the IMFAttributes vtable, with IUnknown's three methods first. The
    /// getters return the HRESULT, so callers can treat a missing attribute as a default.
    /// </summary>
    private static unsafe void SetString(nint attributes, Guid key, string value)
    {
        fixed (char* text = value)
        {
            Check(((delegate* unmanaged[Stdcall]<nint, Guid*, char*, int>)Method(attributes, 25))(attributes, &key, text));
        }
    }

    private static unsafe void SetUInt32(nint attributes, Guid key, uint value) =>
        Check(((delegate* unmanaged[Stdcall]<nint, Guid*, uint, int>)Method(attributes, 21))(attributes, &key, value));

    private static unsafe void SetUInt64(nint attributes, Guid key, ulong value) =>
        Check(((delegate* unmanaged[Stdcall]<nint, Guid*, ulong, int>)Method(attributes, 22))(attributes, &key, value));

    private static unsafe void SetGuid(nint attributes, Guid key, Guid value) =>
        Check(((delegate* unmanaged[Stdcall]<nint, Guid*, Guid*, int>)Method(attributes, 24))(attributes, &key, &value));

    private static unsafe int GetUInt32(nint attributes, Guid key, out uint value)
    {
        uint read;
        var result = ((delegate* unmanaged[Stdcall]<nint, Guid*, uint*, int>)Method(attributes, 7))(attributes, &key, &read);
        value = read;
        return result;
    }

    private static unsafe int GetUInt64(nint attributes, Guid key, out ulong value)
    {
        ulong read;
        var result = ((delegate* unmanaged[Stdcall]<nint, Guid*, ulong*, int>)Method(attributes, 8))(attributes, &key, &read);
        value = read;
        return result;
    }

    private static unsafe Guid GetGuid(nint attributes, Guid key)
    {
        Guid value;
        Check(((delegate* unmanaged[Stdcall]<nint, Guid*, Guid*, int>)Method(attributes, 10))(attributes, &key, &value));
        return value;
    }

    private static unsafe int SourceReaderSetStreamSelection(nint reader, uint stream, bool selected) =>
        ((delegate* unmanaged[Stdcall]<nint, uint, int, int>)Method(reader, 4))(reader, stream, selected ? 1 : 0);

    private static unsafe int GetNativeMediaType(nint reader, uint stream, uint index, out nint type)
    {
        nint read = 0;
        var result = ((delegate* unmanaged[Stdcall]<nint, uint, uint, nint*, int>)Method(reader, 5))(reader, stream, index, &read);
        type = read;
        return result;
    }

    private static unsafe int GetCurrentMediaType(nint reader, uint stream, out nint type)
    {
        nint read = 0;
        var result = ((delegate* unmanaged[Stdcall]<nint, uint, nint*, int>)Method(reader, 6))(reader, stream, &read);
        type = read;
        return result;
    }

    /// <summary>
    /// The reserved argument of SetCurrentMediaType is passed as null.
    /// </summary>
    private static unsafe int SourceReaderSetCurrentMediaType(nint reader, uint stream, nint type) =>
        ((delegate* unmanaged[Stdcall]<nint, uint, uint*, nint, int>)Method(reader, 7))(reader, stream, null, type);
}
