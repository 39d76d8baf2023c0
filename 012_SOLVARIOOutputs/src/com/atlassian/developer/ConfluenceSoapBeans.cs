// Data classes of the Confluence SOAP (RPC/encoded) service that the ConfluenceSoapServiceService proxy sends and reads.
// Public fields named as the elements on the wire; namespaces are those of the service's bean types.
namespace SOLVARIO.Outputs.com.atlassian.developer {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// The class names and these namespaces must match the service's type names, or the SOAP
    /// serializer cannot map the replies.
    /// </summary>
    internal static class SoapNs {
        public const string Beans = "http://beans.soap.rpc.confluence.atlassian.com", Rpc = "http://rpc.confluence.atlassian.com", Apache = "http://xml.apache.org/xml-soap";
    }

    /// <summary>
    /// The include lets a RemoteSpace arrive where a summary is declared, read by its xsi:type.
    /// </summary>
    [SoapType(Namespace = SoapNs.Beans)] [SoapInclude(typeof(RemoteSpace))]
    public class RemoteSpaceSummary { public string key, name, type, url; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteSpace : RemoteSpaceSummary { public string description, spaceGroup; public long homePage; }

    /// <summary>
    /// Common base of page and blog summaries; the includes let one array carry any of the four
    /// derived types.
    /// </summary>
    [SoapType(Namespace = SoapNs.Beans)]
    [SoapInclude(typeof(RemotePageSummary)), SoapInclude(typeof(RemotePage)), SoapInclude(typeof(RemoteBlogEntrySummary)), SoapInclude(typeof(RemoteBlogEntry))]
    public class AbstractRemotePageSummary { public long id; public int permissions; public string space, title, url; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemotePageSummary : AbstractRemotePageSummary { public long parentId; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemotePage : RemotePageSummary {
        public string content, contentStatus, creator, modifier;
        /// <summary>
        /// Non-nullable: a reply that omits a date leaves default(DateTime).
        /// </summary>
        public DateTime created, modified;
        public bool current, homePage;
        public int version;
    }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteBlogEntrySummary : AbstractRemotePageSummary { public string author; public DateTime publishDate; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteBlogEntry : RemoteBlogEntrySummary { public string content; public int version; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemotePageUpdateOptions { public bool minorEdit; public string versionComment; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemotePageHistory { public long id; public DateTime modified; public string modifier; public int version; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteAttachment {
        public string comment, contentType, creator, fileName, title, url;
        public DateTime created;
        public long fileSize, id, pageId;
    }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteComment {
        public string content, creator, modifier, title, url;
        public DateTime created, modified;
        public long id, pageId, parentId;
    }

    [SoapType(Namespace = SoapNs.Beans)] [SoapInclude(typeof(RemoteConfluenceUser))]
    public class RemoteUser { public string email, fullname, name, url; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteConfluenceUser : RemoteUser { public string key; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteUserInformation {
        public string content, creatorName, lastModifierName, username;
        public DateTime creationDate, lastModificationDate;
        public long id;
        public int version;
    }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteLabel { public long id; public string name, @namespace, owner; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteSearchResult { public string excerpt, title, type, url; public long id; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteServerInfo { public string baseUrl, buildId; public bool developmentBuild; public int majorVersion, minorVersion, patchLevel; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteSpaceGroup { public string creatorName, key, name; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemotePermission { public string lockType, lockedBy; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteContentPermission { public string groupName, type, userName; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteContentPermissionSet { public RemoteContentPermission[] contentPermissions; public string type; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteClusterInformation { public string description, multicastAddress, multicastPort, name; public bool isRunning; public int memberCount; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteNodeStatus { public int nodeId; public Map buildStats, jvmStats, props; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteContentSummary { public string contentType, creator, space, status, title; public DateTime creationDate; public long id; }

    [SoapType(Namespace = SoapNs.Beans)]
    public class RemoteContentSummaries { public RemoteContentSummary[] content; public int offset, totalAvailable; }

    [SoapType(Namespace = SoapNs.Rpc)]
    public class RemoteException { }

    /// <summary>
    /// Vector and Map are the Apache SOAP collection types; their items are untyped objects.
    /// </summary>
    [SoapType(Namespace = SoapNs.Apache)]
    public class Vector { public object[] item; }

    [SoapType(Namespace = SoapNs.Apache)]
    public class Map { public mapItem[] item; }

    /// <summary>
    /// Lower-case to match the element type name on the wire.
    /// </summary>
    [SoapType(Namespace = SoapNs.Apache)]
    public class mapItem { public object key, value; }
}
