/*
 * V2 metadata subtype that adds nothing to the title and version it inherits.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
	using System;

	public class DocumentFileV2Metadata: DocumentFileMetadata
	{
		[Obsolete("You don't look like a serializer", true)]
		public DocumentFileV2Metadata()
		{
		}

		public DocumentFileV2Metadata(string title, Version version)
			: base(title, version)
		{
		}
	}
}
