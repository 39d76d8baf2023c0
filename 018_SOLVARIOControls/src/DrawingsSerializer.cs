/*
 * Converts a list of graphics to and from an XML string. It wraps the list in a
 * SerializationHelper for XmlSerializer, and on loading turns each stored entry back into a
 * graphic through CreateGraphics. IO and invalid-operation failures, plus argument-null failures
 * when loading, are rethrown as DrawingCanvasException with the original exception kept as the
 * inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SOLVARIO.Core.Helpers;
using SOLVARIO.Controls.Properties;
using DrawingCanvasException = SOLVARIO.UI.Drawing.DrawingCanvasException;

namespace SOLVARIO.Controls
{
    public class DrawingsSerializer
    {
        public static string SaveToXml(IList<GraphicsBase> collection)
        {
            try
            {
                // A null list is saved the same way as an empty one.
                if (collection == null)
                    collection = new List<GraphicsBase>();

                var h = new SerializationHelper(collection);
                var serializer = new XmlSerializer(typeof(SerializationHelper));
                var sb = new StringBuilder();
                using (var writer = new StringWriter(sb))
                    serializer.Serialize(writer, h);

                return sb.ToString();
            }
            catch (IOException ex)
            {
                throw new DrawingCanvasException(ex.Message, ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new DrawingCanvasException(ex.Message, ex);
            }
        }

        public static List<GraphicsBase> LoadXml(string annotations)
        {
            try
            {
                var result = new List<GraphicsBase>();

                // Null or empty input returns an empty list without any parsing.
                if (string.IsNullOrEmpty(annotations))
                    return result;

                SerializationHelper h;
                var serializer = new XmlSerializer(typeof(SerializationHelper));
                // A DTD in the input makes reading fail instead of being processed, and no
                // external resources are fetched.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

                using (var reader = new StringReader(annotations))
                using (var xmlReader = XmlReader.Create(reader, settings))
                    h = (SerializationHelper)serializer.Deserialize(xmlReader);

                // Well-formed XML that has no Graphics list is reported as an error rather than
                // returned as an empty list.
                if (h.Graphics == null)
                    throw new DrawingCanvasException(Settings.Default.NoInfoInXMLFile);

                foreach (var g in h.Graphics)
                    result.Add(g.CreateGraphics());

                return result;
            }
            catch (IOException ex)
            {
                throw new DrawingCanvasException(ex.Message, ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new DrawingCanvasException(ex.Message, ex);
            }
            catch (ArgumentNullException ex)
            {
                throw new DrawingCanvasException(ex.Message, ex);
            }
        }
    }
}
