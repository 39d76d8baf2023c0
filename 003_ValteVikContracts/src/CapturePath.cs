namespace ValteVik.Contracts;

/// <summary>How a chosen window is recorded: the window itself, or the desktop area bounded by its frame.</summary>
public enum CapturePath { Window, BoundedDesktop }
