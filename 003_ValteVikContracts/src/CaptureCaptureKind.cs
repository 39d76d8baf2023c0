namespace ValteVik.Contracts;

/// <summary>What a step captured: a screenshot step, or a video clip step.</summary>
public enum CaptureCaptureKind { Step, Clip }
