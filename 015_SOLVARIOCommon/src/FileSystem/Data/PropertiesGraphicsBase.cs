/*
 * Abstract root type for the serialized annotation shapes read from version 2 files.
 */
using System.Windows;
using System.Xml.Serialization;

namespace SOLVARIO.Common.FileSystem.Data
{
  public abstract class PropertiesGraphicsBase
  {
    protected PropertiesGraphicsBase()
    {
    }
  }
}
