/*
 * Categories of recorded user input activity, with NotSet last.
 */
namespace SOLVARIO.Core.Input
{
    public enum ActivityType
    {
        Typing,
        Separator,
        KeyCombo,
        NotSet
    }
}
