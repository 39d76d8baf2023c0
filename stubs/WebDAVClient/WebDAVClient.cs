// Stand-in for the outside WebDAVClient class: Upload puts a local file at BasePath/remotePath on Server
// with HTTP PUT, making missing folders with MKCOL first.
using System;
using System.IO;
using System.Net;

public class WebDAVClient
{
    public string Server { get; set; }
    public string User { get; set; }
    public string Pass { get; set; }
    public string BasePath { get; set; }

    public void Upload(string localFilePath, string remoteFilePath)
    {
        var parts = ((BasePath ?? string.Empty).Trim('/') + "/" + remoteFilePath.Replace('\\', '/')).Trim('/').Split('/');
        var path = string.Empty;
        for (var i = 0; i < parts.Length - 1; i++)
        {
            path += "/" + parts[i];
            try { Send("MKCOL", path + "/", null).Dispose(); }
            catch (WebException ex) when (ex.Response is HttpWebResponse && (int)((HttpWebResponse)ex.Response).StatusCode == 405) { }
        }
        Send("PUT", path + "/" + parts[parts.Length - 1], localFilePath).Dispose();
    }

    private WebResponse Send(string method, string path, string file)
    {
        var request = (HttpWebRequest)WebRequest.Create(Server.TrimEnd('/') + path);
        request.Method = method;
        if (User != null) request.Credentials = new NetworkCredential(User, Pass);
        if (file != null)
            using (var source = File.OpenRead(file))
            using (var target = request.GetRequestStream())
                source.CopyTo(target);
        return request.GetResponse();
    }
}
