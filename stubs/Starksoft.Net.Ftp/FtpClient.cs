// Stand-in for the outside Starksoft.Net.Ftp library: the FtpClient members its callers use, done with
// the framework's FtpWebRequest (one request a command, paths kept relative to the current directory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Starksoft.Net.Ftp
{
    public enum FileAction
    {
        Create,
        CreateNew,
        Resume,
        ResumeOrCreate,
        CreateOrAppend
    }

    public class FtpItem
    {
        public FtpItem(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class FtpItemCollection : List<FtpItem>
    {
        public bool ContainsName(string name)
        {
            return this.Any(i => string.Equals(i.Name, name, StringComparison.Ordinal));
        }
    }

    public class FtpClient : IDisposable
    {
        private NetworkCredential _credentials;
        private string _directory = "/";

        public FtpClient(string host) : this(host, 21) { }

        public FtpClient(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; private set; }
        public int Port { get; private set; }

        public void Open(string user, string password)
        {
            _credentials = new NetworkCredential(user, password);
            Send(WebRequestMethods.Ftp.PrintWorkingDirectory, _directory).Dispose();
        }

        public void ChangeDirectory(string path)
        {
            _directory = Resolve(path).TrimEnd('/') + "/";
            Send(WebRequestMethods.Ftp.ListDirectory, _directory).Dispose();
        }

        public FtpItemCollection GetDirList()
        {
            return GetDirList(_directory);
        }

        public FtpItemCollection GetDirList(string path)
        {
            var items = new FtpItemCollection();
            using (var response = Send(WebRequestMethods.Ftp.ListDirectory, Resolve(path).TrimEnd('/') + "/"))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (line.Length > 0) items.Add(new FtpItem(line.Substring(line.LastIndexOf('/') + 1)));
            }
            return items;
        }

        public void MakeDirectory(string path)
        {
            Send(WebRequestMethods.Ftp.MakeDirectory, Resolve(path)).Dispose();
        }

        public void PutFile(string localPath, string remotePath, FileAction action)
        {
            var request = Create(action == FileAction.CreateOrAppend || action == FileAction.Resume ? WebRequestMethods.Ftp.AppendFile
                : action == FileAction.CreateNew ? WebRequestMethods.Ftp.UploadFileWithUniqueName : WebRequestMethods.Ftp.UploadFile, Resolve(remotePath));
            using (var source = File.OpenRead(localPath))
            using (var target = request.GetRequestStream())
                source.CopyTo(target);
            request.GetResponse().Dispose();
        }

        /// <summary>
        /// Close does nothing in this stub, because every command is its own request and no
        /// connection stays open; in the library, Close ends the session.
        /// </summary>
        public void Close() { }

        public void Dispose() { Close(); }

        private string Resolve(string path)
        {
            path = (path ?? string.Empty).Replace('\\', '/');
            return path.StartsWith("/") ? path : _directory + path;
        }

        private FtpWebRequest Create(string method, string path)
        {
            var request = (FtpWebRequest)WebRequest.Create(new UriBuilder("ftp", Host, Port, path).Uri);
            request.Method = method;
            request.Credentials = _credentials;
            return request;
        }

        private FtpWebResponse Send(string method, string path)
        {
            return (FtpWebResponse)Create(method, path).GetResponse();
        }
    }
}
