/*
 * Decodes single video frames from a recording through a Media Foundation source reader driven by
 * raw COM pointers. Opening from a path or from an already opened file runs on the thread pool. It
 * hands the reader pointer, the optional input stream, the rotation and the size cap to the
 * constructor, which then reads the initial frame format. Each frame read is also queued on the
 * thread pool and runs under _readerGate, the same lock Dispose takes, so reads never overlap each
 * other or the release of the native reader.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Windows.Project;
using WinRT;
using global::Windows.Graphics.Imaging;
using global::Windows.Storage.Streams;

namespace ValteVik.Windows.Services;

public sealed partial class RecordingFrameReader : IDisposable
{
    private const int MaximumVideoDimension = 16384;
    /// <summary>
    /// Media Foundation attribute, media-type and interface identifiers used with the pointer-based
    /// COM calls.
    /// </summary>
    private static readonly Guid AdvancedVideoProcessing = new("0f81da2c-b537-4672-a8b2-a681b17307a3");
    private static readonly Guid MediaAttributes = new("2CD2D921-C447-44a7-A13C-4ADABFC247E3");
    private static readonly Guid ByteStreamName = new("FC358288-3CB6-460c-A424-B6681260375A");
    private static readonly Guid ByteStreamContentType = new("FC358289-3CB6-460c-A424-B6681260375A");
    private static readonly Guid MajorType = new("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
    private static readonly Guid Subtype = new("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
    private static readonly Guid FrameSize = new("1652c33d-d6b2-4012-b834-72030849a37d");
    private static readonly Guid DefaultStride = new("644b4e48-1e02-4516-b0eb-c01ca9d49ac6");
    private static readonly Guid Rotation = new("c380465d-2271-428c-9b83-ecea3b4a85c1");
    private static readonly Guid Video = new("73646976-0000-0010-8000-00aa00389b71");
    private static readonly Guid Rgb32 = new("00000016-0000-0010-8000-00aa00389b71");
    private static readonly Guid Buffer2D = new("33ae5ea6-4316-436f-8ddd-d73d22f829ec");
    private nint _reader;
    /// <summary>
    /// Set only when the reader is opened from an OpenedRecordingFile; the reader owns it and
    /// disposes it together with the native reader.
    /// </summary>
    private readonly IRandomAccessStream? _input;
    private readonly uint _stream;
    private readonly object _readerGate = new();
    private readonly (uint Width, uint Height) _maximumSize;
    private readonly BitmapRotation _rotation;
    private const uint AllStreams = 0xFFFFFFFE;
    private const int InvalidStreamNumber = unchecked((int)0xC00D36B3);
    private const int NoMoreMediaTypes = unchecked((int)0xC00D36B9);
    private const uint StreamError = 0x00000001;
    private const uint EndOfStream = 0x00000002;
    private const uint FormatChanged = 0x00000020;
    /// <summary>
    /// Width, height and stride of decoded frames; the field is not readonly so UpdateFormat can
    /// refresh it after construction.
    /// </summary>
    private FrameFormat _format;

    /// <summary>
    /// Takes ownership of the native reader and the input. UpdateFormat runs only after every field
    /// has been assigned.
    /// </summary>
    private RecordingFrameReader(
        nint reader,
        uint stream,
        BitmapRotation rotation,
        (uint Width, uint Height) maximumSize,
        IRandomAccessStream? input)
    {
        _reader = reader;
        _input = input;
        _stream = stream;
        _rotation = rotation;
        _maximumSize = maximumSize;
        UpdateFormat();
    }

    public static Task<RecordingFrameReader> OpenScreenAsync(string path, CancellationToken token) =>
        OpenAsync(path, 0, null, token);

    /// <summary>
    /// If opening fails, whatever was opened here is disposed before rethrowing: the wrapper when
    /// it exists, otherwise the file itself. On success the reader keeps the input.
    /// </summary>
    public static async Task<RecordingFrameReader> OpenScreenAsync(
        OpenedRecordingFile source,
        CancellationToken token)
    {
        var file = await source.OpenReadAsync(token).ConfigureAwait(false);
        IRandomAccessStream? input = null;
        try
        {
            input = file.AsRandomAccessStream();
            return await Task.Run(
                () => Open(source.File.Path, 0, null, input, token),
                token).ConfigureAwait(false);
        }
        catch
        {
            if (input is null)
            {
                await file.DisposeAsync().ConfigureAwait(false);
            }
            else
            {
                input.Dispose();
            }
            throw;
        }
    }

    /// <summary>
    /// Caps decoded frames at 256 by 144 for change sampling.
    /// </summary>
    public static Task<RecordingFrameReader> OpenScreenAnalysisAsync(string path, CancellationToken token) =>
        OpenAsync(path, 0, (256, 144), token);

    internal static Task<RecordingFrameReader> OpenAsync(
        string path,
        int videoTrack,
        (uint Width, uint Height)? maximumSize,
        CancellationToken token) =>
        Task.Run(() => Open(path, videoTrack, maximumSize, null, token), token);

    /// <summary>
    /// Wraps the WinRT stream as a Media Foundation byte stream and tags it with the file name and
    /// a content type. A .mov extension in any letter case gives video/quicktime, and every other
    /// extension gives video/mp4. The three intermediate pointers are released in all cases,
    /// leaving only the returned reader.
    /// </summary>
    private static nint CreateSourceReader(IRandomAccessStream input, string path, nint attributes)
    {
        var inputPointer = MarshalInterface<IRandomAccessStream>.FromManaged(input);
        nint byteStream = 0;
        nint byteStreamAttributes = 0;
        try
        {
            Check(MFCreateMFByteStreamOnStreamEx(inputPointer, out byteStream));
            var attributesId = MediaAttributes;
            Check(Marshal.QueryInterface(byteStream, in attributesId, out byteStreamAttributes));
            SetString(byteStreamAttributes, ByteStreamName, Path.GetFileName(path));
            SetString(
                byteStreamAttributes,
                ByteStreamContentType,
                Path.GetExtension(path).Equals(".mov", StringComparison.OrdinalIgnoreCase)
                    ? "video/quicktime"
                    : "video/mp4");
            Check(MFCreateSourceReaderFromByteStream(byteStream, attributes, out var reader));
            return reader;
        }
        finally
        {
            Release(byteStreamAttributes);
            Release(byteStream);
            Release(inputPointer);
        }
    }

    public Task<DecodedRecordingFrame?> ReadNearestAsync(
        TimeSpan time,
        TimeSpan tolerance,
        CancellationToken token) => ReadNearestAsync(time, tolerance, null, token);

    /// <summary>
    /// Targets the frame shown at time with one second of preroll, and uses the signed distance
    /// from SampleDistance instead of the absolute one.
    /// </summary>
    public Task<DecodedRecordingFrame?> ReadDisplayedFrameAsync(
        TimeSpan time,
        CancellationToken token) => ReadFrameAsync(time, TimeSpan.FromSeconds(1), true, null, token);

    internal Task<DecodedRecordingFrame?> ReadNearestAsync(
        TimeSpan time,
        TimeSpan tolerance,
        Func<TimeSpan, bool>? includesTime,
        CancellationToken token) =>
        ReadFrameAsync(time, tolerance, false, includesTime, token);

    private Task<DecodedRecordingFrame?> ReadFrameAsync(
        TimeSpan time,
        TimeSpan preroll,
        bool displayedFrame,
        Func<TimeSpan, bool>? includesTime,
        CancellationToken token)
    {
        // Negative times and prerolls are rejected on the caller's thread before any work is
        // queued.
        ArgumentOutOfRangeException.ThrowIfLessThan(time, TimeSpan.Zero);
        ArgumentOutOfRangeException.ThrowIfLessThan(preroll, TimeSpan.Zero);
        return Task.Run(() =>
        {
            lock (_readerGate)
            {
                return ReadFrame(time, preroll, displayedFrame, includesTime, token);
            }
        }, token);
    }

    /// <summary>
    /// Nearest mode uses the absolute gap and displayed mode keeps the sign. With a target of 100,
    /// a frame at 90 gives 10 in both modes, while a frame at 110 gives 10 in nearest mode but -10
    /// in displayed mode.
    /// </summary>
    private static long SampleDistance(long time, long timestamp, bool displayedFrame) =>
        displayedFrame
            ? time - timestamp
            : Math.Abs(time - timestamp);

    /// <summary>
    /// Copies height rows of width * 4 bytes into a packed array by following stride, which may be
    /// negative. The first and last rows must both lie inside the buffer. For example, with width
    /// 4, height 3, stride -16 and the first row 32 bytes into a 48-byte buffer, the rows start at
    /// 32, 16 and 0 and the last byte read is 47, so the check passes.
    /// </summary>
    private static unsafe byte[] CopyRows(byte* first, int stride, byte* start, uint length, FrameFormat format)
    {
        var rowBytes = format.Width * 4;
        if (first == null || start == null || Math.Abs((long)stride) < rowBytes)
        {
            throw new InvalidDataException("A decoded recording frame has incomplete pixels.");
        }
        var firstOffset = first - start;
        var lastOffset = firstOffset + (long)stride * (format.Height - 1);
        if (Math.Min(firstOffset, lastOffset) < 0 || Math.Max(firstOffset, lastOffset) + rowBytes > length)
        {
            throw new InvalidDataException("A decoded recording frame has incomplete pixels.");
        }
        var pixels = new byte[rowBytes * format.Height];
        for (var row = 0; row < format.Height; row++)
        {
            new ReadOnlySpan<byte>((void*)((nint)first + (nint)((long)row * stride)), rowBytes)
                .CopyTo(pixels.AsSpan(row * rowBytes, rowBytes));
        }
        return pixels;
    }

    /// <summary>
    /// Runs under the read lock so the native reader is never released mid-read, and a zero _reader
    /// makes repeated calls do nothing. Releases happen inside a COM apartment, and MFShutdown sits
    /// in finally so it still runs when disposing the input throws.
    /// </summary>
    public void Dispose()
    {
        lock (_readerGate)
        {
            if (_reader == 0)
            {
                return;
            }
            using var apartment = new MediaApartment();
            Release(_reader);
            _reader = 0;
            try
            {
                _input?.Dispose();
            }
            finally
            {
                MFShutdown();
            }
        }
    }

    /// <summary>
    /// Reads the object's vtable pointer from its first word, then returns the function pointer at
    /// index slot, where slot 0 is the first entry.
    /// </summary>
    private static unsafe nint Method(nint instance, int slot) => ((nint*)(*(nint*)instance))[slot];

    /// <summary>
    /// Converts a failing HRESULT into an exception; non-negative results return normally.
    /// </summary>
    private static void Check(int hr) => Marshal.ThrowExceptionForHR(hr);

    /// <summary>
    /// Skips zero so cleanup can release pointers that were never created.
    /// </summary>
    private static void Release(nint instance)
    {
        if (instance != 0)
        {
            Marshal.Release(instance);
        }
    }

    /// <summary>
    /// Stride is the byte distance between rows and may differ from Width * 4.
    /// </summary>
    private readonly record struct FrameFormat(int Width, int Height, int Stride);

    /// <summary>
    /// Initializes COM on the current thread for the span of a using block. One specific failure
    /// code is accepted without throwing. Only a non-negative result is balanced by CoUninitialize,
    /// so a thread whose initialization failed is never uninitialized.
    /// </summary>
    private readonly struct MediaApartment : IDisposable
    {
        private readonly bool _initialized;

        public MediaApartment()
        {
            var result = CoInitializeEx(0, 0);
            if (result != unchecked((int)0x80010106))
            {
                Check(result);
            }
            _initialized = result >= 0;
        }

        public void Dispose()
        {
            if (_initialized)
            {
                CoUninitialize();
            }
        }
    }

    /// <summary>
    /// Explicit 24-byte layout with a 16-bit type tag at offset 0 and a 64-bit value at offset 8,
    /// the shape of a PROPVARIANT holding one integer.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    private struct PositionVariant
    {
        [FieldOffset(0)]
        public ushort Type;
        [FieldOffset(8)]
        public long Value;
    }

    /// <summary>
    /// ExactSpelling binds each import to exactly the export name given, without trying A or W
    /// suffixes.
    /// </summary>
    [DllImport("ole32.dll", ExactSpelling = true)]
    private static extern int CoInitializeEx(nint reserved, uint flags);

    [DllImport("ole32.dll", ExactSpelling = true)]
    private static extern void CoUninitialize();

    [DllImport("mfplat.dll", ExactSpelling = true)]
    private static extern int MFStartup(uint version, uint flags);

    [DllImport("mfplat.dll", ExactSpelling = true)]
    private static extern int MFShutdown();

    [DllImport("mfplat.dll", ExactSpelling = true)]
    private static extern int MFCreateAttributes(out nint attributes, uint initialSize);

    [DllImport("mfplat.dll", ExactSpelling = true)]
    private static extern int MFCreateMediaType(out nint type);

    [DllImport("mfplat.dll", ExactSpelling = true)]
    private static extern int MFCreateMFByteStreamOnStreamEx(nint stream, out nint byteStream);

    [DllImport("mfreadwrite.dll", ExactSpelling = true)]
    private static extern int MFCreateSourceReaderFromByteStream(
        nint stream,
        nint attributes,
        out nint reader);

    /// <summary>
    /// CharSet.Unicode marshals url as a UTF-16 string.
    /// </summary>
    [DllImport("mfreadwrite.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern int MFCreateSourceReaderFromURL(
        string url,
        nint attributes,
        out nint reader);
}
