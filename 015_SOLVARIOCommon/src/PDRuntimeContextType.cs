/*
 * None is 0, so default(PDRuntimeContextType) and unset fields are None.
 */
namespace SOLVARIO.Common
{
	public enum PDRuntimeContextType
	{
		None = 0,
		Main = 1,
		Article = 2
	}
}
