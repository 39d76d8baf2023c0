// Stand-in for the outside SharePoint client object model (Microsoft.SharePoint.Client): the members its
// callers use, over the SharePoint REST API (/_api). As in CSOM, Load and the object changes are queued
// and run in order by ExecuteQuery. SharePointOnlineCredentials is a plain stand-in (no online sign-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext : IDisposable
    {
        private readonly List<Action> _queue = new List<Action>();
        private readonly Uri _site;

        public ClientContext(string webFullUrl)
        {
            _site = new Uri(webFullUrl.TrimEnd('/') + "/");
            Web = new Web(this);
        }

        public ICredentials Credentials { get; set; }

        public Web Web { get; private set; }

        public void Load<T>(T clientObject) where T : ClientObject
        {
            _queue.Add(() =>
            {
                var folder = clientObject as Folder;
                if (folder != null) folder.FillAsFound(() => Send("GET", folder.Path, null));
                else clientObject.Fill(Send("GET", clientObject.Path, null));
            });
        }

        /// <summary>
        /// Each queued step here is its own REST request, run one after another, whereas CSOM sends
        /// the whole batch to the server in one call.
        /// </summary>
        public void ExecuteQuery()
        {
            var actions = _queue.ToArray();
            _queue.Clear();
            foreach (var action in actions) action();
        }

        internal void Enqueue(Action action) { _queue.Add(action); }

        internal JToken Send(string method, string path, string xHttpMethod)
        {
            var request = Create(method, new Uri(_site, "_api/" + path));
            if (method == "POST")
            {
                request.Headers["X-RequestDigest"] = (string)Send("POST_DIGEST", null, null)["GetContextWebInformation"]["FormDigestValue"];
                if (xHttpMethod != null) { request.Headers["X-HTTP-Method"] = xHttpMethod; request.Headers["IF-MATCH"] = "*"; }
                request.ContentLength = 0;
            }
            return Read(request);
        }

        internal void Put(string serverRelativeUrl, Stream content, bool overwrite)
        {
            var request = Create("PUT", new Uri(_site, serverRelativeUrl));
            if (!overwrite) request.Headers["Overwrite"] = "F";
            using (var target = request.GetRequestStream()) content.CopyTo(target);
            request.GetResponse().Dispose();
        }

        private HttpWebRequest Create(string method, Uri uri)
        {
            if (method == "POST_DIGEST") { method = "POST"; uri = new Uri(_site, "_api/contextinfo"); }
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Credentials = Credentials;
            request.Accept = "application/json;odata=verbose";
            if (method == "POST" && uri.AbsolutePath.EndsWith("contextinfo")) request.ContentLength = 0;
            return request;
        }

        private static JToken Read(HttpWebRequest request)
        {
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var text = reader.ReadToEnd();
                    return text.Length == 0 ? new JObject() : JObject.Parse(text)["d"];
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                string code = null, message = ex.Message;
                try
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        var error = JObject.Parse(reader.ReadToEnd())["error"];
                        code = (string)error["code"];
                        message = (string)error["message"]["value"] ?? message;
                    }
                }
                catch (Exception) { }
                var type = code != null && code.Contains(", ") ? code.Substring(code.IndexOf(", ", StringComparison.Ordinal) + 2) : null;
                throw new ServerException(message, type, (int)((HttpWebResponse)ex.Response).StatusCode);
            }
        }

        public void Dispose() { }
    }

    public abstract class ClientObject
    {
        protected ClientObject(ClientContext context, string path)
        {
            Context = context;
            Path = path;
        }

        public ClientContext Context { get; private set; }

        internal virtual string Path { get; set; }

        internal abstract void Fill(JToken data);

        protected static IEnumerable<JToken> Results(JToken data)
        {
            return data["results"] as JArray ?? new JArray();
        }
    }

    public class Web : ClientObject
    {
        internal Web(ClientContext context) : base(context, "web")
        {
            Lists = new ListCollection(context, "web/lists");
        }

        public ListCollection Lists { get; private set; }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            return Folder.ByUrl(Context, serverRelativeUrl);
        }

        internal override void Fill(JToken data) { }
    }

    public class ListCollection : ClientObject, IEnumerable<List>
    {
        /// <summary>
        /// Enumerating the collection before it is loaded gives no lists here, where CSOM throws
        /// CollectionNotInitializedException.
        /// </summary>
        private List<List> _items = new List<List>();

        internal ListCollection(ClientContext context, string path) : base(context, path) { }

        public List GetById(Guid id)
        {
            return new List(Context, id);
        }

        internal override void Fill(JToken data)
        {
            _items = Results(data).Select(l => { var list = new List(Context, (Guid)l["Id"]); list.Fill(l); return list; }).ToList();
        }

        public IEnumerator<List> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class List : ClientObject
    {
        internal List(ClientContext context, Guid id) : base(context, "web/lists(guid'" + id + "')")
        {
            Id = id;
            RootFolder = new Folder(context, Path + "/RootFolder");
        }

        public Guid Id { get; private set; }

        public string Title { get; private set; }

        public Folder RootFolder { get; private set; }

        internal override void Fill(JToken data) { Title = (string)data["Title"]; }
    }

    public class Folder : ClientObject
    {
        internal Folder(ClientContext context, string path) : base(context, path)
        {
            Folders = new FolderCollection(this);
        }

        internal static Folder ByUrl(ClientContext context, string serverRelativeUrl)
        {
            return new Folder(context, "web/GetFolderByServerRelativeUrl('" + serverRelativeUrl.Replace("'", "''") + "')");
        }

        /// <summary>
        /// Reading Name or ServerRelativeUrl before the folder is loaded gives null here, where
        /// CSOM throws PropertyOrFieldNotInitializedException.
        /// </summary>
        public string Name { get; private set; }

        public string ServerRelativeUrl { get; private set; }

        public FolderCollection Folders { get; private set; }

        /// <summary>The folder above this one, named from the server-relative address; null at the top.</summary>
        public Folder ParentFolder
        {
            // The parent is worked out here from ServerRelativeUrl with no request, whereas in
            // CSOM ParentFolder is a client object that has to be loaded.
            get
            {
                var url = (ServerRelativeUrl ?? "").TrimEnd('/');
                int cut = url.LastIndexOf('/');
                if (cut <= 0) return null;
                var parent = ByUrl(Context, url.Substring(0, cut));
                parent.ServerRelativeUrl = url.Substring(0, cut);
                parent.Name = parent.ServerRelativeUrl.Substring(parent.ServerRelativeUrl.LastIndexOf('/') + 1);
                return parent;
            }
        }

        public void DeleteObject()
        {
            Context.Enqueue(() => Context.Send("POST", Path, "DELETE"));
        }

        internal override void Fill(JToken data)
        {
            Name = (string)data["Name"];
            ServerRelativeUrl = (string)data["ServerRelativeUrl"];
        }

        internal void FillAsFound(Func<JToken> load)
        {
            try { Fill(load()); }
            catch (ServerException ex) when (ex.StatusCode == 404 || ex.ServerErrorTypeName == "System.IO.FileNotFoundException")
            {
                throw new ServerException(ex.Message, "System.IO.DirectoryNotFoundException", ex.StatusCode);
            }
        }
    }

    public class FolderCollection : ClientObject, IEnumerable<Folder>
    {
        private readonly Folder _parent;
        private List<Folder> _items = new List<Folder>();

        internal FolderCollection(Folder parent) : base(parent.Context, null)
        {
            _parent = parent;
        }

        public Folder GetByUrl(string url)
        {
            return new Folder(Context, Path + "/GetByUrl('" + url.Replace("'", "''") + "')");
        }

        public Folder Add(string url)
        {
            var folder = new Folder(Context, null);
            Context.Enqueue(() =>
            {
                folder.Fill(Context.Send("POST", Path + "/add(url='" + url.Replace("'", "''") + "')", null));
                folder.Path = Folder.ByUrl(Context, folder.ServerRelativeUrl).Path;
            });
            return folder;
        }

        internal override void Fill(JToken data)
        {
            _items = Results(data).Select(f => { var folder = Folder.ByUrl(Context, (string)f["ServerRelativeUrl"]); folder.Fill(f); return folder; }).ToList();
        }

        internal override string Path { get { return _parent.Path + "/Folders"; } set { } }

        public IEnumerator<Folder> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FileCreationInformation
    {
        public byte[] Content { get; set; }
        public bool Overwrite { get; set; }
        public string Url { get; set; }
    }

    public class File
    {
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            context.Put(serverRelativeUrl, stream, overwriteIfExists);
        }
    }

    public class ServerException : Exception
    {
        public ServerException(string message, string serverErrorTypeName, int statusCode) : base(message)
        {
            ServerErrorTypeName = serverErrorTypeName;
            StatusCode = statusCode;
        }

        public string ServerErrorTypeName { get; private set; }

        internal int StatusCode { get; private set; }
    }

    /// <summary>Plain stand-in: the login and password are sent as network credentials.</summary>
    public class SharePointOnlineCredentials : NetworkCredential
    {
        public SharePointOnlineCredentials(string username, SecureString password) : base(username, password) { }
    }
}
