/*
 * Describes a stored document by path, title, type and version, and at construction classifies the
 * version against the per-type constants in PdFileConstants. The result lands in four flags
 * (IsCurrent, IsOlder, IsNewer, CanBeConverted) with private setters, so they reflect the values
 * given to the constructor.
 */
using System;
using SOLVARIO.Common.FileSystem;

namespace SOLVARIO.Common.Data
{
    public class DocumentMetadata
    {
        public DocumentMetadata(string path, string title, PdFileType type, Version version)
        {
            Title = title;
            Path = path;
            Type = type;
            Version = version;

            Initialize();
        }

        public String Title { get; set; }

        public String Path { get; protected internal set; }

        public Version Version { get; protected set; }

        public PdFileType Type { get; protected set; }

        public bool IsCurrent { get; private set; }

        public bool CanBeConverted { get; private set; }

        public bool IsOlder { get; private set; }

        public bool IsNewer { get; private set; }

        public DateTime CreatedAt { get; internal set; }

        public DateTime ModifiedAt { get; internal set; }

        /// <summary>
        /// Assumes all flags start false, as right after construction. It sets flags but never
        /// clears them, so a second call after Version changes can leave earlier ones set. Types
        /// without a case leave every flag false.
        /// </summary>
        protected void Initialize()
        {
            switch (Type)
            {
                case PdFileType.Article:
                {
                    // This break leaves the whole switch. For example, with current 2.0 and last
                    // supported 1.5: 2.0 is current, 1.7 is older and convertible, 1.2 is older
                    // only, and 3.0 is newer.
                    if (Version == PdFileConstants.Article.CurrentVersion)
                    {
                        IsCurrent = true;
                        break;
                    }

                    if (Version < PdFileConstants.Article.CurrentVersion)
                    {
                        IsOlder = true;

                        // The lower bound is inclusive: a version equal to LastSupportedVersion
                        // still counts as convertible.
                        if (Version >= PdFileConstants.Article.LastSupportedVersion)
                        {
                            CanBeConverted = true;
                        }
                    }
                    else
                    {
                        // Newer versions are not convertible; the flag already starts false.
                        CanBeConverted = false;
                        IsNewer = true;
                    }

                    break;
                }
                // Manual and ManualPackage share the Manual version constants.
                case PdFileType.Manual:
                    case PdFileType.ManualPackage:
                {
                    if (Version == PdFileConstants.Manual.CurrentVersion)
                    {
                        IsCurrent = true;
                        break;
                    }

                    if (Version < PdFileConstants.Manual.CurrentVersion)
                    {
                        IsOlder = true;

                        if (Version >= PdFileConstants.Manual.LastSupportedVersion)
                        {
                            CanBeConverted = true;
                        }
                    }
                    else
                    {
                        CanBeConverted = false;
                        IsNewer = true;
                    }

                    break;
                }
                // Workspace follows the same three-way rule with its own constants.
                case PdFileType.Workspace:
                {
                    if (Version == PdFileConstants.Workspace.CurrentVersion)
                    {
                        IsCurrent = true;
                        break;
                    }

                    if (Version < PdFileConstants.Workspace.CurrentVersion)
                    {
                        IsOlder = true;

                        if (Version >= PdFileConstants.Workspace.LastSupportedVersion)
                        {
                            CanBeConverted = true;
                        }
                    }
                    else
                    {
                        CanBeConverted = false;
                        IsNewer = true;
                    }

                    break;
                }
            }
        }
    }
}
