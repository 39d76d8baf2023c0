using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Базовый класс для представления документов как файлов
    /// 
    /// для обеспечения отсутствия неподдерживаемой поведенческой логики 
    /// в классе документа
    /// </summary>
    [XmlRoot("document"), XmlInclude(typeof(FileV3Base))]
    public abstract class DocumentFileBase
    {
        /// <summary>
        /// XmlSerializer требует public конструктор
        /// </summary>
        protected DocumentFileBase()
        {
        }

        /// <summary>
        /// Metadata and RootDir are ignored by the serializer, so after loading they are empty
        /// until set through this constructor or the setters.
        /// </summary>
        protected DocumentFileBase(DocumentFileMetadata metadata, string rootDir)
        {
            Metadata = metadata;
            RootDir = rootDir;
        }

        /// <summary>
        /// Метаданные (имя, путь до файла метаданных, и т.д)
        /// </summary>
        [XmlIgnore]
        public DocumentFileMetadata Metadata { get; set; }

        /// <summary>
        /// Not serialized; it has to be set from outside after loading.
        /// </summary>
        [XmlIgnore]
        public string OriginalFilePath { get; set; }

        /// <summary>
        /// Директория размещения документа
        /// хранится здесь, поскольку используется как
        /// при маппинге, так и при выводе в файл 
        /// (ранее хранилась в Info.RootDir)
        /// 
        /// документы (огл, шаблоны, уу проекты, логино и т.д) модут лежать относительно курса, и
        /// иметь доп параметры в метаданных для указания расположения. ПУстой параметр == папка course,
        /// папка на 1 уровень выше - другие папки
        /// </summary>
        [XmlIgnore]
        public string RootDir { get; set; }
    }
}
