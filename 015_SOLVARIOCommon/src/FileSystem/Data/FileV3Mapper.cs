/*
 * Converts the application's in-memory documents, accounts and options to their FileV3 file-form
 * objects and back, as static extension methods. Each ToFileV3 or ToFile builds a file object from
 * a live object, and each FromFile rebuilds a live object. Composite types convert their children
 * by calling the matching overloads, so an article pulls in its sections, steps, media, drawings,
 * fonts, colors and points. The entry points that take a base type for service accounts and
 * drawings check the runtime type one class at a time, and throw for any class not listed. Paths
 * under a document's root directory are written relative to it with GetRelativePathToDir and
 * rejoined with Path.Combine on load, against the RootDir of the file object being read. The class
 * holds no state, and a few FromFile methods supply defaults when file data is missing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SOLVARIO.Common.Data;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Every method is an extension method, so the overload is chosen from the static type of the
    /// receiver. A variable typed as a base class reaches the dispatcher for that base class. A
    /// variable typed as a concrete class goes straight to that class's own overload.
    /// </summary>
    public static class FileV3Mapper
    {
        #region Main

        /// <summary>
        /// The dispatcher for accounts held as ServiceAccount. Each is-check casts to the concrete
        /// class, so the call binds to that class's overload and does not recurse into this one.
        /// The checks run in order and the first match wins. A null account fails every is-check,
        /// because is returns false for null, and account.GetType() in the message then throws a
        /// NullReferenceException instead of NotSupportedException.
        /// </summary>
        public static FileV3ServiceAccount ToFileV3(this ServiceAccount account)
        {
            if (account is ConfluenceAccount)
            {
                return ToFileV3((ConfluenceAccount)account);
            }
            if (account is DropboxAccount)
            {
                return ToFileV3((DropboxAccount)account);
            }
            if (account is EasyDitaAccount)
            {
                return ToFileV3((EasyDitaAccount)account);
            }
            if (account is EmailAccount)
            {
                return ToFileV3((EmailAccount)account);
            }
            if (account is ImageShackAccount)
            {
                return ToFileV3((ImageShackAccount)account);
            }
            if (account is HowToAccount)
            {
                return ToFileV3((HowToAccount)account);
            }
            if (account is WordPressAccount)
            {
                return ToFileV3((WordPressAccount)account);
            }
            if (account is SharePointAccount)
            {
                return ToFileV3((SharePointAccount)account);
            }
            // Reached for any account class without a branch above. A new account class needs a
            // branch here and in FromFile below, or saving or loading a workspace that holds one
            // throws.
            throw new NotSupportedException("Unsupporter service account: " + account.GetType());
        }

        /// <summary>
        /// The inverse dispatcher, used when a workspace's accounts are loaded. It has the same
        /// first-match order and the same behaviour on null as ToFileV3 above.
        /// </summary>
        public static ServiceAccount FromFile(this FileV3ServiceAccount account)
        {
            if (account is FileV3ConfluenceAccount)
            {
                return FromFile((FileV3ConfluenceAccount)account);
            }
            if (account is FileV3DropboxAccount)
            {
                return FromFile((FileV3DropboxAccount)account);
            }
            if (account is FileV3EasyDitaAccount)
            {
                return FromFile((FileV3EasyDitaAccount)account);
            }
            if (account is FileV3EmailAccount)
            {
                return FromFile((FileV3EmailAccount)account);
            }
            if (account is FileV3ImageShackAccount)
            {
                return FromFile((FileV3ImageShackAccount)account);
            }
            if (account is FileV3HowToAccount)
            {
                return FromFile((FileV3HowToAccount)account);
            }
            if (account is FileV3WordPressAccount)
            {
                return FromFile((FileV3WordPressAccount)account);
            }
            if (account is FileV3SharePointAccount)
            {
                return FromFile((FileV3SharePointAccount)account);
            }
            throw new NotSupportedException("Unsupporter service account: " + account.GetType());
        }

        #endregion //Main

        #region Service Accounts

        /// <summary>
        /// The file constructor takes password, endpoint, login, but ConfluenceAccount's
        /// constructor in FromFile takes login, password, endpoint. Keep each call matched to its
        /// own constructor's order when editing either side.
        /// </summary>
        public static FileV3ConfluenceAccount ToFileV3(this ConfluenceAccount account)
        {
            // Mapping from C1 -> C3
            return new FileV3ConfluenceAccount(account.Id, account.Name, account.Password, account.Endpoint, account.Login);
        }

        public static ConfluenceAccount FromFile(this FileV3ConfluenceAccount account)
        {
            // The password is read back through GetPassword() on the file object, not through a
            // property. It goes into the live constructor in login, password, endpoint order.
            return new ConfluenceAccount(account.Id, account.Name, account.Login, account.GetPassword(), account.Endpoint);
        }

        /// <summary>
        /// The OAuth token goes through its own converter. The live RootUploadPath is stored as the
        /// file's UploadPath and returns to the same constructor slot in FromFile.
        /// </summary>
        public static FileV3DropboxAccount ToFileV3(this DropboxAccount account)
        {
            // Mapping from C1 -> C3
            return new FileV3DropboxAccount(account.Id, account.Name, account.Token.ToFileV3(), account.RootUploadPath);
        }

        public static DropboxAccount FromFile(this FileV3DropboxAccount account)
        {
            return new DropboxAccount(account.Id, account.Name, account.Token.FromFile(), account.UploadPath);
        }

        /// <summary>
        /// EasyDita and SharePoint use login, password, endpoint order on both sides, unlike
        /// Confluence and WordPress.
        /// </summary>
        public static FileV3EasyDitaAccount ToFileV3(this EasyDitaAccount account)
        {
            // Mapping from C1 -> C3
            return new FileV3EasyDitaAccount(account.Id, account.Name, account.Login, account.Password, account.Endpoint);
        }

        public static EasyDitaAccount FromFile(this FileV3EasyDitaAccount account)
        {
            return new EasyDitaAccount(account.Id, account.Name, account.Login, account.GetPassword(), account.Endpoint);
        }

        /// <summary>
        /// Email accounts carry no credentials. Only the recipient, subject and body are copied,
        /// unchanged in both directions.
        /// </summary>
        public static FileV3EmailAccount ToFileV3(this EmailAccount account)
        {
            // Mapping from C1 -> C3
            return new FileV3EmailAccount(account.Id, account.Name, account.Recepient, account.Subject, account.Body);
        }

        public static EmailAccount FromFile(this FileV3EmailAccount account)
        {
            return new EmailAccount(account.Id, account.Name, account.Recepient, account.Subject, account.Body);
        }

        public static FileV3ImageShackAccount ToFileV3(this ImageShackAccount account)
        {
            // An anonymous account is stored with only its id and name. User id, token, email,
            // user name and the public-upload flag are written only when IsAnonymous is false.
            // FromFile uses the same test to choose the matching two-argument constructor.
            if (account.IsAnonymous)
            {
                return new FileV3ImageShackAccount(account.Id, account.Name);
            }
            return new FileV3ImageShackAccount(account.Id, account.Name, 
                account.UserId, account.AuthToken, account.Email, account.UserName, account.IsPublicUpload);
        }

        public static ImageShackAccount FromFile(this FileV3ImageShackAccount account)
        {
            if (account.IsAnonymous)
            {
                return new ImageShackAccount(account.Id, account.Name);
            }
            return new ImageShackAccount(account.Id, account.Name,
                account.UserId, account.AuthToken, account.Email, account.UserName, account.IsPublicUpload);
        }

        /// <summary>
        /// Same order as Confluence: password, endpoint, login for the file constructor, and login,
        /// password, endpoint when rebuilding.
        /// </summary>
        public static FileV3WordPressAccount ToFileV3(this WordPressAccount account)
        {
            // Mapping from C1 -> C3
            return new FileV3WordPressAccount(account.Id, account.Name, account.Password, account.Endpoint, account.Login);
        }

        public static WordPressAccount FromFile(this FileV3WordPressAccount account)
        {
            return new WordPressAccount(account.Id, account.Name, account.Login, account.GetPassword(), account.Endpoint);
        }

        public static FileV3SharePointAccount ToFileV3(this SharePointAccount account)
        {
            // Mapping from C1 -> C3
            return new FileV3SharePointAccount(account.Id, account.Name, account.Login, account.Password, account.Endpoint);
        }

        public static SharePointAccount FromFile(this FileV3SharePointAccount account)
        {
            return new SharePointAccount(account.Id, account.Name, account.Login, account.GetPassword(), account.Endpoint);
        }

        /// <summary>
        /// HowTo accounts have no endpoint. The file constructor takes password before login, and
        /// the live one takes login before password.
        /// </summary>
        public static FileV3HowToAccount ToFileV3(this HowToAccount account)
        {
            // Mapping from C1 -> C3
            return new FileV3HowToAccount(account.Id, account.Name, account.Password, account.Login);
        }

        public static HowToAccount FromFile(this FileV3HowToAccount account)
        {
            return new HowToAccount(account.Id, account.Name, account.Login, account.GetPassword());
        }

        #endregion //Service Accounts

        #region Article

        /// <summary>
        /// Sections and steps are mapped first, then wrapped together with the converted author and
        /// metadata. Steps receive article.RootDir, so their image paths are written relative to
        /// the article's folder. The metadata title comes from the article's Title.
        /// OriginalFilePath is set through an initializer, because the constructor call does not
        /// take it.
        /// </summary>
        public static DocumentFileV3Article ToFileV3(this DocumentArticle article)
        {
            // Mapping from C1 -> C3

            var sections = article.Sections.Select(s => s.ToFileV3()).ToArray();

            var steps = article.Steps.Select(s => s.ToFileV3(article.RootDir)).ToArray();

            var file = new DocumentFileV3Article(
                title: article.Title,
                description: article.Description,
                author: article.Author.ToFileV3(),
                sections: sections,
                steps: steps,
                metadata: article.Metadata.ToFileV3(article.Title),
                rootDir: article.RootDir
                )
            { OriginalFilePath = article.OriginalFilePath };

            return file;
        }

        /// <summary>
        /// Step media paths are rejoined with the file's RootDir. The media directory is derived as
        /// Path.Combine(RootDir, DocumentConstants.MediaDirectoryName), so a RootDir of C:\docs\a1
        /// gives C:\docs\a1 followed by that folder name. Metadata is rebuilt by
        /// DocumentFileTransformer.FromFile using the original file path.
        /// </summary>
        public static DocumentArticle FromFile(this DocumentFileV3Article article)
        {
            // Mapping from C3 -> C1

            var sections = article.Sections.Select(s => s.FromFile()).ToArray();

            var steps = article.Steps.Select(s => s.FromFile(article.RootDir)).ToArray();

            var c1 = new DocumentArticle(
                title: article.Title,
                description: article.Description,
                author: article.Author.FromFile(),
                sections: sections,
                steps: steps,
                metadata: DocumentFileTransformer.FromFile(article.Metadata, article.OriginalFilePath),
                rootDir: article.RootDir,
                mediaDir: Path.Combine(article.RootDir, DocumentConstants.MediaDirectoryName)
                )
            { OriginalFilePath = article.OriginalFilePath };
            return c1;
        }

        public static DocumentFile3Author ToFileV3(this DocumentAuthor author)
        {
            return new DocumentFile3Author(author.Name);
        }

        public static DocumentAuthor FromFile(this DocumentFile3Author author)
        {
            return new DocumentAuthor(author.Name);
        }

        public static DocumentFile3ArticleSection ToFileV3(this DocumentArticleSection section)
        {
            return new DocumentFile3ArticleSection(section.Id, section.Title);
        }

        public static DocumentArticleSection FromFile(this DocumentFile3ArticleSection section)
        {
            return new DocumentArticleSection(section.Id, section.Title);
        }

        /// <summary>
        /// Without a root directory, the image path is written exactly as the live object holds it.
        /// The article mapping above calls the rootDir overload below.
        /// </summary>
        public static DocumentFile3ArticleStep ToFileV3(this DocumentArticleStep step)
        {
            return new DocumentFile3ArticleStep(step.Id, step.Title, step.Description, step.Media.ToFileV3(), step.SectionId);
        }

        /// <summary>
        /// Passes rootDir down so the step's image path is stored relative to it. SectionId, which
        /// ties the step to a section by id, is copied unchanged.
        /// </summary>
        public static DocumentFile3ArticleStep ToFileV3(this DocumentArticleStep step, string rootDir)
        {
            return new DocumentFile3ArticleStep(step.Id, step.Title, step.Description, step.Media.ToFileV3(rootDir), step.SectionId);
        }

        public static DocumentArticleStep FromFile(this DocumentFile3ArticleStep step)
        {
            return new DocumentArticleStep(step.Id, step.Title, step.Description, FromFile(step.Media), step.SectionId);
        }

        /// <summary>
        /// The counterpart of the rootDir overload: the stored media path is joined back onto
        /// rootDir.
        /// </summary>
        public static DocumentArticleStep FromFile(this DocumentFile3ArticleStep step, string rootDir)
        {
            return new DocumentArticleStep(step.Id, step.Title, step.Description, FromFile(step.Media, rootDir), step.SectionId);
        }

        /// <summary>
        /// Returns null when the step has no media, and also when the image path is null or empty,
        /// so such a step is saved without media. Only DocumentArticleMediaImage is handled, and
        /// any other media subclass throws InvalidOperationException. With rootDir given, the path
        /// is made relative to it; otherwise it is written as is.
        /// </summary>
        public static DocumentFile3ArticleMedia ToFileV3(this DocumentArticleMedia media, string rootDir = null)
        {
            if (media == null)
            {
                return null;
            }

            if (media is DocumentArticleMediaImage)
            {
                var image = media as DocumentArticleMediaImage;

                if (string.IsNullOrEmpty(image.MediaPath))
                {
                    return null;
                }

                // Each drawing goes through the base-type dispatcher, and the array keeps the live
                // order.
                return new DocumentFile3ArticleMedia(
                    path: rootDir != null ? image.MediaPath.GetRelativePathToDir(rootDir) : image.MediaPath,
                    imageFormat: image.ImageFormat.ToFileV3(),
                    drawings: image.Drawings.Select(d => d.ToFileV3()).ToArray()
                    );
            }

            throw new InvalidOperationException("unsupported media type");
        }

        /// <summary>
        /// Always rebuilds an image medium, because the file form holds no other kind. Path.Combine
        /// returns the second path unchanged when it is rooted, so an absolute stored path
        /// survives. For rootDir C:\docs and path img\1.png the result is C:\docs\img\1.png.
        /// </summary>
        public static DocumentArticleMedia FromFile(this DocumentFile3ArticleMedia media, string rootDir = null)
        {
            if (media == null)
            {
                return null;
            }

            return new DocumentArticleMediaImage(
                mediaPath: rootDir != null ? Path.Combine(rootDir, media.Path) : media.Path,
                imageFormat: media.ImageFormat.FromFile(),
                drawings: media.Drawings.Select(d => d.FromFile()).ToArray()
                );
        }

        // Object -> File

        public static FileV3MediaDrawingBase ToFileV3(this MediaDrawingBase drawing)
        {
            // Dispatches on the runtime drawing type, and each cast binds the call to the concrete
            // overload below. The first matching is-check wins. A null drawing matches nothing and
            // ends in InvalidOperationException.
            if (drawing is MediaDrawingBlur)
            {
                return ((MediaDrawingBlur)drawing).ToFileV3();
            }
            if (drawing is MediaDrawingEllipse)
            {
                return ((MediaDrawingEllipse)drawing).ToFileV3();
            }
            if (drawing is MediaDrawingLine)
            {
                return ((MediaDrawingLine)drawing).ToFileV3();
            }
            if (drawing is MediaDrawingPolyline)
            {
                return ((MediaDrawingPolyline)drawing).ToFileV3();
            }
            if (drawing is MediaDrawingRectangle)
            {
                return ((MediaDrawingRectangle)drawing).ToFileV3();
            }
            if (drawing is MediaDrawingSequence)
            {
                return ((MediaDrawingSequence)drawing).ToFileV3();
            }
            if (drawing is MediaDrawingText)
            {
                return ((MediaDrawingText)drawing).ToFileV3();
            }
            if (drawing is MediaDrawingImage)
            {
                return ((MediaDrawingImage)drawing).ToFileV3();
            }
            // A drawing class with no branch here cannot be saved. A new drawing class needs a
            // branch here, one in the FromFile dispatcher below, and its own pair of converters.
            throw new InvalidOperationException("Unsupported drawing type");
        }

        // File -> Object
        
        public static MediaDrawingBase FromFile(this FileV3MediaDrawingBase drawing)
        {
            // The load-side dispatcher, which mirrors the save-side list type for type.
            if (drawing is FileV3MediaDrawingBlur)
            {
                return ((FileV3MediaDrawingBlur)drawing).FromFile();
            }
            if (drawing is FileV3MediaDrawingEllipse)
            {
                return ((FileV3MediaDrawingEllipse)drawing).FromFile();
            }
            if (drawing is FileV3MediaDrawingLine)
            {
                return ((FileV3MediaDrawingLine)drawing).FromFile();
            }
            if (drawing is FileV3MediaDrawingPolyline)
            {
                return ((FileV3MediaDrawingPolyline)drawing).FromFile();
            }
            if (drawing is FileV3MediaDrawingRectangle)
            {
                return ((FileV3MediaDrawingRectangle)drawing).FromFile();
            }
            if (drawing is FileV3MediaDrawingSequence)
            {
                return ((FileV3MediaDrawingSequence)drawing).FromFile();
            }
            if (drawing is FileV3MediaDrawingText)
            {
                return ((FileV3MediaDrawingText)drawing).FromFile();
            }
            if (drawing is FileV3MediaDrawingImage)
            {
                return ((FileV3MediaDrawingImage)drawing).FromFile();
            }
            throw new InvalidOperationException("Unsupported drawing type");
        }

        /// <summary>
        /// Blur keeps only its text, font and rectangle. On load, the font is wrapped in a new
        /// MediaDrawingBlurParams.
        /// </summary>
        public static FileV3MediaDrawingBlur ToFileV3(this MediaDrawingBlur drawing)
        {
            return new FileV3MediaDrawingBlur(drawing.Text, drawing.Params.Font.ToFileV3(), drawing.Rect.ToFileV3());
        }

        /// <summary>
        /// Every drawing FromFile assigns a fresh Guid, because the file form stores no drawing id.
        /// Ids therefore differ each time a file is loaded, and nothing can match drawings by id
        /// across a save and load.
        /// </summary>
        public static MediaDrawingBlur FromFile(this FileV3MediaDrawingBlur drawing)
        {
            return new MediaDrawingBlur(
                id: Guid.NewGuid(),
                rect: drawing.Rect.FromFile(),
                text: drawing.Text,
                @params: new MediaDrawingBlurParams(drawing.Font.FromFile()));
        }

        /// <summary>
        /// Ellipse, rectangle and text drawings share the same fields: text, font, rect, fill,
        /// stroke, thickness, shadow and dash. Colors and dash go through ToFile, while font, rect
        /// and shadow go through ToFileV3.
        /// </summary>
        public static FileV3MediaDrawingEllipse ToFileV3(this MediaDrawingEllipse drawing)
        {
            return new FileV3MediaDrawingEllipse(
                drawing.Text, drawing.Params.Font.ToFileV3(), drawing.Rect.ToFileV3(),
                drawing.Params.Fill.ToFile(), drawing.Params.Stroke.ToFile(), drawing.Params.StrokeThickness,
                drawing.Params.EffectShadow.ToFileV3(), drawing.Params.StrokeDash.ToFile());
        }

        /// <summary>
        /// Rebuilt with MediaDrawingShapeParams. The named arguments keep this side independent of
        /// the file constructor's positional order.
        /// </summary>
        public static MediaDrawingEllipse FromFile(this FileV3MediaDrawingEllipse drawing)
        {
            return new MediaDrawingEllipse(
                id: Guid.NewGuid(),
                rect: drawing.Rect.FromFile(),
                text: drawing.Text,
                @params: new MediaDrawingShapeParams(
                    font: drawing.Font.FromFile(),
                    fill: drawing.Fill.FromFile(),
                    stroke: drawing.Stroke.FromFile(),
                    strokeThickness: drawing.StrokeThickness,
                    strokeDash: drawing.StrokeDash.FromFile(),
                    effectShadow: drawing.EffectShadow.FromFile()));
        }

        /// <summary>
        /// Lines have no rect or text. Start and end points are stored with the stroke, thickness,
        /// shadow, dash and arrow style.
        /// </summary>
        public static FileV3MediaDrawingLine ToFileV3(this MediaDrawingLine drawing)
        {
            return new FileV3MediaDrawingLine(
                drawing.Start.ToFile(), drawing.End.ToFile(), drawing.Params.StrokeThickness,
                drawing.Params.Stroke.ToFile(), drawing.Params.EffectShadow.ToFileV3(), 
                drawing.Params.StrokeDash.ToFile(), drawing.Params.ArrowStyle.ToFileV3());
        }

        public static MediaDrawingLine FromFile(this FileV3MediaDrawingLine drawing)
        {
            return new MediaDrawingLine(
                id: Guid.NewGuid(),
                start: drawing.Start.FromFile(),
                end: drawing.End.FromFile(),
                @params: new MediaDrawingLineParams(
                    arrowStyle: drawing.ArrowStyle.FromFile(),
                    stroke: drawing.Stroke.FromFile(),
                    strokeThickness: drawing.StrokeThickness,
                    strokeDash: drawing.StrokeDash.FromFile(),
                    effectShadow: drawing.EffectShadow.FromFile()));
        }

        /// <summary>
        /// Points are converted in order. No dash style is written, because the file field is set
        /// to null, and FromFile likewise rebuilds with a null dash.
        /// </summary>
        public static FileV3MediaDrawingPolyline ToFileV3(this MediaDrawingPolyline drawing)
        {
            return new FileV3MediaDrawingPolyline(
                points: drawing.Points.Select(p => p.ToFile()).ToArray(),
                strokeThickness: drawing.Params.StrokeThickness,
                stroke: drawing.Params.Stroke.ToFile(), 
                effectShadow: drawing.Params.EffectShadow.ToFileV3(), 
                strokeDash: null);
        }

        public static MediaDrawingPolyline FromFile(this FileV3MediaDrawingPolyline drawing)
        {
            return new MediaDrawingPolyline(
                id: Guid.NewGuid(),
                points: drawing.Points.Select(p => p.FromFile()).ToArray(),
                @params: new MediaDrawingPolylineParams(
                    stroke: drawing.Stroke.FromFile(),
                    strokeThickness: drawing.StrokeThickness,
                    strokeDash: null,
                    effectShadow: drawing.EffectShadow.FromFile()));
        }

        /// <summary>
        /// Rectangles add the corner radii RadiusX and RadiusY to the shape fields. They are the
        /// last two arguments of the file constructor, and on load they go into
        /// MediaDrawingRectangleParams.
        /// </summary>
        public static FileV3MediaDrawingRectangle ToFileV3(this MediaDrawingRectangle drawing)
        {
            return new FileV3MediaDrawingRectangle(
                drawing.Text, drawing.Params.Font.ToFileV3(), drawing.Rect.ToFileV3(),
                drawing.Params.Fill.ToFile(), drawing.Params.Stroke.ToFile(), drawing.Params.StrokeThickness,
                drawing.Params.EffectShadow.ToFileV3(), drawing.Params.StrokeDash.ToFile(),
                drawing.Params.RadiusX, drawing.Params.RadiusY);
        }

        public static MediaDrawingRectangle FromFile(this FileV3MediaDrawingRectangle drawing)
        {
            return new MediaDrawingRectangle(
                id: Guid.NewGuid(),
                rect: drawing.Rect.FromFile(),
                text: drawing.Text,
                @params: new MediaDrawingRectangleParams(
                   radiusX: drawing.RadiusX,
                   radiusY: drawing.RadiusY,
                   font: drawing.Font.FromFile(),
                   fill: drawing.Fill.FromFile(),
                   stroke: drawing.Stroke.FromFile(),
                   strokeThickness: drawing.StrokeThickness,
                   strokeDash: drawing.StrokeDash.FromFile(),
                   effectShadow: drawing.EffectShadow.FromFile()));
        }

        /// <summary>
        /// Sequence markers keep their SequenceId along with the start and end points. The final
        /// argument, the dash, is null, which matches strokeDash: null on load.
        /// </summary>
        public static FileV3MediaDrawingSequence ToFileV3(this MediaDrawingSequence drawing)
        {
            return new FileV3MediaDrawingSequence(drawing.SequenceId, drawing.Start.ToFile(),
                drawing.End.ToFile(), drawing.Params.StrokeThickness,
                drawing.Params.Stroke.ToFile(), drawing.Params.EffectShadow.ToFileV3(), null);
        }

        public static MediaDrawingSequence FromFile(this FileV3MediaDrawingSequence drawing)
        {
            return new MediaDrawingSequence(
                id: Guid.NewGuid(),
                sequenceId: drawing.SequenceId, 
                start: drawing.Start.FromFile(), 
                end: drawing.End.FromFile(),
                @params: new MediaDrawingSequenceParams(
                    stroke: drawing.Stroke.FromFile(),
                    strokeThickness: drawing.StrokeThickness,
                    strokeDash: null,
                    effectShadow: drawing.EffectShadow.FromFile()));
        }

        public static FileV3MediaDrawingText ToFileV3(this MediaDrawingText drawing)
        {
            return new FileV3MediaDrawingText(
                drawing.Text, drawing.Params.Font.ToFileV3(), drawing.Rect.ToFileV3(),
                drawing.Params.Fill.ToFile(), drawing.Params.Stroke.ToFile(), drawing.Params.StrokeThickness,
                drawing.Params.EffectShadow.ToFileV3(), drawing.Params.StrokeDash.ToFile());
        }

        /// <summary>
        /// Text drawings use MediaDrawingShapeParams, the same params type as ellipses.
        /// </summary>
        public static MediaDrawingText FromFile(this FileV3MediaDrawingText drawing)
        {
            return new MediaDrawingText(
                id: Guid.NewGuid(),
                rect: drawing.Rect.FromFile(),
                text: drawing.Text,
                @params: new MediaDrawingShapeParams(
                    font: drawing.Font.FromFile(),
                    fill: drawing.Fill.FromFile(),
                    stroke: drawing.Stroke.FromFile(),
                    strokeThickness: drawing.StrokeThickness,
                    strokeDash: drawing.StrokeDash.FromFile(),
                    effectShadow: drawing.EffectShadow.FromFile()));
        }

        /// <summary>
        /// Image drawings store only the ImageSource value and the rect. On load they get a default
        /// MediaDrawingImageParams.
        /// </summary>
        public static FileV3MediaDrawingImage ToFileV3(this MediaDrawingImage drawing)
        {
            return new FileV3MediaDrawingImage(drawing.ImageSource, drawing.Rect.ToFileV3());
        }

        public static MediaDrawingImage FromFile(this FileV3MediaDrawingImage drawing)
        {
            return new MediaDrawingImage(
                id: Guid.NewGuid(), 
                imageSource: drawing.ImageSource, 
                rect: drawing.Rect.FromFile(), 
                @params: new MediaDrawingImageParams());
        }

        // Media parameters transformation

        public static FileV3MediaFont ToFileV3(this MediaFont mediaFont)
        {
            // A null font maps to null in both directions. Otherwise every font property is
            // copied, the color goes through ToFile and the shadow through the enum cast.
            if (mediaFont == null)
            {
                return null;
            }
            return new FileV3MediaFont(
                size: mediaFont.Size, 
                fontFamily: mediaFont.FontFamily, 
                style: mediaFont.Style, 
                weight: mediaFont.Weight, 
                stretch: mediaFont.Stretch, 
                textDecoration: mediaFont.TextDecoration, 
                textAlignment: mediaFont.TextAlignment, 
                color: mediaFont.Color.ToFile(),
                effectShadow: mediaFont.EffectShadow.ToFileV3());
        }

        public static MediaFont FromFile(this FileV3MediaFont mediaFont)
        {
            if (mediaFont == null)
            {
                return null;
            }
            return new MediaFont(
                size: mediaFont.Size, 
                fontFamily: mediaFont.FontFamily, 
                style: mediaFont.Style, 
                weight: mediaFont.Weight, 
                stretch: mediaFont.Stretch, 
                textDecoration: mediaFont.TextDecoration, 
                textAlignment: mediaFont.TextAlignment, 
                color: mediaFont.Color.FromFile(), 
                effectShadow: mediaFont.EffectShadow.FromFile());
        }

        public static FileMediaColor ToFile(this MediaColor mediaColor)
        {
            // Copies the four channels unchanged, with alpha last in both constructors.
            return new FileMediaColor(mediaColor.R, mediaColor.G, mediaColor.B, mediaColor.A);
        }

        public static MediaColor FromFile(this FileMediaColor mediaColor)
        {
            return new MediaColor(mediaColor.R, mediaColor.G, mediaColor.B, mediaColor.A);
        }

        /// <summary>
        /// A plain numeric cast with no translation by name. The file enum and the live enum must
        /// keep the same underlying value for every member. A value with no matching member is
        /// passed through without error.
        /// </summary>
        public static FIleV3MediaShadowType ToFileV3(this MediaShadowType shadowType)
        {
            return (FIleV3MediaShadowType)shadowType;
        }

        public static MediaShadowType FromFile(this FIleV3MediaShadowType shadowType)
        {
            return (MediaShadowType)shadowType;
        }

        /// <summary>
        /// A null dash style maps to null in both directions. Otherwise the dash array and offset
        /// are copied.
        /// </summary>
        public static FileMediaDash ToFile(this MediaDashStyle dashStyle)
        {
            if (dashStyle == null)
            {
                return null;
            }

            return new FileMediaDash(dashStyle.Dashes, dashStyle.Offset);
        }

        public static MediaDashStyle FromFile(this FileMediaDash dashStyle)
        {
            if (dashStyle == null)
            {
                return null;
            }

            return new MediaDashStyle(dashStyle.Dashes, dashStyle.Offset);
        }

        public static FileMediaPoint ToFile(this MediaPoint mediaPoint)
        {
            return new FileMediaPoint(mediaPoint.X, mediaPoint.Y);
        }

        /// <summary>
        /// The overload for nullable points: a missing point stays null in the file.
        /// </summary>
        public static FileMediaPoint ToFile(this MediaPoint? mediaPoint)
        {
            if (mediaPoint == null)
            {
                return null;
            }
            return new FileMediaPoint(mediaPoint.Value.X, mediaPoint.Value.Y);
        }

        /// <summary>
        /// An absent file point loads as (0, 0) rather than failing, so any optional point read
        /// through here defaults to the origin.
        /// </summary>
        public static MediaPoint FromFile(this FileMediaPoint mediaPoint)
        {
            if (mediaPoint == null)
            {
                return new MediaPoint(0, 0);
            }
            return new MediaPoint(mediaPoint.X, mediaPoint.Y);
        }

        public static FileV3MediaArrowType ToFileV3(this MediaArrowType arrowType)
        {
            // A numeric cast like the shadow type, so the values of the two arrow enums must stay
            // aligned.
            return (FileV3MediaArrowType)arrowType;
        }

        public static MediaArrowType FromFile(this FileV3MediaArrowType arrowType)
        {
            return (MediaArrowType)arrowType;
        }

        public static FileMediaRect ToFileV3(this MediaRect rect)
        {
            return new FileMediaRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// No null check: a null file rect throws NullReferenceException on the first property
        /// read. Use the fallback overload below where a rect may be missing.
        /// </summary>
        public static MediaRect FromFile(this FileMediaRect rect)
        {
            return new MediaRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Returns the caller's fallback when the file has no rect. The capture options use this to
        /// supply a default region.
        /// </summary>
        public static MediaRect FromFile(this FileMediaRect rect, MediaRect fallback)
        {
            if (rect == null)
            {
                return fallback;
            }

            return new MediaRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static FileMediaSize ToFileV3(this MediaSize size)
        {
            return new FileMediaSize(size.Width, size.Height);
        }

        public static MediaSize FromFile(this FileMediaSize size)
        {
            return new MediaSize(size.Width, size.Height);
        }

        #endregion //Article

        #region Manual

        /// <summary>
        /// Each chapter receives manual.RootDir, so its article references are written relative to
        /// the manual's folder. The metadata title comes from the manual's Title.
        /// </summary>
        public static DocumentFileV3Manual ToFileV3(this DocumentManual manual)
        {
            var chapters = manual.Chapters.Select(c => c.ToFileV3(manual.RootDir)).ToArray();

            var file = new DocumentFileV3Manual(
                title: manual.Title,
                description: manual.Description,
                author: manual.Author.ToFileV3(),
                chapters: chapters,
                metadata: manual.Metadata.ToFileV3(manual.Title),
                rootDir: manual.RootDir
                );
            return file;
        }

        public static DocumentManual FromFile(this DocumentFileV3Manual manual)
        {
            // Article reference paths are rejoined with the file's RootDir.
            var chapters = manual.Chapters.Select(c => c.FromFile(manual.RootDir)).ToArray();

            // Metadata is rebuilt with a null path, whereas articles pass their OriginalFilePath.
            var c1 = new DocumentManual(
                title: manual.Title,
                description: manual.Description,
                author: manual.Author.FromFile(),
                chapters: chapters,
                metadata: DocumentFileTransformer.FromFile(manual.Metadata, null),
                rootDir: manual.RootDir
                );
            return c1;
        }

        public static DocumentFileV3ManualChapter ToFileV3(this DocumentManualChapter chapter, string rootDir)
        {
            var articleReferences = chapter.Articles.Select(a => a.ToFileV3(rootDir)).ToArray();

            return new DocumentFileV3ManualChapter(chapter.Id, chapter.Title, articleReferences);
        }

        public static DocumentManualChapter FromFile(this DocumentFileV3ManualChapter chapter, string rootDir)
        {
            var articleReferences = chapter.Articles.Select(a => a.FromFile(rootDir)).ToArray();

            return new DocumentManualChapter(chapter.Id, chapter.Title, articleReferences);
        }

        /// <summary>
        /// Private, so it is reached only through the chapter mapping above. It stores the article
        /// path relative to manualDir, together with the title, modification time and draft flag.
        /// </summary>
        private static DocumentFile3ArticleReference ToFileV3(this DocumentArticleReference articleRef, string manualDir)
        {
            return new DocumentFile3ArticleReference(
                articleRef.Title, 
                articleRef.Path.GetRelativePathToDir(manualDir), 
                articleRef.ModifiedAt, 
                articleRef.IsDraft);
        }

        /// <summary>
        /// Path.Combine on manualDir restores the path, and an absolute stored path comes back
        /// unchanged.
        /// </summary>
        public static DocumentArticleReference FromFile(this DocumentFile3ArticleReference articleRef, string manualDir)
        {
            return new DocumentArticleReference(
                articleRef.Title,
                Path.Combine(manualDir, articleRef.Path),
                articleRef.ModifiedAt,
                articleRef.IsDraft);
        }

        #endregion //Manual

        #region WorkSpace

        /// <summary>
        /// The single-article references, the manual references and the two directory paths are all
        /// written relative to workspace.RootDir. Every account goes through the base-type
        /// dispatcher, so one unsupported account stops the whole save with NotSupportedException.
        /// Name serves as the metadata title.
        /// </summary>
        public static FileV3Workspace ToFileV3(this DocumentWorkspace workspace)
        {
            var singles = workspace.Singles.Select(s => s.ToFileV3(workspace.RootDir)).ToArray();

            var manuals = workspace.Manuals.Select(s => s.ToFileV3(workspace.RootDir)).ToArray();

            var accounts = workspace.Accounts.Select(a => a.ToFileV3()).ToArray();

            var file = new FileV3Workspace(
                name: workspace.Name,
                singlesDir: workspace.SinglesDir.GetRelativePathToDir(workspace.RootDir), 
                manualsDir: workspace.ManualsDir.GetRelativePathToDir(workspace.RootDir),
                singles: singles,
                manuals: manuals, 
                accounts: accounts,
                metadata: workspace.Metadata.ToFileV3(workspace.Name), 
                rootDir: workspace.RootDir
                )
                { OriginalFilePath = workspace.OriginalFilePath };
            return file;
        }

        /// <summary>
        /// Every stored relative path, including the two directory paths, is joined onto root. For
        /// root C:\ws and SinglesDir singles, the result is C:\ws\singles. Metadata gets a null
        /// path.
        /// </summary>
        public static DocumentWorkspace FromFile(this FileV3Workspace workspace)
        {
            var root = workspace.RootDir;

            var singles = workspace.Singles.Select(s => s.FromFile(root)).ToArray();

            var manuals = workspace.Manuals.Select(m => m.FromFile(root)).ToArray();

            var accounts = workspace.Accounts.Select(a => a.FromFile()).ToArray();

            var  c1 = new DocumentWorkspace(
                name: workspace.Name,
                singlesDir: Path.Combine(root, workspace.SinglesDir),
                manualsDir: Path.Combine(root, workspace.ManualsDir),
                singles: singles,
                manuals: manuals, 
                accounts: accounts,
                metadata: DocumentFileTransformer.FromFile(workspace.Metadata, null),
                rootDir: root)
                { OriginalFilePath = workspace.OriginalFilePath };
        
            return c1;
        }

        public static FileV3WorkspaceArticleReference ToFileV3(this DocumentWorkspaceArticleReference articleRef, string rootDir)
        {
            return new FileV3WorkspaceArticleReference(articleRef.Title, articleRef.Path.GetRelativePathToDir(rootDir), articleRef.ModifiedAt);
        }

        /// <summary>
        /// The file field here is RelativePath, while manual and package item references use Path.
        /// </summary>
        public static DocumentWorkspaceArticleReference FromFile(this FileV3WorkspaceArticleReference articleRef, string rootDir)
        {
            return new DocumentWorkspaceArticleReference(articleRef.Title, 
                Path.Combine(rootDir, articleRef.RelativePath), articleRef.ModifiedAt);
        }

        public static FileV3WorkspaceManualReference ToFileV3(this DocumentWorkspaceManualReference manualRef, string rootDir)
        {
            return new FileV3WorkspaceManualReference(manualRef.Title, manualRef.Path.GetRelativePathToDir(rootDir), manualRef.ModifiedAt);
        }

        public static DocumentWorkspaceManualReference FromFile(this FileV3WorkspaceManualReference manualRef, string rootDir)
        {
            return new DocumentWorkspaceManualReference(manualRef.Title, Path.Combine(rootDir, manualRef.RelativePath), manualRef.ModifiedAt);
        }

        #endregion //WorkSpace

        #region Common
        
        /// <summary>
        /// The title argument replaces any title the live metadata held. Callers pass the
        /// document's Title or Name, and AppData passes its OriginalFilePath. Type and Version are
        /// copied.
        /// </summary>
        public static FileV3Metadata ToFileV3(this DocumentMetadata metadata, string title)
        {
            return new FileV3Metadata(title, metadata.Type.ToFileV3(), metadata.Version);
        }

        public static DocumentMetadata FromFile(this FileV3Metadata metadata, string path)
        {
           // The path comes first in the DocumentMetadata constructor, ahead of the title, type
           // and version read from the file.
           return new DocumentMetadata(path, metadata.Title, metadata.Type.FromFile(), metadata.Version);
        }

        /// <summary>
        /// Uses an explicit switch rather than a cast, so the two enums may number their members
        /// differently. Any value outside the five listed kinds throws InvalidOperationException.
        /// </summary>
        public static PdFileType FromFile(this DocumentFileV3Type type)
        {
            switch (type)
            {
                case DocumentFileV3Type.Article:
                    return PdFileType.Article;
                case DocumentFileV3Type.Manual:
                    return PdFileType.Manual;
                case DocumentFileV3Type.Workspace:
                    return PdFileType.Workspace;
                case DocumentFileV3Type.AppData:
                    return PdFileType.AppData;
                case DocumentFileV3Type.ManualPackage:
                    return PdFileType.ManualPackage;
                default:
                    throw new InvalidOperationException("Invalid metadata type");
            }
        }

        public static DocumentFileV3Type ToFileV3(this PdFileType type)
        {
            switch (type)
            {
                case PdFileType.Article:
                    return DocumentFileV3Type.Article;                    
                case PdFileType.Manual:
                    return DocumentFileV3Type.Manual;
                case PdFileType.Workspace:
                    return DocumentFileV3Type.Workspace;
                case PdFileType.AppData:
                    return DocumentFileV3Type.AppData;
                case PdFileType.ManualPackage:
                    return DocumentFileV3Type.ManualPackage;
                default:
                    throw new InvalidOperationException("Invalid metadata type");
            }
        }

        #endregion //Common

        #region AppData, Options

        /// <summary>
        /// Each workspace reference is stored relative to appdata.RootDir, and OriginalFilePath is
        /// passed as the metadata title.
        /// </summary>
        public static FileV3AppData ToFileV3(this DocumentAppData appdata)
        {
            var info = appdata.Info.ToFileV3();

            var workspaces = appdata.Workspaces.Select(w => w.ToFileV3(appdata.RootDir)).ToArray();

            var options = appdata.Options.ToFileV3();

            return new FileV3AppData(info, workspaces, options, appdata.Metadata.ToFileV3(appdata.OriginalFilePath), appdata.RootDir)
                { OriginalFilePath = appdata.OriginalFilePath };
        }

        public static DocumentAppData FromFile(this FileV3AppData appdata)
        {
            // Workspace references are rejoined with the file's RootDir, and Info and Options are
            // rebuilt by their own overloads below.
            var workspaces = appdata.Workspaces.Select(w => w.FromFile(appdata.RootDir)).ToArray();

            return new DocumentAppData(appdata.Info.FromFile(), 
                workspaces, 
                appdata.Options.FromFile(), 
                DocumentFileTransformer.FromFile(appdata.Metadata, appdata.OriginalFilePath), 
                appdata.RootDir)
            { OriginalFilePath = appdata.OriginalFilePath };
        }

        public static FileV3AppDataInfo ToFileV3(this DocumentAppDataInfo info)
        {
            return new FileV3AppDataInfo(info.Version, info.FirstRunTime);
        }

        public static DocumentAppDataInfo FromFile(this FileV3AppDataInfo info)
        {
            return new DocumentAppDataInfo(info.Version, info.FirstRunTime);
        }

        public static FileV3WorkspaceReference ToFileV3(this DocumentWorkspaceReference workspaceRef, string rootDir)
        {
            return new FileV3WorkspaceReference(workspaceRef.Title, workspaceRef.Path.GetRelativePathToDir(rootDir),
                workspaceRef.IsCurrent, workspaceRef.ModifiedAt);
        }

        public static DocumentWorkspaceReference FromFile(this FileV3WorkspaceReference workspaceRef, string rootDir)
        {
            return new DocumentWorkspaceReference(workspaceRef.Title, Path.Combine(rootDir, workspaceRef.RelativePath), 
                workspaceRef.IsCurrent, workspaceRef.ModifiedAt);
        }

        /// <summary>
        /// Each option group is converted by its own overload. The five groups go to the
        /// constructor in the order general, capturing, hotkeys, editor, UI, and FromFile below
        /// reads them back in that same order.
        /// </summary>
        public static FileV3Options ToFileV3(this DocumentAppDataOptions options)
        {
            var general = options.General.ToFileV3();
            var capturing = options.Capturing.ToFileV3();
            var hotkeys = options.Hotkeys.ToFileV3();
            var editor = options.Editor.ToFileV3();
            var ui = options.UI.ToFileV3();

            return new FileV3Options(general, capturing, hotkeys, editor, ui);
        }

        public static DocumentAppDataOptions FromFile(this FileV3Options options)
        {
            var general = options.General.FromFile();
            var capturing = options.Capturing.FromFile();
            var hotkeys = options.Hotkeys.FromFile();
            var editor = options.Editor.FromFile();
            var ui = options.UI.FromFile();

            return new DocumentAppDataOptions(general, capturing, hotkeys, editor, ui);
        }

        public static FileV3OptionsGeneral ToFileV3(this DocumentAppDataOptionsGeneral general)
        {
            return new FileV3OptionsGeneral(general.PlaySound);
        }

        public static DocumentAppDataOptionsGeneral FromFile(this FileV3OptionsGeneral general)
        {
            return new DocumentAppDataOptionsGeneral(general.PlaySound);
        }

        /// <summary>
        /// The mouse-modifier pair keeps its checked flag, converts the modifier type through the
        /// name switch, and stores the Key value unchanged. The two capture types also go through a
        /// name switch, so an unlisted value throws.
        /// </summary>
        public static FileV3OptionsCapturing ToFileV3(this CapturingParameters capturing)
        {
            var captureMouseWithKey = new FileV3OptionEntry<FileV3CaptureMouseModifierType, Key>(capturing.CaptureMouseWithKey.IsChecked,
                capturing.CaptureMouseWithKey.Value1.ToFileV3(), capturing.CaptureMouseWithKey.Value2);

            // Only supported way - use region regardless of capture type, keep region defined
            var regionAroundCursor = capturing.RegionAroundCursor.ToFileV3();
            var regionBounds = capturing.RegionBounds.ToFileV3();

            return new FileV3OptionsCapturing(
                capturing.RecordingCaptureType.ToFileV3(),
                capturing.StandaloneCaptureType.ToFileV3(),
                capturing.EdgeOffset.ToFileV3(),
                capturing.BlurEdge,
                capturing.CaptureOnMouseUpAfterTimeout.ToFileV3(),
                captureMouseWithKey,
                capturing.LeftClickCaptureDelay,
                capturing.RightClickCaptureDelay,
                regionAroundCursor,
                regionBounds,
                capturing.RegionFollow,
                capturing.BindRegionToForegroundWindow,
                capturing.HighlightCursor,
                capturing.HighlightCursorStyle,
                capturing.CaptureMetadata.ToFileV3(),
                capturing.SmartCapturing,
                capturing.MetadataIncludeWindowName,
                capturing.MetadataOnlyInDescription);
        }

        /// <summary>
        /// Fields missing from a file get defaults here. Region bounds fall back to a rect at (100,
        /// 100) of size 800 by 800. Capture metadata falls back to an enabled entry with value en.
        /// The two nullable metadata flags fall back to true. Constructor arguments must stay in
        /// the same order as the parameters of CapturingParameters.
        /// </summary>
        public static CapturingParameters FromFile(this FileV3OptionsCapturing capturing)
        {
            var captureMouseWithKey = new OptionEntry<CaptureMouseModifierType, Key>(capturing.CaptureMouseWithKey.IsChecked,
                capturing.CaptureMouseWithKey.Value1.FromFile(), capturing.CaptureMouseWithKey.Value2);

            // Both capture types go through the name switch, so an unknown stored value throws
            // NotSupportedException.
            var recordingCaptureType = capturing.RecordingCaptureType.FromFile();
            var standaloneCaptureType = capturing.StandaloneCaptureType.FromFile();
            // FromFile<int> is called without a fallback, so a file lacking EdgeOffset throws
            // ArgumentException. The timeout two lines below behaves the same way.
            var edgeOffset = capturing.EdgeOffset.FromFile<int>();
            var blurEdge = capturing.BlurEdge;
            var captureAfterTimeout = capturing.CaptureOnMouseUpAfterTimeout.FromFile<TimeSpan>();

            var leftCaptureDelay = capturing.LeftClickCaptureDelay;
            var rightCaptureDelay = capturing.RightClickCaptureDelay;

            // Only supported way - use region regardless of capture type, keep region defined
            var regionAroundCursor = capturing.RegionAroundCursor.FromFile();
            // An absent region loads as the 800 by 800 rect at (100, 100), and a present one is
            // copied exactly.
            var regionBounds = capturing.RegionBounds.FromFile(new MediaRect(100, 100, 800, 800));

            var regionFollow = capturing.RegionFollow;
            var regionBindToWindow = capturing.BindRegionToForegroundWindow;
            var hightlightCursor = capturing.HightlightCursor;
            var highlightsCursorStyle = capturing.HighlightCursorStyle;
            // Given as a lambda, so the default entry is built only when the file lacks this
            // option.
            var captureMetadata = capturing.CaptureMetadata.FromFile(() => new OptionEntry<string>(true, "en"));
            var smartCapturing = capturing.SmartCapturing;
            // With ?? true, a file with no value for a flag turns that flag on.
            var includeWindowName = capturing.MetadataIncludeWindowName ?? true;
            var metadataOnlyInDesc = capturing.MetadataOnlyInDescription ?? true;

            return new CapturingParameters(
                recordingCaptureType,
                standaloneCaptureType,
                edgeOffset,
                blurEdge,
                captureAfterTimeout,
                captureMouseWithKey, 
                leftCaptureDelay,
                rightCaptureDelay,
                regionAroundCursor,
                regionBounds,
                regionFollow,
                regionBindToWindow,
                hightlightCursor,
                highlightsCursorStyle,
                captureMetadata,
                smartCapturing,
                includeWindowName,
                metadataOnlyInDesc);
        }

        public static FileV3OptionsHotkeys ToFileV3(this HotkeyParameters hotkeys)
        {
            // Each hotkey pair becomes one FileV3HotkeyInfo, in the live collection's enumeration
            // order.
            return new FileV3OptionsHotkeys(hotkeys.Hotkeys.Select(h => h.ToFileV3()).ToArray());
        }

        public static HotkeyParameters FromFile(this FileV3OptionsHotkeys hotkeys)
        {
            // ToDictionary keyed by hotkey type throws ArgumentException if the file lists the
            // same type twice.
            return new HotkeyParameters(hotkeys.Hotkeys.Select(h => h.FromFile()).ToDictionary(h => h.Key, h => h.Value));
        }

        public static FileV3OptionsEditor ToFileV3(this EditorParameters editor)
        {
            // One file entry per manual, each carrying its manual path as its key.
            var manuals = editor.ManualParameters.Select(m => m.ToFileV3()).ToArray();

            return new FileV3OptionsEditor(editor.TitleFontSize, editor.DescriptionFontSize, 
                editor.SingleParameters.ToFileV3(), manuals);
        }

        /// <summary>
        /// A missing manual list is allowed and leaves the new object's ManualParameters as the
        /// constructor made it. Entries are added with Add after construction, because the
        /// constructor call takes only the font sizes and single parameters. SingleParameters is
        /// mapped even when null, by the overload below.
        /// </summary>
        public static EditorParameters FromFile(this FileV3OptionsEditor editor)
        {
            var manualParams = editor.ManualParameters == null ?
                null :
                editor.ManualParameters.Select(m => m.FromFile()).ToArray();

            var options = new EditorParameters(editor.TitleFontSize, editor.DescriptionFontSize, 
                editor.SingleParameters.FromFile());

            if (manualParams != null)
            {
                foreach (var param in manualParams)
                {
                    options.ManualParameters.Add(param.Key, param.Value);
                }
            }

            return options;
        }

        public static FileV3OptionsSingleParameters ToFileV3(this SingleParameters singleParams)
        {
            // Export and publish settings are keyed by exporter and publisher type strings, and
            // each key travels inside its file entry.
            var export = singleParams.Export.Select(e => e.ToFileV3()).ToArray();

            var publish = singleParams.Publish.Select(e => e.ToFileV3()).ToArray();

            return new FileV3OptionsSingleParameters(export, publish);
        }

        /// <summary>
        /// A null section yields a default SingleParameters. Null export or publish lists are
        /// skipped, so only entries present in the file are added to the empty object.
        /// </summary>
        public static SingleParameters FromFile(this FileV3OptionsSingleParameters singleParams)
        {
            if (singleParams == null)
            {
                return new SingleParameters();
            }

            var export = singleParams.Export == null ?
                null :
                singleParams.Export.Select(e => e.FromFile()).ToArray();

            var publish = singleParams.Publish == null ?
                null :
                singleParams.Publish.Select(p => p.FromFile()).ToArray();

            var param = new SingleParameters();
            if (export != null)
            {
                foreach (var e in export)
                {
                    param.Export.Add(e.Key, e.Value);
                }
            }
            if (publish != null)
            {
                foreach (var p in publish)
                {
                    param.Publish.Add(p.Key, p.Value);
                }
            }
            return param;
        }

        /// <summary>
        /// The dictionary key, the manual path, becomes the ManualPath field. Export and publish
        /// are converted the same way as the single-article ones.
        /// </summary>
        public static FileV3OptionsManualParameters ToFileV3(this KeyValuePair<string, ManualParameters> manualParams)
        {
            var export = manualParams.Value.Export.Select(e => e.ToFileV3()).ToArray();

            var publish = manualParams.Value.Publish.Select(e => e.ToFileV3()).ToArray();

            return new FileV3OptionsManualParameters(manualParams.Key, export, publish);            
        }

        /// <summary>
        /// Builds a new ManualParameters and returns it paired with ManualPath, so
        /// EditorParameters.FromFile can add it under that key.
        /// </summary>
        public static KeyValuePair<string, ManualParameters> FromFile(this FileV3OptionsManualParameters manualParams)
        {
            var export = manualParams.Export == null ?
                null :
                manualParams.Export.Select(e => e.FromFile()).ToArray();

            var publish = manualParams.Publish == null ?
                null :
                manualParams.Publish.Select(p => p.FromFile()).ToArray();

            var param = new ManualParameters();
            if (export != null)
            {
                foreach (var e in export)
                {
                    param.Export.Add(e.Key, e.Value);
                }
            }
            if (publish != null)
            {
                foreach (var p in publish)
                {
                    param.Publish.Add(p.Key, p.Value);
                }
            }
            return new KeyValuePair<string, ManualParameters>(manualParams.ManualPath, param);            
        }

        /// <summary>
        /// Stores the exporter type key with the template name, quality and scale. Quality goes
        /// through the name switch further down, so an unlisted level throws.
        /// </summary>
        public static FileV3OptionsExportParameters ToFileV3(this KeyValuePair<string, ExportParameters> export)
        {
            return new FileV3OptionsExportParameters(export.Key, export.Value.TemplateName, 
                export.Value.ImageQuality.ToFileV3(), export.Value.ImageScale);
        }

        public static KeyValuePair<string, ExportParameters> FromFile(this FileV3OptionsExportParameters export)
        {
            var param = new ExportParameters(export.TemplateName, export.ImageQuality.FromFile(), export.ImageScale);

            // ExporterType becomes the key of the pair again.
            return new KeyValuePair<string, ExportParameters>(export.ExporterType, param);
        }

        public static FileV3OptionsPublishParameters ToFileV3(this KeyValuePair<string, PublishParameters> publish)
        {
            // Publish entries add AccountId to the same fields as export entries.
            return new FileV3OptionsPublishParameters(publish.Key, publish.Value.AccountId, publish.Value.TemplateName, 
                publish.Value.ImageQuality.ToFileV3(), publish.Value.ImageScale);
        }

        public static KeyValuePair<string, PublishParameters> FromFile(this FileV3OptionsPublishParameters publish)
        {
            var param = new PublishParameters(publish.AccountId, publish.TemplateName, publish.ImageQuality.FromFile(), publish.ImageScale);

            return new KeyValuePair<string, PublishParameters>(publish.PublisherType, param);
        }

        /// <summary>
        /// The three window settings, notes height, notes visibility and outline width are copied
        /// in the same order in both directions.
        /// </summary>
        public static FileV3OptionsUI ToFileV3(this UIParameters ui)
        {
            return new FileV3OptionsUI(
                ui.WorkspaceWindow.ToFileV3(),
                ui.ArticleWindow.ToFileV3(),
                ui.RecordingWindow.ToFileV3(),
                ui.NotesHeight,
                ui.NotesShow, 
                ui.OutlineWidth);
        }

        public static UIParameters FromFile(this FileV3OptionsUI ui)
        {
            return new UIParameters(
                ui.WorkspaceWindow.FromFile(),
                ui.ArticleWindow.FromFile(),
                ui.RecordingWindow.FromFile(),
                ui.NotesHeight,
                ui.NotesShow,
                ui.OutlineWidth);
        }

        /// <summary>
        /// The file constructor takes size, state, location, while UIWindowParameters takes
        /// location, size, state. The location goes through the point converter, so a missing one
        /// loads as (0, 0).
        /// </summary>
        public static FileV3UIWindowParameters ToFileV3(this UIWindowParameters uiWindow)
        {
            return new FileV3UIWindowParameters(
                uiWindow.Size.ToFileV3(),
                uiWindow.WindowState,
                uiWindow.Location.ToFile());
        }

        public static UIWindowParameters FromFile(this FileV3UIWindowParameters uiWindow)
        {
            return new UIWindowParameters(uiWindow.Location.FromFile(), uiWindow.Size.FromFile(), uiWindow.WindowState);
        }

        /// <summary>
        /// Stores the gesture's key as its integer value and splits the modifier flags into four
        /// booleans. A Ctrl+Shift gesture is written with Ctrl and Shift true and Alt and Win
        /// false.
        /// </summary>
        public static FileV3HotkeyInfo ToFileV3(this KeyValuePair<PdHotkeyType, Se7enRedLines.UI.HotkeyInfo> pair)
        {
            var hotkeyInfo = pair.Value;
            var gesture = hotkeyInfo.KeyGesture;

            return new FileV3HotkeyInfo(
                pair.Key.ToFileV3(),
                hotkeyInfo.Name, 
                (int)gesture.Key,
                gesture.Modifiers.HasFlag(ModifierKeys.Alt),
                gesture.Modifiers.HasFlag(ModifierKeys.Control),
                gesture.Modifiers.HasFlag(ModifierKeys.Shift),
                gesture.Modifiers.HasFlag(ModifierKeys.Windows)
                );
        }

        /// <summary>
        /// Starts from None and ORs in one flag per true boolean, then casts the stored integer
        /// back to Key. WPF's KeyGesture constructor throws NotSupportedException for combinations
        /// it treats as invalid, such as a letter key with no modifier, and nothing here catches
        /// that.
        /// </summary>
        public static KeyValuePair<PdHotkeyType, Se7enRedLines.UI.HotkeyInfo> FromFile(this FileV3HotkeyInfo hotkey)
        {
            var modifiers = ModifierKeys.None;
            if (hotkey.Alt)
            {
                modifiers |= ModifierKeys.Alt;
            }
            if (hotkey.Ctrl)
            {
                modifiers |= ModifierKeys.Control;
            }
            if (hotkey.Shift)
            {
                modifiers |= ModifierKeys.Shift;
            }
            if (hotkey.Win)
            {
                modifiers |= ModifierKeys.Windows;
            }

            var keyGesture = new KeyGesture((Key)hotkey.Key, modifiers);

            return new KeyValuePair<PdHotkeyType, Se7enRedLines.UI.HotkeyInfo>(hotkey.Type.FromFile(), 
                new Se7enRedLines.UI.HotkeyInfo(hotkey.Name, keyGesture));
        }

        /// <summary>
        /// A name-by-name switch over the six hotkey types. A type without a case cannot be saved
        /// and throws NotSupportedException.
        /// </summary>
        public static FileV3HotkeyType ToFileV3(this PdHotkeyType type)
        {
            switch (type)
            {
                case PdHotkeyType.RecordingStartStop:
                    return FileV3HotkeyType.RecordingStartStop;
                case PdHotkeyType.CaptureActiveMonitor:
                    return FileV3HotkeyType.CaptureActiveMonitor;
                case PdHotkeyType.CaptureActiveWindow:
                    return FileV3HotkeyType.CaptureActiveWindow;
                case PdHotkeyType.CaptureRegion:
                    return FileV3HotkeyType.CaptureRegion;
                case PdHotkeyType.SwitchRegionMode:
                    return FileV3HotkeyType.SwitchRegionMode;
                case PdHotkeyType.AddNewLink:
                    return FileV3HotkeyType.AddNewLink;
                default:
                    throw new NotSupportedException("Unsupported type: " + type);
            }
        }

        public static PdHotkeyType FromFile(this FileV3HotkeyType type)
        {
            switch (type)
            {
                case FileV3HotkeyType.RecordingStartStop:
                    return PdHotkeyType.RecordingStartStop;
                case FileV3HotkeyType.CaptureActiveMonitor:
                    return PdHotkeyType.CaptureActiveMonitor;
                case FileV3HotkeyType.CaptureActiveWindow:
                    return PdHotkeyType.CaptureActiveWindow;
                case FileV3HotkeyType.CaptureRegion:
                    return PdHotkeyType.CaptureRegion;
                case FileV3HotkeyType.SwitchRegionMode:
                    return PdHotkeyType.SwitchRegionMode;
                case FileV3HotkeyType.AddNewLink:
                    return PdHotkeyType.AddNewLink;
                default:
                    throw new NotSupportedException("Unsupported type: " + type);
            }
        }

        /// <summary>
        /// Six capture types map by name. A new one needs a case both here and in FromFile below.
        /// </summary>
        public static FileV3CaptureType ToFileV3(this CaptureType captureType)
        {
            switch (captureType)
            {
                case CaptureType.Fullscreen:
                    return FileV3CaptureType.Fullscreen;
                case CaptureType.ActiveMonitor:
                    return FileV3CaptureType.ActiveMonitor;
                case CaptureType.Monitor:
                    return FileV3CaptureType.Monitor;
                case CaptureType.ActiveWindow:
                    return FileV3CaptureType.ActiveWindow;
                case CaptureType.Window:
                    return FileV3CaptureType.Window;
                case CaptureType.Region:
                    return FileV3CaptureType.Region;
                default:
                    throw new NotSupportedException("Unsupported captureType: " + captureType);
            }
        }

        public static CaptureType FromFile(this FileV3CaptureType captureType)
        {
            switch (captureType)
            {
                case FileV3CaptureType.Fullscreen:
                    return CaptureType.Fullscreen;
                case FileV3CaptureType.ActiveMonitor:
                    return CaptureType.ActiveMonitor;
                case FileV3CaptureType.Monitor:
                    return CaptureType.Monitor;
                case FileV3CaptureType.ActiveWindow:
                    return CaptureType.ActiveWindow;
                case FileV3CaptureType.Window:
                    return CaptureType.Window;
                case FileV3CaptureType.Region:
                    return CaptureType.Region;
                default:
                    throw new NotSupportedException("Unsupported captureType: " + captureType);
            }
        }

        /// <summary>
        /// Copies the checked flag and the value as they are; the value itself is not converted.
        /// </summary>
        public static FileV3OptionEntry<T> ToFileV3<T>(this OptionEntry<T> option)
        {
            return new FileV3OptionEntry<T>(option.IsChecked, option.Value);
        }

        /// <summary>
        /// Either option or fallback must be non-null. If option is present it is copied and
        /// fallback is ignored. If option is null, fallback is called. If both are null,
        /// ArgumentException names the fallback parameter.
        /// </summary>
        public static OptionEntry<T> FromFile<T>(this FileV3OptionEntry<T> option, Func<OptionEntry<T>> fallback = null)
        {
            if (option == null && fallback == null)
            {
                throw new ArgumentException("fallback need to be specified when options is null", "fallback");
            }

            if (option != null)
            {
                return new OptionEntry<T>(option.IsChecked, option.Value);
            }
            return fallback();
        }

        public static FileV3OptionEntry<T1, T2> ToFileV3<T1, T2>(this OptionEntry<T1, T2> option)
        {
            return new FileV3OptionEntry<T1, T2>(option.IsChecked, option.Value1, option.Value2);
        }

        public static OptionEntry<T1, T2> FromFile<T1, T2>(this FileV3OptionEntry<T1, T2> option)
        {
            // No null handling, so a null entry throws NullReferenceException.
            return new OptionEntry<T1, T2>(option.IsChecked, option.Value1, option.Value2);
        }

        /// <summary>
        /// Three modifier modes map by name, and any other value throws NotSupportedException.
        /// </summary>
        public static FileV3CaptureMouseModifierType ToFileV3(this CaptureMouseModifierType modifierType)
        {
            switch (modifierType)
            {
                case CaptureMouseModifierType.CaptureAlways:
                    return FileV3CaptureMouseModifierType.CaptureAlways;
                case CaptureMouseModifierType.CaptureWhenKeyPressed:
                    return FileV3CaptureMouseModifierType.CaptureWhenKeyPressed;
                case CaptureMouseModifierType.NotCaptureWhenKeyPressed:
                    return FileV3CaptureMouseModifierType.NotCaptureWhenKeyPressed;
                default:
                    throw new NotSupportedException("Unsupported captureType: " + modifierType);
            }
        }

        public static CaptureMouseModifierType FromFile(this FileV3CaptureMouseModifierType modifierType)
        {
            switch (modifierType)
            {
                case FileV3CaptureMouseModifierType.CaptureAlways:
                    return CaptureMouseModifierType.CaptureAlways;
                case FileV3CaptureMouseModifierType.CaptureWhenKeyPressed:
                    return CaptureMouseModifierType.CaptureWhenKeyPressed;
                case FileV3CaptureMouseModifierType.NotCaptureWhenKeyPressed:
                    return CaptureMouseModifierType.NotCaptureWhenKeyPressed;
                default:
                    throw new NotSupportedException("Unsupported captureType: " + modifierType);
            }
        }

        #endregion //AppData, Options

        #region Options, Common

        public static FileV3OAuthToken ToFileV3(this OAuthToken token)
        {
            // Secret and Value are copied unchanged in both directions.
            return new FileV3OAuthToken(token.Secret, token.Value);
        }

        public static OAuthToken FromFile(this FileV3OAuthToken token)
        {
            return new OAuthToken(token.Secret, token.Value);
        }

        public static FileV3ImageFormat ToFileV3(this ImageFormat imageFormat)
        {
            // ImageFormat is a class, not an enum, so Equals compares it against the three
            // built-in formats. Any other format, such as Gif, throws NotSupportedException.
            if (Equals(imageFormat, ImageFormat.Bmp))
            {
                return FileV3ImageFormat.Bmp;
            }
            if (Equals(imageFormat, ImageFormat.Jpeg))
            {
                return FileV3ImageFormat.Jpeg;
            }
            if (Equals(imageFormat, ImageFormat.Png))
            {
                return FileV3ImageFormat.Png;
            }
            throw new NotSupportedException("Unsupported image format: " + imageFormat);
        }

        public static ImageFormat FromFile(this FileV3ImageFormat imageFormat)
        {
            switch (imageFormat)
            {
                case FileV3ImageFormat.Bmp:
                    return ImageFormat.Bmp;
                case FileV3ImageFormat.Jpeg:
                    return ImageFormat.Jpeg;
                case FileV3ImageFormat.Png:
                    return ImageFormat.Png;
                default:
                    throw new NotSupportedException("Unsupported image format: " + imageFormat);
            }
        }

        public static FileV3ImageQuality ToFileV3(this ImageQuality imageQuality)
        {
            // Five quality levels map by name, so the live and file enums may number them
            // differently.
            switch (imageQuality)
            {
                case ImageQuality.None:
                    return FileV3ImageQuality.None;
                case ImageQuality.Low:
                    return FileV3ImageQuality.Low;
                case ImageQuality.Average:
                    return FileV3ImageQuality.Average;
                case ImageQuality.High:
                    return FileV3ImageQuality.High;
                case ImageQuality.Best:
                    return FileV3ImageQuality.Best;
                default:
                    throw new NotSupportedException("Unsupported image quality: " + imageQuality);
            }
        }

        public static ImageQuality FromFile(this FileV3ImageQuality imageQuality)
        {
            switch (imageQuality)
            {
                case FileV3ImageQuality.None:
                    return ImageQuality.None;
                case FileV3ImageQuality.Low:
                    return ImageQuality.Low;
                case FileV3ImageQuality.Average:
                    return ImageQuality.Average;
                case FileV3ImageQuality.High:
                    return ImageQuality.High;
                case FileV3ImageQuality.Best:
                    return ImageQuality.Best;
                default:
                    throw new NotSupportedException("Unsupported image quality: " + imageQuality);
            }
        }

        #endregion //Options, Common

        #region Manual Package

        /// <summary>
        /// A package holds a manual and its articles. Both are mapped against package.RootDir, so
        /// every path inside is relative to the package folder. Metadata takes the manual's Title.
        /// </summary>
        public static DocumentFileV3ManualPackage ToFileV3(this DocumentManualPackage package)
        {
            var manual = package.Manual.ToFileV3(package.RootDir);

            var articles = package.Articles.Select(a => a.ToFileV3(package.RootDir)).ToArray();

            return new DocumentFileV3ManualPackage(manual, articles, package.Metadata.ToFileV3(package.Manual.Title), 
                package.RootDir);
        }

        /// <summary>
        /// Manual and article references are rejoined with the package's RootDir. Metadata gets a
        /// null path, as for manuals and workspaces.
        /// </summary>
        public static DocumentManualPackage FromFile(this DocumentFileV3ManualPackage package)
        {
            var manual = package.Manual.FromFile(package.RootDir);

            var articles = package.Articles.Select(a => a.FromFile(package.RootDir)).ToArray();

            return new DocumentManualPackage(manual,
                articles,
                DocumentFileTransformer.FromFile(package.Metadata, null),
                package.RootDir);
        }

        public static DocumentFileV3PackageItemReference ToFileV3(this DocumentPackageItemReference manualRef, string rootDir)
        {
            // Stores only the title and a path relative to rootDir.
            return new DocumentFileV3PackageItemReference(manualRef.Title, manualRef.Path.GetRelativePathToDir(rootDir));
        }

        public static DocumentPackageItemReference FromFile(this DocumentFileV3PackageItemReference manualRef, string rootDir)
        {
            return new DocumentPackageItemReference(manualRef.Title, Path.Combine(rootDir, manualRef.Path));
        }

        #endregion //Manual Package
    }
}
