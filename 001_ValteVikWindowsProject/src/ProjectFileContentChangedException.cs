/*
 * An IOException raised when a file differs from what was expected or has disappeared.
 */
namespace ValteVik.Windows.Project;

public sealed class ProjectFileContentChangedException : IOException
{
    public ProjectFileContentChangedException()
        : base("The file changed or is no longer available.")
    {
    }
}
