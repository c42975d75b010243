/*
 * Draws a multi-channel level meter into a shared-memory bitmap shown by an Image, plus an
 * optional tick scale drawn in OnRender. ArrangeOverride builds the bitmap once per size: dimmed
 * gradient bars with gaps and margins cleared. LevelsChanged pushes bars up at once, while a
 * per-frame Rendering handler lets them fall and expires held peaks. Both paths go through
 * SetLevel and Paint, which change only the alpha byte of each pixel, so the gradient colours stay
 * intact. Nothing is painted until the first arrange sets _bArrangeDone and allocates _CI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Interaction logic for AudioMeter.xaml
    /// </summary>
    public partial class AudioMeter : UserControl
    {
		/// <summary>
		/// Per-channel state in fractions of bar width: the lit level, the held peak position and
		/// the frames left before the peak is dropped.
		/// </summary>
		private struct ChanInfo
		{
			public double Level;
			public double Peak;
			public int PeakCnt;
		}

		/// <summary>
		/// Frames a new peak stays shown; each Rendering tick counts it down by one.
		/// </summary>
		private int _PeakHoldValue = 100;
		/// <summary>
		/// Peak mark thickness as a fraction of width; at 400 px it spans 10 px.
		/// </summary>
		private double _PeakWidth = 0.025;

		private DrawingContext _dc;
		private Pen _pen;
		private ChanInfo[] _CI;

		private double _Width;
		private double _Height;
		private IopBitmap _BitMap;

		/// <summary>
		/// Bar height, gap and top margin in pixels, used by Paint to find a channel's rows.
		/// </summary>
		private int _ChH;
		private int _GapH;
		private int _Yofs;

		private bool _bArrangeDone;
		/// <summary>
		/// Lets a frame that raises Rendering more than once decay the bars only once.
		/// </summary>
		private TimeSpan _lastRender;

		/// <summary>
		/// Raw block copy and fill emitted as cpblk and initblk; both take byte counts, so callers
		/// multiply pixel counts by 4.
		/// </summary>
		private readonly AudioMeter.MemCpyFunction MemCpy;
		private readonly AudioMeter.MemSetFunction MemSet;
		private readonly EventHandler CompositionTarget_RenderingHandler;

		public unsafe AudioMeter()
		{
            this.InitializeComponent();
			if (Orientation == Orientation.Vertical) 
				LayoutTransform = new RotateTransform(-90);

			CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);
			// Rendering is hooked only while loaded, so an unloaded meter does no per-frame work.
			Loaded += new RoutedEventHandler(OnLoaded);
			Unloaded += new RoutedEventHandler(OnUnloaded);

			System.Reflection.Emit.DynamicMethod dynamicMethod = new System.Reflection.Emit.DynamicMethod("MemCpy", typeof(void), new Type[] { typeof(void*), typeof(void*), typeof(uint) }, typeof(AudioMeter));
			System.Reflection.Emit.ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldarg_2);
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Cpblk);
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ret);
			MemCpy = (AudioMeter.MemCpyFunction)dynamicMethod.CreateDelegate(typeof(AudioMeter.MemCpyFunction));

			dynamicMethod = new System.Reflection.Emit.DynamicMethod("MemSet", typeof(void), new Type[] { typeof(void*), typeof(byte), typeof(uint) }, typeof(AudioMeter));
			iLGenerator = dynamicMethod.GetILGenerator();
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ldarg_2);
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Initblk);
			iLGenerator.Emit(System.Reflection.Emit.OpCodes.Ret);
			MemSet = (AudioMeter.MemSetFunction)dynamicMethod.CreateDelegate(typeof(AudioMeter.MemSetFunction));
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
		}

		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
		}

		#region Dependency Properties

		public static readonly DependencyProperty ChannelsProperty =
			DependencyProperty.Register("Channels", typeof(int), typeof(AudioMeter),
			new FrameworkPropertyMetadata(2, FrameworkPropertyMetadataOptions.AffectsArrange));

		public static readonly DependencyProperty LevelsProperty =
			DependencyProperty.Register("Levels", typeof(AudioMeterLevels), typeof(AudioMeter),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, StatLevelsChanged));

        public static readonly DependencyProperty OrientationProperty =
           DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AudioMeter),
           new FrameworkPropertyMetadata(Orientation.Horizontal, 
			   FrameworkPropertyMetadataOptions.AffectsRender, StatOrientationChanged));

		public static readonly DependencyProperty ShowScaleProperty =
			DependencyProperty.Register("ShowScale", typeof(bool), typeof(AudioMeter),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty ScaleBrushProperty =
			DependencyProperty.Register("ScaleBrush", typeof(Brush), typeof(AudioMeter),
			new FrameworkPropertyMetadata(Brushes.White,  
				FrameworkPropertyMetadataOptions.AffectsRender, null));

		#endregion

        #region Properties

		public int Channels
		{
			get { return (int)GetValue(ChannelsProperty); }
			set { SetValue(ChannelsProperty, value); }
		}

		public AudioMeterLevels Levels
		{
			get { return (AudioMeterLevels)GetValue(LevelsProperty); }
			set { SetValue(LevelsProperty, value); }
		}

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		public bool ShowScale
		{
			get { return (bool)GetValue(ShowScaleProperty); }
			set { SetValue(ShowScaleProperty, value); }
		}

        public Brush ScaleBrush
        {
            get { return (Brush)GetValue(ScaleBrushProperty); }
            set { SetValue(ScaleBrushProperty, value); }
        }

		#endregion

		#region Overrides

		/// <summary>
		/// Rebuilds the bitmap only when the size or the channel count changed and the size is
		/// non-zero. The height is split into n bars plus n-1 gaps of a fifth of a bar: 2 channels
		/// at 110 px give 110/2.2 = 50 px bars, a 10 px gap and a 0 margin. If the gap truncates to
		/// 0, each bar gets height/n instead.
		/// </summary>
		protected override unsafe Size ArrangeOverride(Size finalSize)
		{
			Size baseSize = base.ArrangeOverride(finalSize);
			if (_bArrangeDone)
			{
				if ((_Width == LayoutRoot.ActualWidth) && (_Height == LayoutRoot.ActualHeight) && (_CI.Length == Channels))
					return baseSize;
			}

			if (finalSize.Width <= 0 || finalSize.Height <= 0)
				return baseSize;

			_Width = LayoutRoot.ActualWidth;
			_Height = LayoutRoot.ActualHeight;

			int nWidth = (int)Math.Round(_Width);
			int nHeight = (int)Math.Round(_Height);

			double chH = (double)nHeight / (Channels + ((double)(Channels - 1) / 5));
			double gapH = chH / 5;
			_ChH = (int)Math.Truncate(chH);
			_GapH = (int)Math.Truncate(gapH);
			if (_GapH == 0)
				_ChH = (int)Math.Truncate(Math.Truncate(_Height) / Channels);

			_Yofs = ((int)_Height - ((_ChH * Channels) + (_GapH * (Channels - 1)))) / 2;


			// Four zones, each alternating two colours by column; pnts holds the zone ends as
			// width fractions, and the last is 1, so the row is filled to the end.
			uint[] color1 = { 0x7f5acf11, 0x7ff5f928, 0x7ffda100, 0x7fb32100 };
			uint[] color2 = { 0x7f42c007, 0x7fd3d200, 0x7fca8c01, 0x7f9f0f06 };
			double[] pnts = { ProTools.dB2Pixel(-12), ProTools.dB2Pixel(-3), ProTools.dB2Pixel(-.6f), 1 };
			int c = 0;

			_BitMap = new IopBitmap(nWidth, nHeight);

			uint* p = (uint*)(void*)_BitMap.RawData;
			int i;
			int e;
			uint col1;
			uint col2;
			// Fills row 0 only; with 4-byte pixels the stride equals nWidth, so row r starts at p
			// + r*nWidth.
			for (i = 0; i < nWidth - 1; )
			{
				e = (int)(nWidth * pnts[c]);
				col1 = color1[c];
				col2 = color2[c];

				while (i < e)
				{
					p[i] = (i & 1) != 0 ? col1 : col2;
					i++;
				}
				c++;
			}
			// Copies row 0 down, then zeroes the gaps between bars and the margins above and
			// below.
			for (i = 1; i < nHeight; i++)
				MemCpy((p + (i * nWidth)), p, (uint)(nWidth * 4));
			for (i = 1; i < Channels; i++)
				MemSet((p + ((_Yofs + (_ChH * i) + ((i - 1) * _GapH)) * nWidth)), 0, (uint)(_GapH * nWidth * 4));
			if (_Yofs > 0)
				MemSet(p, 0, (uint)(_Yofs * nWidth * 4));

			int barsEnd = _Yofs + (_ChH * Channels) + (_GapH * (Channels - 1));
			if (barsEnd < nHeight)
				MemSet((p + (barsEnd * nWidth)), 0, (uint)((nHeight - barsEnd) * nWidth * 4));

			MeterImage.Source = _BitMap.IoBitmap;
			// New state for the new bitmap, where every bar starts unlit at level 0.
			_CI = new ChanInfo[Channels];

			_bArrangeDone = true;

			return baseSize;
		}

		void DrawLine(double x1, double y1, double x2, double y2)
		{
			_dc.DrawLine(_pen, new Point(x1, y1), new Point(x2, y2));
		}

		/// <summary>
		/// In vertical mode the label is turned 90 degrees about its anchor, cancelling the
		/// control's -90 degree layout rotation.
		/// </summary>
		void DrawDB(double dB, double x, double y)
		{
			FormattedText ft = new FormattedText(dB.ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-us"),
				System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 8, ScaleBrush);

			if (Orientation == Orientation.Vertical)
			{
				RotateTransform rt = new RotateTransform(90);
				rt.CenterX = x;
				rt.CenterY = y;
				_dc.PushTransform(rt);
				_dc.DrawText(ft, new Point(x, y - (ft.Height / 2)));
				_dc.Pop();
			}
			else
				_dc.DrawText(ft, new Point(x - (ft.Width / 2), y));
		}

		/// <summary>
		/// Draws 5 px ticks just below the meter with labels 6 px lower, at the same width
		/// fractions the bars use for those dB values.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			if (!ShowScale || this.ActualWidth < 1)
				return;

			float[] levels = new float[] { -60, -32, -22, -16, -10, -6, -3, 0 };

			_dc = dc;
			_pen = new Pen(ScaleBrush, 1);

			double x;
			double y = LayoutRoot.ActualHeight + 1;
			for (int i = 0; i < 8; i++)
			{
				x = ProTools.dB2Pixel(levels[i]) * this.ActualWidth;
				DrawLine(x, y, x, y + 5);
				DrawDB(levels[i], x, y + 6);
			}
		}

		/// <summary>
		/// Each frame, every active level drops by 0.015 of the width, so a full bar empties in
		/// about 67 frames, and each peak counter ticks down. When a counter reaches zero its peak
		/// is cleared, even at level 0.
		/// </summary>
		private void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			if (!_bArrangeDone)
				return;

			if (_lastRender == ((RenderingEventArgs)e).RenderingTime)
				return;
			_lastRender = ((RenderingEventArgs)e).RenderingTime;

			double level;
			double peak;
			bool bRender = false;

			// _CI holds the channels of the current bitmap, which a changed Channels only reaches at
			// the next arrange.
			for (int c = 0; c < _CI.Length; c++)
			{
				level = _CI[c].Level;
				_CI[c].PeakCnt--;
				// Channels at rest with no expiring peak are skipped, so an idle meter does not
				// invalidate the bitmap.
				if (level != 0 || _CI[c].PeakCnt == 0)
				{
					level -= 0.015;
					if (level < 0)
						level = 0;
					peak = _CI[c].Peak;
					if (_CI[c].PeakCnt <= 0)
					{
						_CI[c].PeakCnt = 0;
						peak = 0;
					}
					SetLevel(c, level, peak);
					bRender = true;
				}
			}

			if (bRender)
				_BitMap.IoBitmap.Invalidate();
		}

		#endregion

        /// <summary>
        /// Fires only when a different AudioMeterLevels instance is assigned, so callers must pass
        /// a new object rather than edit the old array.
        /// </summary>
        private static void StatLevelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
            AudioMeter meter = o as AudioMeter;
            if (e.NewValue == null)
                return;
            meter.LevelsChanged(((AudioMeterLevels)e.NewValue).Levels);
        }

		/// <summary>
		/// Applies rises only; falls come from the Rendering decay. A reading above the held peak
		/// also moves the peak and restarts its hold count. Levels needs at least Channels entries.
		/// </summary>
		private void LevelsChanged(double[] Levels)
		{
			if (!_bArrangeDone)
				return;

			double x;
			for (int i = 0; i < _CI.Length; i++)
			{
				x = ProTools.PCM2Pixel((float)Levels[i]);
				if (x >= _CI[i].Level)
				{
					if (x > _CI[i].Peak)
					{
						_CI[i].PeakCnt = _PeakHoldValue;
						SetLevel(i, x, x);
					}
					else
						SetLevel(i, x, _CI[i].Peak);
				}
			}

			_BitMap.IoBitmap.Invalidate();
		}

		/// <summary>
		/// Lights or dims only the span between the old and new level. The peak mark is redrawn
		/// when the old or new level reaches into it, since that span can overwrite its pixels: old
		/// 0.5, new 0.6 and peak 0.62 trigger this because 0.6 &gt; 0.595.
		/// </summary>
		private void SetLevel(int chan, double Level, double Peak)
		{
			bool bRestorePeak = (Level > Peak - _PeakWidth) || (_CI[chan].Level > Peak - _PeakWidth);	// need to restore peak indicator?
			bool bPeakChange = Peak != _CI[chan].Peak;													// peak indicator position changed?

			Paint(chan, Level, _CI[chan].Level, Level > _CI[chan].Level);   // update level indicator
			_CI[chan].Level = Level;

			if (!bRestorePeak && !bPeakChange)  // no need to update peak indicator?
				return;

			// An old mark below the new level is already covered by the lit bar, so only a mark
			// above it is dimmed.
			if (bPeakChange && _CI[chan].Peak > Level)					// peak indicator position changed?
				Paint(chan, _CI[chan].Peak - _PeakWidth, _CI[chan].Peak, false);    // erase old peak indicator

			// A peak of 0 means no held peak, so no mark is drawn.
			if (Peak > 0)
				Paint(chan, Peak - _PeakWidth, Peak, true);  // update peak indicator
			_CI[chan].Peak = Peak;
		}

		/// <summary>
		/// Clamps x1 and x2 to 0..1 and accepts them in either order. It then rewrites the top byte
		/// of each pixel on the channel's rows. With 50 px bars and 10 px gaps, channel 1 covers
		/// rows 60 to 109.
		/// </summary>
		private unsafe void Paint(int chan, double x1, double x2, bool bLight)
		{
			int w;
			int i;
			int sx;
			int ex;
			uint col;

			int nWidth = (int)Math.Round(LayoutRoot.ActualWidth);

			if (x1 < 0) x1 = 0;
			if (x1 > 1) x1 = 1;
			if (x2 < 0) x2 = 0;
			if (x2 > 1) x2 = 1;

			if (x1 < x2)
			{
				sx = (int)(x1 * nWidth);
				ex = (int)(x2 * nWidth);
			}
			else
			{
				ex = (int)(x1 * nWidth);
				sx = (int)(x2 * nWidth);
			}

			int sy = _Yofs + (chan * (_ChH + _GapH));
			int ey = sy + _ChH;
			// Full alpha lights the span; the top byte used in the gradient fill returns it to the
			// dim state.
			col = bLight ? 0xff000000 : 0x7f000000;

			uint* p = (uint*)(void*)_BitMap.RawData;

			for (int y = sy; y < ey; y++)
			{
				i = sx + (y * nWidth);
				for (int x = sx; x < ex; x++)
				{
					p[i] = (p[i] & 0xffffff) | col;
					i++;
				}
			}
		}

        /// <summary>
        /// A -90 degree LayoutTransform turns the bars vertical; horizontal removes it.
        /// </summary>
        private static void StatOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
            AudioMeter meter = o as AudioMeter;
            if ((Orientation)e.NewValue == Orientation.Horizontal)
                meter.LayoutTransform = null;
            else
                meter.LayoutTransform = new RotateTransform(-90);
        }

		public unsafe delegate void MemCpyFunction(void* des, void* src, uint bytes);
		public unsafe delegate void MemSetFunction(void* des, byte value, uint bytes);

    }
}
