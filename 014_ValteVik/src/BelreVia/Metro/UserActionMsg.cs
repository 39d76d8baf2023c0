using System;
using SOLVARIO.Common.Data;
using static SOLVARIO.Common.Messages;
using BelreVia.Metro.Controls;

namespace BelreVia.Metro {
    /// <summary>
    /// A container only. Each nested class is one user request sent through the messenger, and
    /// subscribers filter on the nested type.
    /// </summary>
    public static class UserActionMsg {
        /// <summary>
        /// Used to open manual fom it's path
        /// </summary>
        public class ManualOpenByPathMessage : BaseMessage {
            /// <summary>
            /// The path is stored as given. A null or missing file is left to the handler.
            /// </summary>
            public ManualOpenByPathMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }
        }

        /// <summary>
        /// Used to open article fom it's path
        /// </summary>
        public class ArticleOpenByPathMessage : BaseMessage {
            public ArticleOpenByPathMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }
        }

        /// <summary>
        /// Request to an article opening.
        /// </summary>
        public class ArticleOpenDialogMessage : BaseMessage {
            public ArticleOpenDialogMessage() { }
        }

        /// <summary>
        /// Fired before article is closed.
        /// </summary>
        public class ArticleClosingMessage : CancelMessage {
            public ArticleClosingMessage() { }
        }

        /// <summary>
        /// Fired before article save/flush to disk.
        /// </summary>
        public class ArticleFlushMessage : FaultableMessage {
            public ArticleFlushMessage() { }
        }

        /// <summary>
        /// Fired after article was successfully saved/flushed to disk.
        /// </summary>
        public class OnArticleFlushedMessage : BaseMessage {
            /// <summary>
            /// Carries the article that was just flushed, so listeners don't have to look it up
            /// again.
            /// </summary>
            public OnArticleFlushedMessage(DocumentArticle article) {
                Article = article;
            }

            public DocumentArticle Article { get; protected set; }
        }

        /// <summary>
        /// Fired before manual save/flush to disk.
        /// </summary>
        public class ManualFlushMessage : FaultableMessage {
            /// <summary>
            /// The path names which manual to flush. Being a FaultableMessage, it lets a handler
            /// report failure back to the sender.
            /// </summary>
            public ManualFlushMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }
        }

        /// <summary>
        /// Fired after manual was successfully saved/flushed to disk.
        /// </summary>
        public class OnManualFlushedMessage : BaseMessage {
            /// <summary>
            /// Sent only after a successful flush, so listeners can rely on the manual being on
            /// disk.
            /// </summary>
            public OnManualFlushedMessage(DocumentManual manual) {
                Manual = manual;
            }

            public DocumentManual Manual { get; protected set; }
        }

        /// <summary>
        /// Replaces the screen capture of the specified <see cref="Step"/> with a capture from disk.
        /// </summary>
        public class ArticleStepReplaceImageFromFileMessage : BaseMessage {
            /// <summary>
            /// Only the step id travels with the message. Choosing the file is left to the handler.
            /// </summary>
            public ArticleStepReplaceImageFromFileMessage(Guid stepId) {
                StepId = stepId;
            }

            public Guid StepId { get; protected set; }
        }

        /// <summary>
        /// Replaces the screen capture of the specified <see cref="Step"/> with a capture from cliboard. (if available)
        /// </summary>
        public class ArticleStepReplaceImageFromClipMessage : BaseMessage {
            /// <summary>
            /// Nothing is sent if the clipboard holds no image. The step keeps its current capture
            /// in that case.
            /// </summary>
            public ArticleStepReplaceImageFromClipMessage(Guid stepId) {
                StepId = stepId;
            }

            public Guid StepId { get; protected set; }
        }

        /// <summary>
        /// Saves the screen capture of the specified <see cref="Step"/> to disk.
        /// </summary>
        public class ArticleStepSaveImageAsMessage : BaseMessage {
            public ArticleStepSaveImageAsMessage(Guid stepId) {
                StepId = stepId;
            }

            public Guid StepId { get; protected set; }
        }

        /// <summary>
        /// Saves the screen capture of the specified <see cref="Step"/> to clipboard.
        /// </summary>
        public class ArticleStepSaveImageToClipMessage : BaseMessage {
            public ArticleStepSaveImageToClipMessage(Guid stepId) {
                StepId = stepId;
            }

            public Guid StepId { get; protected set; }
        }

        /// <summary>
        /// Creates a new <see cref="Step"/>
        /// </summary>
        public class ArticleNewStepMessage : BaseMessage {
            /// <summary>
            /// Index is the position of the new step. A null sectionId leaves the choice of section
            /// to the handler.
            /// </summary>
            public ArticleNewStepMessage(int index, Guid? sectionId, bool isEmpty) {
                Index = index;
                SectionId = sectionId;
                // When isEmpty is true the step starts with no screenshot, so one must be loaded
                // from a file afterwards.
                IsEmpty = isEmpty;
            }

            /// <summary>
            ///     Gets or sets the <see cref="Step" /> index.
            /// </summary>
            public int Index { get; protected set; }

            /// <summary>
            ///     Section to create the <see cref="Step" /> in.
            /// </summary>
            public Guid? SectionId { get; protected set; }

            /// <summary>
            /// Indicates whether step will have an empty screenshot - screenshot from file is required then.
            /// </summary>
            public bool IsEmpty { get; protected set; }
        }

        /// <summary>
        /// Duplicates one or more <see cref="Step"/>s.
        /// </summary>
        public class ArticleDuplicateStepsMessage : BaseMessage {
            /// <summary>
            /// Steps lists the ids to copy. The copies are pasted at Index inside SectionId, where
            /// null leaves the section unspecified.
            /// </summary>
            public ArticleDuplicateStepsMessage(Guid[] steps, Guid? sectionId, int index) {
                Steps = steps;
                SectionId = sectionId;
                Index = index;
            }

            /// <summary>
            /// Steps for duplication.
            /// </summary>
            public Guid[] Steps { get; protected set; }

            /// <summary>
            /// Section identifier.
            /// </summary>
            public Guid? SectionId { get; protected set; }

            /// <summary>
            /// Index to paste steps at.
            /// </summary>
            public int Index { get; protected set; }
        }

        /// <summary>
        /// Deletes a <see cref="Step" />.
        /// </summary>
        public class ArticleDeleteStepsMessage : BaseMessage {
            /// <summary>
            /// The array is stored as passed. An empty array requests no deletions.
            /// </summary>
            public ArticleDeleteStepsMessage(Guid[] steps) {
                Steps = steps;
            }

            /// <summary>
            ///     Gets a list of <see cref="Step" /> identifiers to delete.
            /// </summary>
            public Guid[] Steps { get; protected set; }
        }

        /// <summary>
        /// Creates a new <see cref="DocumentSection"/>
        /// </summary>
        public class ArticleAddSectionMessage : BaseMessage {
            /// <summary>
            /// Index is the position of the new section. The given step ids are placed in it.
            /// </summary>
            public ArticleAddSectionMessage(int index, Guid[] steps) {
                Index = index;
                Steps = steps;
            }

            /// <summary>
            ///     Gets or sets the <see cref="DocumentSection" /> index.
            /// </summary>
            public int Index { get; protected set; }

            /// <summary>
            ///     Gets a list of <see cref="Step" /> identifiers for the section.
            /// </summary>
            public Guid[] Steps { get; protected set; }
        }

        /// <summary>
        /// Removes a <see cref="DocumentSection"/>
        /// </summary>
        public class ArticleRemoveSectionMessage : BaseMessage {
            /// <summary>
            /// When withSteps is false, only the section itself is removed.
            /// </summary>
            public ArticleRemoveSectionMessage(Guid sectionId, bool withSteps) {
                SectionId = sectionId;
                WithSteps = withSteps;
            }

            /// <summary>
            /// Gets or sets section.
            /// </summary>
            public Guid SectionId { get; protected set; }

            /// <summary>
            /// Gets or sets indication whether steps will be removed as well.
            /// </summary>
            public bool WithSteps { get; protected set; }
        }

        /// <summary>
        /// Removes all <see cref="DocumentSection"/>s except for default.
        /// </summary>
        public class ArticleRemoveAllSectionsMessage : BaseMessage {
            /// <summary>
            /// The default section is kept, so the article always keeps at least one section.
            /// </summary>
            public ArticleRemoveAllSectionsMessage() { }
        }

        /// <summary>
        /// Renames a <see cref="DocumentSection" />
        /// </summary>
        public class ArticleRenameSectionMessage : BaseMessage {
            public ArticleRenameSectionMessage(Guid sectionId) {
                SectionId = sectionId;
            }

            /// <summary>
            /// Gets or sets section.
            /// </summary>
            public Guid SectionId { get; protected set; }
        }

        /// <summary>
        /// Import images from disk and creates  a new<see cref="Step"/> for each image.
        /// </summary>
        public class ArticleImportImagesMessages : BaseMessage {
            /// <summary>
            /// Each imported image becomes one step. The steps are inserted starting at Index in
            /// SectionId.
            /// </summary>
            public ArticleImportImagesMessages(int index, Guid? sectionId) {
                Index = index;
                SectionId = sectionId;
            }

            public int Index { get; protected set; }

            public Guid? SectionId { get; protected set; }
        }

        /// <summary>
        /// Moves a <see cref="DocumentSection"/> to a new index.
        /// </summary>
        public class ArticleMoveSectionMessage : BaseMessage {
            /// <summary>
            /// NewIndex is the target position among the sections.
            /// </summary>
            public ArticleMoveSectionMessage(Guid sectionId, int newIndex) {
                SectionId = sectionId;
                NewIndex = newIndex;
            }

            /// <summary>
            /// Gets a section identifier to move.
            /// </summary>
            public Guid SectionId { get; protected set; }

            /// <summary>
            /// Gets a new index for a <see cref="DocumentSection"/>.
            /// </summary>
            public int NewIndex { get; protected set; }
        }

        /// <summary>
        /// Moves a <see cref="Step"/>s to new location.
        /// </summary>
        public class ArticleMoveStepsMessage : BaseMessage {
            /// <summary>
            /// Index is the target of the first step in the array. The others follow in array
            /// order.
            /// </summary>
            public ArticleMoveStepsMessage(Guid[] steps, int index, Guid? sectionId) {
                Steps = steps;
                Index = index;
                SectionId = sectionId;
            }

            /// <summary>
            /// Gets a moving steps identifiers.
            /// </summary>
            public Guid[] Steps { get; protected set; }

            /// <summary>
            /// Gets a new index for a first moving step in order.
            /// </summary>
            public int Index { get; protected set; }

            /// <summary>
            /// Gets a section identifier to move a <see cref="Step"/> at.
            /// </summary>
            public Guid? SectionId { get; protected set; }
        }

        /// <summary>
        /// Request to arrange  index of <see cref="Drawing"/>.
        /// </summary>
        public class ArticleArrangeDrawingsMessage : BaseMessage {
            /// <summary>
            /// Arranging actions.
            /// </summary>
            public enum ArrangeAction {
                /// <summary>
                /// None is the default value and asks for no reordering.
                /// </summary>
                None,
                BringToFront,
                SendToBack,
            }

            /// <summary>
            /// All listed drawings belong to the step given by stepId, and the same action applies
            /// to each of them.
            /// </summary>
            public ArticleArrangeDrawingsMessage(Guid stepId, Guid[] drawings, ArrangeAction action) {
                StepId = stepId;
                Drawings = drawings;
                Action = action;
            }

            /// <summary>
            /// Step identifier.
            /// </summary>
            public Guid StepId { get; protected set; }

            /// <summary>
            /// Drawing identifiers.
            /// </summary>
            public Guid[] Drawings { get; protected set; }

            public ArrangeAction Action { get; protected set; }
        }

        /// <summary>
        /// Executes Undo.
        /// </summary>
        public class DoUndoMessage : BaseMessage {
            public DoUndoMessage() { }
        }

        /// <summary>
        /// Executes Redo.
        /// </summary>
        public class DoRedoMessage : BaseMessage {
            public DoRedoMessage() { }
        }

        /// <summary>
        /// Opens a <see cref="DocumentWorkspace"/> from a file.
        /// </summary>
        public class OpenWorkspaceMessage : BaseMessage {
            public OpenWorkspaceMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }
        }

        /// <summary>
        /// Adds new single article.
        /// </summary>
        public class WorkspaceAddSingleMessage : BaseMessage {
            /// <summary>
            /// ArticleName can be set publicly, so it can be filled in after the message is
            /// created.
            /// </summary>
            public WorkspaceAddSingleMessage() {
            }

            public string ArticleName { get; set; }
        }

        /// <summary>
        /// Deletes the single article
        /// </summary>
        public class WorkspaceDeleteSingleMessage : BaseMessage {
            public WorkspaceDeleteSingleMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }
        }

        /// <summary>
        /// Adds new manual.
        /// </summary>
        public class WorkspaceAddManualMessage : BaseMessage {
            public WorkspaceAddManualMessage() {
            }
        }

        /// <summary>
        /// Deletes the manual
        /// </summary>
        public class WorkspaceRemoveManualMessage : BaseMessage {
            public WorkspaceRemoveManualMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }
        }

        /// <summary>
        /// Moves single to manual
        /// </summary>
        public class WorkspaceMoveSingleToManualMessage : BaseMessage {
            /// <summary>
            /// The single at singlePath moves into the chapter chapterId of the manual at
            /// manualPath.
            /// </summary>
            public WorkspaceMoveSingleToManualMessage(string singlePath, string manualPath, Guid chapterId) {
                SinglePath = singlePath;
                ManualPath = manualPath;
                ChapterId = chapterId;
            }

            public string SinglePath { get; protected set; }
            public string ManualPath { get; protected set; }
            public Guid ChapterId { get; protected set; }
        }

        /// <summary>
        /// Saves the current article to a manual.
        /// </summary>
        public class WorkspaceSaveArticleToManualMessage : BaseMessage {
            /// <summary>
            /// SavedPath is the only settable member. It lets a handler report the resulting path
            /// back to the sender.
            /// </summary>
            public WorkspaceSaveArticleToManualMessage(string articlePath, string manualPath, Guid chapterId) {
                ArticlePath = articlePath;
                ManualPath = manualPath;
                ChapterId = chapterId;
            }

            public string ArticlePath { get; protected set; }

            public string ManualPath { get; protected set; }

            public Guid ChapterId { get; protected set; }

            /// <summary>
            /// Null until someone assigns it.
            /// </summary>
            public string SavedPath { get; set; }
        }

        /// <summary>
        /// Clones a single.
        /// </summary>
        public class WorkspaceCloneSingleMessage : BaseMessage {
            public WorkspaceCloneSingleMessage(string singlePath) {
                SinglePath = singlePath;
            }

            public string SinglePath { get; protected set; }
        }

        /// <summary>
        /// Clones a manual chapter.
        /// </summary>
        public class ManualCloneArticleMessage : BaseMessage {
            public ManualCloneArticleMessage(string articlePath) {
                ArticlePath = articlePath;
            }

            public string ArticlePath { get; protected set; }
        }

        /// <summary>
        /// Renames an article
        /// </summary>
        public class RenameArticleMessage : BaseMessage {
            public RenameArticleMessage(string articlePath) {
                ArticlePath = articlePath;
            }

            public string ArticlePath { get; protected set; }
        }

        /// <summary>
        /// Saves the current article to workspace as single.
        /// </summary>
        public class WorkspaceSaveArticleToSinglesMessage : BaseMessage {
            /// <summary>
            /// Like the manual variant, SavedPath carries the resulting location back to the
            /// sender.
            /// </summary>
            public WorkspaceSaveArticleToSinglesMessage(string singlePath) {
                SinglePath = singlePath;
            }

            public string SinglePath { get; protected set; }

            public string SavedPath { get; set; }
        }

        /// <summary>
        /// Creates a new account.
        /// </summary>
        public class WorkspaceAddAccountMessage : BaseMessage {
            public WorkspaceAddAccountMessage(ServiceAccount newAccount) {
                NewAccount = newAccount;
            }

            /// <summary>
            /// Newly created account.
            /// </summary>
            public ServiceAccount NewAccount { get; protected set; }
        }

        /// <summary>
        /// Removes an existing account.
        /// </summary>
        public class WorkspaceRemoveAccountMessage : BaseMessage {
            public WorkspaceRemoveAccountMessage(Guid accountId) {
                AccountId = accountId;
            }

            /// <summary>
            /// Account.
            /// </summary>
            public Guid AccountId { get; protected set; }
        }

        /// <summary>
        /// Signals that an account has new properties and needs to be reloaded and channels that depend on it would be re-configured.
        /// </summary>
        public class WorkspaceAccountChangedMessage : BaseMessage {
            /// <summary>
            /// Listeners should reload the account and reconfigure the channels that use it.
            /// </summary>
            public WorkspaceAccountChangedMessage(Guid accountId) {
                AccountId = accountId;
            }

            public Guid AccountId { get; protected set; }
        }

        /// <summary>
        /// Used to save an article to the computer.
        /// </summary>
        public class ArticleSaveToComputerMessage : BaseMessage { }

        /// <summary>
        /// Used to save an article to the workspace.
        /// </summary>
        public class ArticleSaveToWorkspaceMessage : BaseMessage { }

        /// <summary>
        /// Used to rename a manual from workspace browser.
        /// </summary>
        public class ManualRenameMessage : BaseMessage {
            public ManualRenameMessage(string path) {
                Path = path;
            }

            public string Path { get; protected set; }
        }

        /// <summary>
        /// Used to move a workspace to a new location.
        /// </summary>
        public class MoveWorkspaceMessage : BaseMessage { }

        /// <summary>
        /// Used to copy step(s) to a clipboard.
        /// </summary>
        public class ArticleCopyStepsToClipboard : BaseMessage {
            /// <summary>
            /// Only ids are sent. The handler resolves them to steps.
            /// </summary>
            public ArticleCopyStepsToClipboard(Guid[] steps) {
                Steps = steps;
            }

            /// <summary>
            ///     Gets a list of <see cref="Step" /> identifiers to copy.
            /// </summary>
            public Guid[] Steps { get; protected set; }
        }

        /// <summary>
        /// Used to paste step(s) from a clipboard.
        /// </summary>
        public class ArticlePasteStepsFromClipboard : BaseMessage {
            /// <summary>
            /// Index and SectionId follow the same rules as in ArticleNewStepMessage.
            /// </summary>
            public ArticlePasteStepsFromClipboard(int index, Guid? sectionId) {
                Index = index;
                SectionId = sectionId;
            }

            /// <summary>
            ///     Gets or sets the <see cref="Step" /> index.
            /// </summary>
            public int Index { get; protected set; }

            /// <summary>
            ///     Section to create the <see cref="Step" /> in.
            /// </summary>
            public Guid? SectionId { get; protected set; }
        }

        /// <summary>
        /// Changes the title of a step.
        /// </summary>
        public class ArticleChangeStepTitleMessage : BaseMessage {
            public ArticleChangeStepTitleMessage(Guid stepId, string newTitle) {
                StepId = stepId;
                NewTitle = newTitle;
            }

            public Guid StepId { get; protected set; }

            public string NewTitle { get; protected set; }
        }

        /// <summary>
        /// Changes the description of a step.
        /// </summary>
        public class ArticleChangeStepDescriptionMessage : BaseMessage {
            public ArticleChangeStepDescriptionMessage(Guid stepId, string newDescription) {
                StepId = stepId;
                NewDescription = newDescription;
            }

            public Guid StepId { get; protected set; }

            public string NewDescription { get; protected set; }
        }

        /// <summary>
        /// Notifies that a manual needs to be saved as *.pdz package extension.
        /// </summary>
        public class ExportManualAsPackageMessage : BaseMessage {
            /// <summary>
            /// The manual at manualPath is written out as a *.pdz package.
            /// </summary>
            public ExportManualAsPackageMessage(string manualPath) {
                ManualPath = manualPath;
            }

            public string ManualPath { get; protected set; }
        }

        /// <summary>
        /// Notifies that a manual needs to be imported as *.pdz package extension.
        /// </summary>
        public class ImportManualPackageMessage : BaseMessage {
            /// <summary>
            /// Without arguments, ManualPackageFileName stays null and the handler has to obtain a
            /// file name by other means.
            /// </summary>
            public ImportManualPackageMessage() { }
            public ImportManualPackageMessage(string manualPackageFileName) {
                ManualPackageFileName = manualPackageFileName;
            }

            public string ManualPackageFileName { get; protected set; }

            /// <summary>
            /// Indicates whether dialog should be opened to ask to keep current articles in the workspace.
            /// </summary>
            public bool AskToImport { get; set; }
        }

        /// <summary>
        /// Notifies that an article needs to be imported as a single.
        /// </summary>
        public class ImportArticleAsSingleMessage : BaseMessage {
            /// <summary>
            /// Without arguments, ArticleFileName stays null.
            /// </summary>
            public ImportArticleAsSingleMessage() { }
            public ImportArticleAsSingleMessage(string articleFileName) {
                ArticleFileName = articleFileName;
            }

            public string ArticleFileName { get; protected set; }
        }

        /// <summary>
        /// Share image using current account.
        /// </summary>
        public class ArticleStepImageShareMessage : BaseMessage {
            /// <summary>
            /// Both ids are required. The image is shared through the account given by accountId.
            /// </summary>
            public ArticleStepImageShareMessage(Guid stepId, Guid accountId) {
                StepId = stepId;
                AccountId = accountId;
            }

            public Guid StepId { get; protected set; }
            public Guid AccountId { get; protected set; }
        }

        /// <summary>
        /// Sent when a step's text editor gains or loses focus. Editor is the control itself, so
        /// handlers can act on it directly.
        /// </summary>
        public class ArticleStepTextEditorFocusChanged : BaseMessage {
            public Guid StepId { get; protected set; }
            public bool Focused { get; protected set; }
            public RichTextBox Editor { get; protected set; }

            public ArticleStepTextEditorFocusChanged(Guid stepId, bool focused, RichTextBox editor) {
                StepId = stepId;
                Focused = focused;
                Editor = editor;
            }
        }
    }
}
