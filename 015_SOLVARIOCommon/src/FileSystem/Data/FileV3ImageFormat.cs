/*
 * Serializable image formats whose XmlEnum strings, such as bmp and jpeg, are what XmlSerializer
 * writes and reads.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public enum FileV3ImageFormat
    {
        [XmlEnum("bmp")]
        Bmp = 0,

        [XmlEnum("jpeg")]
        Jpeg = 1,

        [XmlEnum("memoryBmp")]
        Png = 2
    }
}
