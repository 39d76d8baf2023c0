/*
 * Reads version 2 documents, which are zip archives holding slides.xml plus media files; path
 * input and writing are refused. Open extracts the archive into a new temp folder, after checking
 * that no entry would land outside it, then reads slides.xml and parses it with ReadDocumentXml
 * into a DocumentFileV2. ReadDocumentXml maps the general properties and the section, slide and
 * image elements by hand. GetAnnotations deserializes each image's annotation text through
 * SerializationHelper. The extracted files stay in the temp folder, which becomes the document's
 * RootDir so that image paths can later be resolved against it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ionic.Zip;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Reads zip-archived XML files of format version 2.
    /// </summary>
    [Obsolete]
    public class DocumentFileV2RW : IDocumentFileRW
    {        
        private const string xmlZippedFileName = "slides.xml";

        public DocumentFileBase Open(string fileName, DocumentFileMetadata metadata)
        {
            throw new NotSupportedException("Unsupported operation");
        }

        public DocumentFileBase Open(ZipFile zip, DocumentFileMetadata metadata)
        {            
            // Unzip files first
            var zipTempDir = PDEnvironment.CreateTempFolder();
            // The XML must sit at the archive root under this name; File.ReadAllText below throws
            // if extraction did not produce it.
            var xmlZippedPath = Path.Combine(zipTempDir, xmlZippedFileName);            
            // The check covers every entry before ExtractAll runs, so nothing is written when any
            // entry would land outside the folder.
            EnsureEntriesInside(zip, zipTempDir);
            zip.ExtractAll(zipTempDir);            

            // Open the XML file
            string docXml = File.ReadAllText(xmlZippedPath);

            // Let's parse that bit now
            var document = ReadDocumentXml(docXml);

            //Add additional properties
            document.RootDir = zipTempDir;
            // OriginalFilePath is the archive's name, and MediaDir is empty because image paths in
            // the XML are relative to RootDir itself.
            document.OriginalFilePath = zip.Name;
            document.MediaDir = "";

            return document;
        }

        public void Write(ZipFile zip, DocumentFileBase document)
        {
            throw new NotSupportedException("Writing to v2 format is not supported");
        }

        private static void EnsureEntriesInside(ZipFile zip, string targetDir)
        {
            // The base path is normalized to end in exactly one separator, so a folder C:\tmp\abc
            // does not count C:\tmp\abcd\x.png as inside.
            var baseDir = Path.GetFullPath(targetDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var entry in zip)
            {
                // Leading slashes are stripped so that Path.Combine does not treat the entry as
                // rooted and drop baseDir.
                var name = entry.FileName.TrimStart('/', '\\');
                // GetFullPath resolves any .. segments, so an entry such as ../x.png ends up
                // outside the base and is rejected; the comparison ignores case, matching Windows
                // paths.
                var fullPath = Path.GetFullPath(Path.Combine(baseDir, name));
                if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Archive entry points outside the extraction folder: " + entry.FileName);
            }
        }

        /// <summary>
        /// Reads provided xml and transforms it to a <see cref="PD.Common.FileSystem.Data.DocumentFileV2"/> object.
        /// </summary>
        /// <param name="documentXml"><see cref="string"/> document representing in xml <see cref="PD.Common.FileSystem.Data.DocumentFileV2"/> object.</param>
        /// <returns>The <see cref="PD.Common.FileSystem.Data.DocumentFileV2"/> object read from the xml.</returns>
        public DocumentFileV2 ReadDocumentXml(string documentXml)
        {
            var document = new DocumentFileV2();            

            // XElement.Parse throws on malformed XML. Element returns null for a missing child, so
            // each element read below must exist or a NullReferenceException follows.
            var projectSerialized = XElement.Parse(documentXml);

            XElement generalDocumentProperties = projectSerialized.Element("generalDocumentProperties");
            // LastChangedAt is not read here and keeps its default value.
            document.Options = new DocumentFile2Options()
            {
                Title = generalDocumentProperties.Element("title").Value,
                Description = generalDocumentProperties.Element("description").Value,
                AuthorName = generalDocumentProperties.Element("author").Value,                
            };

            // Sections, their slides and each slide's image element are all required. When an
            // image element has no child elements, the slide gets an empty path and no
            // annotations; otherwise both the path and annotations children must be present.
            document.Sections =
                projectSerialized.Element("sections").Elements("section").Select(
                    (section) => new DocumentFile2Section()
                                     {
                                         Title = section.Element("title").Value,
                                         Slides =
                                             section.Element("slides").Elements("slide").Select(slide =>
                                                                new DocumentFile2Slide()
                                                                    {
                                                                        Title =
                                                                            slide.Element("title").Value,
                                                                        Description =
                                                                            slide.Element("description").Value,
                                                                        Image = (slide.Element("image").HasElements == false) ? 
                                                                        new DocumentFile2SlideImage(){ Path = string.Empty, Annotations = new PropertiesGraphicsBase[] {} } : 
                                                                        new DocumentFile2SlideImage()
                                                                            {
                                                                                Path = slide.Element("image").Element("path").Value,
                                                                                Annotations = GetAnnotations(slide.Element("image").Element("annotations").Value)
                                                                            }
                                                                    }).ToArray()
                                     }).ToArray();

            // Name mirrors the document title.
            document.Name = document.Options.Title;

            return document;
        }

        /// <summary>
        /// Reads annotations xml-serialized string to get array of <see cref="PD.Common.FileSystem.Data.PropertiesGraphicsBase"/> serialized objects.
        /// </summary>
        /// <param name="annotations">Xml-serialized string with array of <see cref="PD.Common.FileSystem.Data.PropertiesGraphicsBase"/> serialized objects embedded. </param>
        /// <returns>Array of <see cref="PD.Common.FileSystem.Data.PropertiesGraphicsBase"/> sealized objects.</returns>
        protected PropertiesGraphicsBase[] GetAnnotations(string annotations)
        {            
            var graphics = new System.Collections.Generic.List<PropertiesGraphicsBase>();

            // Null or empty annotation text yields an empty array rather than an error.
            if(string.IsNullOrEmpty(annotations)) return graphics.ToArray();

            SerializationHelper serializationHelper;
            // The text is expected to be a Graphics root element holding an inner Graphics list,
            // whose items are named after the shape types registered on SerializationHelper.
            var serializer = new XmlSerializer(typeof(SerializationHelper));            
            using (TextReader reader = new StringReader(annotations))
            {
                serializationHelper = (SerializationHelper)serializer.Deserialize(reader);
            }
            // A root without the inner list leaves Graphics null, and that case is reported as an
            // error.
            if (serializationHelper.Graphics == null) throw new InvalidOperationException("NoInfoInXmlFile");

            return serializationHelper.Graphics.ToArray();            
        }
    }
}
