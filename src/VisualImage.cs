/*
 * Draws an ImageSource into a single child DrawingVisual, scaled by Stretch and optionally framed
 * by a border. Every property callback and every size change redraws through Draw, which rebuilds
 * the visual's whole content, records the drawn size in ActualContentWidth and
 * ActualContentHeight, and raises ContentChanged. The callbacks skip drawing until the element is
 * initialized, and OnInitialized then performs the first draw. The border pen is cached in a field
 * and cleared whenever BorderBrush or BorderThickness changes, so the next draw builds a new one.
 * Subclasses can draw on top through DrawOverride.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// A fast lightweight image control based on a DrawingVisual.
	/// </summary>
	public class VisualImage : FrameworkElement
	{
		/// <summary>
		/// The Source property.
		/// </summary>
		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register( "Source", typeof( ImageSource ), typeof( VisualImage ),
			new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender, OnSourcePropertyChanged ) );

		/// <summary>
		/// The Stretch property.
		/// </summary>
		public static readonly DependencyProperty StretchProperty = DependencyProperty.Register( "Stretch", typeof( Stretch ), typeof( VisualImage ),
			new FrameworkPropertyMetadata( Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsRender, OnStretchPropertyChanged ) );

		/// <summary>
		/// The InnerAspect property.
		/// </summary>
		public static readonly DependencyProperty InnerAspectProperty = DependencyProperty.Register( "InnerAspect", typeof( double ), typeof( VisualImage ),
			new FrameworkPropertyMetadata( 0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnInnerAspectPropertyChanged ) );

        /// <summary>
		/// The BorderBrush property.
		/// </summary>
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register( "BorderBrush", typeof( Brush ), typeof( VisualImage ),
			new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender, OnBorderBrushPropertyChanged ) );

        /// <summary>
		/// The BorderThickness property.
		/// </summary>
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register( "BorderThickness", typeof( double ), typeof( VisualImage ),
			new FrameworkPropertyMetadata( 0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnBorderThicknessPropertyChanged ) );

		/// <summary>
		/// Redraws only after initialization, because OnInitialized does the first draw; the four
		/// callbacks below follow the same pattern.
		/// </summary>
		internal static void OnInnerAspectPropertyChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			VisualImage control = ( VisualImage ) sender;
			if ( control.IsInitialized )
				control.Draw();
		}

		internal static void OnSourcePropertyChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			VisualImage control = ( VisualImage ) sender;
			if ( control.IsInitialized )
				control.Draw();
		}

		internal static void OnStretchPropertyChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			VisualImage control = ( VisualImage ) sender;
			if ( control.IsInitialized )
				control.Draw();
		}

		internal static void OnBorderBrushPropertyChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			VisualImage control = ( VisualImage ) sender;
            // Drops the cached pen so DrawImage rebuilds it with the new brush; otherwise the old
            // brush would still be used.
            control._borderPen = null;
			if ( control.IsInitialized )
				control.Draw();
		}

		internal static void OnBorderThicknessPropertyChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			VisualImage control = ( VisualImage ) sender;
            // A pen's width is fixed when it is created, so the cached pen must be rebuilt for the
            // new thickness.
            control._borderPen = null;
			if ( control.IsInitialized )
				control.Draw();
		}

		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		/// <value>The source.</value>
		public ImageSource Source
		{
			get { return ( ImageSource ) GetValue( SourceProperty ); }
			set { SetValue( SourceProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the stretch.
		/// </summary>
		/// <value>The stretch.</value>
		public Stretch Stretch
		{
			get { return ( Stretch ) GetValue( StretchProperty ); }
			set { SetValue( StretchProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the inner aspect.
		/// </summary>
		/// <value>The inner aspect.</value>
		public double InnerAspect
		{
			get { return ( double ) GetValue( InnerAspectProperty ); }
			set { SetValue( InnerAspectProperty, value ); }
		}

        /// <summary>
        /// Gets or sets the BorderBrush.
        /// </summary>
        /// <value>The BorderBrush.</value>
		public Brush BorderBrush
		{
			get { return ( Brush ) GetValue( BorderBrushProperty ); }
			set { SetValue( BorderBrushProperty, value ); }
		}

        /// <summary>
        /// Gets or sets the BorderThickness.
        /// </summary>
        /// <value>The BorderThickness.</value>
        public double BorderThickness
        {
            get { return ( double ) GetValue( BorderThicknessProperty ); }
            set { SetValue( BorderThicknessProperty, value ); }
        }

        /// <summary>
        /// Size of the area last drawn: the render width for Fill and UniformToFill, the scaled
        /// image width for Uniform, and the source width for None. It is 0 when nothing was drawn
        /// or the source has a zero dimension.
        /// </summary>
        public double ActualContentWidth
        {
            get { return this._contentWidth; }
        }
        
        public double ActualContentHeight
        {
            get { return this._contentHeight; }
        }

		/// <summary>
		/// Raised when the content changes.
		/// </summary>
		public event EventHandler<EventArgs> ContentChanged;

        /// <summary>
        /// Only visual child; its content is replaced on every Draw.
        /// </summary>
        private DrawingVisual _visual;
        private double _contentWidth;
        private double _contentHeight;
        /// <summary>
        /// Built lazily in DrawImage and reset to null by the border property callbacks.
        /// </summary>
        private Pen _borderPen;

		/// <summary>
		/// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> that contains the event data.</param>
		protected override void OnInitialized( EventArgs e )
		{
			base.OnInitialized( e );

			// First draw; property changes made before initialization were skipped by the
			// callbacks, so this one picks them all up.
			Draw();
		}

		private void Draw()
		{
			// Reset first, so a draw that returns early reports no content.
			this._contentWidth = 0.0;
			this._contentHeight = 0.0;

			if ( Source == null )
			{
				// Opening and at once closing the context empties the visual, so a cleared Source
				// removes the old picture.
				this._visual.RenderOpen().Close();
				return;
			}

			// Before layout gives a size there is nothing to scale to; the previous content is
			// left in place and ContentChanged is not raised.
			if (this.RenderSize.Width == 0 || this.RenderSize.Height == 0)
				return;
			
			// Disposing closes the context, which commits what was drawn to the visual; doing it
			// in finally closes it even if drawing throws.
			DrawingContext dc = this._visual.RenderOpen();
			try
			{
				switch ( Stretch )
				{
					case Stretch.Fill:
						DrawImage( dc, Source, new Rect( RenderSize ) );

						this._contentWidth = this.RenderSize.Width;
						this._contentHeight = this.RenderSize.Height;
						break;
					case Stretch.None:
						// Draws at the source's own size from the top-left corner, with no clip.
						DrawImage( dc, Source, new Rect( 0, 0, Source.Width, Source.Height ) );
						
                        this._contentWidth = Source.Width;
						this._contentHeight = Source.Height;
                        break;
					case Stretch.Uniform:
					{
						// A zero source dimension would make the aspect infinite or NaN, so the
						// image is stretched over the whole area instead.
						if ( Source.Width == 0 || Source.Height == 0 )
						{
							DrawImage( dc, Source, new Rect( 0, 0, RenderSize.Width, RenderSize.Height ) );
						}
						else
						{
							// Example: a 200x100 source with InnerAspect 0 gives aspect 2. In a
							// 100x100 area bw is 1, which is less than 2, so width limits: scale =
							// 100 / 200 = 0.5, w = 100, h = 50, drawn at (0, 25).
							double aspect = ( InnerAspect != 0 ) ? InnerAspect : Source.Width / Source.Height;
							double bw = ( RenderSize.Width / RenderSize.Height );
							double scale;
							if ( bw < aspect )
							{
								// For an aspect below 1 the reference width comes from the source
								// height times the aspect; otherwise the source width is used as
								// is.
								double width = ( aspect < 1 ) ? Source.Height * aspect : Source.Width;
								scale = RenderSize.Width / width;
							}
							else
							{
								double height = ( aspect > 1 ) ? Source.Width / aspect : Source.Height;
								scale = RenderSize.Height / height;
							}

							double w = Source.Width * scale;
							double h = Source.Height * scale;
							// Halving what is left of the area after w and h centres the image on
							// both axes.
							DrawImage( dc, Source, new Rect( ( RenderSize.Width - w ) / 2, ( RenderSize.Height - h ) / 2, w, h ) );

                        	this._contentWidth = w;
                        	this._contentHeight = h;
                        }
						break;
					}
					case Stretch.UniformToFill:
					{
						if ( Source.Width == 0 || Source.Height == 0 )
						{
							DrawImage( dc, Source, new Rect( 0, 0, RenderSize.Width, RenderSize.Height ) );
							break;
						}
						// Mirrors the Uniform branch with the comparison reversed, so the image
						// covers the area. Example: a 200x100 source in a 100x100 area has aspect
						// 2 and bw 1, so height = 200 / 2 = 100, scale = 1, w = 200, h = 100,
						// drawn at (-50, 0).
						double aspect = ( InnerAspect != 0 ) ? InnerAspect : Source.Width / Source.Height;
						double bw = ( RenderSize.Width / RenderSize.Height );
						double scale;

						if ( bw < aspect )
						{
							double height = ( aspect > 1 ) ? Source.Width / aspect : Source.Height;
							scale = RenderSize.Height / height;
						}
						else
						{
							double width = ( aspect < 1 ) ? Source.Height * aspect : Source.Width;
							scale = RenderSize.Width / width;
						}

						double w = Source.Width * scale;
						double h = Source.Height * scale;
						// Clips to the element's bounds, so the overflow is not drawn; in the
						// example these are the columns from -50 to 0 and from 100 to 150.
						dc.PushClip( new RectangleGeometry( new Rect( 0, 0, RenderSize.Width, RenderSize.Height ) ) );
						DrawImage( dc, Source, new Rect( ( RenderSize.Width - w ) / 2, ( RenderSize.Height - h ) / 2, w, h ) );

                        // Reports the visible, clipped area rather than the full scaled image.
                        this._contentWidth = this.RenderSize.Width;
                        this._contentHeight = this.RenderSize.Height;
						break;
					}
				}
			}
			finally
			{
				( ( IDisposable ) dc ).Dispose();
			}
			
			// Raised after each draw that gets past the zero-size check, including the empty draw
			// for a null Source.
			if ( this.ContentChanged != null )
				this.ContentChanged( this, new EventArgs() );
		}

		/// <summary>
		/// Draws the image inset by BorderThickness on every side, then strokes a border that fits
		/// inside rect. A stroke is centred on its path, so the border rectangle is inset by half
		/// the thickness. Example: rect 100x50 with thickness 2 gives an image rect (2, 2, 96, 46)
		/// and a border rect (1, 1, 98, 48), whose 2-unit stroke spans exactly 0 to 100 by 0 to 50.
		/// </summary>
		private void DrawImage( DrawingContext dc, ImageSource source, Rect rect )
		{
            // Handle a line thickness border
            Rect adjustedDstRect = rect;
            adjustedDstRect.Offset(this.BorderThickness, this.BorderThickness);
            // Rect rejects negative sizes, so Math.Max clamps to 0 when twice the thickness
            // exceeds the rectangle.
            adjustedDstRect.Width = Math.Max(0, adjustedDstRect.Width - (2.0 * this.BorderThickness));
            adjustedDstRect.Height = Math.Max(0, adjustedDstRect.Height - (2.0 * this.BorderThickness));
            
            dc.DrawImage( source, adjustedDstRect );

			if ( _borderPen == null )
			{
                 _borderPen = new Pen( this.BorderBrush, this.BorderThickness );
            }
            
            Rect adjustedBorderRect = rect;
            adjustedBorderRect.Offset(0.5 * this.BorderThickness, 0.5 * this.BorderThickness);
            adjustedBorderRect.Width = Math.Max(0, adjustedBorderRect.Width - this.BorderThickness);
            adjustedBorderRect.Height = Math.Max(0, adjustedBorderRect.Height - this.BorderThickness);

            dc.DrawRectangle( null, this._borderPen, adjustedBorderRect );

            // Runs after the image and border on the same context, so subclass drawing lands on
            // top and shares any UniformToFill clip.
            this.DrawOverride( dc );
		}

        /// <summary>
        /// Called just before the rendered content is presented.
        /// </summary>
        /// <param name="dc"></param>
        protected virtual void DrawOverride( DrawingContext dc )
		{
		}

		/// <summary>
		/// The layout in Draw depends on RenderSize, so each size change redraws.
		/// </summary>
		private void OnSizeChanged( object sender, SizeChangedEventArgs e )
		{
			Draw();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualImage"/> class.
        /// </summary>
		public VisualImage()
		{
            // Registering the DrawingVisual as a visual and logical child, together with the two
            // overrides below, is what makes WPF render it.
            this._visual = new DrawingVisual();
            this.AddVisualChild( this._visual );
			AddLogicalChild( this._visual );

            SizeChanged += OnSizeChanged;
		}

		/// <summary>
		/// When implemented in a derived class, returns the number of child visuals in the collection.
		/// </summary>
		/// <value>The visual children count.</value>
		protected override int VisualChildrenCount
		{
			// Exactly one child, the DrawingVisual, at index 0.
			get { return 1; }
		}

		/// <summary>
		/// Returns the child at the specified index.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Child visual</returns>
		protected override Visual GetVisualChild( int index )
		{
			if ( index != 0 )
				throw new ArgumentOutOfRangeException( "VisualImage child index must be 0" );

			return this._visual;
		}
	}
}
