using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>Preliminary instructional evidence attached to a recording.</summary>
public sealed record RecordingEvidenceUpdate(StepVisualEvidence Visual, StepOutcomeEvidence Outcome);
