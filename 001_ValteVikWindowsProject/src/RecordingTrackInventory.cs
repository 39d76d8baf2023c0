/*
 * Reads ISO base media recording files to count video and audio tracks, find the first video
 * track's display size and measure duration. Each reader opens the file for shared read access and
 * walks its top-level boxes through IsoMediaReader. Read and FindMovie require a moov box.
 * ReadDuration hands fragmented files that contain moof boxes to
 * RecordingFinalization.InspectMovie.
 */
namespace ValteVik.Windows.Project;

public readonly record struct RecordingTrackInventory
{
	public int Video { get; init; }

	public int Audio { get; init; }

	public RecordingCanvasSize? DisplayCanvas { get; init; }

	public RecordingTrackInventory(int Video, int Audio)
	{
		this.Video = Video;
		this.Audio = Audio;
	}

	public void Deconstruct(out int Video, out int Audio)
	{
		Video = this.Video;
		Audio = this.Audio;
	}

	/// <summary>
	/// For fragmented files a null result from InspectMovie becomes 0; otherwise the duration is
	/// the mvhd duration over its time scale, e.g. 54000 / 600 = 90 seconds.
	/// </summary>
	public static double ReadDuration(
		string path,
		CancellationToken token = default)
	{
		using var stream = new FileStream(
			path,
			FileMode.Open,
			FileAccess.Read,
			FileShare.Read);
		var reader = new IsoMediaReader(stream, token);
		var children = reader.Children(0, stream.Length).ToArray();
		if (children.Any(box => box.Type == "moof"))
		{
			return RecordingFinalization.InspectMovie(reader, children, null)
				.GetValueOrDefault();
		}
		var movie = children.FirstOrDefault(box => box.Type == "moov");
		if (movie == default)
		{
			throw new InvalidDataException(
				"The recording has no movie container.");
		}
		var header = reader.Require(movie, "mvhd");
		return (double)reader.Duration(header) / reader.TimeScale(header);
	}

	/// <summary>
	/// Captures the file before reading and calls RequireCurrent afterwards. Errors accepted by
	/// IsMediaError, and durations of zero or less, both come back as null, while any other
	/// exception propagates.
	/// </summary>
	internal static double? TryReadDuration(
		string path,
		CancellationToken token)
	{
		try
		{
			var file = RecordingMediaFile.Capture(path);
			var duration = ReadDuration(path, token);
			file.RequireCurrent();
			return duration > 0 ? duration : null;
		}
		catch (Exception exception) when (
			RecordingFinalization.IsMediaError(exception))
		{
			return null;
		}
	}

	public static RecordingTrackInventory Read(
		string path,
		CancellationToken token = default,
		bool readDisplayCanvas = false)
	{
		token.ThrowIfCancellationRequested();
		using var stream = new FileStream(
			path,
			FileMode.Open,
			FileAccess.Read,
			FileShare.Read);
		var reader = new IsoMediaReader(stream, token);
		var movie = FindMovie(reader, stream.Length);
		var video = 0;
		var audio = 0;
		RecordingCanvasSize? canvas = null;
		foreach (var track in reader
			.Children(movie.Payload, movie.End)
			.Where(box => box.Type == "trak"))
		{
			var handler = reader.Require(
				reader.Require(track, "mdia"),
				"hdlr");
			// The handler type sits 8 bytes into hdlr. Handlers other than vide or soun are not
			// counted, and only the first video track supplies the canvas.
			switch (reader.FourCC(handler, 8))
			{
				case "vide":
					video++;
					if (readDisplayCanvas && video == 1)
					{
						canvas = ReadDisplayCanvas(reader, track);
					}
					break;
				case "soun":
					audio++;
					break;
			}
		}
		return new RecordingTrackInventory(video, audio)
		{
			DisplayCanvas = canvas
		};
	}

	internal static IsoMediaBox FindMovie(IsoMediaReader reader, long length)
	{
		var movie = reader
			.Children(0, length)
			.FirstOrDefault(box => box.Type == "moov");
		if (movie.Length <= 0)
		{
			throw new InvalidDataException(
				"The recording has no movie container.");
		}
		return movie;
	}

	private static RecordingCanvasSize? ReadDisplayCanvas(
		IsoMediaReader reader,
		IsoMediaBox track)
	{
		var header = reader.Require(track, "tkhd");
		// Width and height are the last two 16.16 fixed-point fields of tkhd, and their position
		// depends on whether the version uses 32-bit or 64-bit time fields.
		var fieldOffset = reader.Version(header) switch
		{
			0 => 76,
			1 => 88,
			_ => throw new InvalidDataException(
				"Unsupported media track header version."),
		};
		var width = reader.UInt32(header, fieldOffset);
		var height = reader.UInt32(header, fieldOffset + 4);
		// A zero or fractional size gives null; 1920 × 1080 is stored as 1920 << 16 and 1080 <<
		// 16, so shifting right by 16 recovers the whole pixels.
		if (width == 0 || height == 0 || ((width | height) & 0xffff) != 0)
		{
			return null;
		}
		// The 3×3 transformation matrix ends just before width. Zero a and d entries with nonzero
		// b and c mark a quarter turn, so width and height are swapped.
		var matrixOffset = fieldOffset - 36;
		var quarterTurn =
			reader.UInt32(header, matrixOffset) == 0 &&
			reader.UInt32(header, matrixOffset + 16) == 0 &&
			reader.UInt32(header, matrixOffset + 4) != 0 &&
			reader.UInt32(header, matrixOffset + 12) != 0;
		return quarterTurn
			? new RecordingCanvasSize(height >> 16, width >> 16)
			: new RecordingCanvasSize(
				width >> 16,
				height >> 16);
	}
}
