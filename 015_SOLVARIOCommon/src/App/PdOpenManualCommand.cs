/*
 * A startup command carrying a path to open, set through the constructor.
 */
namespace SOLVARIO.Common.App
{
	public class PdOpenManualCommand : PdStartupCommand
	{
		public PdOpenManualCommand(string path)
		{
			this.Path = path;
		}

		public string Path { get; protected set; }
	}
}
