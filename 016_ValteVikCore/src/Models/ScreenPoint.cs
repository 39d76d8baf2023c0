/*
 * Immutable value-type pair of integer X and Y screen coordinates.
 */
namespace ValteVik.Core.Models;

public readonly record struct ScreenPoint(int X, int Y);
