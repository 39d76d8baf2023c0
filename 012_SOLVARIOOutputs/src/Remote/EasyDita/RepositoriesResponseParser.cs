/*
 * Turns the repository elements under an XML root into Repository objects, using each
 * URL-unescaped name attribute as both id and name.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class RepositoriesResponseParser
    {
        public Repository[] InterpretResponse(string responseData)
        {
            XElement document = XElement.Parse(responseData);

            return (from repository in document.Elements("repository")
                    let name = Uri.UnescapeDataString(repository.Attribute("name").Value)
                    select new Repository(name, name)).ToArray();
        }
    }
}
