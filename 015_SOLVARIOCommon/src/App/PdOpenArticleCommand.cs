/*
 * A startup command holding a path to open; the constructor sets it once.
 */
namespace SOLVARIO.Common.App
{
    public class PdOpenArticleCommand : PdStartupCommand
    {
        public PdOpenArticleCommand(string path)
        {
            this.Path = path;
        }

        public string Path { get; protected set; }
    }
}
