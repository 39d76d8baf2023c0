/*
 * Per-manual export and publish settings, each a string-keyed dictionary that starts empty and can
 * be filled but not replaced from outside.
 */
using System;
using System.Collections.Generic;

namespace SOLVARIO.Common.Data
{
    public class ManualParameters
    {
        public ManualParameters()
        {
            Export = new Dictionary<String, ExportParameters>();
            Publish = new Dictionary<String, PublishParameters>();
        }

        public Dictionary<String, ExportParameters> Export { get; protected set; }

        public Dictionary<String, PublishParameters> Publish { get; protected set; }
    }
}
