/*
 * Loads a version 1 document from a plain XML file on disk into a DocumentFileV1; zip input and
 * all writing are refused. Open reads the whole XML and turns each root/item element into a
 * DocumentFileV1Item, parsing its annotations from escaped markup text. It then fills the optional
 * document info from root/document. Media files for the items are looked up in a sibling folder
 * named after the XML file plus "files", which Open creates if it is absent. The nested XML struct
 * holds the tag names and XPath strings used for all of these lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Reads XML files of format version 1.
    /// </summary>
    [Obsolete]
    public class DocumentFile1RW : IDocumentFileRW
    {
        public DocumentFileBase Open(string path, DocumentFileMetadata metadata)
        {            
            // Getting the directories where we can find the different files
            var rootDir = Path.GetDirectoryName(path);
            // For path C:\docs\guide.xml this gives rootDir C:\docs and mediaDir guidefiles, so
            // filesPath is C:\docs\guidefiles.
            var mediaDir = Path.GetFileNameWithoutExtension(path) + "files";
            var filesPath = Path.Combine(rootDir, mediaDir);
            
            // Getting the episodes given the structure
            var document = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // refers to.
            document.XmlResolver = null;
            // FileMode.Open throws if the file does not exist; the stream is closed before any
            // node is queried.
            using (var stream = new FileStream(path, FileMode.Open))
            {
                document.Load(stream);
            }
            var episodes = document.SelectNodes(XML.HistoryNode);                        
            
            // Organizing each of the episodes
            Directory.CreateDirectory(filesPath);            
            var historyItems = new List<DocumentFileV1Item>();
            // SelectSingleNode returns null for a missing child, so each item needs annotations,
            // title, description and filename elements or the reads below throw.
            for (var i = 0; i < episodes.Count; ++i)
            {
                // Retrieving annotations information from XML 
                var xmlAnnotations = episodes[i].SelectSingleNode(XML.ANNOT).InnerXml;
                // The annotations element holds the drawings as escaped markup; only the escaped
                // angle brackets are turned back, giving text the drawings serializer can load.
                xmlAnnotations = xmlAnnotations.Replace("&gt;", ">").Replace("&lt;", "<");
                var annotations = DocumentFileV1DrawingsSerializer.LoadXml(xmlAnnotations);
                
                // Retrieving meta-information about document and storing
                var item = new DocumentFileV1Item
                {
                    Title = episodes[i].SelectSingleNode(XML.TITLE).InnerText,
                    Description = episodes[i].SelectSingleNode(XML.DESC).InnerText,
                    MediaPath = Path.Combine(filesPath, episodes[i].SelectSingleNode(XML.FILE).InnerText),
                    Annotations = annotations.ToArray()
                };
                // Item media paths are combined with the files folder, not with the XML file's own
                // folder.
                historyItems.Add(item);
            }
            var documentFile = new DocumentFileV1() { Items = historyItems.ToArray() };

            // Getting document information (title, description, etc.)
            try
            {
                // All three document nodes must exist; if any lookup fails the exception is
                // swallowed and Info keeps whatever value it had, while the items are still
                // returned.
                documentFile.Info = new DocumentFileV1Info
                {
                    Author = document.SelectSingleNode(XML.DocAuthor).InnerText,
                    Title = document.SelectSingleNode(XML.DocTitle).InnerText,
                    Description = document.SelectSingleNode(XML.DocAbstract).InnerText
                };
            }
            catch (Exception)
            {
                // ignored
            }
            documentFile.Metadata = metadata;
            documentFile.OriginalFilePath = path;
            // RootDir is the XML file's folder, while item media paths already point into the
            // files folder.
            documentFile.RootDir = rootDir;            
            return documentFile;
        }

        public DocumentFileBase Open(Ionic.Zip.ZipFile zip, DocumentFileMetadata metadata)
        {
            // Version 1 documents are plain XML, so only the path overload reads them.
            throw new NotSupportedException("Unsupported operation");
        }

        public void Write(Ionic.Zip.ZipFile zip, DocumentFileBase document)
        {
            throw new NotSupportedException("Writing to v1 format is not supported");
        }

        /// <summary>
        /// Utility class to access the special XML files for format v1.
        /// </summary>
        public struct XML
        {
            // Tag names for XML file
            public const string TITLE = "title";
            public const string DESC = "description";
            public const string ANNOT = "annotations";
            public const string CURS = "cursor";
            public const string FILE = "filename";
            public const string HIST_ITEM = "item";
            public const string ROOT = "root";            
            public const string DOC = "document";
            public const string DOC_AUTHOR = "author";
            public const string DOC_TITLE = "title";
            public const string DOC_ABSTRACT = "abstract";

            /// <summary>
            /// XmlStructure is the empty root element "&lt;root/&gt;".
            /// </summary>
            public static readonly string XmlStructure = (string.Format("<{0}/>", ROOT));
            /// <summary>
            /// These are XPath strings evaluated from the document node: HistoryNode is "root/item"
            /// and DocAuthor is "root/document/author". TITLE and DOC_TITLE share one tag name and
            /// are told apart only by these paths.
            /// </summary>
            public static readonly string HistoryNode = string.Format("{0}/{1}", ROOT, HIST_ITEM);
            public static readonly string DocAuthor = string.Format("{0}/{1}/{2}", ROOT, DOC, DOC_AUTHOR);
            public static readonly string DocTitle = string.Format("{0}/{1}/{2}", ROOT, DOC, DOC_TITLE);
            public static readonly string DocAbstract = string.Format("{0}/{1}/{2}", ROOT, DOC, DOC_ABSTRACT);
        }
    }
}
