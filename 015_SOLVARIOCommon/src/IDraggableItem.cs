/*
 * Id is typed object; comparing ids relies on the value's own Equals.
 */
namespace SOLVARIO.Common
{
	public interface IDraggableItem
	{
		object Id { get; }
		bool SupportGrouping { get; }
		IDraggableGroupItem Group { get; set; }
	}
}
