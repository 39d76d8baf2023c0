/*
 * Document file kinds whose XmlEnum names, such as manual_package, are the stored XML text;
 * renaming members is harmless, but changing those strings breaks reading.
 */
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    public enum DocumentFileV3Type
    {
        [XmlEnum(Name = "unknown")]
        Unknown = 0,

        [XmlEnum(Name = "article")]
        Article = 1,

        [XmlEnum(Name = "manual")]
        Manual = 2,

        [XmlEnum(Name = "workspace")]
        Workspace = 3,

        [XmlEnum(Name = "appData")]
        AppData = 4,

        [XmlEnum(Name = "manual_package")]
        ManualPackage = 5
    }
}
