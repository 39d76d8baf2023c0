/*
 * Describes the chosen export container, resolution and frame rate, and turns a recording canvas
 * into even output dimensions that fit the selected deliverable size. It also decides between
 * H.264 and HEVC from the canvas size and frame rate. After export, the written file is reopened
 * as ISO base media to confirm its brand, and its first video track is checked for
 * sample-description codec and per-sample timing at the requested frame rate.
 */
namespace ValteVik.Windows.Project;

/// <summary>Output container and canvas-size deliverable selected by the user.</summary>
public sealed record RecordingVideoExportSettings(
    RecordingVideoExportFormat Format = RecordingVideoExportFormat.Mp4,
    RecordingVideoExportResolution Resolution = RecordingVideoExportResolution.Canvas,
    int FrameRate = 30)
{
    public static IReadOnlyList<int> FrameRates { get; } = Array.AsReadOnly([24, 25, 30, 50, 60]);
    public RecordingVideoExportSettings ForOriginalRecording() => this with { Format = RecordingVideoExportFormat.Mp4 };
    /// <summary>
    /// H.264 is accepted when each side is at most 4096 and the area is at most 4096×2304.
    /// </summary>
    public static bool FitsH264Canvas(RecordingCanvasSize size) =>
        size.Width <= 4096 && size.Height <= 4096 && (ulong)size.Width * size.Height <= 4096UL * 2304;

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, HEVC is chosen when the canvas exceeds the H.264
    /// limits, or when the rate is above 30 fps and the area exceeds 1920×1080.
    /// </summary>
    public static bool PrefersHevc(RecordingCanvasSize size, int frameRate) =>
        !FitsH264Canvas(size) || frameRate > 30 && (ulong)size.Width * size.Height > 1920UL * 1080;

    public string Extension => Format switch
    {
        RecordingVideoExportFormat.Mp4 => ".mp4",
        RecordingVideoExportFormat.Mov => ".mov",
        RecordingVideoExportFormat.M4v => ".m4v",
        _ => throw new InvalidDataException("Unsupported video export format.")
    };

    public void Validate()
    {
        // Both Resolve and the output check call this first, so undefined enum values or frame
        // rates outside the list fail before any work.
        if (!Enum.IsDefined(Format) || !Enum.IsDefined(Resolution) || !FrameRates.Contains(FrameRate))
            throw new InvalidDataException("Unsupported video export settings.");
    }

    /// <summary>Outputs a fixed deliverable shape; an Original-canvas video keeps its own shape.</summary>
    public RecordingCanvasSize Resolve(RecordingCanvasSize canvas)
    {
        Validate();
        // A zero dimension falls back to 1920×1080 instead of dividing by zero below.
        if (canvas.Width == 0 || canvas.Height == 0) return new RecordingCanvasSize(1920, 1080);
        var height = Resolution switch
        {
            RecordingVideoExportResolution.Hd1080 => 1080,
            RecordingVideoExportResolution.Qhd1440 => 1440,
            RecordingVideoExportResolution.Uhd2160 => 2160,
            _ => 0
        };
        // The Canvas setting, or any resolution without a listed height, keeps the canvas size
        // rounded down to even values, at least 2.
        if (height == 0) return new RecordingCanvasSize(Math.Max(2, canvas.Width & ~1u), Math.Max(2, canvas.Height & ~1u));
        // The long side is 16:9 of the height, e.g. 1440 gives 2560; landscape or square canvases
        // put it on the width, portrait ones on the height.
        var long16 = (uint)(height * 16 / 9);
        var @short = (uint)height;
        var targetWidth = canvas.Width >= canvas.Height ? long16 : @short;
        var targetHeight = canvas.Width >= canvas.Height ? @short : long16;
        // Preserve the selected canvas shape within the target size.
        var cover = (ulong)targetWidth * canvas.Height <= (ulong)targetHeight * canvas.Width;
        var width = cover ? targetWidth : (uint)((ulong)targetHeight * canvas.Width / canvas.Height);
        var outputHeight = cover ? (uint)((ulong)targetWidth * canvas.Height / canvas.Width) : targetHeight;
        return new RecordingCanvasSize(Math.Max(2, width & ~1u), Math.Max(2, outputHeight & ~1u));
    }

    public RecordingCanvasSize Resolve(RecordingCanvas canvas, RecordingCanvasSize? source)
    {
        // An Original aspect with no custom size has nothing but the source to size from;
        // otherwise a missing source is passed on as 0×0.
        if (canvas.Aspect == RecordingAspect.Original && canvas.CustomSize is null && source is null)
            throw new InvalidDataException("The original recording dimensions are unavailable.");
        return Resolve(canvas.Resolve(source?.Width ?? 0, source?.Height ?? 0));
    }
}

public static class RecordingVideoOutput
{
    /// <summary>Verifies that the user actually received the requested container.</summary>
    public static double Validate(string path, RecordingVideoExportSettings settings,
        CancellationToken token = default, RecordingVideoCodec? codec = null)
    {
        settings.Validate();
        // The duration returned at the end comes from this read of the exported file.
        var (_, duration) = BrowserRecordingFile.ReadProgressiveVideo(path, settings.Extension, token);
        using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        var reader = new IsoMediaReader(input, token);
        // The major brand is the first four bytes of the ftyp payload; First throws if the file
        // has no ftyp box.
        var brand = reader.FourCC(reader.Children(0, input.Length).First(box => box.Type == "ftyp"), 0);
        var containerMatches = settings.Format switch
        {
            RecordingVideoExportFormat.Mov => brand == "qt  ",
            RecordingVideoExportFormat.M4v => brand == "M4V ",
            _ => IsMp4Brand(brand)
        };
        if (!containerMatches || !HasVideoProfile(reader, input.Length, settings.FrameRate, codec))
            throw new InvalidDataException("The exported file does not have the requested format, frame rate or codec.");
        return duration;
    }

    /// <summary>Accepts the common MP4 brands and the ISO base media brands <c>iso2</c> through <c>iso9</c>.</summary>
    internal static bool IsMp4Brand(string brand) => brand is "isom" or "mp41" or "mp42" or "avc1" or "mmp4" ||
        brand.Length == 4 && brand.StartsWith("iso", StringComparison.Ordinal) && brand[3] is >= '2' and <= '9';

    private static bool HasVideoProfile(IsoMediaReader reader, long length, int framesPerSecond, RecordingVideoCodec? codec)
    {
        if (!RecordingVideoExportSettings.FrameRates.Contains(framesPerSecond)) return false;
        var movie = RecordingTrackInventory.FindMovie(reader, length);
        // Non-video tracks are skipped, and the first video track decides the result; a movie with
        // no video track fails.
        foreach (var track in reader.Children(movie.Payload, movie.End).Where(box => box.Type == "trak"))
        {
            var media = reader.Require(track, "mdia");
            // The handler type follows the 4-byte version/flags and 4-byte pre-defined fields of
            // hdlr.
            if (reader.FourCC(reader.Require(media, "hdlr"), 8) != "vide") continue;
            var timeScale = reader.TimeScale(reader.Require(media, "mdhd"));
            var samples = reader.Require(reader.Require(media, "minf"), "stbl");
            if (codec is not null)
            {
                // The sample description must hold exactly one entry of the requested codec.
                var description = reader.Require(samples, "stsd");
                // Entries begin after the 4-byte version/flags and the 4-byte entry count, which
                // is read at offset 4.
                var entries = reader.Children(description.Payload + 8, description.End).ToArray();
                if (entries.Length != 1 || reader.UInt32(description, 4) != 1 || (codec == RecordingVideoCodec.Hevc
                    ? entries[0].Type != "hvc1"
                    : entries[0].Type is not ("avc1" or "avc3"))) return false;
            }
            var timing = reader.Require(samples, "stts");
            var runs = reader.Count(timing, 4, 8, 8, 4_000_000);
            long durations = 0, videoDuration = 0;
            for (var index = 0; index < runs; index++)
            {
                reader.CancellationToken.ThrowIfCancellationRequested();
                // Each stts run is an 8-byte sample count and delta after the 8-byte header.
                var entry = 8 + index * 8;
                var count = reader.UInt32(timing, entry);
                var delta = reader.UInt32(timing, entry + 4);
                if (count == 0 || delta == 0) return false;
                durations += count;
                // Allow a sample delta slightly off the exact frame duration; only the last run may
                // hold a single sample of another length.
                if (Math.Abs(delta * framesPerSecond - timeScale) <= framesPerSecond) videoDuration += count;
                else if (index != runs - 1 || count != 1) return false;
            }
            // The summed stts counts must equal the stsz sample count, read after its
            // version/flags and default sample size.
            return videoDuration > 0 && durations == reader.UInt32(reader.Require(samples, "stsz"), 8);
        }
        return false;
    }
}
