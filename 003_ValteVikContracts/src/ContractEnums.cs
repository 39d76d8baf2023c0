namespace ValteVik.Contracts;

// Stored as camelCase strings through ManifestJson.Options; members are the ones the code names.
// Each alias stands right after the kind it names: every name reads, the kind's first name is written.
public enum ActionKind
{
    Click, LeftClick = Click, RightClick, DoubleClick, Drag, Scroll, Type, Typing = Type, TextEntry = Type, TextInput = Type, Text,
    Hotkey, KeyboardShortcut = Hotkey, Screenshot, ManualCapture = Screenshot, Note, DocumentNote = Note, ProjectNote = Note, Annotation = Note,
    Section, Chapter = Section, SectionHeading = Section, SectionTitle = Section, Heading = Section, DocumentSection = Section,
    Navigation, EnterFrame, Dwell, ElementValueChanged, VisualChange, InputActivity, MouseDown, MouseUp,
    DirectAction, ScrollReadingAid, TipContinueCapture, RefLeaveCueWithCapture, RegionExtraction, RecordingStart, RecordingStop,
    WindowDimensionsChanged, CursorPath, CursorHighlight, AutomaticEvent, Done, Fail, Other, StepDuplicate, StepMoveUp, StepMoveDown,
    StepRemove, StepStatus
}

public enum ScrollDirection { Up, Down, Left, Right }

public enum TypingIntent { Text, Deletion }

public enum IntelligenceEvidenceSource
{
    Author, Accessibility, ActionIntent, ScreenshotCrops, ScreenSummary, VisibleText, TypedContentRedacted, VisualSample,
    RecordingTimingMetadata, TimingDistribution, ObservedResulting
}

public enum StepFlowRelationKind
{
    StartsSequence, StartsFlow, RepeatsPrevious, FollowsPrevious, ContinuesFrom, Introduces, NavigationFeedback, AppendsTo, Unrecognized
}

public enum OutcomeEvidenceKind
{
    Navigated, ControlChanged, VisualChange, NoVisibleChange, NoDirectEvidence, TranscriptText,
    // The classifier's names for the same outcomes the planner and summary read.
    ElementChanged = ControlChanged, VisibleChange = VisualChange, ConfirmedUnchanged = NoVisibleChange
}

public enum OutcomeEvidenceSource { Accessibility, VisualDifferencing, Screenshot }

public enum PdfPaper { A4, UsLetter }

public enum PdfPageDensity { OnePerPage, Compact }

public enum PdfLayoutPreset { StandardGuide, QuickReference, StepDeck }

public enum CapturePlatform { Windows, MacOS, Browser }

// The recorder accepts the modes up to Fullscreen (RecordingRequest.WithMode); browser captures come after.
public enum CaptureMode
{
    Steps, ActionDriven = Steps, RegionScreenshot = Steps, Desktop = Steps,
    Video, ScreenRecording = Video, Screen = Video, ExpandingScreenRecording = Video, MomentOfTruth = Video,
    Screenshot, Fullscreen, Browser, BrowserExtension = Browser, BrowserTutorial = Browser, Recording = Browser
}

public enum CaptureTarget { Display, FullScreen = Display, Screen = Display, Desktop = Display, Window, ActiveWindow = Window, Region, Browser }

public enum IntelligenceSource
{
    Author, Deterministic, Local, LocalModel, Cloud, CloudAi, ManualOverride, UserEdited, UserReviewed, Browser, OnDeviceModel, MicrosoftRefiner
}

public enum VisualEvidenceSource { VideoFrame, Recording, Captured }

public enum AnnotationKind
{
    Arrow, Line, Rectangle, Ellipse, Text, TextHighlight, Highlight, Highlighter, Redaction, AutomationRedaction, Blur, Spotlight,
    MousePointer, Badge, NumberedBadge, Number, Counter, StepNumber, Callout, Freehand, Draw, Region, Underline
}

// The app lists these by name in option pickers and casts the picked index back, so order is UI order.
public enum DocumentAudience { General }

public enum DocumentDetailLevel { HighLevel, Balanced, Detailed }

public enum DocumentTone { Helpful }
