using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows;

using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Internal;
using System.Collections.Generic;


namespace Braveren.AppFramework.WPF
{
    public class DelayLoadedThumbnail : DelayLoadedImage, ICacheDataTarget
    {
        /// <summary>
        /// Thumbnail size in pixels asked of the cache; both default to 64 and are read only when
        /// CreateImageSource makes a new request, so changing them does not refetch an image
        /// already shown.
        /// </summary>
        public static readonly DependencyProperty ThumbnailWidthProperty;
        public static readonly DependencyProperty ThumbnailHeightProperty;

        /// <summary>
        /// One cache for every instance, taken from Caches.ThumbnailCache in the static
        /// constructor.
        /// </summary>
        private static ICache _thumbnailCache;

        #region Private Data

        /// <summary>
        /// Guards _latestRequest between CreateImageSource, which assigns it, and the Create
        /// callbacks, which compare against it.
        /// </summary>
        private object              _asyncRequestLock = new object();
        /// <summary>
        /// Last bitmap built by Create; CreateImageSource returns it for a reload or for a request
        /// that completed during the call.
        /// </summary>
        private BitmapSource        _bitmapSource;
        private ICacheRequest       _latestRequest;
        /// <summary>
        /// Requests still in flight from the last load, cancelled and cleared at the start of the
        /// next CreateImageSource.
        /// </summary>
        private List<ICacheRequest> _pendingRequests = new List<ICacheRequest>();

        #endregion

        #region External Methods
        [DllImport("gdi32.dll")]
        public static extern int DeleteObject(IntPtr hObject);
        #endregion

        static DelayLoadedThumbnail()
        {
            ThumbnailWidthProperty = DependencyProperty.Register("ThumbnailWidth", typeof(int), typeof(DelayLoadedThumbnail),
                                             new PropertyMetadata(64,new PropertyChangedCallback(OnThumbnailWidthPropertyChanged)));
            ThumbnailHeightProperty = DependencyProperty.Register("ThumbnailHeight", typeof(int), typeof(DelayLoadedThumbnail),
                                             new PropertyMetadata(64,new PropertyChangedCallback(OnThumbnailHeightPropertyChanged)));

            _thumbnailCache = Caches.ThumbnailCache;
        }

        public int ThumbnailWidth
        {
            get { return (int) GetValue(ThumbnailWidthProperty); }
            set { SetValue(ThumbnailWidthProperty, value); }
        }

        public int ThumbnailHeight
        {
            get { return (int) GetValue(ThumbnailHeightProperty); }
            set { SetValue(ThumbnailHeightProperty, value); }
        }

        internal static void OnThumbnailWidthPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        internal static void OnThumbnailHeightPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private delegate void NoArgsDelegate();

        #region ICacheDataTarget Members

        /// <summary>
        /// BufferOnly asks the cache for raw buffers, which is why both Create overloads receive
        /// pixel data plus a buffer description.
        /// </summary>
        public CacheItemCreationHints CreationHints
        {
            get { return CacheItemCreationHints.BufferOnly; }
        }

        /// <summary>
        /// Every request is accepted; returning true lets the cache go on with it.
        /// </summary>
        public bool NotifyNewRequest(ICacheRequest request)
        {
            // We could examine state objects here
            return true;
        }

        public void OnRequestStateChanged(object sender, CacheRequestStateEventArgs args)
        {
            ICacheRequest req = sender as ICacheRequest;

            // Only the latest request may show the failed image; an older one was replaced.
            if (req.State == CacheRequestState.Error && req == _latestRequest)
            {
                // SetFailedImage is queued on the control's dispatcher, so it runs on the UI
                // thread whatever thread raised the state change.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                       new NoArgsDelegate(this.SetFailedImage));
            }
        }

        public void SetFailedImage()
        {
            SetFinalImageSourceAndAspect(LoadFailedImageSource, 0);         
        }

        /// <summary>
        /// Builds the bitmap from a managed byte array laid out as the ThumbnailBufferDescription
        /// says; it returns true on every path, including when the data is dropped.
        /// </summary>
        public bool Create(ICacheRequest request, Byte[] pixels, Object bufferDesc)
        {
            ThumbnailBufferDescription bd = bufferDesc as ThumbnailBufferDescription;
            PixelFormat pixelFormat;

            lock (_asyncRequestLock)
            {
                // A synchronously completed request skips the comparison, because _latestRequest
                // is only assigned after RequestDataAsync returns; an asynchronous result from a
                // replaced request is ignored.
                if (!request.CompletedSynchronously && request != _latestRequest)
                    return true;
            }

            // Only 24 and 32 bits per pixel are mapped, to Bgr24 and Bgr32; any other depth keeps
            // PixelFormats.Default.
            pixelFormat = PixelFormats.Default;
            switch (bd.BitsPerPixel)
            {
                case 24:
                    pixelFormat = PixelFormats.Bgr24;
                    break;
                case 32:
                    pixelFormat = PixelFormats.Bgr32;
                    break;
            }

            // Fixed 96 DPI and no palette; the stride comes from the description, e.g. a 64 pixel
            // wide row at 24 bits per pixel needs at least 64 × 3 = 192 bytes.
            _bitmapSource = BitmapSource.Create(bd.PixelWidth, bd.PixelHeight, 96, 96, pixelFormat,
                    null, pixels, bd.Stride);

            // A frozen bitmap is immutable and can be used from a thread other than the one that
            // built it.
            _bitmapSource.Freeze();
            SetFinalImageSourceAndAspect(_bitmapSource, 0.0);

            return true;
        }

        /// <summary>
        /// Same as the byte array overload but reads bd.BufferSize bytes from unmanaged memory; a
        /// zero width or height gives no bitmap and the image source is set to null.
        /// </summary>
        public bool Create(ICacheRequest request, IntPtr pixels, Object bufferDesc)
        {
            ThumbnailBufferDescription bd = bufferDesc as ThumbnailBufferDescription;
            PixelFormat pixelFormat;

            lock (_asyncRequestLock)
            {
                if (!request.CompletedSynchronously && request != _latestRequest)
                    return true;
            }

            pixelFormat = PixelFormats.Default;
            switch (bd.BitsPerPixel)
            {
                case 24:
                    pixelFormat = PixelFormats.Bgr24;
                    break;
                case 32:
                    pixelFormat = PixelFormats.Bgr32;
                    break;
            }

            Int32 width = bd.PixelWidth;
            Int32 height = bd.PixelHeight;

            if (width > 0 && height > 0)
            {
                Int32 stride = bd.Stride;

                _bitmapSource = BitmapSource.Create(width, height, 96, 96, pixelFormat, null, pixels, bd.BufferSize, stride);
                _bitmapSource.Freeze();
            }
            else 
                _bitmapSource = null;

            SetFinalImageSourceAndAspect(_bitmapSource, 0.0);

            return true;
        }

        #endregion

        protected override ImageSource CreateImageSource(Object imgSrc, DelayImageLoadOptions loadOptions)
        {
            // Only a reload falls back to the last bitmap; a fresh load starts from null so the
            // previous thumbnail is not kept for a new source.
            ImageSource newImage = loadOptions == DelayImageLoadOptions.Reload ? _bitmapSource : null;

            // The requests of an earlier load are not wanted any more.
            CancelPendingRequests();

            lock (_asyncRequestLock)
            {
                // Assigned under the lock so a Create running at the same time compares against
                // either the old or the new request, never a half-made state.
                _latestRequest = _thumbnailCache.RequestDataAsync(imgSrc,
                                          this,
                                          new ThumbnailProperties(ThumbnailWidth, ThumbnailHeight,true),
                                          CacheRequestPriority.Now,
                                          CacheOptions.Expedited | CacheOptions.CacheBufferOnly,
                                          null);

                if (_latestRequest != null)
                {
                    // A request already in error gets no handler; the check below shows the failed
                    // image for it directly.
                    if (_latestRequest.State != CacheRequestState.Error)
                        _latestRequest.StateChanged += OnRequestStateChanged;
                }
            }

            if (_latestRequest != null)
            {
                // Only unfinished requests are kept for cancelling; completed or failed ones have
                // nothing left to cancel.
                if (_latestRequest.State != CacheRequestState.Completed && _latestRequest.State != CacheRequestState.Error)
                    AddPendingRequest(_latestRequest);
            }

            // Choice order: no request or an error gives the failed image, completion gives the
            // bitmap Create built during the call, else the reload bitmap or the progress image;
            // e.g. a fresh load still pending ends with newImage null and returns
            // LoadProgressImageSource.
            if (_latestRequest == null || _latestRequest.State == CacheRequestState.Error)
                newImage = LoadFailedImageSource;
            else if (_latestRequest.State == CacheRequestState.Completed)
                newImage = _bitmapSource;

            if (newImage == null)
                newImage = LoadProgressImageSource;

            return newImage;
        }

        private void AddPendingRequest(ICacheRequest request)
        {
            _pendingRequests.Add(request);
        }

        private void CancelPendingRequests()
        {
            foreach (ICacheRequest req in _pendingRequests)
            {
                req.Cancel();
            }

            // Clearing after cancelling means each request is cancelled once only.
            _pendingRequests.Clear();
        }
    }

}
