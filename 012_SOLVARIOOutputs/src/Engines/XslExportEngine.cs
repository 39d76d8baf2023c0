/*
 * Turns an XML-serializable object into an output file through one XSL stylesheet. The constructor
 * loads and compiles the stylesheet once, so one instance can run Do for many objects. Each Do
 * call serializes the object to a temporary file, transforms that file into the output, then
 * removes it.
 */
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Data;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace SOLVARIO.Outputs.Engines
{
    /// <summary>
    /// Xsl export engine
    /// </summary>
    public class XslExportEngine
    {
        protected XslCompiledTransform _transform;

        public XslExportEngine(string xslFileName)
        {
            _transform = new XslCompiledTransform();

            _transform.Load(xslFileName);
        }

        /// <summary>
        /// transform document to xml, using xsl transformation.
        /// </summary>
        public void Do(Object document, string outputFileName)
        {
            // The intermediate XML gets a random name in the output file's directory, so it cannot
            // collide with the output file.
            var tempFilePath = Path.Combine(Path.GetDirectoryName(outputFileName), Path.GetRandomFileName());

            try
            {
                using (var stream = File.OpenWrite(tempFilePath))
                {
                    var s = new XmlSerializer(document.GetType());
                    s.Serialize(stream, document);
                }

                _transform.Transform(tempFilePath, outputFileName);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs whether serialization or transformation succeeded or threw, so the
                // intermediate file is removed in both cases.
                File.Delete(tempFilePath);
            }
        }
    }
}
