using System;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Base class that abstracts creation of an image from an object.
	/// </summary>
	public abstract class DelayLoadedImage : VisualImage
	{
		/// <summary>
		/// The SourceObject property.
		/// </summary>
		public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register( "SourceObject", typeof( object ), typeof( DelayLoadedImage ),
			new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender, OnSourceObjectPropertyChanged ));

		/// <summary>
		/// The LoadProgressImageSource property.
		/// </summary>
		public static readonly DependencyProperty LoadProgressImageSourceProperty = DependencyProperty.Register( "LoadProgressImageSource", typeof( ImageSource ), typeof( DelayLoadedImage ),
			new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender ) );

		/// <summary>
		/// The LoadFailedImageSource property.
		/// </summary>
		public static readonly DependencyProperty LoadFailedImageSourceProperty = DependencyProperty.Register( "LoadFailedImageSource", typeof( ImageSource ), typeof( DelayLoadedImage ),
			new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender ) );


		/// <summary>
		/// The object from which to initialize the ImageSource
		/// </summary>
		public object SourceObject
		{
			get { return GetValue( SourceObjectProperty ); }
			set { SetValue( SourceObjectProperty, value ); }
		}

		/// <summary>
		/// The ImageSource to show while the image is loading.
		/// </summary>
		public ImageSource LoadProgressImageSource
		{
			get { return ( ImageSource ) GetValue( LoadProgressImageSourceProperty ); }
			set { SetValue( LoadProgressImageSourceProperty, value ); }
		}

		/// <summary>
		/// The ImageSource to show if the image load failed.
		/// </summary>
		public ImageSource LoadFailedImageSource
		{
			get { return ( ImageSource )GetValue( LoadFailedImageSourceProperty ); }
			set { SetValue( LoadFailedImageSourceProperty, value ); }
		}


		internal static void OnSourceObjectPropertyChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			var control = sender as DelayLoadedImage;
			if ( control.IsInitialized )
				control.StartLoadingImage();
		}
		/// <summary>
		/// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> that contains the event data.</param>
		protected override void OnInitialized( EventArgs e )
		{
			StartLoadingImage();

			base.OnInitialized( e );
		}

		/// <summary>
		/// Creates a new ImageSource from the SourceObject and assigns it.
		/// </summary>
		public void Reload()
		{
			if ( this.SourceObject == null )
				return;

			var imageSource = CreateImageSource( SourceObject, DelayImageLoadOptions.Reload );
			if ( imageSource != null )
				Source = imageSource;
		}

		/// <summary>
		/// Creates an ImageSource from the SourceObject.
		/// </summary>
		/// <param name="imageSource"></param>
		/// <param name="options"></param>
		/// <returns></returns>
		protected abstract ImageSource CreateImageSource( object imageSource, DelayImageLoadOptions options );

		private void StartLoadingImage()
		{
			try
			{
				if ( SourceObject == null )
				{
					Source = LoadProgressImageSource;
				}
				else
				{
					var imageSource = CreateImageSource( SourceObject, DelayImageLoadOptions.LoadNew );
					if ( imageSource == null )
						Source = LoadProgressImageSource;
					else
					{
						Source = imageSource;
					}
				}
			}
			catch (System.InvalidOperationException)
			{
				// This is thrown when a notification arrives to set the thumbnail when the image control has been unloaded it seems.
				// Don't crash
			}
		}

		delegate void ImageSourceArgDelegate( ImageSource source );

		protected void SetFinalImageSource( ImageSource source )
		{
			if ( this.Dispatcher.CheckAccess() )
			{
				this.Source = source;
			}
			else
			{
				this.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Send, new ImageSourceArgDelegate( ( ImageSource src ) => { this.Source = src; } ), source );
			}
		}
		delegate void ImageSourceAspectArgDelegate( ImageSource source, double aspect );

		protected void SetFinalImageSourceAndAspect( ImageSource source, double aspect )
		{
			if ( this.Dispatcher.CheckAccess() )
			{
				this.InnerAspect = aspect;
				this.Source = source;
			}
			else
			{
				this.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Send, new ImageSourceAspectArgDelegate( ( ImageSource src, double a ) => { this.InnerAspect = a; this.Source = src; } ), source, aspect );
			}
		}
	}
}
