using System;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.AppFramework.WPF.Internal
{
	/// <summary>
	/// The process-wide caches.
	/// </summary>
	public static class Caches
	{
		public static readonly ICache ThumbnailCache = new ImageFileThumbnailCache();
	}

	/// <summary>
	/// Makes thumbnails of image files: each request decodes its file at the requested size on a
	/// thread-pool thread and hands the Bgr32 pixels to the target. RequestDataAsync never waits
	/// for that thread, so a caller may hold a lock that its Create takes.
	/// </summary>
	internal class ImageFileThumbnailCache : ICache
	{
		public ICacheRequest RequestDataAsync(object source, ICacheDataTarget target, ThumbnailProperties properties, CacheRequestPriority priority, CacheOptions options, object state)
		{
			string file = source as string;
			if (file == null)
				return null;

			ThumbnailRequest request = new ThumbnailRequest();
			ThreadPool.QueueUserWorkItem(delegate { request.Run(file, target, properties); });
			return request;
		}

		private class ThumbnailRequest : ICacheRequest
		{
			private readonly object m_Lock = new object();
			private volatile CacheRequestState m_State = CacheRequestState.Pending;

			public CacheRequestState State
			{
				get { return m_State; }
			}

			public bool CompletedSynchronously
			{
				get { return false; }
			}

			public event EventHandler<CacheRequestStateEventArgs> StateChanged;

			public void Cancel()
			{
				SetState(CacheRequestState.Cancelled);
			}

			public void Run(string file, ICacheDataTarget target, ThumbnailProperties properties)
			{
				try
				{
					BitmapSource thumbnail = new FormatConvertedBitmap(Decode(file, properties), PixelFormats.Bgr32, null, 0);
					int stride = thumbnail.PixelWidth * 4;
					byte[] pixels = new byte[stride * thumbnail.PixelHeight];
					thumbnail.CopyPixels(pixels, stride, 0);

					if (m_State != CacheRequestState.Pending)
						return;
					target.Create(this, pixels, new ThumbnailBufferDescription(thumbnail.PixelWidth, thumbnail.PixelHeight, 32, stride));
					SetState(CacheRequestState.Completed);
				}
				catch (Exception)
				{
					// A missing, locked or undecodable file
					SetState(CacheRequestState.Error);
				}
			}

			/// <summary>
			/// Reads the image's size from its header, then decodes it straight at the size that
			/// fits the requested one.
			/// </summary>
			private static BitmapSource Decode(string file, ThumbnailProperties properties)
			{
				int width, height;
				using (FileStream stream = File.OpenRead(file))
				{
					BitmapFrame frame = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.None).Frames[0];
					width = frame.PixelWidth;
					height = frame.PixelHeight;
				}
				double scaleX = (double)properties.Width / width;
				double scaleY = (double)properties.Height / height;
				if (properties.KeepAspectRatio)
					scaleX = scaleY = Math.Min(scaleX, scaleY);

				BitmapImage image = new BitmapImage();
				using (FileStream stream = File.OpenRead(file))
				{
					image.BeginInit();
					image.StreamSource = stream;
					image.CacheOption = BitmapCacheOption.OnLoad;
					image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
					image.DecodePixelWidth = Math.Max(1, (int)Math.Round(width * scaleX));
					image.DecodePixelHeight = Math.Max(1, (int)Math.Round(height * scaleY));
					image.EndInit();
				}
				return image;
			}

			/// <summary>
			/// Leaves Pending once, then tells the listeners.
			/// </summary>
			private void SetState(CacheRequestState state)
			{
				lock (m_Lock)
				{
					if (m_State != CacheRequestState.Pending)
						return;
					m_State = state;
				}

				EventHandler<CacheRequestStateEventArgs> handler = StateChanged;
				if (handler != null)
					handler(this, new CacheRequestStateEventArgs());
			}
		}
	}
}
