/*
 * Holds a template fragment as a list of detached Open XML elements and fills its brace-delimited
 * placeholders with plain text, converted HTML or ready-made elements. Each fill first calls
 * CreateCorrectPlaceholder. That method descends to the element holding the placeholder, merges
 * runs that split it and, through SplitOffPlaceholder, isolates it in its own Text, which the
 * caller then replaces or removes. Strings starting with "<span" go through an HTML converter on a
 * scratch in-memory document, whose hyperlink relationships are copied to PartContainer.
 * CreateTemplateCopy clones the parts so one template can be filled many times, and AppendToDoc
 * attaches the filled parts to a body.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NotesFor.HtmlToOpenXml;
using Se7enRedLines;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SOLVARIO.Outputs.Local.Word
{
    public class TemplatePart
    {
        /// <summary>
        /// Parts start empty, and with no container, hyperlink relationships from converted HTML
        /// are not copied anywhere.
        /// </summary>
        public TemplatePart()
        {
            Parts = new List<OpenXmlCompositeElement>();
        }

        /// <summary>
        /// The container receives the hyperlink relationships that converted HTML refers to,
        /// keeping their ids.
        /// </summary>
        public TemplatePart(OpenXmlPartContainer container) : this()
        {
            PartContainer = container;
        }

        /// <summary>
        /// Top-level elements of the fragment, in order; FeedContent may insert new paragraphs here
        /// and RemovePlaceholderElement drops parts left without text.
        /// </summary>
        public List<OpenXmlCompositeElement> Parts
        { get; private set; }

        public OpenXmlPartContainer PartContainer
        { get; protected set; }

        public string InnerText
        {
            get
            {
                // Concatenates each part's text in list order; the result is empty when there are
                // no parts.
                return Parts.Aggregate(string.Empty, (current, nextPart) => current + nextPart.InnerText);
            }
        }

        /// <summary>
        /// Pairs are applied in the map's order, so a value whose text holds a later key's
        /// placeholder gets filled by that later pair.
        /// </summary>
        public void FeedContent(IEnumerable<KeyValuePair<string, string>> contentMap)
        {
            foreach (var item in contentMap)
            {
                FeedContent(item.Key, item.Value);
            }
        }

        public void FeedContent(string placeholderName, string elementToInsert)
        {
            // A null or empty value deletes the placeholder instead of inserting an empty Text.
            if (string.IsNullOrEmpty(elementToInsert))
            {
                RemovePlaceholderElement(placeholderName);
                return;
            }

            var txt = ConvertToXmlElements(elementToInsert);
            FeedContent(placeholderName, txt);
        }

        /// <summary>
        /// Plain text becomes Text elements separated by CarriageReturn elements, usable as run
        /// children; for example "a\nb" gives Text "a", CarriageReturn, Text "b". HTML is
        /// recognised only when "&lt;span" sits at position 0 (case is ignored), and it becomes
        /// block elements from the converter.
        /// </summary>
        private OpenXmlElement[] ConvertToXmlElements(string text)
        {
            if (text.StartsWith("<span", StringComparison.InvariantCultureIgnoreCase))
            {
                using (var memStream = new MemoryStream())
                {
                    // The converter writes into a main document part, so a scratch document is
                    // created in memory with an empty body.
                    using (var doc = WordprocessingDocument.Create(memStream, WordprocessingDocumentType.Document))
                    {
                        MainDocumentPart mainPart = doc.MainDocumentPart;
                        if (mainPart == null)
                        {
                            mainPart = doc.AddMainDocumentPart();
                            new Document(new Body()).Save(mainPart);
                        }

                        var converter = new HtmlConverter(mainPart);
                        converter.ParseHtml(text);

                        // The body's children are listed and then removed from the body, which
                        // detaches them so they can later be inserted into the template's tree.
                        var result = mainPart.Document.Body.ChildElements.ToList();

                        mainPart.Document.Body.RemoveAllChildren();

                        if (result.Count > 0)
                        {
                            var last = result.Last();
                            // A trailing paragraph that has children but no text is dropped, so
                            // the inserted content does not end with an empty line.
                            if (last.HasChildren && string.IsNullOrEmpty(last.InnerText) && last is Paragraph)
                            {
                                result.Remove(last);
                            }
                        }

                        //aseguramos el mismo id de relationship y tipo
                        if (PartContainer != null)
                        {
                            // Converted hyperlinks refer to relationship ids of the scratch
                            // document; adding the same URI, external flag and id to PartContainer
                            // lets those references resolve after the elements move into it.
                            foreach (var item in mainPart.HyperlinkRelationships)
                            {
                                PartContainer.AddHyperlinkRelationship(((ReferenceRelationship)item).Uri, ((HyperlinkRelationship)item).IsExternal, ((ReferenceRelationship)item).Id);
                            }
                        }

                        return result.ToArray();
                    }
                }
            }
            else
            {
                var txt = new List<OpenXmlElement>();
                // Splits on Environment.NewLine and on a bare "\n"; empty segments are kept, so
                // "a\n\nb" gives Text "a", CarriageReturn, empty Text, CarriageReturn, Text "b".
                var intro = text.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
                for (int i = 0; i < intro.Length; i++)
                {
                    var item = intro[i];
                    txt.Add(new Text(item));
                    // No CarriageReturn follows the last segment, so n lines give n Text and n-1
                    // CarriageReturn elements.
                    if (i < intro.Length - 1)
                    {
                        txt.Add(new CarriageReturn { });
                    }
                }
                return txt.ToArray();
            }

        }

        /// <summary>
        /// Deletes the first occurrence of the placeholder in each part that holds it, then drops
        /// parts whose text has become empty.
        /// </summary>
        public void RemovePlaceholderElement(string placeholderName)
        {
            var removeList = new List<OpenXmlCompositeElement>();
            foreach (var textPart in Parts)
            {
                // This check is case-sensitive while CreateCorrectPlaceholder ignores case, so
                // only parts with the exact spelling are touched.
                if (textPart.InnerText.Contains(placeholderName))
                {
                    // Merging and splitting first means removing the returned element takes out
                    // only the placeholder and keeps the words around it.
                    var elementToFeed = CreateCorrectPlaceholder(textPart, placeholderName);
                    if (elementToFeed != null)
                    {
                        elementToFeed.Remove();
                    }
                    // A part with no text left, such as a paragraph that held only the
                    // placeholder, is removed entirely.
                    if (string.IsNullOrEmpty(textPart.InnerText))
                    {
                        removeList.Add(textPart);
                    }
                }

            }
            // Removal waits until after the loop because Parts cannot change while it is being
            // enumerated.
            foreach (var item in removeList)
            {
                Parts.Remove(item);
            }
        }

        /// <summary>
        /// Replaces the first occurrence of the placeholder in each part with clones of the given
        /// elements, shaped to where it sits. Inline content replaces the placeholder's Text, a
        /// single paragraph is unwrapped into its runs, and several paragraphs go after the host
        /// paragraph.
        /// </summary>
        public void FeedContent(string placeholderName, OpenXmlElement[] elementsToInsert)
        {
            // Iterates a snapshot because paragraphs may be inserted into Parts during the loop.
            foreach (var textPart in Parts.ToArray())
            {
                var elementToFeed = CreateCorrectPlaceholder(textPart, placeholderName);
                if (elementToFeed != null)
                {
                    // Each part receives its own copy, since an element can sit in only one tree.
                    var toInsert = elementsToInsert.Select(e => e.CloneNode(true)).ToArray();
                    try
                    {
                        // The host paragraph is the placeholder's parent, or its grandparent when
                        // the placeholder is a Text inside a Run.
                        var par = elementToFeed.Parent as Paragraph ?? (elementToFeed.Parent.Parent as Paragraph);

                        //En caso del que el padre sea un paragraph, nos queremos asegurar que quede bien
                        // así que si sólo se inserta un párrafo, intentamos asignarle el formato.
                        if (toInsert.Length == 1 && toInsert[0] is Paragraph)
                        {
                            // The whole run is replaced so the inserted runs become siblings of
                            // the host's other runs rather than being nested in a run.
                            if (elementToFeed.Parent is Run)
                            {
                                elementToFeed = elementToFeed.Parent;
                            }

                            // Only the paragraph's non-property children are inserted, so the text
                            // takes the host paragraph's formatting; RemoveAllChildren detaches
                            // them from the cloned paragraph so they can be reparented.
                            var cpy = (toInsert[0] as Paragraph).ChildElements
                                .Where(ce => !(ce is ParagraphProperties))
                                .ToArray();
                            toInsert[0].RemoveAllChildren();
                            toInsert = cpy;
                        }
                        else if (toInsert.All(e => e is Paragraph) && par != null && par.ParagraphProperties != null)
                        {
                            // Each inserted paragraph gets its own clone of the host paragraph's
                            // properties, so all of them share its formatting.
                            foreach (var item in toInsert.OfType<Paragraph>())
                            {
                                item.ParagraphProperties = (ParagraphProperties)par.ParagraphProperties.CloneNode(true);
                            }
                        }


                        // The original placeholder (Text or run) is kept here because
                        // elementToFeed advances as each element is inserted.
                        var toBeRemoved = elementToFeed;

                        // Paragraphs cannot sit inside a run, so they follow the host paragraph;
                        // a host paragraph that is itself a part gets them as the next parts.
                        if (toInsert.All(e => e is Paragraph) && elementToFeed.Parent is Run && par != null)
                        {
                            // A host paragraph with no parent is itself a top-level part, so the
                            // new paragraphs become the parts right after it and nothing is
                            // inserted into a tree.
                            if (par.Parent == null)
                            {
                                Parts.InsertRange(Parts.IndexOf(textPart) + 1, toInsert.Cast<OpenXmlCompositeElement>());
                                toInsert = new OpenXmlElement[0];
                            }
                            elementToFeed = par;
                        }

                        // Each element goes after the previous one, which keeps their order;
                        // elements A and B after placeholder P give P, A, B, and then P is
                        // removed.
                        foreach (var element in toInsert)
                        {
                            elementToFeed.InsertAfterSelf(element);
                            elementToFeed = element;
                        }

                        toBeRemoved.Remove();
                    }
                    catch (Exception)
                    {
                        // If the insertion throws, the placeholder's parent content is replaced by
                        // the concatenated plain text of the original elements.
                        elementToFeed.Parent.InnerXml = elementsToInsert.Aggregate(string.Empty, (current, nextPart) => current + nextPart.InnerText);
                    }

                }
            }
        }

        /// <summary>
        /// Deep-clones every part into a new instance that shares the same PartContainer, so one
        /// template can be filled repeatedly without its own parts changing.
        /// </summary>
        public TemplatePart CreateTemplateCopy()
        {
            var copy = new TemplatePart(PartContainer);

            foreach (var item in Parts)
            {
                copy.Parts.Add(item.CloneNode(true) as OpenXmlCompositeElement);
            }

            return copy;
        }

        #region Private helper functions

        /// <summary>
        /// Finds the deepest element holding the placeholder (case-insensitive). When it is split
        /// across sibling runs between braces, the runs are merged into the first run's Text and
        /// the rest removed, so the caller can replace one element. Words sharing that Text are
        /// kept out of it by SplitOffPlaceholder.
        /// </summary>
        private OpenXmlElement CreateCorrectPlaceholder(OpenXmlElement element, string placeholderName)
        {
            //lo primero que hacemos es buscar el lowest element, que no es otra cosa el OpenXmlElement más pequeño que se encuentre dentro del parent y contenga el texto
            foreach (var item in element.ChildElements)
            {
                // Descends into the first child that holds the whole placeholder (ignoring case),
                // so the search ends at the smallest element containing it in one piece.
                if (item.InnerText.Contains(placeholderName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return CreateCorrectPlaceholder(item, placeholderName);
                }
            }

            bool match = false;
            bool exactMatch = false;
            string tmp = string.Empty;
            var txtElements = new List<OpenXmlElement>();

            // A leaf, such as a Text, that holds the placeholder needs no merging.
            if (element.InnerText.Contains(placeholderName, StringComparison.InvariantCultureIgnoreCase) && element.ChildElements.Count == 0)
            {
                exactMatch = true;
            }


            // Otherwise the placeholder is split across children. A child containing "{" starts a
            // group, later children are collected, and a child containing "}" closes the group;
            // for example, runs "{Ti", "tl" and "e}" give "{Title}".
            foreach (var txtElement in element.ChildElements)
            {
                if (txtElement.InnerText.Contains("{"))
                {
                    match = true;
                    txtElements.Clear();
                    txtElements.Add(txtElement);
                }
                else if (match)
                {
                    if (txtElement.InnerText.Contains("{"))
                    {
                        txtElements.Clear();
                        txtElements.Add(txtElement);
                    }
                    else if (txtElement.InnerText.Contains("}"))
                    {
                        txtElements.Add(txtElement);
                        tmp = txtElements.Aggregate(string.Empty, (current, textChild) => current + textChild.InnerText);
                        // A closed group that spells some other placeholder is dropped, and the
                        // scan looks for the next "{".
                        if (!tmp.Contains(placeholderName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            //El campo encontrado no coincide con el buscado asi que tenemos que continuar.
                            txtElements.Clear();
                            match = false;
                            continue;
                        }
                        exactMatch = true;
                        break;
                    }
                    else if (!txtElement.InnerText.Contains("}"))
                    {
                        txtElements.Add(txtElement);
                    }
                }
            }


            if (exactMatch)
            {
                // When no group was collected, the element itself is the leaf holding the
                // placeholder.
                if (txtElements.Count == 0)
                {
                    return SplitOffPlaceholder(element, placeholderName);
                }
                else
                {
                    // The merged text goes into the first run's first Text and the group's other
                    // runs are removed, so one Text now holds the placeholder plus any words that
                    // shared the brace runs.
                    var result = txtElements[0].GetFirstChild<Text>();
                    result.Text = tmp;
                    if (txtElements.Count > 0)
                    {
                        for (int i = 1; i < txtElements.Count; i++)
                        {
                            var item = txtElements[i];
                            element.RemoveChild(item);
                        }
                    }
                    return SplitOffPlaceholder(result, placeholderName);
                }
            }
            return null;
        }

        /// <summary>
        /// When the placeholder's Text holds other words, or its run other children, they move to
        /// copies of the run before and after it, so replacing or removing the placeholder (or its
        /// whole run) keeps them. The placeholder's run is left with only the placeholder.
        /// </summary>
        private static OpenXmlElement SplitOffPlaceholder(OpenXmlElement element, string placeholderName)
        {
            // The element is returned unchanged when it is not a Text inside a Run. It is also
            // returned unchanged when the Text is exactly as long as the placeholder and is the
            // run's only child besides RunProperties.
            var text = element as Text;
            var run = element.Parent as Run;
            var children = run == null ? null : run.ChildElements.ToList();
            if (text == null || run == null || (text.Text.Length == placeholderName.Length && children.Count(c => !(c is RunProperties)) == 1))
            {
                return element;
            }

            int index = children.IndexOf(text);
            // Finds the placeholder's position ignoring case; both callers pass a Text whose
            // content contains it.
            int at = text.Text.IndexOf(placeholderName, StringComparison.InvariantCultureIgnoreCase);
            // Both copies keep the RunProperties, so the split-off words keep the run's
            // formatting.
            var before = (Run)run.CloneNode(true);
            var after = (Run)run.CloneNode(true);
            // Going backwards keeps the lower indexes valid in the run and both copies.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                if (i == index)
                {
                    var head = (Text)before.ChildElements[i];
                    var tail = (Text)after.ChildElements[i];
                    // For example, Text "Dear {Name}," with "{Name}" gives before "Dear " and
                    // after ",", and leaves "{Name}" in the original. Preserve keeps the spaces at
                    // the edges.
                    head.Text = text.Text.Substring(0, at);
                    tail.Text = text.Text.Substring(at + placeholderName.Length);
                    head.Space = SpaceProcessingModeValues.Preserve;
                    tail.Space = SpaceProcessingModeValues.Preserve;
                }
                else if (!(children[i] is RunProperties))
                {
                    (i > index ? before : after).ChildElements[i].Remove();
                    children[i].Remove();
                }
            }
            // The original Text keeps the placeholder exactly as spelled in the document.
            text.Text = text.Text.Substring(at, placeholderName.Length);
            // A side left with no words and no other child is not added.
            if (before.InnerText.Length > 0 || before.ChildElements.Count(c => !(c is RunProperties)) > 1)
            {
                run.InsertBeforeSelf(before);
            }
            if (after.InnerText.Length > 0 || after.ChildElements.Count(c => !(c is RunProperties)) > 1)
            {
                run.InsertAfterSelf(after);
            }
            return text;
        }

        /// <summary>
        /// Attaches the part elements themselves, not copies, to the body in order;
        /// CreateTemplateCopy supplies a fresh set for another use.
        /// </summary>
        public void AppendToDoc(Body body)
        {
            foreach (var item in Parts)
            {
                body.AppendChild(item);
            }
        }

        #endregion
    }
}
