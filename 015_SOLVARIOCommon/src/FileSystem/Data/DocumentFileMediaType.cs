/*
 * Media kinds for document files, marked serializable, with None as zero.
 */
using System;

namespace SOLVARIO.Common.FileSystem.Data
{
    [Serializable]
    public enum DocumentFileMediaType
    {
        None = 0,

        Image = 1,

        Video = 2,

        Text = 3
    }
}
