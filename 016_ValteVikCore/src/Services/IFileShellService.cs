/*
 * Shell actions on file and folder paths, each returning a bool.
 */
namespace ValteVik.Core.Services;

public interface IFileShellService
{
    bool OpenFile(string path);

    bool RevealInExplorer(string path);

    bool OpenFolder(string path);
}
