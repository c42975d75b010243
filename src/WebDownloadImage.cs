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
                    // then treated as a file path, relative ones to the current directory.
                    uri = new Uri(file);
                    return LoadImageFromUri(uri);
                }
                catch (UriFormatException)
                {
                }
                return LoadImageFromFile(Path.GetFullPath(file));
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
            // The target path and the failure image (read here, on the UI thread) are handed to
            // the download thread, and a new thread is started for each download.
            System.Windows.Media.ImageSource failedImageSource = LoadFailedImageSource;
            Thread t = new Thread(() => DownloadFileAsync(uri, cacheFile, failedImageSource));
            t.Start();
        }

        private void DownloadFileAsync(Uri uri, String downloadTargetFileName, System.Windows.Media.ImageSource downloadFailedImageSource)
        {
            WebClient req = new WebClient();
            try
            {
                ImageCache.CreateCacheFolder();
                req.DownloadFile(uri, downloadTargetFileName);

                BitmapSource source = LoadImageFromFile(downloadTargetFileName);
                source.Freeze();
                SetFinalImageSource(source);
            }
            catch (Exception e)
            {
                // On any failure the UI thread shows LoadFailedImageSource instead of a downloaded
                // bitmap. WebClient removes a file it failed to download; a file left by a failed
                // write or load is removed here where it can be, so the cache does not reuse it.
                if (!(e is WebException))
                {
                    try
                    {
                        File.Delete(downloadTargetFileName);
                    }
                    catch (Exception)
                    {
                        // still open or locked
                    }
                }
                SetFinalImageSource(downloadFailedImageSource);
            }

        }
        #endregion
    }
}
