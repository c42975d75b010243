/*
 * Checks ImageCache.GetCacheFileName: one stable name per URI, distinct for different URIs, under
 * the cache folder and keeping the URI's extension.
 */
using System;
using Braveren.AppFramework.WPF;
using Xunit;

namespace AfWPFTools.Tests
{
    public class ImageCacheTests
    {
        [Fact]
        public void GivesOneCacheFileNamePerUriInsideTheCacheFolder()
        {
            // This result serves as the prefix that the URI-based name is checked against.
            string folder = ImageCache.GetCacheFileName("");
            string name = ImageCache.GetCacheFileName(new Uri("http://example.com/images/photo.jpg"));

            Assert.StartsWith(folder, name);
            Assert.EndsWith(".jpg", name);
            Assert.Equal(name, ImageCache.GetCacheFileName(new Uri("http://example.com/images/photo.jpg")));
            Assert.NotEqual(name, ImageCache.GetCacheFileName(new Uri("http://example.com/images/other.jpg")));
        }

        /// <summary>
        /// Pins the name for one URI to a fixed literal, so any change to how names are formed
        /// fails this test.
        /// </summary>
        [Fact]
        public void GivesTheSameCacheFileNameInEveryRun()
        {
            // A file cached by an earlier run is found again only under the very same name.
            Assert.Equal(ImageCache.GetCacheFileName("796ACA29693064DB402ADDD08D82D6E6832369F66210C10B4D9A4A588AB253F9.jpg"),
                ImageCache.GetCacheFileName(new Uri("http://example.com/images/photo.jpg")));
        }
    }
}
