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
            string folder = ImageCache.GetCacheFileName("");
            string name = ImageCache.GetCacheFileName(new Uri("http://example.com/images/photo.jpg"));

            Assert.StartsWith(folder, name);
            Assert.EndsWith(".jpg", name);
            Assert.Equal(name, ImageCache.GetCacheFileName(new Uri("http://example.com/images/photo.jpg")));
            Assert.NotEqual(name, ImageCache.GetCacheFileName(new Uri("http://example.com/images/other.jpg")));
        }
    }
}
