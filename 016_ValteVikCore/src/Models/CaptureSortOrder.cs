/*
 * Two orderings for captures: newest first or oldest first.
 */
namespace ValteVik.Core.Models;

public enum CaptureSortOrder
{
    NewestFirst,
    OldestFirst,
}
