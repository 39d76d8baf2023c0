/*
 * Describes how a recording is framed on an output canvas: aspect or custom size, background,
 * inset, corner rounding, shadow and video scale. Resolve picks the canvas pixel size. Place turns
 * that size and the source size into destination rectangles, a clip, a source crop, a corner
 * radius and an optional shadow. Read parses the project's "style" JSON object and rejects
 * anything IsValid refuses. Write emits the same keys and removes the optional ones that are
 * unset.
 */
using System.Buffers.Text;
using System.Drawing;
using System.Text.Json;
using System.Text.Json.Nodes;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;
public readonly record struct RecordingCanvas(
	RecordingAspect Aspect,
	RecordingCanvasSize? CustomSize = null)
{
	public const int MaximumBackgroundImageSide = 1_920;
	/// <summary>
	/// The decoded size limit for a background image; IsValidBackgroundImage derives its character
	/// limit from this value.
	/// </summary>
	public const int MaximumBackgroundImageBytes = 4 * 1_024 * 1_024;
	/// <summary>
	/// Inset and CornerRadius are fractions of the canvas's shorter side, because Place multiplies
	/// them by that side.
	/// </summary>
	public const double MaximumInset = 0.22;
	public const double MaximumCornerRadius = 0.10;
	public const double MinimumVideoScale = 0.25;
	public const double MaximumVideoScale = 1.50;
	/// <summary>The scale an unset VideoScale resolves to.</summary>
	public const double DefaultVideoScale = 1, AutomaticScale = DefaultVideoScale;
	public bool FillsCanvas { get; init; }
	public RecordingCanvasBackground Background { get; init; } = RecordingCanvasBackground.Black;
	public string? BackgroundImage { get; init; }
	public double Inset { get; init; }
	public double CornerRadius { get; init; }
	public double Shadow { get; init; }
	public double? VideoScale { get; init; }
	/// <summary>
	/// An unset VideoScale resolves to 1, so the scene covers the whole canvas.
	/// </summary>
	public double ResolvedScale => VideoScale ?? 1;
	/// <summary>
	/// Compares every property with those of default(RecordingCanvas), whose property initializers
	/// do not run.
	/// </summary>
	public bool IsOriginal => this == default;
	/// <summary>
	/// A custom size decides on its own. Without one, only the Vertical aspect counts as portrait,
	/// so Source never does, whatever the source dimensions.
	/// </summary>
	public bool IsPortrait => CustomSize is { } size ? size.Height > size.Width : Aspect == RecordingAspect.Vertical;
	/// <summary>
	/// A custom size must pass IsCustomSize. BackgroundImage must be null unless the background is
	/// Image, and then it must be a valid image string.
	/// </summary>
	public bool IsValid => Enum.IsDefined(Aspect) && CustomSize is not { IsCustomSize: false } && Enum.IsDefined(Background) &&
		double.IsFinite(Inset) && Inset is >= 0 and <= MaximumInset &&
		double.IsFinite(CornerRadius) && CornerRadius is >= 0 and <= MaximumCornerRadius &&
		double.IsFinite(Shadow) && Shadow is >= 0 and <= 1 &&
		double.IsFinite(ResolvedScale) && ResolvedScale is >= MinimumVideoScale and <= MaximumVideoScale &&
		(Background != RecordingCanvasBackground.Image ? BackgroundImage is null : IsValidBackgroundImage(BackgroundImage));
	/// <summary>
	/// The character cap is the Base64 length of 4 MiB: (4194304 + 2) / 3 * 4 = 5,592,408. It is
	/// checked before validation, and then the decoded length reported by Base64.IsValid must be
	/// between 1 and 4 MiB.
	/// </summary>
	private static bool IsValidBackgroundImage(string? value) =>
		value is { Length: > 0 and <= ((MaximumBackgroundImageBytes + 2) / 3) * 4 } &&
		Base64.IsValid(value, out var encodedLength) &&
		encodedLength is > 0 and var length && length <= MaximumBackgroundImageBytes;
	/// <summary>
	/// Moving to any non-black background turns a zero inset into 7% and a zero radius into 0.022
	/// so the backdrop shows around the video. Nonzero values are kept. The image is dropped unless
	/// the background is Image.
	/// </summary>
	public RecordingCanvas WithBackground(RecordingCanvasBackground background, string? image = null) => this with
	{
		Background = background,
		BackgroundImage = background == RecordingCanvasBackground.Image ? image : null,
		Inset = background is not RecordingCanvasBackground.Black && Inset == 0 ? 7.0 / 100 : Inset,
		CornerRadius = background is not RecordingCanvasBackground.Black && CornerRadius == 0 ? 0.022 : CornerRadius
	};

	/// <summary>
	/// Start and end colours as ARGB values. Black and Image both fall through to opaque black.
	/// </summary>
	public (uint Start, uint End) BackgroundColors => Background switch
	{
		RecordingCanvasBackground.Graphite => (0xFF525E6E, 0xFF171C26),
		RecordingCanvasBackground.Indigo => (0xFF1C3070, 0xFF703D8F),
		RecordingCanvasBackground.Sand => (0xFFF5D9B5, 0xFFA36652),
		_ => (0xFF000000, 0xFF000000)
	};

	/// <summary>
	/// For Source, each source dimension is rounded down to an even number with a floor of 2, e.g.
	/// 1365x767 becomes 1364x766 and 1x1 becomes 2x2.
	/// </summary>
	public RecordingCanvasSize Resolve(uint sourceWidth, uint sourceHeight) => CustomSize
		?? (Aspect switch
		{
			RecordingAspect.Wide => new RecordingCanvasSize(1_920, 1_080),
			RecordingAspect.Square => new RecordingCanvasSize(1_080, 1_080),
			RecordingAspect.Vertical => new RecordingCanvasSize(1_080, 1_920),
			_ => new RecordingCanvasSize(Math.Max(2, sourceWidth & ~1u), Math.Max(2, sourceHeight & ~1u))
		});
	/// <summary>
	/// Centres a rectangle scaled by ResolvedScale, e.g. 1920x1080 at 0.5 gives (480, 270, 960,
	/// 540). A scale above 1 gives a negative origin that reaches past the canvas.
	/// </summary>
	public LogicalRect SceneBounds(double width, double height)
	{
		var scale = ResolvedScale;
		return new LogicalRect(width * (1 - scale) / 2, height * (1 - scale) / 2, width * scale, height * scale);
	}

	public RecordingCanvasLayout? Place(
		double width,
		double height,
		uint sourceWidth,
		uint sourceHeight,
		LogicalRect? sceneBounds = null)
	{
		// No layout is returned for a non-finite or non-positive canvas, or for a zero source
		// dimension.
		if (!double.IsFinite(width) || !double.IsFinite(height) || width <= 0 || height <= 0 ||
			sourceWidth == 0 || sourceHeight == 0)
		{
			return null;
		}
		var shortSide = Math.Min(width, height);
		// For example, on a 1920x1080 canvas with a 0.07 inset, gap is 75.6 and the usable area is
		// 1768.8x928.8.
		var gap = shortSide * Inset;
		var usable = new LogicalRect(gap, gap, width - 2 * gap, height - 2 * gap);
		if ((FillsCanvas
				? RecordingVideoViewport.Cover(usable.Width, usable.Height, sourceWidth, sourceHeight)
				: RecordingVideoViewport.Fit(usable.Width, usable.Height, sourceWidth, sourceHeight)) is not { } video)
		{
			return null;
		}
		// The viewport is computed relative to the usable area, so it is shifted by the gap into
		// canvas coordinates.
		var visible = video with { X = video.X + gap, Y = video.Y + gap };
		// When filling, the whole usable area is the rounded frame and the cropped video fills it.
		// Otherwise the fitted video is the frame.
		var rounded = FillsCanvas ? usable : visible;
		var canvas = new LogicalRect(0, 0, width, height);
		var scene = sceneBounds ?? SceneBounds(width, height);
		// The scale comes from the width ratio only and is applied to both axes.
		var sceneScale = scene.Width / width;
		var roundedDestination = ScaleIntoScene(rounded, scene, sceneScale);
		var visibleDestination = ScaleIntoScene(visible, scene, sceneScale);
		// At scales above 1 the frame can extend past the canvas, so it is clipped. A frame
		// entirely off the canvas gives no layout.
		if (RecordingVideoViewport.Intersect(roundedDestination, canvas) is not { } clipped)
		{
			return null;
		}
		// Maps the clipped region back to source pixels, using where the full video would land.
		var crop = RecordingVideoViewport.SourceCrop(visibleDestination, clipped, sourceWidth, sourceHeight);
		// The radius is capped at half the frame's shorter side and then scaled, e.g. 1080 * 0.022
		// = 23.76 at scale 1.
		var radius = Math.Min(shortSide * CornerRadius, Math.Min(rounded.Width, rounded.Height) / 2) * sceneScale;
		// A shadow is drawn only when Shadow is positive and the frame either leaves some canvas
		// uncovered or has rounded corners. It is offset down by 1.8% of the short side, blurred
		// by 2.5%, has opacity 0.8 * Shadow, and is bounded by the on-canvas part of the scene.
		RecordingCanvasShadow? drawShadow =
			Shadow > 0 && (rounded.Width < width - .0001 || rounded.Height < height - .0001 || radius > 0)
				&& RecordingVideoViewport.Intersect(scene, canvas) is { } shadowBounds
			? new RecordingCanvasShadow(
				roundedDestination with { Y = roundedDestination.Y + shortSide * .018 * sceneScale },
				shadowBounds,
				radius,
				shortSide * .025 * sceneScale,
				Shadow * .8)
			: (RecordingCanvasShadow?)null;
		return new RecordingCanvasLayout(roundedDestination, clipped, crop, visibleDestination, radius, drawShadow);
	}

	private static LogicalRect ScaleIntoScene(
		LogicalRect rect,
		LogicalRect scene,
		double scale) => new(
			scene.X + rect.X * scale,
			scene.Y + rect.Y * scale,
			rect.Width * scale,
			rect.Height * scale);

	/// <summary>
	/// Requires aspect and background as strings and fillsCanvas as a boolean. Any missing or
	/// mistyped field throws InvalidDataException.
	/// </summary>
	internal static RecordingCanvas Read(JsonElement root)
	{
		if (!root.TryGetProperty("style", out var style) ||
			style.ValueKind != JsonValueKind.Object ||
			!style.TryGetProperty("aspect", out var aspect) ||
			aspect.ValueKind != JsonValueKind.String ||
			!style.TryGetProperty("background", out var background) ||
			background.ValueKind != JsonValueKind.String ||
			!style.TryGetProperty("fillsCanvas", out var fills) ||
			fills.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
		{
			throw new InvalidDataException("The recording has no valid canvas style.");
		}
		var parsedAspect = aspect.GetString() switch
		{
			"source" => RecordingAspect.Source,
			"wide" => RecordingAspect.Wide,
			"square" => RecordingAspect.Square,
			"vertical" => RecordingAspect.Vertical,
			_ => throw new InvalidDataException("The recording has an invalid aspect ratio.")
		};
		var parsedBackground = background.GetString() switch
		{
			"black" => RecordingCanvasBackground.Black,
			"graphite" => RecordingCanvasBackground.Graphite,
			"indigo" => RecordingCanvasBackground.Indigo,
			"sand" => RecordingCanvasBackground.Sand,
			"image" => RecordingCanvasBackground.Image,
			_ => throw new InvalidDataException("The recording has an invalid canvas background.")
		};
		// backgroundImage is read only for the Image background. A missing or null videoScale
		// stays unset, so it resolves to 1.
		var parsed = new RecordingCanvas(parsedAspect, ReadCustomSize(style))
			{
				FillsCanvas = fills.GetBoolean(),
				Background = parsedBackground,
				BackgroundImage = parsedBackground == RecordingCanvasBackground.Image &&
					style.TryGetProperty("backgroundImage", out var image) &&
					image.ValueKind == JsonValueKind.String ? image.GetString() : null,
				Inset = RecordingEditMedia.ReadNumber(style, "inset"),
				CornerRadius = RecordingEditMedia.ReadNumber(style, "cornerRadius"),
				Shadow = RecordingEditMedia.ReadNumber(style, "shadow"),
				VideoScale = style.TryGetProperty("videoScale", out var scale) &&
					scale.ValueKind != JsonValueKind.Null
					? RecordingEditMedia.ReadNumber(style, "videoScale") : null
			};
		// Range and image checks happen only here, after every field is parsed.
		return parsed.IsValid ? parsed
			: throw new InvalidDataException("The recording has an invalid canvas style.");
	}

	/// <summary>
	/// A missing or null size means none. Anything else must be an object with uint width and
	/// height that pass IsCustomSize, or reading fails.
	/// </summary>
	private static RecordingCanvasSize? ReadCustomSize(JsonElement style)
	{
		if (!style.TryGetProperty("customCanvasSize", out var size) ||
			size.ValueKind == JsonValueKind.Null)
		{
			return null;
		}
		if (size.ValueKind != JsonValueKind.Object ||
			!size.TryGetProperty("width", out var width) ||
			width.ValueKind != JsonValueKind.Number ||
			!size.TryGetProperty("height", out var height) ||
			height.ValueKind != JsonValueKind.Number ||
			!width.TryGetUInt32(out var widthValue) ||
			!height.TryGetUInt32(out var heightValue) ||
			!new RecordingCanvasSize(widthValue, heightValue).IsCustomSize)
		{
			throw new InvalidDataException("The recording has invalid custom canvas dimensions.");
		}
		return new RecordingCanvasSize(widthValue, heightValue);
	}

	/// <summary>
	/// Updates an existing style object in place. Unset optional keys are removed so stale values
	/// from an earlier write do not remain.
	/// </summary>
	internal void Write(JsonObject style)
	{
		style["aspect"] = Aspect switch
		{
			RecordingAspect.Wide => "wide",
			RecordingAspect.Square => "square",
			RecordingAspect.Vertical => "vertical",
			_ => "source"
		};
		if (CustomSize is { } size)
		{
			style["customCanvasSize"] = new JsonObject { ["width"] = size.Width, ["height"] = size.Height };
		}
		else
		{
			style.Remove("customCanvasSize");
		}
		style["fillsCanvas"] = FillsCanvas;
		style["background"] = Background switch
		{
			RecordingCanvasBackground.Graphite => "graphite",
			RecordingCanvasBackground.Indigo => "indigo",
			RecordingCanvasBackground.Sand => "sand",
			RecordingCanvasBackground.Image => "image",
			_ => "black"
		};
		style["inset"] = Inset;
		style["cornerRadius"] = CornerRadius;
		style["shadow"] = Shadow;
		if (VideoScale is { } scale)
		{
			style["videoScale"] = scale;
		}
		else
		{
			style.Remove("videoScale");
		}
		if (BackgroundImage is not null)
		{
			style["backgroundImage"] = BackgroundImage;
		}
		else
		{
			style.Remove("backgroundImage");
		}
	}
}
