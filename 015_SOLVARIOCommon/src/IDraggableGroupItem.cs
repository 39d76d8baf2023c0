namespace SOLVARIO.Common
{
	/// <summary>
	/// A group that draggable items can be moved into; compared by Id.
	/// </summary>
	public interface IDraggableGroupItem
	{
		object Id { get; }
	}
}
