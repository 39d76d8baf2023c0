namespace ValteVik.Windows.Project;

// Enums the project files name; synonyms used by other callers share one value.
public enum AnnotationCanvasOperation { None, Move, MoveStart, MoveEnd, Resize, ResizeStart, ResizeEnd, ResizePointer, ResizeLeft, ResizeRight, ResizeTop, ResizeBottom, ResizeTopLeft, ResizeTopRight, ResizeBottomLeft, ResizeBottomRight }

/// <summary>
/// TextEdit shares Edit's value, so a switch cannot have separate arms for the two names.
/// </summary>
public enum BrowserPageActionKind { Click, Edit, TextEdit = Edit, Commit, Submit, InvalidSubmit, Scroll, TopologyChanged }

/// <summary>
/// The aliases are explicit and placed last, so the implicit values of the primary members (Ready =
/// 0 through TimedOut = 8) do not shift.
/// </summary>
public enum CaptionGenerationStatus { Ready, NoAudio, AudioFailed, NoSpeech, LanguageUnavailable, RecognitionFailed, SaveFailed, SourceChanged, TimedOut, Completed = Ready, EmptyAudio = NoAudio, Unavailable = AudioFailed }

public enum ProjectEditorWorkspace { Document, Video, Recording = Video, Steps = Document }

/// <summary>
/// Every alias names an existing member. Adding a new primary member anywhere but before the
/// aliases keeps existing values stable.
/// </summary>
public enum RecordingAspect { Original, Wide16x9, Square1x1, Vertical9x16, Vertical4x5, AutomaticRecording = Original, Source = Original, Wide = Wide16x9, R16x9 = Wide16x9, Square = Square1x1, Vertical = Vertical9x16 }

public enum RecordingAudioFade { Automatic, None, FadeIn, FadeOut, FadeInOut }

/// <summary>
/// There are no aliases here, so declaration order alone fixes each value. Reordering renumbers
/// every later member.
/// </summary>
public enum RecordingAudioStatus { Present, Absent, Missing, Silent, Unverified, Verified, Unavailable, Invalid, Indeterminate, Disabled, Microphone, AudioAndMicrophone }

public enum RecordingCameraLayout
{
    /// <summary>
    /// Many spellings map onto five layouts. Because each alias repeats a value, only the five
    /// primary members give distinct switch arms.
    /// </summary>
    ScreenOnly, FullscreenCamera, SplitScreen, CameraOverlay, CameraCutout, SideBySide = SplitScreen, Stacked = SplitScreen,
    CameraOnly = FullscreenCamera, FullScreen = FullscreenCamera, Fullscreen = FullscreenCamera, Full = FullscreenCamera,
    Screen = ScreenOnly, None = ScreenOnly, Off = ScreenOnly, Split = SplitScreen, Side = SplitScreen,
    Overlay = CameraOverlay, PictureInPicture = CameraOverlay, Corner = CameraOverlay, Cutout = CameraCutout,
}

public enum RecordingCanvasBackground { Original, Black, White, Graphite, Indigo, Sand, Image, Blur, Transparent }

public enum RecordingCaptionDraftFailure { Empty, TooLong, TooMuchText, NoRoom, InsufficientTime }

public enum RecordingCaptionDraftMode { Single, Multiple, Compact, Manual, Paste }

public enum RecordingEvidenceFrameKind { StepBefore, StepAfter, StepStable }

public enum RecordingReelGuide { None, Instagram, TikTokReel, YouTubeShorts, Off = None, InstagramReel = Instagram }

public enum RecordingSpeechLanguage { English, Japanese, ChineseSimplified, Chinese = ChineseSimplified, SimplifiedChinese = ChineseSimplified }

public enum RecordingVideoCodec { H264, Hevc }

public enum RecordingVideoExportFormat { Mp4, Mov, M4v }

public enum RecordingVideoExportResolution { Canvas, P1080, P1440, P2160, Native = Canvas, Original = Canvas, Hd1080 = P1080, Qhd1440 = P1440, Uhd2160 = P2160 }

public enum ScreenshotReplyGradient { Berry, Dawn, Dusk, Glacier, Lilac, Mint, Ocean, Sand, Slate, Sunset }
