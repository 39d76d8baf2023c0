namespace ValteVik.Intelligence;

/// <summary>Document field changed in a proposal diff.</summary>
public enum DocumentChangeKind { DocumentName, Title, Caption, Visibility, Order }

/// <summary>Per-step change classification.</summary>
public enum TutorialChangeKind { Screenshot, Title, Caption, Visibility, Added, Removed, Order }
