/*
 * Fills a container's Children from an XML folder listing. Each folder and resource element under
 * children becomes an item with its id, its URL-unescaped name and this parent.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class FolderParser
    {
        public void InterpretResponse(string responseData, RepositoryContainer parent)
        {
            var document = XElement.Parse(responseData);

            var folders = from folderItem in document.Element("children").Elements("folder")
                          select new RepositoryContainer(folderItem.Attribute("id").Value, Uri.UnescapeDataString(folderItem.Attribute("name").Value), parent);

            var resources = from resourceItem in document.Element("children").Elements("resource")
                            select new RepositoryResource(resourceItem.Attribute("id").Value, Uri.UnescapeDataString(resourceItem.Attribute("name").Value), resourceItem.Attribute("mime-type").Value, parent);

            // Replaces any earlier children outright, folders first and resources after. A missing
            // children element or attribute throws NullReferenceException.
            parent.Children = folders.Concat<RepositoryItem>(resources).ToArray();
        }
    }
}
