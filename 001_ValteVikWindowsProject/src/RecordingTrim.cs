/*
 * Holds optional trim boundaries in seconds and turns them into a usable time range for a given
 * duration. Resolve clamps the boundaries and falls back to the whole recording when the result
 * would be shorter than MinimumDuration. TrySetBoundary moves one edge with snapping and spacing
 * checks, and Read loads and validates boundaries from JSON.
 */
namespace ValteVik.Windows.Project;

public readonly record struct RecordingTrim
{
	private const double MinimumDuration = 0.2;
	private const double MinimumBoundarySpacing = 0.201;

	public double? Start { get; init; }

	public double? End { get; init; }

	/// <summary>True when either boundary is set.</summary>
	public bool IsActive => Start is not null || End is not null;

	public RecordingTrim(double? Start, double? End)
	{
		this.Start = Start;
		this.End = End;
	}

	public void Deconstruct(out double? Start, out double? End)
	{
		Start = this.Start;
		End = this.End;
	}

	public RecordingTimeRange Resolve(double duration)
	{
		// A non-finite duration becomes 0. With duration 10, Start 9.9 and End unset, the 0.1 s
		// range is too short, so (0, 10) is returned.
		duration = double.IsFinite(duration) ? Math.Max(0, duration) : 0;
		var start = Math.Min(Start ?? 0, duration);
		var end = Math.Min(End ?? duration, duration);
		return end - start >= MinimumDuration
			? new RecordingTimeRange(start, end)
			: new RecordingTimeRange(0, duration);
	}

	public RecordingTimeRange ResolvePlayback(
		double duration,
		RecordingVideoTimeMap? map)
	{
		var range = Resolve(duration);
		return map is null
			? range
			: new RecordingTimeRange(
				map.OutputTimeFor(range.Start),
				map.OutputTimeFor(range.End));
	}

	public bool TrySetBoundary(
		double duration,
		double position,
		bool start,
		out RecordingTrim updated)
	{
		updated = this;
		if (!double.IsFinite(duration) ||
			duration <= 0 ||
			!double.IsFinite(position))
		{
			return false;
		}
		// Floors to ticks of 1/600 s: a position of 1.2345 becomes 740 / 600 ≈ 1.2333.
		var target = Math.Floor(
			Math.Clamp(position, 0, duration) * 600) / 600;
		var range = Resolve(duration);
		// A spacing of 0.201 keeps the new range wider than MinimumDuration, so Resolve keeps it
		// rather than falling back. A start at 0 is stored as unset.
		if (start &&
			target + MinimumBoundarySpacing <= range.End)
		{
			updated = this with
			{
				Start = target > 0 ? target : null
			};
		}
		else if (!start && target >= range.Start + MinimumBoundarySpacing)
		{
			// An end within one tick of the duration is stored as unset, which Resolve reads as
			// the full length.
			updated = this with
			{
				End = target < duration - 1.0 / 600 ? target : null
			};
		}
		else
		{
			return false;
		}
		return true;
	}

	internal static RecordingTrim Read(
		System.Text.Json.JsonElement root)
	{
		var trim = new RecordingTrim(
			ReadBoundary(root, "trimStart"),
			ReadBoundary(root, "trimEnd"));
		if (!trim.IsValid)
		{
			throw new InvalidDataException(
				"The recording has invalid trim boundaries.");
		}
		return trim;
	}

	/// <summary>
	/// A missing End counts as infinite and a missing Start as 0, so a single set boundary only
	/// needs to be finite and non-negative.
	/// </summary>
	internal bool IsValid =>
		ValidBoundary(Start) &&
		ValidBoundary(End) &&
		End.GetValueOrDefault(double.PositiveInfinity) -
			Start.GetValueOrDefault() >=
				MinimumDuration;

	private static bool ValidBoundary(double? value)
	{
		return value is not { } moment || (
			double.IsFinite(moment) && moment >= 0);
	}

	private static double? ReadBoundary(
		System.Text.Json.JsonElement root,
		string property)
	{
		// An absent property or a JSON null gives no boundary; any other non-numeric value throws.
		if (!root.TryGetProperty(property, out var value) ||
			value.ValueKind == System.Text.Json.JsonValueKind.Null)
		{
			return null;
		}
		if (value.ValueKind != System.Text.Json.JsonValueKind.Number ||
			!value.TryGetDouble(out var moment))
		{
			throw new InvalidDataException(
				"The recording has a non-numeric trim boundary.");
		}
		return moment;
	}
}
