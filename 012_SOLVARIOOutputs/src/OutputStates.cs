using System.Xml.Serialization;

namespace SOLVARIO.Outputs
{
    /// <summary>
    /// States of a Deployer; it only moves forward.
    /// </summary>
    public enum DeploymentState
    {
        Undefined,
        Started,
        Completed,
        Failed,
        Canceled
    }

    /// <summary>
    /// States of an Exporter; it only moves forward.
    /// </summary>
    public enum ExporterState
    {
        Undefined,
        Started,
        Completed,
        Failed,
        Canceled
    }

    /// <summary>
    /// Root of a template folder's config.xml: its name and the kind of template.
    /// </summary>
    public abstract class TemplateConfig
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }
    }
}
