/*
 * Captures a single video frame into a bitmap. Given a file name or URI, it builds a paused
 * MediaElement with scrubbing enabled and waits for MediaOpened, whose handler sizes the element
 * to the video's natural size and then renders it. Given an existing element, it renders at once.
 * State moves from NoMedia to Processing and then to ImageReady or ImageFailed, and Bitmap hands
 * out the image only when the state is ImageReady.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    class PiconGrabber
    {
        MediaElement mediaelement;
        public RenderTargetBitmap bitmap;
        /// <summary>
        /// Stays NoMedia after a file or URI constructor until one of the media event handlers
        /// runs.
        /// </summary>
        PiconGrabberState state;

        public PiconGrabber(string MediaFileName)
        {
            state = PiconGrabberState.NoMedia;
            grab(MediaFileName);
        }

        public PiconGrabber(Uri MediaFileUri)
        {
            state = PiconGrabberState.NoMedia;
            grab(MediaFileUri);
        }

        public PiconGrabber(MediaElement extmediaelement)
        {
            state = PiconGrabberState.NoMedia;
            mediaelement = extmediaelement;
            grab();
        }

        private void grab(string MediaFileName)
        {
            Uri mediaUri = new Uri(MediaFileName);
            if (mediaUri == null)
            {
                state = PiconGrabberState.ImageFailed;
                return;
            }
            grab(mediaUri);
        }

        private void grab(Uri MediaFileUri)
        {
            mediaelement = new MediaElement();
            if (mediaelement != null)
            {
                mediaelement.BeginInit();
                mediaelement.MediaOpened += new RoutedEventHandler(OnMediaLoaded);
                mediaelement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(OnMediaFailed);
                mediaelement.Source = MediaFileUri;
                mediaelement.Stretch = Stretch.Uniform;
                // ScrubbingEnabled makes a paused element show the frame at its current position,
                // and that frame is what gets rendered.
                mediaelement.LoadedBehavior = MediaState.Pause;
                mediaelement.ScrubbingEnabled = true;
                // The element is never loaded into a tree, so UnloadedBehavior is what opens it.
                mediaelement.UnloadedBehavior = MediaState.Pause;
                mediaelement.EndInit();
            }
        }

        public void OnMediaLoaded(object sender, RoutedEventArgs e)
        {
            MediaElement The_element = sender as MediaElement;
            The_element.Width = The_element.NaturalVideoWidth;
            The_element.Height = The_element.NaturalVideoHeight;
            // Outside a tree nothing lays the element out, so it is measured and arranged here to
            // give it the ActualWidth and ActualHeight that grab renders at.
            The_element.Measure(new Size(The_element.Width, The_element.Height));
            The_element.Arrange(new Rect(0, 0, The_element.Width, The_element.Height));
            mediaelement.LoadedBehavior = MediaState.Pause;
            this.grab();
        }

        public void OnMediaFailed(object sender, RoutedEventArgs e)
        {
            state = PiconGrabberState.ImageFailed;
        }    

        private void grab()
        {
            state = PiconGrabberState.Processing;
            // The sizes are truncated to int before the check. An ActualWidth of 0.6 counts as 0
            // and fails, while 639.7 yields a bitmap 639 pixels wide.
            if (((int)mediaelement.ActualWidth == 0) || ((int)mediaelement.ActualHeight == 0))
            {
                state = PiconGrabberState.ImageFailed;
                return;
            }
            // At 96 DPI one device-independent unit maps to one pixel, and Pbgra32 is the
            // premultiplied format that RenderTargetBitmap requires.
            bitmap = new RenderTargetBitmap((int)mediaelement.ActualWidth, (int)mediaelement.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            if (bitmap != null)
            {
                bitmap.Render(mediaelement);
                state = PiconGrabberState.ImageReady;
            }
            else
            {
                state = PiconGrabberState.ImageFailed;
            }
        }

        public RenderTargetBitmap Bitmap
        {
            get
            {
                if (state == PiconGrabberState.ImageReady)
                {
                    return bitmap;
                }
                else
                {
                    return null;
                }
            }
        }

        public PiconGrabberState State
        {
            get
            {
                  return state;
            }
        }
    }
}
