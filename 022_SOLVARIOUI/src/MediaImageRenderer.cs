/*
 * Renders a media image by reading the source file into memory and decoding it with WPF. It draws
 * the bitmap, then each of the media's drawings on top, into one visual, and rasterises that at
 * the source pixel size. The public overloads either write the encoded result to a destination
 * file or return its bytes, with or without a cancellation token. They all share the protected
 * core, which re-encodes directly when scale is 1 and quality is 100, and otherwise passes the
 * pixels through ImageProcessor to resize, set quality and convert format. Cancellation is checked
 * between the stages, so a cancelled token raises OperationCanceledException rather than returning
 * a partial result.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageProcessor;
using SOLVARIO.Capturing;
using SOLVARIO.Common.Data;
using SOLVARIO.UI.Data;
using Size = System.Drawing.Size;

namespace SOLVARIO.UI
{
    public class MediaImageRenderer
    {
        /// <summary>
        /// 렌더링 한다
        /// </summary>
        public static RenderedImage Render(DocumentArticleMediaImage media, string destination, int quality = 100, double scale = 1)
        {
            // CancellationToken.None can never be cancelled, so the checks inside rendering never
            // throw here.
            return Render(media, destination, CancellationToken.None, quality, scale);
        }

        /// <summary>
        /// 렌더링 한다
        /// </summary>
        public static RenderedImage Render(DocumentArticleMediaImage media, string destination,
            CancellationToken cancellationToken,
            int quality = 100,
            double scale = 1)
        {
            // The whole source file is read into memory before decoding starts.
            using (var sourceStream = new MemoryStream(File.ReadAllBytes(media.MediaPath)))
            using (var outStream = new MemoryStream())
            {
                var size = Render(media, quality, scale, sourceStream, outStream, cancellationToken);
                // The file is written only after rendering has succeeded, and File.WriteAllBytes
                // replaces any existing file at destination.
                File.WriteAllBytes(destination, outStream.ToArray());
                return new RenderedImage(destination, scale, quality, size.Width, size.Height);
            }

        }

        /// <summary>
        /// 렌더링 한다
        /// </summary>
        public static RenderedImage Render(DocumentArticleMediaImage media, int quality = 100, double scale = 1)
        {
            return Render(media, CancellationToken.None, quality, scale);
        }

        /// <summary>
        /// 렌더링 한다
        /// </summary>
        public static RenderedImage Render(DocumentArticleMediaImage media, CancellationToken cancellationToken, int quality = 100, double scale = 1)
        {
            using (var sourceStream = new MemoryStream(File.ReadAllBytes(media.MediaPath)))
            using (var outStream = new MemoryStream())
            {
                var size = Render(media, quality, scale, sourceStream, outStream, cancellationToken);
                return new RenderedImage(outStream.ToArray(), scale, quality, size.Width, size.Height);
            }
        }

        protected static Size Render(DocumentArticleMediaImage media, int quality, double scale,
            MemoryStream sourceStream,
            MemoryStream outStream,
            CancellationToken cancellationToken)
        {
            // The check runs after each costly stage and throws OperationCanceledException once
            // cancellation is requested.
            Action throwCancel = () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            };

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad decodes the full image into memory during EndInit. This is why the stream can
            // be detached at the end while the bitmap is still drawn into the output.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.DelayCreation;
            // binding 으로 넣게 되면..
            bitmap.StreamSource = sourceStream;
            bitmap.EndInit();
            throwCancel();

            var drawVisual = new DrawingVisual();
            // The rect is in drawing units and equals the pixel size. With the 96 DPI target
            // below, the source fills the output exactly.
            var rect = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
            RenderTargetBitmap result;

            using (var context = drawVisual.RenderOpen())
            {
                context.DrawImage(bitmap, rect);
                throwCancel();

                // Drawings are drawn in list order after the base image, so later ones are painted
                // over earlier ones.
                foreach (var item in media.Drawings)
                {
                    var resolved = UIMediaTransformer.ToUIMediaDrawing(item);
                    // Drawings that implement IMediaImageSourceSupport receive the decoded source
                    // bitmap before they are drawn.
                    if (resolved is IMediaImageSourceSupport)
                    {
                        ((IMediaImageSourceSupport)resolved).ImageSource = bitmap;
                    }
                    throwCancel();

                    resolved.DrawToContext(context);
                    throwCancel();
                }
            }

            // Renders at 96 DPI so that one drawing unit maps to one pixel and the output size matches the input's pixel size.
            result = new RenderTargetBitmap(bitmap.PixelWidth, bitmap.PixelHeight, 96, 96, PixelFormats.Default);
            result.Render(drawVisual);
            throwCancel();

            // Example: a 333 x 600 result at scale 0.5 gives 166.5 x 300, and Math.Round rounds
            // half to even, giving 166 x 300. At scale 1 this is the pixel size.
            var scaledSize = new Size((int)Math.Round(result.PixelWidth * scale), (int)Math.Round(result.PixelHeight * scale));

            // Only the exact pair scale 1 and quality 100 skips ImageProcessor and encodes the
            // frame with the media format's WPF encoder.
            if (scale == 1 && quality == 100)
            {
                var encoder = media.ImageFormat.ToBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(result));
                encoder.Save(outStream);
            }
            else
            {
                var bytes = result.ToBytes();
                using (var bytesBackupdStream = new MemoryStream())
                {
                    bytesBackupdStream.Write(bytes, 0, bytes.Length);
                    throwCancel();

                    using (var factory = new ImageFactory(true))
                    {
                        // A quality other than 100 is accepted only for JPEG. The check runs after
                        // rasterising, so other formats throw NotSupportedException at this point.
                        // Scale alone works with any format.
                        if (quality != 100)
                        {
                            if (!Equals(media.ImageFormat, ImageFormat.Jpeg))
                            {
                                throw new NotSupportedException("Quality parameter only supporter with ImageFormat.Jpeg");
                            }
                        }

                        factory.Load(bytesBackupdStream)
                               .Format(media.ImageFormat.ToIPFormat())
                               .Quality(quality)
                               .Resize(scaledSize)
                               .Save(outStream);
                        throwCancel();
                    }
                }
            }

            // Detaches the source stream from the bitmap before the callers' using blocks dispose
            // it.
            bitmap.StreamSource = null;
            return scaledSize;
        }
    }
}
