/*
 * Extension methods that climb a SharePoint client object through its ParentFolder links, either
 * to list the chain from the top down or to build a path string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace BelreVia.Metro.Dialogs.SharePoint
{
	public static class SharePointUiExtensions
	{
		/// <summary>
		/// Returns the chain top first; folders climb until ParentFolder is null, and a List or any
		/// other object is added and ends the walk.
		/// </summary>
		public static ClientObject[] GetPathStack(this ClientObject obj)
		{
			var list = new List<ClientObject>();
			ClientObject clientObject = obj;
			while (clientObject != null)
			{
				list.Add(clientObject);
				// An object that is neither a folder nor a list is added and then
				// ends the chain.
				if (clientObject is Folder)
				{
					clientObject = ((Folder) clientObject).ParentFolder;
				}
				else if (clientObject is List)
				{
					clientObject = null;
				}
				else
				{
					clientObject = null;
				}
			}
			list.Reverse();
			return list.ToArray();
		}

		/// <summary>
		/// Prepends each name. For folder B inside folder A with no further parent, the result is
		/// "B", then "A\B", then "\A\B"; a list titled Docs alone gives "\Docs".
		/// </summary>
		public static string BuildPath(this ClientObject obj)
		{
			string path = "";
			var element = obj;
			while (element != null)
			{
				string name = string.Empty;
				if (element is List)
				{
					name = ((List) element).Title;
					element = null;
				} else if(element is Folder)
				{
					name = ((Folder) element).Name;
					element = ((Folder) element).ParentFolder;
				}
				else
				{
					element = null;
				}
				path = Path.Combine(name, path);
			}
			return Path.DirectorySeparatorChar + path;
		}

		/// <summary>
		/// Returns the top of the stack as a List, or null when the top object is a folder.
		/// </summary>
		public static List GetRoot(this Folder obj)
		{
			var items = obj.GetPathStack();
			return items.First() as List;
		}
	}


}
