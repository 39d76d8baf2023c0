/*
 * Bundles a recording's edit settings (trim, canvas, clips, camera scenes, focus, music,
 * narration, media and captions) into one immutable record that is changed through
 * with-expressions. HasSameEdits compares the edit content field by field through each type's own
 * comparer. AsSaved clears the unsaved-standard-canvas marker.
 */
namespace ValteVik.Windows.Project;

public sealed record RecordingTrimState
{
	public RecordingTrim Trim { get; init; }

	public bool HasBrowserTutorial { get; init; }

	public RecordingCanvas Canvas { get; init; }

	public bool UsesUnsavedStandardCanvas { get; internal init; }

	public RecordingVideoClips Clips { get; init; }

	public RecordingCameraScenes CameraScenes { get; init; }

	public RecordingFocusClips Focus { get; init; } =
		RecordingFocusClips.Empty;

	public RecordingBackgroundAudio Music { get; init; }

	internal string BrowserNarration { get; init; }

	internal string BrowserNarrationName { get; init; }

	public bool HasUnreadableMusic { get; init; }

	public RecordingMediaLibrary MediaLibrary { get; init; } =
		RecordingMediaLibrary.Empty;

	public RecordingMediaPlacements Placements { get; init; } =
		RecordingMediaPlacements.Empty;

	public RecordingManualCaptions ManualCaptions { get; init; } =
		RecordingManualCaptions.Empty;

	public RecordingCaptionCorrections CaptionCorrections { get; init; } =
		RecordingCaptionCorrections.Empty;

	/// <summary>
	/// A null ManualCaptions makes the lifted comparison false rather than throwing, so only a
	/// non-empty caption list or non-empty corrections count as edits.
	/// </summary>
	public bool HasCaptionEdits =>
		ManualCaptions?.Items.Count > 0 ||
		CaptionCorrections is { IsEmpty: false };

	public RecordingTrimState(RecordingTrim Trim, bool HasBrowserTutorial)
	{
		this.Trim = Trim;
		this.HasBrowserTutorial = HasBrowserTutorial;
	}

	public void Deconstruct(out RecordingTrim Trim, out bool HasBrowserTutorial)
	{
		Trim = this.Trim;
		HasBrowserTutorial = this.HasBrowserTutorial;
	}

	/// <summary>
	/// Returns the same instance when the flag is already clear, so no copy is made.
	/// </summary>
	public RecordingTrimState AsSaved() =>
		UsesUnsavedStandardCanvas
			? this with { UsesUnsavedStandardCanvas = false }
			: this;

	/// <summary>
	/// Unlike record equality, this ignores HasBrowserTutorial, UsesUnsavedStandardCanvas and
	/// BrowserNarrationName, so a state and its AsSaved copy compare as having the same edits.
	/// </summary>
	public bool HasSameEdits(RecordingTrimState other) =>
		Trim == other.Trim &&
		Canvas == other.Canvas &&
		RecordingVideoClips.SameRanges(Clips, other.Clips) &&
		RecordingCameraScenes.SameScenes(CameraScenes, other.CameraScenes) &&
		RecordingFocusClips.Same(Focus, other.Focus) &&
		HasUnreadableMusic == other.HasUnreadableMusic &&
		RecordingBackgroundAudio.Same(Music, other.Music) &&
		BrowserNarration == other.BrowserNarration &&
		RecordingMediaLibrary.Same(MediaLibrary, other.MediaLibrary) &&
		RecordingMediaPlacements.Same(
			Placements,
			other.Placements) &&
		RecordingManualCaptions.Same(
			ManualCaptions,
			other.ManualCaptions) &&
		RecordingCaptionCorrections.Same(
			CaptionCorrections,
			other.CaptionCorrections);
}
