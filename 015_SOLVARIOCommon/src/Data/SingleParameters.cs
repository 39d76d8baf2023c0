/*
 * Export and publish settings for single articles in string-keyed dictionaries that start empty;
 * their public setters allow replacing or nulling them.
 */
using System.Collections.Generic;

namespace SOLVARIO.Common.Data
{
    public class SingleParameters
    {
        public SingleParameters()
        {
            Export = new Dictionary<string, ExportParameters>();
            Publish = new Dictionary<string, PublishParameters>();
        }

        public Dictionary<string, ExportParameters> Export { get; set; }

        public Dictionary<string, PublishParameters> Publish { get; set; }
    }
}
