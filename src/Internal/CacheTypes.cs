using System;

namespace Braveren.AppFramework.WPF.Internal
{
	/// <summary>
	/// A cache that makes data for a source off the calling thread and hands it to a target.
	/// </summary>
	public interface ICache
	{
		/// <summary>
		/// Starts making the data and returns at once with the request, or null when no request
		/// can be made for the source. The data reaches target.Create on a worker thread.
		/// </summary>
		ICacheRequest RequestDataAsync(object source, ICacheDataTarget target, ThumbnailProperties properties, CacheRequestPriority priority, CacheOptions options, object state);
	}

	/// <summary>
	/// One request made of an ICache.
	/// </summary>
	public interface ICacheRequest
	{
		CacheRequestState State { get; }

		/// <summary>
		/// True when the data was handed to the target before RequestDataAsync returned.
		/// </summary>
		bool CompletedSynchronously { get; }

		/// <summary>
		/// Raised, with the request as sender, when State changes.
		/// </summary>
		event EventHandler<CacheRequestStateEventArgs> StateChanged;

		void Cancel();
	}

	/// <summary>
	/// What receives the data of a request.
	/// </summary>
	public interface ICacheDataTarget
	{
		/// <summary>
		/// Receives the pixels; bufferDesc is a ThumbnailBufferDescription.
		/// </summary>
		bool Create(ICacheRequest request, byte[] pixels, object bufferDesc);
	}

	public enum CacheItemCreationHints
	{
		BufferOnly
	}

	public enum CacheRequestState
	{
		Pending,
		Completed,
		Cancelled,
		Error
	}

	public enum CacheRequestPriority
	{
		Now
	}

	[Flags]
	public enum CacheOptions
	{
		Expedited = 1,
		CacheBufferOnly = 2
	}

	public class CacheRequestStateEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The size asked of a thumbnail: it fits Width x Height, keeping the image's proportions
	/// when KeepAspectRatio is set.
	/// </summary>
	public class ThumbnailProperties
	{
		public ThumbnailProperties(int width, int height, bool keepAspectRatio)
		{
			Width = width;
			Height = height;
			KeepAspectRatio = keepAspectRatio;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool KeepAspectRatio { get; private set; }
	}

	/// <summary>
	/// The layout of a delivered pixel buffer.
	/// </summary>
	public class ThumbnailBufferDescription
	{
		public ThumbnailBufferDescription(int pixelWidth, int pixelHeight, int bitsPerPixel, int stride)
		{
			PixelWidth = pixelWidth;
			PixelHeight = pixelHeight;
			BitsPerPixel = bitsPerPixel;
			Stride = stride;
		}

		public int PixelWidth { get; private set; }
		public int PixelHeight { get; private set; }
		public int BitsPerPixel { get; private set; }
		public int Stride { get; private set; }

		public int BufferSize
		{
			get { return Stride * PixelHeight; }
		}
	}
}
