/*
 * Converts a loaded V1 document into a DocumentArticle. Each V1 item becomes one article step, in
 * order, with its media path resolved against the document's root directory. The article gets no
 * sections, and its V1-version metadata is built from the original file path and title.
 */
namespace SOLVARIO.Common.FileSystem.Data
{
	using System;
	using System.Collections.Generic;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;

	using SOLVARIO.Common.Data;

	public static class DocumentFileV1Transformer
	{
		public static DocumentArticle FromFile(this DocumentFileV1 document)
		{
			// Sections
			var emptySections = new List<DocumentArticleSection>();

			// Steps
			var steps = document.Items.Select(slide => MapToArticleStep(slide, document.RootDir)).ToList();

			// Created new article
			var metainfo = new DocumentMetadata(document.OriginalFilePath, document.Info.Title, PdFileType.Article, PdFileConstants.Article.V1.Version);
			var article = new DocumentArticle(
				document.Info.Title, 
				document.Info.Description,
				new DocumentAuthor(document.Info.Author), 
				emptySections.ToArray(),
				steps.ToArray(),
				metainfo,
				document.RootDir,
				null /* V1 file does not store this information */);

			return article;
		}

		private static DocumentArticleStep MapToArticleStep(DocumentFileV1Item slide, string rootDir)
		{
			DocumentArticleMedia media = null;
			// Items without a media path give a step with no media. Otherwise the image is passed
			// as PNG and each annotation is converted to a media drawing; every conversion assigns
			// fresh step ids.
			if (slide.MediaPath != null && !string.IsNullOrEmpty(slide.MediaPath))
			{
				media = new DocumentArticleMediaImage(
					Path.Combine(rootDir, slide.MediaPath),
					ImageFormat.Png,
					slide.Annotations.Select(a => (a as PropertiesGraphicsBase).ToMediaDrawing()).ToArray());
			}

			var step = new DocumentArticleStep(
				Guid.NewGuid(),
				slide.Title,
				slide.Description,
				media,
				null);

			return step;
		}
	}
}
