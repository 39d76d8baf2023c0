/*
 * Settings types for export history: a static container that nests a serializable History, which
 * implements ISettings, and its name-and-path items. Items is null until it is assigned.
 */
using SOLVARIO.Core.PDSettings;
using System;
using System.Collections.Generic;

namespace SOLVARIO.Outputs.PDSettings
{
    public static class ExportSettings
    {
        [Serializable]
        public class HistoryItem
        {
            public string Name { get; set; }

            public string Path { get; set; }
        }

        [Serializable]
        public class History : ISettings
        {
            public List<HistoryItem> Items { get; set; }
        }
    }
}
