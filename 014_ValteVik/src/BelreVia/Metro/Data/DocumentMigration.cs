/*
 * Converts a loaded article of format version 1 or 2 into a version 3 article, and both methods do
 * the same work. They keep the title, description, author, sections and step fields. They stamp
 * the metadata with the V3 version while keeping its path, title and type. They copy each step
 * image as a JPEG into the media subfolder of a new temporary folder. The returned article points
 * at that temporary folder and media folder rather than at the source files.
 */
using ImagingHelper = SOLVARIO.Outputs.Local.ImagingHelper;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Capturing;

namespace BelreVia.Metro.Data
{
	public static class DocumentMigration
	{
		public static DocumentArticle V1ToV3( DocumentArticle articleV1 )
		{
			var metadataV1 = articleV1.Metadata;
			var currentArticleMetaData = new DocumentMetadata( metadataV1.Path, metadataV1.Title, metadataV1.Type, PdFileConstants.Article.V3.Version );

			// Each call creates its own temporary folder, and the media subfolder must exist
			// before any step image is copied into it.
			var tempArticleDir = PDEnvironment.CreateTempFolder();
			var tempMediaDir = Path.Combine( tempArticleDir, DocumentConstants.MediaDirectoryName );
			Directory.CreateDirectory( tempMediaDir );

			var sections = articleV1.Sections.Select( s => new DocumentArticleSection( s.Id, s.Title ) );
			// The projection is lazy, so the image copies happen when steps.ToArray() runs while
			// the result is built. A step whose media is not a DocumentArticleMediaImage comes out
			// with null media.
			var steps = articleV1.Steps.Select( s =>
			{
				var media = s.Media;

				DocumentArticleMedia mediaImageWithDrawings = null;
				if ( media is DocumentArticleMediaImage )
				{
					var imgMedia = ( DocumentArticleMediaImage )media;
					// Each copy gets a new file name from PdFileHelper and is written as JPEG
					// whatever the source format is; the drawings are carried over as an array.
					var newMediaImagePath = Path.Combine( tempMediaDir, PdFileHelper.GetValidMediaImageFileName( ImageFormat.Jpeg, null ) );
					ImagingHelper.Copy( imgMedia.MediaPath, newMediaImagePath, ImageFormat.Jpeg );

					mediaImageWithDrawings = new DocumentArticleMediaImage( newMediaImagePath, ImageFormat.Jpeg, imgMedia.Drawings.ToArray() );
				}

				return new DocumentArticleStep( s.Id, s.Title, s.Description, mediaImageWithDrawings, s.SectionId );
			} );
			return new DocumentArticle( articleV1.Title, articleV1.Description, articleV1.Author, sections.ToArray(), steps.ToArray(),
				currentArticleMetaData, tempArticleDir, tempMediaDir );
		}

		public static DocumentArticle V2ToV3( DocumentArticle articleV2 )
		{
			var metadataV2 = articleV2.Metadata;
			var currentArticleMetaData = new DocumentMetadata( metadataV2.Path, metadataV2.Title, metadataV2.Type, PdFileConstants.Article.V3.Version );

			var tempArticleDir = PDEnvironment.CreateTempFolder();
			var tempMediaDir = Path.Combine( tempArticleDir, DocumentConstants.MediaDirectoryName );
			Directory.CreateDirectory( tempMediaDir );

			var sections = articleV2.Sections.Select( s => new DocumentArticleSection( s.Id, s.Title ) );
			var steps = articleV2.Steps.Select( s =>
			{
				var media = s.Media;

				DocumentArticleMedia mediaImageWithDrawings = null;
				if ( media is DocumentArticleMediaImage )
				{
					var imgMedia = ( DocumentArticleMediaImage )media;
					var newMediaImagePath = Path.Combine( tempMediaDir, PdFileHelper.GetValidMediaImageFileName( ImageFormat.Jpeg, null ) );
					ImagingHelper.Copy( imgMedia.MediaPath, newMediaImagePath, ImageFormat.Jpeg );

					mediaImageWithDrawings = new DocumentArticleMediaImage( newMediaImagePath, ImageFormat.Jpeg, imgMedia.Drawings.ToArray() );
				}

				return new DocumentArticleStep( s.Id, s.Title, s.Description, mediaImageWithDrawings, s.SectionId );
			} );
			return new DocumentArticle( articleV2.Title, articleV2.Description, articleV2.Author, sections.ToArray(), steps.ToArray(),
				currentArticleMetaData, tempArticleDir, tempMediaDir );
		}
	}
}
