/*
 * A startup command carrying a path to open, set through the constructor.
 */
namespace SOLVARIO.Common.App
{
	public class PdOpenManualPackageCommand : PdStartupCommand
	{
		public PdOpenManualPackageCommand(string path)
		{
			this.Path = path;
		}

		public string Path { get; protected set; }
	}
}
