/*
 * Immutable double-precision rectangle, stored in screenshot metadata as one of its redaction
 * regions.
 */
namespace ValteVik.Core.Models;

public sealed record RedactionRegion(double X, double Y, double Width, double Height);
