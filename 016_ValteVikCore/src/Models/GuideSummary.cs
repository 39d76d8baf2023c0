/*
 * Immutable record holding a guide's id, title, step count, update time and accent name.
 */
namespace ValteVik.Core.Models;

public sealed record GuideSummary(Guid Id, string Title, int StepCount, DateTimeOffset UpdatedAt, string AccentName);
