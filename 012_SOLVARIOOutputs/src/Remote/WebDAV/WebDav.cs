/*
 * Declares the completion callbacks for WebDAV delete, download, upload, directory creation and
 * listing. Each reports a status code, and upload also returns a state object.
 */
namespace SOLVARIO.Outputs.Remote.WebDAV
{
    using System.Collections.Generic;

    #region Delegates

    public delegate void DeleteCompleteDel(int statusCode);

    public delegate void DownloadCompleteDel(int statusCode);

    public delegate void UploadCompleteDel(int statusCode, object state);

    public delegate void CreateDirCompleteDel(int statusCode);

    public delegate void ListCompleteDel(List<string> files, int statusCode);

    #endregion
}
