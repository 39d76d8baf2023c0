/*
 * Applies editing commands for an article (steps, sections, drawings, step images and titles) to
 * the article view model of the current window, and records each edit for undo and redo. Subscribe
 * routes every command message type to one private handler. A handler reads the article fresh from
 * the runtime window, changes it, publishes UI notices such as step selection or outline changes,
 * and marks the article dirty. It then registers an undo action whose undo and redo sides are
 * themselves command messages, so undoing or redoing replays through these same handlers. The only
 * state shared between handlers is the messenger and undo manager held by the base listener;
 * cropping chains two other handlers inside one undo recording.
 */
using ImagingHelper = SOLVARIO.Outputs.Local.ImagingHelper;
using System;
using Se7enRedLines;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using DocArticleMessages=SOLVARIO.Common.DocArticleMessages;
using UIMsg=SOLVARIO.UI;
using System.Windows;
using SOLVARIO.Capturing;
using System.Windows.Media.Imaging;
using SOLVARIO.UI.Data;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using static SOLVARIO.Common.Messages;
using SOLVARIO.Core.Messaging;
using GalaSoft.MvvmLight.Messaging;
using SOLVARIO.Common.UndoManager;
using IMessenger = GalaSoft.MvvmLight.Messaging.IMessenger;

namespace BelreVia.Metro
{
    public partial class ArticleMessageListener : BaseMessageListener
    {
        /// <summary>
        /// The messenger and undo manager go to the base listener, which exposes them as the
        /// _messenger and _undoManager fields used by every handler below.
        /// </summary>
        public ArticleMessageListener(IMessenger messenger, IUndoManager undoManager)
            : base(messenger,undoManager)
        {
        }

        #region BaseMessageReceiver

        /// <summary>
        /// Each message type maps to exactly one handler, and all handlers run against the article
        /// returned by GetArticleFromCurrentContext at the time the message arrives.
        /// </summary>
        protected override void Subscribe()
        {
            _messenger.SubscribeInContext<DocArticleMessages.AddStepsMessage>(this, DoAddStep);
            _messenger.SubscribeInContext<DocArticleMessages.RemoveStepsMessage>(this,DoRemoveStep);
            _messenger.SubscribeInContext<DocArticleMessages.ChangeMediaImageInStepMessage>(this, DoChangeMediaImage);
            _messenger.SubscribeInContext<DocArticleMessages.AddSectionsMessage>(this, DoAddSection);
            _messenger.SubscribeInContext<DocArticleMessages.RemoveSectionMessage>(this, DoRemoveSection);
            _messenger.SubscribeInContext<DocArticleMessages.RemoveAllSectionsMessage>(this, DoRemoveAllSections);
            _messenger.SubscribeInContext<DocArticleMessages.RenameSectionMessage>(this, DoRenameSection);
            _messenger.SubscribeInContext<DocArticleMessages.MoveSectionMessage>(this, DoMoveSection);
            _messenger.SubscribeInContext<DocArticleMessages.MoveStepsMessage>(this, DoMoveSteps);
            _messenger.SubscribeInContext<DocArticleMessages.ReArrangeDrawingsMessage>(this, DoReArrangeDrawings);
            _messenger.SubscribeInContext<DocArticleMessages.AddDrawingsMessage>(this,AddDrawings);
            _messenger.SubscribeInContext<DocArticleMessages.RemoveDrawingsMessage>(this, RemoveDrawings);
            _messenger.SubscribeInContext<DocArticleMessages.RePositionDrawingsMessage>(this,RePositionDrawings);
            _messenger.SubscribeInContext<DocArticleMessages.CropMediaImageMessage>(this, CropMediaImage);
            _messenger.SubscribeInContext<DocArticleMessages.SmartCropMediaImageMessage>(this, SmartCropMediaImage);
            _messenger.SubscribeInContext<DocArticleMessages.ChangeDrawingsPropertiesMessage>(this, DoChangeDrawingsProperties);
            _messenger.SubscribeInContext<DocArticleMessages.RenameArticleMessage>(this, DoRenameArticle);
            _messenger.SubscribeInContext<DocArticleMessages.ChangeStepTitleMessage>(this, DoChangeStepTitle);
            _messenger.SubscribeInContext<DocArticleMessages.ChangeStepDescriptionMessage>(this, DoChangeStepDescription);
        }

        /// <summary>
        /// A single Unregister call for this recipient drops every subscription made in Subscribe,
        /// so the two lists never need to be kept in step.
        /// </summary>
        protected override void Unsubscribe()
        {
            _messenger.Unregister(this);
        }

        /// <summary>
        /// First throws if no step has the given id; the old description is read before the
        /// assignment so the undo message can restore it.
        /// </summary>
        private void DoChangeStepDescription(DocArticleMessages.ChangeStepDescriptionMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var step = article.Steps.First(s => s.Id == e.StepId);
            string oldDescription = step.Description;

            //Check changed new steps
            if (step.Description == e.NewDescription) return;
           
            // This runs only when the text actually differs, so an unchanged edit leaves the dirty
            // flag alone and adds no undo entry.
            step.Description = e.NewDescription;
            CheckIsDirtyState(article, e);

            // select step
            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(e.StepId));

            // The first message restores the captured old description and the second reapplies the
            // new one; both target the step by id, so they stay valid after the step moves.
            AddUndoAction<DocArticleMessages.ChangeStepDescriptionMessage, DocArticleMessages.ChangeStepDescriptionMessage>("DoChangeStepDescription", new DocArticleMessages.ChangeStepDescriptionMessage(e.StepId, oldDescription), new DocArticleMessages.ChangeStepDescriptionMessage(e.StepId, e.NewDescription));
        }
        
        /// <summary>
        /// Follows the same pattern as the description handler: an identical title returns early,
        /// and otherwise it records old and new titles for undo. It publishes no step selection.
        /// </summary>
        private void DoChangeStepTitle(DocArticleMessages.ChangeStepTitleMessage e)
        {
            var article = GetArticleFromCurrentContext();

            var step = article.Steps.First(s => s.Id == e.StepId);
            string oldTitle = step.Title;

            //Check changed new steps
            if (step.Title == e.NewTitle) return;
           
            step.Title = e.NewTitle;
            CheckIsDirtyState(article, e);
            AddUndoAction<DocArticleMessages.ChangeStepTitleMessage, DocArticleMessages.ChangeStepTitleMessage>("DoChangeStepTitle", new DocArticleMessages.ChangeStepTitleMessage(e.StepId, oldTitle), new DocArticleMessages.ChangeStepTitleMessage(e.StepId, e.NewTitle));
        }
        
        /// <summary>
        /// Unlike the step handlers, there is no equality check here, so renaming to the same title
        /// still marks the article dirty and adds an undo entry.
        /// </summary>
        private void DoRenameArticle(DocArticleMessages.RenameArticleMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var oldTitle = article.Title;
            article.Title =e.NewTitle;
            CheckIsDirtyState(article, e);
            AddUndoAction<DocArticleMessages.RenameArticleMessage, DocArticleMessages.RenameArticleMessage>("DoRenameArticle", new DocArticleMessages.RenameArticleMessage(oldTitle), new DocArticleMessages.RenameArticleMessage(e.NewTitle));
        }

        /// <summary>
        /// Each key of e.Properties is a group of drawing ids that shares one map of property paths
        /// to new values, and the value is set on every drawing in the group.
        /// </summary>
        private void DoChangeDrawingsProperties(DocArticleMessages.ChangeDrawingsPropertiesMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var step = article.Steps.First(s => s.Id.Equals(e.StepId));
            // All drawings are deselected first so that only the edited drawings end up selected
            // when the selection-changed notice goes out.
            step.Drawings.ForEach(d => d.IsSelected = false);

            // The undo map is rebuilt with one single-id key per drawing, because drawings in the
            // same group can hold different old values. For example, a group {A,B} set to
            // Color=Red becomes {A}->{Color: oldA} and {B}->{Color: oldB}.
            var oldStates = new Dictionary<Guid[], Dictionary<string, object>>();
            foreach (var drawingsIds in e.Properties.Keys)
            {
                //Apply new drawings properties 
                var drawings = step.Drawings.Where(d => drawingsIds.Contains(d.Id)).ToArray();
                var properties = e.Properties[drawingsIds];

                foreach (var drawing in drawings)
                {
                    var oldState = new Dictionary<string, object>();

                    foreach (var propertyValue in properties)
                    {
                        object obj;
                        // GetNestedProperty resolves a possibly nested property path, returning
                        // the property and, through obj, the object that actually owns it, so the
                        // get and set below act on that inner object.
                        var property = drawing.GetNestedProperty(propertyValue.Key, out obj);


                        // Paths that do not resolve are skipped and left out of the old state, so
                        // undo restores only the properties that were really changed.
                        if (property != null)
                        {
                            oldState.Add(propertyValue.Key, property.GetValue(obj, null));
                            property.SetValue(obj, propertyValue.Value, null);
                        }
                    }

                    drawing.IsSelected = true;
                    // Each key is a new array, and a dictionary keyed by arrays compares
                    // references, so this Add cannot collide with an earlier key.
                    oldStates.Add(new[] { drawing.Id }, oldState);
                }
            }

            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(e.StepId));
            MessengerExtensions.PublishInContext(_messenger,new SOLVARIO.UI.DrawingsMsg.OnDrawingsSelectionChangedMessage(step.Id));
            CheckIsDirtyState(article, e);

            //Perform undo action
            //Get previous states
            AddUndoAction<DocArticleMessages.ChangeDrawingsPropertiesMessage, DocArticleMessages.ChangeDrawingsPropertiesMessage>("DoChangeDrawingsProperties", new DocArticleMessages.ChangeDrawingsPropertiesMessage(e.StepId, oldStates), new DocArticleMessages.ChangeDrawingsPropertiesMessage(e.StepId, e.Properties));
        }

        /// <summary>
        /// Crops the step's image into a new file, then swaps it in and shifts the drawings by the
        /// crop offset. Any exception is logged and swallowed, so a failed crop leaves the step
        /// unchanged unless the failure comes after the image swap.
        /// </summary>
        private void CropMediaImage(DocArticleMessages.CropMediaImageMessage e)
        {
            try
            {
                var article = GetArticleFromCurrentContext();
                var stepId = e.StepId;
                var step = article.Steps.First(s => s.Id.Equals(stepId));
                var image = step.Image;
                var originalFormat = image.ImageFormat;
                // The drawing ids are captured before the image changes; replacing the image with
                // a non-empty path keeps the drawings, so these ids are still valid for the shift
                // below.
                var drawings = step.Drawings.Select(d => d.Id).ToArray();

                //Crop Image
                var region = e.CroppingRegion;
                var img = ImagingHelper.LoadImage(image.Path);

                // The origin is clamped first, because the space left for width and height is
                // measured from the clamped origin. For example, on an 800x600 image a region of
                // (-10, 50, 900, 600) becomes (0, 50, 800, 550).
                if (region.X < 0)
                    region.X = 0;
                if (region.Y < 0)
                    region.Y = 0;

                var width = img.Width - region.X;
                var height = img.Height - region.Y;

                if (region.Width > width)
                    region.Width = width;
                if (region.Height > height)
                    region.Height = height;

                // The coordinates are truncated to integers for Int32Rect, so fractional region
                // values lose their fraction.
                img = new CroppedBitmap(img, new Int32Rect((int)region.X, (int)region.Y, (int)region.Width, (int)region.Height));

                // Freezing makes the WPF bitmap immutable, which lets it be passed to the save
                // routine and read from other threads.
                img.Freeze();

                // The cropped image goes to a new random path rather than over the original file,
                // so undo can switch back to the old path.
                var path = PDEnvironment.GetRandomPath();

                ImagingHelper.Save(path, img, originalFormat);

                //Apply to step
                try
                {
                    // The two nested handlers each add their own undo action between
                    // StartRecording and StopRecording, and the finally block ensures recording
                    // stops even if a handler throws.
                    _undoManager.StartRecording();

                    DocArticleMessages.ChangeMediaImageInStepMessage cm = new DocArticleMessages.ChangeMediaImageInStepMessage(stepId, path, originalFormat);
                    DoChangeMediaImage(cm);

                    // The drawings move by minus the crop origin, because that point becomes the
                    // new (0,0). A drawing at (100,80) after a crop at X=30, Y=20 ends up at
                    // (70,60).
                    DocArticleMessages.RePositionDrawingsMessage rm = new DocArticleMessages.RePositionDrawingsMessage(stepId, drawings, -region.X, -region.Y);
                    RePositionDrawings(rm);
                }
                finally
                {
                    _undoManager.StopRecording();
                }
            }
            catch(Exception ex)
            {
                PDLog.Error(ex);
            }
        }

        /// <summary>
        /// Moves the listed drawings by (Dx, Dy) and leaves exactly those drawings selected; ids
        /// not found in the step are ignored.
        /// </summary>
        private void RePositionDrawings(DocArticleMessages.RePositionDrawingsMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var step = article.Steps.First(s => s.Id.Equals(e.StepId));

            step.Drawings.ForEach(d => d.IsSelected = false);

            foreach (var drawing in step.Drawings.Where(d => e.Drawings.Contains(d.Id)))
            {
                drawing.Move(e.Dx, e.Dy);
                drawing.IsSelected = true;
            }

            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(e.StepId));
            MessengerExtensions.PublishInContext(_messenger,new SOLVARIO.UI.DrawingsMsg.OnDrawingsSelectionChangedMessage(step.Id));
            CheckIsDirtyState(article, e);

            // Undo replays the same handler with negated deltas. A move of (+5,-3) is undone by
            // (-5,+3), which returns each drawing to its exact position.
            AddUndoAction<DocArticleMessages.RePositionDrawingsMessage, DocArticleMessages.RePositionDrawingsMessage>("RePositionDrawings", new DocArticleMessages.RePositionDrawingsMessage(e.StepId, e.Drawings, -e.Dx, -e.Dy), new DocArticleMessages.RePositionDrawingsMessage(e.StepId, e.Drawings, e.Dx, e.Dy));
        }

        /// <summary>
        /// Removes the listed drawings from a step. Undo re-adds them from their serialized copies
        /// at the position of the first removed drawing.
        /// </summary>
        private void RemoveDrawings(DocArticleMessages.RemoveDrawingsMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var step = article.Steps.First(s => s.Id.Equals(e.StepId));

            // This early return happens after the step lookup, so an empty id list still throws if
            // the step id is unknown.
            if (e.Drawings.Length == 0) return;

            //Get drawings
            var drawings = step.Drawings.Where(d => e.Drawings.Contains(d.Id)).ToArray();
            // The drawings are turned into plain media data before removal, so the undo message
            // carries everything needed to rebuild them.
            var drawingsData = drawings.Select(d => d.ToMediaDrawing()).ToArray();

            // The index is taken in the order of step.Drawings, not the order of the ids. On undo
            // the drawings come back as one contiguous block from this index; removing positions 1
            // and 3 out of 0..4 restores them at 1 and 2.
            var index = step.Drawings.IndexOf(drawings.First());
            step.Drawings.RemoveRange(drawings);

            CheckIsDirtyState(article, e);

            //Publish message
            var stepId = e.StepId;
            var drawingsids = e.Drawings;

            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(e.StepId));

            //Perform undo action
            AddUndoAction<DocArticleMessages.AddDrawingsMessage, DocArticleMessages.RemoveDrawingsMessage>("RemoveDrawings", new DocArticleMessages.AddDrawingsMessage(stepId, drawingsData, index, true), new DocArticleMessages.RemoveDrawingsMessage(stepId, drawingsids));
        }

        /// <summary>
        /// Inserts the drawings one after another from e.Index, so three drawings at index 2 land
        /// at positions 2, 3 and 4 in the order given.
        /// </summary>
        private void AddDrawings(DocArticleMessages.AddDrawingsMessage e)
        {
            var article = GetArticleFromCurrentContext();

            var step = article.Steps.First(s => s.Id.Equals(e.StepId));
            step.Drawings.ForEach(d => d.IsSelected = false);

            var drawings = e.Drawings.Select(d => d.ToUIMediaDrawing()); 
            int index = e.Index;

            foreach (var drawing in drawings)
            {
                step.Drawings.Insert(index++, drawing);
                // Only the added drawings can end up selected, because every existing drawing was
                // deselected above.
                drawing.IsSelected = e.Select;
            }

            CheckIsDirtyState(article, e);

            //Publish message
            var stepId = e.StepId;
            var drawingids = e.Drawings.Select(d => d.Id).ToArray();
            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(e.StepId));
            // The selection-changed notice is skipped while undoing, so re-adding drawings through
            // undo does not raise it.
            if (e.Select && !e.IsUndo) MessengerExtensions.PublishInContext(_messenger,new SOLVARIO.UI.DrawingsMsg.OnDrawingsSelectionChangedMessage(step.Id));

            //Perform undo action
            AddUndoAction<DocArticleMessages.RemoveDrawingsMessage, DocArticleMessages.AddDrawingsMessage>("AddDrawings", new DocArticleMessages.RemoveDrawingsMessage(stepId, drawingids), new DocArticleMessages.AddDrawingsMessage(stepId, e.Drawings, e.Index, e.Select));
        }

        /// <summary>
        /// Applies a map from drawing id to target index. Each drawing is moved from its current
        /// position in the map's enumeration order, so later moves can shift drawings that were
        /// placed earlier.
        /// </summary>
        private void DoReArrangeDrawings(DocArticleMessages.ReArrangeDrawingsMessage e)
        {
            //Apply new indexes
            var article = GetArticleFromCurrentContext();

            var step = article.Steps.First(s => s.Id.Equals(e.StepId));
            var drawingIds = e.NewIndexes.Keys;

            step.Drawings.ForEach(d => d.IsSelected = false);

            foreach (var drawingId in drawingIds)
            {
                //get these drawings
                var drawing = step.Drawings.First(d => d.Id.Equals(drawingId));

                // First throws if an id is not in the step; the move uses the drawing's current
                // index, which already reflects earlier moves in this loop.
                step.Drawings.Move(step.Drawings.IndexOf(drawing), e.NewIndexes[drawingId]);
                drawing.IsSelected = true;
            }

            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(e.StepId));
            MessengerExtensions.PublishInContext(_messenger,new SOLVARIO.UI.DrawingsMsg.OnDrawingsSelectionChangedMessage(step.Id));

            CheckIsDirtyState(article, e);

            var stepId = e.StepId;
            var oldIndexes = e.OldIndexes;
            var newIndexes = e.NewIndexes;
            //Perform undo action
            AddUndoAction<DocArticleMessages.ReArrangeDrawingsMessage, DocArticleMessages.ReArrangeDrawingsMessage>("DoReArrangeDrawings", new DocArticleMessages.ReArrangeDrawingsMessage(stepId, newIndexes, oldIndexes), new DocArticleMessages.ReArrangeDrawingsMessage(stepId, oldIndexes, newIndexes));
        }

        /// <summary>
        /// Step moves are done by DataDragDropHelper, which applies the drag context to both
        /// sections and steps and returns the steps it moved. Setting the Reverse flag applies the
        /// same context backwards.
        /// </summary>
        private void DoMoveSteps(DocArticleMessages.MoveStepsMessage e)
        {
            var article = GetArticleFromCurrentContext();

            var movedSteps=DataDragDropHelper.ApplyDragDropMoveContext(e.MoveContext, e.Reverse, article.Sections, article.Steps);

            MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnStepsMovedMessage());
            MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnOutlineChanged());

            // ScrollIntoView is turned off so the moved steps are selected without the list
            // jumping to them.
            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(movedSteps.Select(s => s.Id).ToArray()) { ScrollIntoView=false});

            CheckIsDirtyState(article, e);
            // Undo and redo reuse the same move context, and undo only flips Reverse, so a single
            // context describes the change in both directions.
            AddUndoAction<DocArticleMessages.MoveStepsMessage, DocArticleMessages.MoveStepsMessage>("DoMoveSteps", new DocArticleMessages.MoveStepsMessage(e.MoveContext, !e.Reverse), new DocArticleMessages.MoveStepsMessage(e.MoveContext, e.Reverse));
       }

        /// <summary>
        /// Moves a section to a new index within the section list; steps keep their section
        /// reference, so only the outline order changes.
        /// </summary>
        private void DoMoveSection(DocArticleMessages.MoveSectionMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var sectionId = e.SectionId;
            var sectionToMove = article.Sections.First(s => s.Id.Equals(e.SectionId));

            var currentIndex = article.Sections.IndexOf(sectionToMove);
            // Returns early when the section is already at the target index, so a no-op move adds
            // no undo entry and does not mark the article dirty.
            var newIndex = e.NewIndex;

            //Check if section is not changed
            if (currentIndex == newIndex) return;

            //List of steps in this section
            var stepsIds = article.Steps.Where(s => s.Section==sectionToMove).Select(s => s.Id).ToArray();

            // The step ids are gathered before the move only to select that section's steps; the
            // step list itself is not reordered.
            article.Sections.Move(currentIndex, newIndex);
            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(stepsIds));
            CheckIsDirtyState(article, e);

            MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnOutlineChanged());

            //Perform undo action
            AddUndoAction<DocArticleMessages.MoveSectionMessage, DocArticleMessages.MoveSectionMessage>("DoMoveSection", new DocArticleMessages.MoveSectionMessage(sectionId, currentIndex), new DocArticleMessages.MoveSectionMessage(sectionId, newIndex));
        }

        /// <summary>
        /// Renames a section by id. Like the article rename there is no equality check, so every
        /// call adds an undo entry.
        /// </summary>
        private void DoRenameSection(DocArticleMessages.RenameSectionMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var sectionID = e.SectionId;
            var section = article.Sections.First(s => s.Id.Equals(e.SectionId));

            var oldTitle = section.Title;
            var newTitle = e.NewTitle;

            section.Title = newTitle;
            CheckIsDirtyState(article, e);
            AddUndoAction<DocArticleMessages.RenameSectionMessage, DocArticleMessages.RenameSectionMessage>("DoRenameSection", new DocArticleMessages.RenameSectionMessage(sectionID, oldTitle), new DocArticleMessages.RenameSectionMessage(sectionID, newTitle));
        }

        /// <summary>
        /// Removes every section while keeping all steps, which become unsectioned. Undo re-creates
        /// each section at its old index, with its old id, title and member steps.
        /// </summary>
        private void DoRemoveAllSections(DocArticleMessages.RemoveAllSectionsMessage e)
        {
            var article = GetArticleFromCurrentContext();

            // Build list of sections messages for undo.
            var sectionMessages = new List<Tuple<int, Guid, Guid[], string>>();
            // x records each section's position in the list. Re-adding the tuples in ascending
            // order rebuilds the same list: sections A, B, C become (0,A), (1,B), (2,C), and
            // inserting each at its index gives A, B, C again.
            int x = 0;
            foreach (var section in article.Sections)
            {
                var sectionStepIds =
                    (from s in article.Steps where s.Section != null && s.Section.Id == section.Id select s.Id).ToArray();
                sectionMessages.Add(new Tuple<int, Guid, Guid[], string>(x++, section.Id, sectionStepIds, section.Title));
            }

            // Clear section reference from steps.
            foreach (var step in article.Steps)
                step.Section = null;

            // The step references are cleared before the sections themselves, so no step is left
            // pointing at a section that is no longer in the article.
            article.Sections.Clear();
            CheckIsDirtyState(article, e);
            MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnOutlineChanged());

            AddUndoAction<DocArticleMessages.AddSectionsMessage, DocArticleMessages.RemoveAllSectionsMessage>("DoRemoveAllSections", new DocArticleMessages.AddSectionsMessage(sectionMessages.ToArray()), new DocArticleMessages.RemoveAllSectionsMessage());
        }

        /// <summary>
        /// Removes one section and either deletes its steps or hands them to the section just
        /// before it; steps in the first section become unsectioned.
        /// </summary>
        private void DoRemoveSection(DocArticleMessages.RemoveSectionMessage e)
        {
            var article = GetArticleFromCurrentContext();

            // Find the section being removed, keep the index.
            var sectionToRemove = article.Sections.First(s => s.Id == e.SectionId);
            var sectionIndex = article.Sections.IndexOf(sectionToRemove);

            // Find all steps in this section.
            var stepsInSection = article.Steps.Where(s => s.Section == sectionToRemove).ToArray();
            // This is the index of the section's first step in article order, and -1 when the
            // section is empty. Undo reinserts the deleted steps as a block starting here.
            var stepsInSectionIndex =stepsInSection.Length!=0?article.Steps.IndexOf(stepsInSection.First()):-1;

            if (stepsInSection.Length != 0)
            {
                if (e.RemoveSteps)
                    // Remove all these steps.
                    article.Steps.RemoveRange(stepsInSection);
                else
                {
                    // Assign these steps to previous section if exists.
                    var currentSection = article.Sections.IndexOf(sectionToRemove) == 0 ? null : article.Sections[article.Sections.IndexOf(sectionToRemove) - 1];

                    foreach (var s in stepsInSection)
                        s.Section = currentSection;
                }

            }
            
            // Remove the section.
            article.Sections.Remove(sectionToRemove);

            // Publish message
            if (e.RemoveSteps && stepsInSection.Length != 0)
            {
                MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnStepsRemovedMessage(stepsInSection.Select(s => s.Id).ToArray()));
            }

            CheckIsDirtyState(article, e);
            MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnOutlineChanged());

            // Add undo action.
            var sectionsToAdd = new[] { new Tuple<int, Guid, Guid[], string>(sectionIndex, sectionToRemove.Id, stepsInSection.Select(s => s.Id).ToArray(), sectionToRemove.Title) };
            if (e.RemoveSteps && stepsInSection.Length != 0)
            {
                // When the steps were deleted, undo must first re-add them and only then re-add
                // the section. DoAddSection links steps by id, so in the reverse order it would
                // find none of them.
                AddUndoAction("DoRemoveSection", () =>
                {
                    //Add removed steps back
                    MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.AddStepsMessage(stepsInSection.Select(s => UITransformer.ToModel(s)).ToArray(), stepsInSectionIndex) { IsUndo = true });
                    MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.AddSectionsMessage(sectionsToAdd) { IsUndo = true });
                }, () => MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.RemoveSectionMessage(sectionToRemove.Id, e.RemoveSteps)));
            }
            else
            {
                // When the steps were kept, they still exist, so re-adding the section with their
                // ids is enough to pull them back from the previous section.
                AddUndoAction<DocArticleMessages.AddSectionsMessage, DocArticleMessages.RemoveSectionMessage>("DoRemoveSection", new DocArticleMessages.AddSectionsMessage(sectionsToAdd), new DocArticleMessages.RemoveSectionMessage(sectionToRemove.Id, e.RemoveSteps));
            }
        }

        /// <summary>
        /// Each tuple gives the insert index, section id, member step ids (may be null) and title.
        /// Each new section is inserted at its index and listed steps are linked to it.
        /// </summary>
        private void DoAddSection(DocArticleMessages.AddSectionsMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var steps = article.Steps;

            // Create sections and add to article steps, keep copy for undo.
            var newSections = new List<ArticleSectionViewModel>();
            var selectStepIds = new List<Guid>();
            foreach (var section in e.Sections)
            {
                // The list is cleared on every pass, so only the steps of the last section in the
                // message are selected afterwards.
                selectStepIds.Clear();

                //Create new section
                var sectionModel = new ArticleSectionViewModel(section.Item2, section.Item4);

                if (section.Item3 != null)
                {
                    // Add new section to steps.
                    foreach (var step in steps.Where(s => section.Item3.Contains(s.Id)))
                    {
                        step.Section = sectionModel;
                        selectStepIds.Add(step.Id);
                    }
                }
                
                newSections.Add(sectionModel);
                // Inserts run in message order, so each index is relative to the list as changed
                // by earlier inserts in the same message.
                article.Sections.Insert(section.Item1, sectionModel);
            }

            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(selectStepIds.ToArray()));

            CheckIsDirtyState(article, e);
            MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnOutlineChanged());

            // Add undo action.
            newSections.Reverse();
            // newSections was reversed above, so undo removes the sections last-added first.
            // Removal passes false for step deletion, so their steps are kept and handed to the
            // preceding section.
            AddUndoAction("DoAddSection", () =>
                {
                    foreach (var sectionMessage in newSections.Select(s => new DocArticleMessages.RemoveSectionMessage(s.Id, false)))
                    {
                        sectionMessage.IsUndo = true;
                        MessengerExtensions.PublishInContext(_messenger,sectionMessage);
                    }
                }, () => MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.AddSectionsMessage(e.Sections)));
        }
      
        /// <summary>
        /// Sets or clears a step's image. An empty or null path clears the image and deletes every
        /// drawing on the step; a real path replaces only the image.
        /// </summary>
        private void DoChangeMediaImage(DocArticleMessages.ChangeMediaImageInStepMessage e)
        {
            var article = GetArticleFromCurrentContext();
            var step = article.Steps.First(s => s.Id.Equals(e.StepId));

            //Keep the previous image for undo
            string oldPath = null;
            ImageFormat oldFormat = null;
            // The old path and format are kept only when an image with a path exists; otherwise
            // they stay null, and undo sends a null path, which takes the clearing branch.
            if (step.Image != null && step.Image.Path != null)
            {
                oldPath = step.Image.Path;
                oldFormat = step.Image.ImageFormat;
            }

            var newPath = e.ImagePath;
            var newFormat = e.ImageFormat;
            
            var drawingsToRemove = new List<MediaDrawingBase>();

            //Remove image and drawings if new image is not present
            if (string.IsNullOrEmpty(newPath))
            {
                step.Image = null;
                // The drawings are saved as media data before Clear, so undo can put them back
                // after restoring the old image.
                drawingsToRemove.AddRange(step.Drawings.Select(d => d.ToMediaDrawing()));
                step.Drawings.Clear();
            }
            else
            {
                //Assign image
                step.Image = new ArticleMediaImageViewModel(newPath, newFormat);
            }

            MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(step.Id));
            MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnStepMediaImageChangedMessage(step.Id));
            CheckIsDirtyState(article, e);

            //add undo action
            var stepId = e.StepId;
            AddUndoAction("DoChangeMediaImage", () =>
                {
                    MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.ChangeMediaImageInStepMessage(stepId, oldPath, oldFormat) { IsUndo = true });
                    // Undo restores the image first and then re-adds any deleted drawings at index
                    // 0 without selecting them, flagged as undo so no selection-changed notice is
                    // raised.
                    if (drawingsToRemove.Count != 0) MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.AddDrawingsMessage(stepId, drawingsToRemove.ToArray(), 0, false) {IsUndo = true});
                }, () => MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.ChangeMediaImageInStepMessage(stepId, newPath, newFormat)));
        }

        /// <summary>
        /// Removes steps by id. Model copies are taken first so undo can reinsert them as one block
        /// at the first removed step's old index.
        /// </summary>
        private void DoRemoveStep(DocArticleMessages.RemoveStepsMessage e)
        {
            var article = GetArticleFromCurrentContext();
            if(e.Steps.Length==0) return; //Nothing to remove

            //Get steps
            var stepsId = e.Steps;
            var steps = article.Steps.Where(s => stepsId.Contains(s.Id)).ToArray();

            //Take a copy
            var stepsToRemove = steps.Select(s => UITransformer.ToModel(s)).ToArray();


            //Remove steps
            var indexOfFirstStepToRemove = article.Steps.IndexOf(steps.First());
            article.Steps.RemoveRange(steps);

            //Message ' steps to remove' to listeners
            if (steps.Length != 0)
            {
                MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnStepsRemovedMessage(steps.Select(s => s.Id).ToArray()));
            }

            //Select somethings maybe the first step to avoid an error state
            var indexToSelect = indexOfFirstStepToRemove;
            // The step that takes the removed block's place is selected, or the new last step if
            // the block was at the end. With 5 steps, removing indexes 3 and 4 leaves 3 steps, so
            // index 2 is selected; an empty article gives -1 and nothing is selected.
            if (indexToSelect >= article.Steps.Count) indexToSelect = article.Steps.Count - 1;
            if(indexToSelect!=-1) MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(article.Steps[indexToSelect].Id));

            CheckIsDirtyState(article, e);

            MessengerExtensions.PublishInContext(_messenger,new DocArticleMessages.OnOutlineChanged());

            //Perform undo action
            AddUndoAction<DocArticleMessages.AddStepsMessage, DocArticleMessages.RemoveStepsMessage>("DoRemoveStep", new DocArticleMessages.AddStepsMessage(stepsToRemove, indexOfFirstStepToRemove), new DocArticleMessages.RemoveStepsMessage(stepsId));
        }

        /// <summary>
        /// Converts step models to view models and inserts them in order from e.Index. Any
        /// exception is logged and swallowed, so a failure part-way can leave some steps inserted.
        /// </summary>
        private void DoAddStep(DocArticleMessages.AddStepsMessage e)
        {
            try
            {
                PDLog.Debug("DoAddStep:: adding steps into the article");
                var article = GetArticleFromCurrentContext();

                //Give id's to steps withou ids which is valid addition
                foreach (var noIdStep in e.Steps.Where(s => s.Id==Guid.Empty))
                {
                    // The new ids are written into the incoming models, so the undo message
                    // removes exactly these steps and a redo re-adds them with the same ids.
                    noIdStep.Id = Guid.NewGuid();
                }

                //Create steps viewModels
                var steps = e.Steps.Select(s => UITransformer.ToViewModel(s)).ToArray();

                //Assign movestep to section
                if (article.Sections.Count != 0)
                {
                    // Section links are restored only when the article has sections. An unknown
                    // SectionId gives a null section through FirstOrDefault instead of throwing.
                    foreach (var step in e.Steps)
                    {
                        var viewModel = steps.First(s => s.Id.Equals(step.Id));
                        if (step.SectionId != null)
                        {
                            viewModel.Section = article.Sections.FirstOrDefault(s => s.Id.Equals((Guid)step.SectionId));
                        }
                    }
                }


                int index = e.Index;
                //Insert the newSteos
                foreach (var step in steps)
                {
                    // Sequential inserts keep the message order: two steps at index 4 land at
                    // positions 4 and 5.
                    article.Steps.Insert(index++, step);
                }

                //Check for changes
                CheckIsDirtyState(article, e);
                MessengerExtensions.PublishInContext(_messenger, new DocArticleMessages.OnOutlineChanged());
                PDLog.Debug("DoAddStep:: finished adding steps into the article");

                //Perform undo action
                var addedSteps = e.Steps;
                var oldIndex = e.Index;

                //Publish message
                var stepId = e.Steps.Select(s => s.Id).ToArray();
                MessengerExtensions.PublishInContext(_messenger,new UIMsg.SelectStepsMessage(stepId));

                AddUndoAction<DocArticleMessages.RemoveStepsMessage, DocArticleMessages.AddStepsMessage>("DoAddStep", new DocArticleMessages.RemoveStepsMessage(stepId), new DocArticleMessages.AddStepsMessage(addedSteps, oldIndex));

            }  catch (Exception ex)
            {
                PDLog.Error(ex);
            }

        }
        #endregion



        #region Helpers

        /// <summary>
        /// Every handler calls this after changing the article; it sets the dirty flag to true
        /// whatever the message is and never clears it.
        /// </summary>
        private void CheckIsDirtyState(ArticleViewModel article, BaseMessage e)
        {
            article.IsDirty=true;
        }

        /// <summary>
        /// The article is looked up again on every call from the current runtime window rather than
        /// cached, so each message acts on the document of whichever article window is current when
        /// it is handled.
        /// </summary>
        private static ArticleViewModel GetArticleFromCurrentContext()
        {
            return ((ArticleWindow)PDRuntimeContext.Current.Window as ArticleWindow).Model.Document;
        }
        #endregion
    }
}
