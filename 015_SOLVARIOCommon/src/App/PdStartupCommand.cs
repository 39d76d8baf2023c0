/*
 * Abstract root of all startup commands; its protected constructor lets only subclasses be
 * created.
 */
namespace SOLVARIO.Common.App
{
	public abstract class PdStartupCommand
	{
		protected PdStartupCommand()
		{
		}
	}
}
