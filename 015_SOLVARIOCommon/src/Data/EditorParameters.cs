/*
 * Editor settings: title and description font sizes, shared single-article parameters, and per-key
 * drawing and manual parameters.
 */
using System;
using System.Collections.Generic;

namespace SOLVARIO.Common.Data
{
    public class EditorParameters
    {
        public EditorParameters(int titleFontSize, int descriptionFontSize, SingleParameters singleParameters)
        {
            TitleFontSize = titleFontSize;
            DescriptionFontSize = descriptionFontSize;
            // Both dictionaries start empty and use the default string comparer, so keys are
            // case-sensitive. Their setters are protected, so callers fill them rather than
            // replace them.
            DrawingParameters = new Dictionary<String, MediaDrawingParams>();
            SingleParameters = singleParameters;
            ManualParameters = new Dictionary<String, ManualParameters>();
        }

        public int TitleFontSize { get; set; }

        public int DescriptionFontSize { get; set; }

        public Dictionary<String, MediaDrawingParams> DrawingParameters { get; protected set; }

        public SingleParameters SingleParameters { get; set; }

        public Dictionary<String, ManualParameters> ManualParameters { get; protected set; }
    }
}
