using System.Runtime.InteropServices;
using SkiaSharp;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

/// <summary>Moves a folder to the Windows Recycle Bin through the shell, so the user can restore it.</summary>
internal static class WindowsScreenshotRecycleBin
{
    private const uint FO_DELETE = 3;
    private const ushort FOF_SILENT = 0x4, FOF_NOCONFIRMATION = 0x10, FOF_ALLOWUNDO = 0x40, FOF_NOERRORUI = 0x400;

    public static Task MoveAsync(string directory, nint owner) => Task.Run(() =>
    {
        var operation = new ShellFileOperation
        {
            Owner = owner,
            Function = FO_DELETE,
            // The shell reads a list of paths, each ended by a NUL, and the list by a second NUL.
            From = Path.GetFullPath(directory) + "\0\0",
            Flags = (ushort)(FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI)
        };
        var result = SHFileOperationW(ref operation);
        if (result != 0 || operation.AnyOperationsAborted || Directory.Exists(directory))
            throw new IOException($"The folder could not be moved to the Recycle Bin (0x{result:X}).");
    });

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ShellFileOperation
    {
        public nint Owner;
        public uint Function;
        public string From;
        public string? To;
        public ushort Flags;
        [MarshalAs(UnmanagedType.Bool)] public bool AnyOperationsAborted;
        public nint NameMappings;
        public string? ProgressTitle;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHFileOperationW(ref ShellFileOperation operation);
}

/// <summary>
/// The picture behind a video canvas: stored as a JPEG of at most
/// RecordingCanvas.MaximumBackgroundImageSide pixels a side and MaximumBackgroundImageBytes bytes.
/// </summary>
internal static class VideoBackgroundImage
{
    /// <summary>Decodes the picked picture, scales it down to the side limit and encodes it as JPEG.</summary>
    public static async Task<byte[]> ReadJpegAsync(global::Windows.Storage.StorageFile file, CancellationToken token)
    {
        await using var stream = await file.OpenStreamForReadAsync();
        using var copy = new MemoryStream();
        await stream.CopyToAsync(copy, token);
        return await Task.Run(() => Encode(copy.ToArray()), token);
    }

    internal static byte[] Encode(byte[] picture)
    {
        using var bitmap = SKBitmap.Decode(picture) ?? throw new InvalidDataException("The picture could not be read.");
        var scale = Math.Min(1d, (double)RecordingCanvas.MaximumBackgroundImageSide / Math.Max(bitmap.Width, bitmap.Height));
        using var sized = scale < 1
            ? bitmap.Resize(new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale))), SKSamplingOptions.Default)
            : bitmap.Copy();
        using var image = SKImage.FromBitmap(sized);
        // Lower qualities are tried until the file fits the stored-size limit.
        foreach (var quality in new[] { 90, 80, 70, 60 })
        {
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
            if (data.Size <= RecordingCanvas.MaximumBackgroundImageBytes) return data.ToArray();
        }
        throw new InvalidDataException("The picture is too large.");
    }

    /// <summary>Throws InvalidDataException unless the bytes are a JPEG within the canvas limits.</summary>
    public static void Validate(byte[] jpeg)
    {
        if (jpeg.Length is 0 or > RecordingCanvas.MaximumBackgroundImageBytes)
            throw new InvalidDataException("The background picture size is invalid.");
        using var codec = SKCodec.Create(new SKMemoryStream(jpeg));
        if (codec is null || codec.EncodedFormat != SKEncodedImageFormat.Jpeg ||
            codec.Info.Width is <= 0 or > RecordingCanvas.MaximumBackgroundImageSide ||
            codec.Info.Height is <= 0 or > RecordingCanvas.MaximumBackgroundImageSide)
            throw new InvalidDataException("The background picture is not a supported JPEG.");
    }
}

/// <summary>
/// Exit requests that arrived behind a project file activation: the newest activation revision an
/// exit was requested for, kept so the exit can follow once that activation has been handled.
/// </summary>
internal sealed class ProjectActivationExit
{
    public long? RequestedRevision { get; private set; }

    public void RequestExitAfterActivation(long revision) =>
        RequestedRevision = Math.Max(RequestedRevision ?? revision, revision);
}
