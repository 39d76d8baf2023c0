/*
 * Extension methods that convert persisted document models to bindable view models and back, for
 * app data, workspaces, manuals, chapters, article references, articles, steps, sections and
 * templates. Links are rebuilt by id. When loading an article, sections are converted first so
 * each step can be attached to the matching section object. When saving, steps are written grouped
 * by section order, and a manual's chapters pull in the article references whose chapter id
 * matches.
 */
using System;
using System.Linq;
using SOLVARIO.Common.Data;
using Se7enRedLines;

namespace SOLVARIO.UI.Data
{
    public static class UITransformer
    {
        public static AppDataViewModel ToViewModel(this DocumentAppData appData)
        {
            // First throws InvalidOperationException when no workspace is marked current. If
            // several are marked, the first becomes CurrentWorkspace and the others appear in
            // neither place.
            var current = appData.Workspaces.First(w => w.IsCurrent);
            var vm = new AppDataViewModel();
            vm.CurrentWorkspace = current.ToViewModel();
            // The current workspace is not repeated in Workspaces.
            foreach (var workspace in appData.Workspaces.Where(w => !w.IsCurrent))
            {
                vm.Workspaces.Add(workspace.ToViewModel());
            }
            
            return vm; 
        }

        public static WorkspaceViewModel ToViewModel(this DocumentWorkspaceReference workspaceRef)
        {
            // RootDir is the folder holding the workspace file; GetDirectoryName returns null for
            // a null or root path.
            return new WorkspaceViewModel(workspaceRef.Title, workspaceRef.ModifiedAt, workspaceRef.Path)
                                              {
                                                  RootDir = System.IO.Path.GetDirectoryName(workspaceRef.Path)
                                              }; 
        }

        public static ManualViewModel ToViewModel(this DocumentManual manual)
        {
            // The author is reduced to its name and the time is read from Metadata, so both Author
            // and Metadata must be non-null.
            return new ManualViewModel(manual.Title, manual.Description, manual.Author.Name, manual.Metadata.ModifiedAt, manual.OriginalFilePath)
                       {
                           RootDir = manual.RootDir,
                           Metadata = manual.Metadata
                       }; 

        }

        /// <summary>
        /// Refreshes an existing view model in place; Description and Author are not copied.
        /// </summary>
        public static void ToViewModel(this DocumentManual manual, ManualViewModel model)
        {
            model.Title = manual.Title;
            model.OriginalFilePath = manual.OriginalFilePath;
            model.RootDir = manual.RootDir;
            model.Metadata = manual.Metadata;
        }


        /// <summary>
        /// Chapter order follows chaptersVM, and article order within a chapter follows articlesVM.
        /// Articles whose chapter id matches no chapter are dropped, and every article must have a
        /// non-null Chapter.
        /// </summary>
        public static DocumentManual ToModel(this ManualViewModel manualVM, ManualChapterViewModel[] chaptersVM, ArticleReferenceViewModel[] articlesVM)
        {
            var docChapters = new System.Collections.Generic.List<DocumentManualChapter>(); 
            foreach (var chapterVM in chaptersVM)
            {
                var currentChapter = chapterVM;
                var docsArticles =
                    articlesVM.Where(a => a.Chapter.Id == currentChapter.Id).Select(a => a.ToModel()).ToArray();
                var docChapter = chapterVM.ToModel(docsArticles);  

                docChapters.Add(docChapter);
            }
            var doc = new DocumentManual(manualVM.Title, manualVM.Description, new DocumentAuthor(manualVM.Author), docChapters.ToArray(),
                                         manualVM.Metadata, manualVM.RootDir); 
            doc.OriginalFilePath = manualVM.OriginalFilePath;
            return doc; 
        }

        public static ManualChapterViewModel ToViewModel(this DocumentManualChapter chapter)
        {
            return new ManualChapterViewModel(chapter.Id, chapter.Title); 
        }

        public static DocumentManualChapter ToModel(this ManualChapterViewModel chapter, DocumentArticleReference[] articles)
        {
            return new DocumentManualChapter(chapter.Id, chapter.Title, articles); 
        }

        public static ArticleReferenceViewModel ToViewModel(this DocumentArticleReference articleRef, ManualChapterViewModel chapter)
        {
              return new ArticleReferenceViewModel(articleRef.Title, chapter, articleRef.ModifiedAt, articleRef.IsDraft)
              {
                  OriginalFilePath = articleRef.Path
              };
        }
        public static DocumentArticleReference ToModel(this ArticleReferenceViewModel articleRef)
        {
            return new DocumentArticleReference(articleRef.Title, articleRef.OriginalFilePath, articleRef.ModifiedAt, articleRef.IsDraft); 
        }

        /// <summary>
        /// Steps keep the document's order. A step whose SectionId matches no section makes First
        /// throw InvalidOperationException.
        /// </summary>
        public static ArticleViewModel ToViewModel(this DocumentArticle article)
        {
            var sections = new System.Collections.ObjectModel.ObservableCollection<ArticleSectionViewModel>(
                article.Sections.Select(s => s.ToViewModel()));
            var steps = new System.Collections.ObjectModel.ObservableCollection<ArticleStepViewModel>();
            foreach (var step in article.Steps)
            {
                var stepVM = step.ToViewModel();
                // Equals compares the section's Guid with the boxed nullable SectionId and is true
                // when the two values are equal.
                if (step.SectionId != null)
                    stepVM.Section = sections.First(s => s.Id.Equals(step.SectionId)); 

                steps.Add(stepVM);
            }
            // IsDirty = false is set explicitly in the initializer, after the other assignments.
            return new ArticleViewModel(article.Title, article.Description, article.Author.Name,
                                        article.Metadata.ModifiedAt, article.OriginalFilePath)
                       {
                           Metadata = article.Metadata,
                           RootDir = article.RootDir,
                           MediaDir = article.MediaDir,
                           Sections = sections,
                           Steps = steps,
                           IsDirty = false
                       }; 
        }

        /// <summary>
        /// When sections exist, steps are emitted grouped in section order, each group in list
        /// order; every step must then have a non-null Section, and steps in sections not listed
        /// are left out. Without sections, all steps are kept in list order.
        /// </summary>
        public static DocumentArticle ToModel(this ArticleViewModel article)
        {
            var sections = article.Sections.Select(s => s.ToModel()).ToArray();
            var steps = new System.Collections.Generic.List<DocumentArticleStep>(); 
            if (sections.Length > 0)
            {
                foreach (var section in sections)
                {
                    steps.AddRange(article.Steps.Where(s => s.Section.Id == section.Id).Select(s => s.ToModel()));
                }
            }
            else  //does not have sections
            {
                steps = article.Steps.Select(s => s.ToModel()).ToList(); 
            }
            var doc = new DocumentArticle(article.Title, article.Description, new DocumentAuthor(article.Author), sections,
                                         steps.ToArray(), article.Metadata, article.RootDir, article.MediaDir);
            doc.OriginalFilePath = article.OriginalFilePath; 
            return doc; 
        }

        public static ArticleStepViewModel ToViewModel(this DocumentArticleStep step)
        {
            // A null or empty title becomes an empty string, while Description is copied as is.
            var stepVM = new ArticleStepViewModel(step.Id)
                             {
                                 Title = string.IsNullOrEmpty(step.Title) ? string.Empty : step.Title,
                                 Description = step.Description
                             };
            // A media object of any type other than an image leaves the step with no image and no
            // drawings.
            if (step.Media != null && step.Media is DocumentArticleMediaImage)
            {
                var image = step.Media as DocumentArticleMediaImage;
                stepVM.Drawings.AddRange(image.Drawings.Select(d => d.ToUIMediaDrawing()));
                // Image is set after the drawings, so the thumbnail refresh triggered by this
                // assignment sees the image path.
                stepVM.Image = new ArticleMediaImageViewModel(image.MediaPath, image.ImageFormat);
            }
            return stepVM;
        }

        public static DocumentArticleStep ToModel(this ArticleStepViewModel step)
        {
            DocumentArticleMedia media = null; 
            if (step.Image != null)
            {
                // Drawings are written only as part of an image; a step without an image gets null
                // media and its drawings are not saved.
                media = new DocumentArticleMediaImage(step.Image.Path, step.Image.ImageFormat, step.Drawings.Select(d => d.ToMediaDrawing()).ToArray()); 
            }
            // The section is stored as its id only, or null when the step has none.
            return new DocumentArticleStep(step.Id, step.Title, step.Description, media, step.Section == null ? (Guid?)null : step.Section.Id);
        }

        public static ArticleSectionViewModel ToViewModel(this DocumentArticleSection section)
        {
            return new ArticleSectionViewModel(section.Id, section.Title); 
        }

        public static DocumentArticleSection ToModel(this ArticleSectionViewModel section)
        {
            return new DocumentArticleSection(section.Id, section.Title); 
        }

        /// <summary>
        /// Passes Id, Name and Preview through unchanged.
        /// </summary>
        public static TemplateViewModel ToViewModel(this SOLVARIO.Common.Data.Template.ITemplate template)
        {
            return new TemplateViewModel(template.Id, template.Name, template.Preview); 
        }
    }
}
