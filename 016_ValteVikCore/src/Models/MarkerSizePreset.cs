/*
 * Three marker size presets, ordered Small, Medium, Large; the default value is Small.
 */
namespace ValteVik.Core.Models;

public enum MarkerSizePreset
{
    Small,
    Medium,
    Large,
}
