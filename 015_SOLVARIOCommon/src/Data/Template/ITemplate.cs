using System;

namespace SOLVARIO.Common.Data.Template
{
    /// <summary>
    /// Object model for template.
    /// </summary>
    public interface ITemplate
    {
        /// <summary>
        /// Unique id of template.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Display name; the Id, not the name, identifies the template.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Template rendering engine type.
        /// </summary>
        TemplateEngine Engine { get; }

        /// <summary>
        /// Template version.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Preview image for gallery.
        /// </summary>
        /// <remarks>
        /// This file is stored in template package with name "preview.png" in case our stuff or "preview_{guid}" in case user template.
        /// </remarks>
        string Preview { get; }

        /// <summary>
        /// Template file path on local disk.
        /// </summary>
        string OriginalFilePath { get; }

        /// <summary>
        /// Root dir.
        /// </summary>
        /// <remarks>In case our stuff it's LANMENIA.Common/Templates/{templateName} or else its {AppData}/User/Templates/{templateName}.</remarks>
        string RootDir { get; }
    }
}
