/*
 * Turns a Uri or string into an image. Plain files load directly, and http images come from a disk
 * cache file when one exists. Otherwise a background thread downloads the file to the cache path
 * and hands the loaded bitmap to SetFinalImageSource, while null is returned meanwhile.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// WebDownloadImage downloads an image or uses a cached version of an image from the local disk.
    /// </summary>
    public class WebDownloadImage : DelayLoadedImage
    {
        private String _downloadTargetFileName;
        private System.Windows.Media.ImageSource _downloadFailedImageSource;

        #region DelayLoadedImage implementation

        protected override System.Windows.Media.ImageSource CreateImageSource(object imageSource, DelayImageLoadOptions loadOptions)
        {
            // First check if we got an Uri or a string
            Uri uri = imageSource as Uri;
            if (uri != null)
                return LoadImageFromUri(uri);

            String file = imageSource as String;
            if (file != null)
            {
                try
                {
                    // A string that is not an absolute URI throws UriFormatException here and is
                    // then treated as a file path.
                    uri = new Uri(file);
                    return LoadImageFromUri(uri);
                }
                catch (UriFormatException)
                {
                }
                return LoadImageFromFile(file);
            }
            return null;
        }

        #endregion

        #region Private methods

        private BitmapSource LoadImageFromUri(Uri uri)
        {
            // URIs that fail the well-formed or scheme test are loaded from their original string
            // as files, bypassing the cache.
            if (!uri.IsWellFormedOriginalString() ||
                uri.GetLeftPart(UriPartial.Scheme).ToLowerInvariant() != "http://")
                return LoadImageFromFile(uri.OriginalString);

            String cacheFile = ImageCache.GetCacheFileName(uri);

            FileInfo fileInfo = new FileInfo(cacheFile);
            if (fileInfo.Exists)
            {
                return LoadImageFromFile(cacheFile);
            }
            else
            {
                InitWebDownload(uri, cacheFile);
            }
            return null;
        }

        private BitmapSource LoadImageFromFile(String file)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // new Uri needs an absolute path or URI here.
            bitmapImage.UriSource = new Uri(file);
            bitmapImage.EndInit();
            return bitmapImage;
        }

        private void InitWebDownload(Uri uri, String cacheFile)
        {
            // The target path and the failure image (read here, on the UI thread) reach the download
            // thread through these fields, and a new thread is started for each download.
            _downloadTargetFileName = cacheFile;
            _downloadFailedImageSource = LoadFailedImageSource;
            Thread t = new Thread(new ParameterizedThreadStart(DownloadFileAsync));
            t.Start(uri);
        }

        private void DownloadFileAsync(object uri)
        {
            WebClient req = new WebClient();
            try
            {
                ImageCache.CreateCacheFolder();
                req.DownloadFile(uri as Uri, _downloadTargetFileName);

                BitmapSource source = LoadImageFromFile(_downloadTargetFileName);
                source.Freeze();
                SetFinalImageSource(source);
            }
            catch (WebException)
            {
                // Only WebException is caught; on it the UI thread shows LoadFailedImageSource
                // instead of a downloaded bitmap.
                SetFinalImageSource(_downloadFailedImageSource);
            }

        }
        #endregion
    }
}
