namespace ValteVik.Intelligence;

/// <summary>Decision taken for one candidate step during capture planning.</summary>
public enum PlanningDecision { Keep, SkipDuplicate, SkipDisabled, SkipAlreadySelected, SkipConfirmedNoChange, SkipNavigation, SkipUnrecognizedControl, Repairable }
