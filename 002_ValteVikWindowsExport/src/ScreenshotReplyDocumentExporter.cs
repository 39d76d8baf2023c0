/*
 * Builds a Word (.docx) package from a project's capture steps, giving each step a numbered
 * heading, an optional caption and its styled screenshot. PrepareAsync checks entitlement,
 * emptiness and pending privacy reviews, then hands RenderAsync to
 * DriveExportArtifact.PrepareRenderedAsync as the render callback. RenderAsync writes the zip
 * parts in order: content types and root relationships first, then one PNG entry per image slice,
 * then the image relationships and document.xml. Tall screenshots are split into slices so that
 * each slice fits one page. Entitlement and cancellation are rechecked before every step and
 * slice, and file size is checked after every slice.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using SkiaSharp;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Writes a styled 8.5×11 document with every captured screenshot and its caption.</summary>
public static class ScreenshotReplyDocumentExporter
{
    public const string ContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
    /// <summary>
    /// Size ceiling in bytes, compared with the output file length after each image entry and again
    /// at the end.
    /// </summary>
    public const long MaximumDocumentBytes = 50_000_000;
    private const int PageWidthPixels = 624; // 6.5 inches at 96 DPI
    /// <summary>
    /// Largest displayed height of one image slice, in the same 96 DPI pixels as the page width.
    /// </summary>
    private const int ImageHeightPixels = 768;
    /// <summary>
    /// OOXML uses 914,400 EMUs per inch, so one 96 DPI pixel is 914,400 / 96 = 9,525 EMUs.
    /// </summary>
    private const int EmusPerPixel = 9_525;
    private const string Drawing = "http://schemas.openxmlformats.org/drawingml/2006";
    private static readonly XNamespace Word = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private static readonly XNamespace Office = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace Package = "http://schemas.openxmlformats.org/package/2006/relationships";

    public static Task<DriveExportArtifact> PrepareAsync(
        OpenedProject project, Func<ExportEntitlement> currentEntitlement, string stepHeadingFormat,
        CancellationToken lifetime = default, CancellationToken preparationToken = default,
        Action? onRendered = null, Action? validateSource = null, Action? validateTransfer = null,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        ArgumentNullException.ThrowIfNull(project); ArgumentNullException.ThrowIfNull(currentEntitlement);
        ArgumentException.ThrowIfNullOrWhiteSpace(stepHeadingFormat);
        // Reads the entitlement delegate again on every call, so an entitlement that changes
        // mid-render stops the export at the next step or slice.
        void Authorize() => ScreenshotReplyExporter.RequirePaidAccess(currentEntitlement);
        Authorize();
        // Snapshots the steps, so the list that passed the checks below is the same list that gets
        // rendered.
        var steps = project.Manifest.Steps.ToArray();
        if (steps.Length == 0) throw new InvalidDataException("The screenshot reply contains no images.");
        if (steps.Any(step => step.Annotations.Any(mark => mark.RequiresPrivacyReview)))
            throw new InvalidDataException("Review all screenshot redactions before sharing.");
        var title = project.Manifest.Name;
        return DriveExportArtifact.PrepareRenderedAsync(title, ".docx", ContentType,
            "ValteVik-Docs-", (path, token) => RenderAsync(project, steps, title, stepHeadingFormat, path, Authorize, token, openSource),
            Authorize, lifetime, preparationToken, onRendered, validateSource, validateTransfer);
    }

    private static async Task RenderAsync(OpenedProject project, IReadOnlyList<CaptureStep> steps, string title,
        string stepHeadingFormat, string destination, Action authorize, CancellationToken token,
        Func<string, CancellationToken, Task<FileStream>>? openSource)
    {
        // CreateNew throws if the destination already exists rather than overwriting it.
        await using var stream = new FileStream(destination, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        // leaveOpen keeps the FileStream alive so CheckLength can read its length while the
        // archive is still being written.
        using var archive = new ZipArchive(stream, ZipArchiveMode.Create, true);
        WriteXml(archive, "[Content_Types].xml", XElement.Parse("""
<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types">
  <Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/>
  <Default Extension="png" ContentType="image/png"/>
  <Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/>
</Types>
"""));
        WriteXml(archive, "_rels/.rels", new XElement(Package + "Relationships",
            Relationship("document", "officeDocument", "word/document.xml")));
        // Collects image relationships during the loop; they are written only after every slice
        // has an id.
        var relationships = new XElement(Package + "Relationships");
        // Title size 42 is in half-points, so the title is 21 pt bold.
        var body = new XElement(Word + "body", Paragraph(title, 42));
        // Counts slices across all steps, so every image gets a unique part name, relationship id
        // and drawing id.
        var imageNumber = 0;
        for (var index = 0; index < steps.Count; index++)
        {
            token.ThrowIfCancellationRequested(); authorize();
            var step = steps[index];
            // The format receives a one-based step number, so "Step {0}" yields "Step 1" for the
            // first step; keepNext holds the heading on the same page as what follows.
            body.Add(Paragraph(string.Format(CultureInfo.CurrentCulture, stepHeadingFormat, index + 1), 26, true));
            var caption = step.Caption.Trim();
            // Captions that are empty or whitespace-only add no paragraph.
            if (caption.Length > 0) body.Add(Paragraph(caption, null, true));
            if (!project.ScreenshotPaths.TryGetValue(step.Id, out var source))
                throw new InvalidDataException("A reply screenshot is missing.");
            // Renders the step's styled PNG and decodes it back into a bitmap so it can be cut
            // into slices.
            using var image = SKBitmap.Decode((await ScreenshotPngExporter.RenderStyledAsync(source, step, project.ScreenshotStyle(step.Id),
                project.ProjectDirectory, true, token, maximumSourcePixel: int.MaxValue, openSource: openSource).ConfigureAwait(false)).Bytes)
                ?? throw new InvalidDataException("Unable to decode the screenshot.");
            // Scale never goes above 1, so images are only shrunk: a 1248-pixel-wide image gets
            // 0.5, while a 400-pixel one keeps 1.
            var scale = Math.Min(1, PageWidthPixels / (double)image.Width);
            // Source rows per slice: at scale 0.5 this is 768 / 0.5 = 1536 rows, which display as
            // 768 pixels.
            var sourceSlice = Math.Max(1, (int)(ImageHeightPixels / scale));
            for (var offset = 0; offset < image.Height; offset += sourceSlice)
            {
                token.ThrowIfCancellationRequested(); authorize();
                // The last slice takes only the remaining rows: for an image 2000 rows high with
                // 1536-row slices, the second slice is 464 rows.
                var sourceHeight = Math.Min(sourceSlice, image.Height - offset);
                using var slice = new SKBitmap();
                if (!image.ExtractSubset(slice, new SKRectI(0, offset, image.Width, offset + sourceHeight)))
                    throw new InvalidDataException("Unable to split the screenshot for the document.");
                using var jpeg = slice.Encode(SKEncodedImageFormat.Png, 100) ?? throw new IOException("Unable to encode the document screenshot.");
                var partName = FormattableString.Invariant($"media/screenshot-{++imageNumber}.png");
                // PNG data is already compressed, so the entry is stored without compression.
                using (var entry = archive.CreateEntry("word/" + partName, CompressionLevel.NoCompression).Open()) jpeg.SaveTo(entry);
                // Stops a huge export as soon as it crosses the limit instead of after every image
                // is written.
                CheckLength(stream);
                relationships.Add(Relationship("image" + imageNumber.ToString(CultureInfo.InvariantCulture), "image", partName));
                // Display size comes from scaled dimensions: 1248 by 1536 source pixels at 0.5
                // give 624 by 768.
                body.Add(Picture(imageNumber, image.Width * scale, sourceHeight * scale));
            }
        }
        // Page size and margins are in twips (1440 per inch): 12240 by 15840 is 8.5 by 11 inches,
        // and 1-inch side margins leave the 6.5-inch width that PageWidthPixels assumes.
        body.Add(new XElement(Word + "sectPr", new XElement(Word + "pgSz",
            new XAttribute(Word + "w", 12240), new XAttribute(Word + "h", 15840)),
            new XElement(Word + "pgMar",
                new XAttribute(Word + "top", 1440), new XAttribute(Word + "right", 1440),
                new XAttribute(Word + "bottom", 1440), new XAttribute(Word + "left", 1440),
                new XAttribute(Word + "header", 720), new XAttribute(Word + "footer", 720),
                new XAttribute(Word + "gutter", 0))));
        token.ThrowIfCancellationRequested(); authorize();
        // The relationships and document parts depend on the finished loop, so they are written
        // last.
        WriteXml(archive, "word/_rels/document.xml.rels", relationships);
        WriteXml(archive, "word/document.xml", new XElement(Word + "document",
            new XAttribute(XNamespace.Xmlns + "w", Word.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "r", Office.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing"),
            new XAttribute(XNamespace.Xmlns + "a", "http://schemas.openxmlformats.org/drawingml/2006/main"),
            new XAttribute(XNamespace.Xmlns + "pic", "http://schemas.openxmlformats.org/drawingml/2006/picture"),
            body));
        CheckLength(stream);
    }

    /// <summary>
    /// The type URI joins the Office relationships namespace with the short type, such as
    /// ".../relationships/image".
    /// </summary>
    private static XElement Relationship(string id, string type, string target) =>
        new(Package + "Relationship", new XAttribute("Id", id), new XAttribute("Type", Office.NamespaceName + "/" + type), new XAttribute("Target", target));

    private static void WriteXml(ZipArchive archive, string name, XElement element)
    {
        using var output = archive.CreateEntry(name, CompressionLevel.Optimal).Open();
        // The declaration is written with standalone="yes", and formatting is disabled so that no
        // whitespace is inserted between the generated elements.
        new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), element).Save(output, SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// A non-null size makes the whole run bold at that half-point size; null leaves the run
    /// unstyled.
    /// </summary>
    private static XElement Paragraph(string text, int? size = null, bool keepWithNext = false)
    {
        var run = new XElement(Word + "r");
        if (size is { } fontSize) run.Add(new XElement(Word + "rPr",
            new XElement(Word + "b"), new XElement(Word + "sz", new XAttribute(Word + "val", fontSize))));
        // Captions are one OOXML block; preserve line breaks and tabs instead of serializing
        // raw control bytes, which Word does not accept even inside valid XML text nodes.
        var lines = text.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Split('\n');
        // Lines are separated by w:br and tabs by w:tab, so "a\tb\nc" becomes t(a), tab, t(b), br,
        // t(c).
        for (var line = 0; line < lines.Length; line++)
        {
            if (line > 0) run.Add(new XElement(Word + "br"));
            var parts = lines[line].Split('\t');
            for (var part = 0; part < parts.Length; part++)
            {
                if (part > 0) run.Add(new XElement(Word + "tab"));
                // xml:space="preserve" keeps leading and trailing spaces in each text piece.
                run.Add(new XElement(Word + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), XmlText(parts[part])));
            }
        }
        // When keepWithNext is false, the null properties element is ignored by the XElement
        // constructor.
        var paragraphProperties = keepWithNext ? new XElement(Word + "pPr", new XElement(Word + "keepNext")) : null;
        return new XElement(Word + "p", paragraphProperties, run);
    }

    /// <summary>
    /// Keeps only characters allowed in XML 1.0 text, also dropping tab, LF and CR because those
    /// are already turned into w:tab and w:br.
    /// </summary>
    private static string XmlText(string value)
    {
        var result = new StringBuilder(value.Length);
        foreach (var rune in value.EnumerateRunes())
        {
            var scalar = rune.Value;
            if (scalar is (>= 0x20 and <= 0xD7FF) or (>= 0xE000 and <= 0xFFFD) or (>= 0x10000 and <= 0x10FFFF))
                result.Append(rune.ToString());
        }
        return result.ToString();
    }

    private static XElement Picture(int id, double width, double height)
    {
        // The width is converted to EMUs with a floor of 1: 624 pixels give 624 × 9,525 =
        // 5,943,600 EMUs, which is 6.5 inches.
        var cx = Math.Max(1, (int)(width * EmusPerPixel));
        var cy = Math.Max(1, (int)(height * EmusPerPixel));
        // r:embed="image{id}" must match the relationship id added in RenderAsync, and docPr needs
        // an id that is unique in the document.
        return XElement.Parse(FormattableString.Invariant($"""
<w:p xmlns:w="{Word}" xmlns:wp="{Drawing}/wordprocessingDrawing" xmlns:a="{Drawing}/main"
     xmlns:pic="{Drawing}/picture" xmlns:r="{Office}">
  <w:r><w:drawing><wp:inline distT="0" distB="0" distL="0" distR="0">
    <wp:extent cx="{cx}" cy="{cy}"/>
    <wp:docPr id="{id}" name="Screenshot {id}"/>
    <a:graphic><a:graphicData uri="{Drawing}/picture"><pic:pic>
      <pic:nvPicPr><pic:cNvPr id="{id}" name="screenshot-{id}.png"/><pic:cNvPicPr/></pic:nvPicPr>
      <pic:blipFill><a:blip r:embed="image{id}"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>
      <pic:spPr>
        <a:xfrm><a:off x="0" y="0"/><a:ext cx="{cx}" cy="{cy}"/></a:xfrm>
        <a:prstGeom prst="rect"><a:avLst/></a:prstGeom>
      </pic:spPr>
    </pic:pic></a:graphicData></a:graphic>
  </wp:inline></w:drawing></w:r>
</w:p>
"""));
    }

    private static void CheckLength(FileStream file)
    {
        // Measures bytes written so far, so a package that passes here can still grow when the zip
        // directory is finished.
        if (file.Length > MaximumDocumentBytes) throw new ScreenshotReplyDocumentTooLargeException();
    }
}
