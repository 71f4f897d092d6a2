// Stand-in of the Windows Phone runtime's bitmaps, written from this app's calls: downloads go over HTTP
// with the machine's proxy settings, SkiaSharp decodes, scales and encodes.
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// SkiaSharp does the bitmaps' work: a BitmapImage downloads in the background and sets the
    /// shared Bitmap on the UI thread, which WriteableBitmap reuses and SaveJpeg scales.
    /// </summary>
    public enum BitmapCreateOptions { None, IgnoreImageCache }

    public class BitmapSource : ImageSource
    {
        internal SKBitmap Bitmap;

        public int PixelWidth => Bitmap == null ? 0 : Bitmap.Width;
        public int PixelHeight => Bitmap == null ? 0 : Bitmap.Height;

        public void SetSource(Stream streamSource)
        {
            Bitmap = SKBitmap.Decode(streamSource) ?? throw new NotSupportedException("Not a picture");
        }
    }

    public class BitmapImage : BitmapSource
    {
        static readonly HttpClient Http = new HttpClient();

        public BitmapImage()
        {
        }

        // Downloads and decodes the picture; the outcome is raised on the UI thread.
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            Dispatcher ui = Deployment.Current.Dispatcher;
            Http.GetByteArrayAsync(uriSource).ContinueWith(download =>
            {
                SKBitmap bitmap = download.IsCompletedSuccessfully ? SKBitmap.Decode(download.Result) : null;
                ui.BeginInvoke(() =>
                {
                    if (bitmap == null)
                    {
                        ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs());
                        return;
                    }
                    Bitmap = bitmap;
                    DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(100));
                });
            }, TaskScheduler.Default);
        }

        public Uri UriSource { get; private set; }
        /// <summary>
        /// Stored but never read in this stub, unlike the platform, where IgnoreImageCache bypasses
        /// its image cache.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        internal DownloadProgressEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; private set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            Bitmap = source.Bitmap;
        }
    }

    public static class Extensions
    {
        // Writes the bitmap scaled to the target size as a JPEG of the given quality.
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (SKBitmap scaled = bitmap.Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
                scaled.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}
