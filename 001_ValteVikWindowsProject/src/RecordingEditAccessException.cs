/*
 * Signals that editing a recording was refused for lack of an active video-editing licence.
 */
namespace ValteVik.Windows.Project;

public sealed class RecordingEditAccessException : InvalidOperationException
{
	public RecordingEditAccessException()
		: base("Editing a recording requires an active video-editing licence.")
	{
	}
}
