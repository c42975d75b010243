using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Provide a central folder that can be used to cache image files on the local system
	/// for the next iteration.  If this is not desired, clear the cache folder.  The cache
	/// is preserved intentionally between iterations.
	/// </summary>
	public class ImageCache
	{
		static string _cacheFolderName;
		static ImageCache()
		{
			_cacheFolderName = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)
				+ @"\nextgen_imagecache";
		}

		/// <summary>
		/// Use the call to GetCacheFileName(string fileName), in cases where the relative path is not sufficient to pick your image from the cache.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static string GetCacheFileName(string fileName)
		{
			return _cacheFolderName + @"\" + fileName;
		}

		/// <summary>
		/// Utility to help create a unique cache image name from any file within the project.
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		public static string GetCacheFileName(Uri uri)
		{
			// The name is the SHA-256 of the URI's text in hex, so it stays the same in every run.
			FileInfo info = new FileInfo(uri.AbsolutePath);
			using (SHA256 sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(uri.AbsoluteUri));
				return _cacheFolderName + @"\" + BitConverter.ToString(hash).Replace("-", "") + info.Extension;
			}
		}

		/// <summary>
		/// Externally creates the cache folder if it doesn't already exist.  Could be referenced in e.g. a startup routine,
		/// although this is not necessary as it would be included in the calls that save images to the cache.
		/// </summary>
		public static void CreateCacheFolder()
		{
			DirectoryInfo info = new DirectoryInfo(_cacheFolderName);
			if (!info.Exists)
			{
				info.Create();
			}
		}

		/// <summary>
		/// Removes the entire cache.
		/// </summary>
		public static void ClearCache()
		{
			DirectoryInfo info = new DirectoryInfo(_cacheFolderName);
			if (info.Exists)
			{
				try
				{
					info.Delete(true);
				}
				catch (Exception)
				{
					// nothing
				}
			}
		}
    } // class ImageCache
}
