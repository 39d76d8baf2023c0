/*
 * Turns an XML reply into a flat array of repositories. Each branch element's repository children
 * become Repository objects that share one Branch built from the branch's URL-unescaped name.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class BranchesResponseParser
    {
        public Repository[] InterpretResponse(String responseData)
        {
            var doc = XElement.Parse(responseData);

            // A branch with no repository children adds nothing to the result. A missing name
            // attribute throws a NullReferenceException.
            var results =
                    from b in doc.Elements("branch")
                    let bName = Uri.UnescapeDataString(b.Attribute("name").Value)
                    let branch = new Branch(bName, bName)
                    from r in b.Elements("repository")
                    let rName = Uri.UnescapeDataString(r.Attribute("name").Value)
                    select new Repository(rName, rName) { Branch = branch };

            return results.ToArray();
        }
    }
}
