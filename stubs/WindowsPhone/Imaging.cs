// Stand-in for the phone's bitmaps (System.Windows.Media.Imaging) and its SaveJpeg extension,
// decoding, scaling and encoding for real through SkiaSharp.
using System;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal int[] Argb = new int[0];
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            using (SKBitmap bitmap = SKBitmap.Decode(streamSource) ?? throw new ArgumentException("Not a picture"))
            {
                PixelWidth = bitmap.Width;
                PixelHeight = bitmap.Height;
                Argb = bitmap.Pixels.Select(c => (int)(uint)c).ToArray();
            }
        }
    }

    // Made from a URI it keeps UriSource and decodes nothing.
    public sealed class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; set; }

        public BitmapImage() { }

        /// <summary>
        /// PixelWidth and PixelHeight stay 0 here. Silverlight would load the image from the URI
        /// and fill them in once it had opened.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            Argb = (int[])source.Argb.Clone();
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Argb = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels => Argb;
    }

    public static class Extensions
    {
        // Scales the bitmap to the size given and writes it as a JPEG.
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var source = new SKBitmap(new SKImageInfo(bitmap.PixelWidth, bitmap.PixelHeight, SKColorType.Bgra8888, SKAlphaType.Unpremul)))
            {
                source.Pixels = bitmap.Pixels.Select(p => (SKColor)(uint)p).ToArray();
                using (SKBitmap scaled = source.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
                using (SKData data = scaled.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    data.SaveTo(targetStream);
                }
            }
        }
    }
}
