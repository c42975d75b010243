/*
 * Draws audio as a waveform by filling one Rectangle with a VisualBrush over an off-screen Grid
 * that is as wide as the whole sound at the current zoom and split into chunk rectangles.
 * TimespanChanged rebuilds that grid when the data, the visible timespan or the control size
 * changes. CreateWaves paints bitmaps only into chunks near the visible window and clears the far
 * ones. OnRender then scrolls by moving the brush Viewbox to VisibleStartTime times pixels per
 * second, so changing the start time repaints but never rebuilds.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Displays the waveform of audio data
    /// </summary>
    public class WaveView : Grid
    {
        public WaveView()
        {
            _rect = new Rectangle();
            Children.Add(_rect);

            // LayoutUpdated catches size changes, since the rebuild only works once ActualWidth is
            // known.
            this.LayoutUpdated += OnLayoutUpdated;
        }

        /// <summary>
        /// AffectsRender makes a new start time rerun OnRender, which scrolls the Viewbox and
        /// paints any chunks that have come near.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(WaveView),
                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(WaveView),
                                        new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender, StatTimespanChanged));

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        public static readonly DependencyProperty WaveSourceProperty =
            DependencyProperty.Register("WaveSource", typeof(WaveData), typeof(WaveView),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, StatWaveSourceChanged));

        public WaveData WaveSource
        {
            get { return (WaveData)GetValue(WaveSourceProperty); }
            set { SetValue(WaveSourceProperty, value); }
        }

        /// <summary>
        /// Renders one chunk: for each channel and pixel column it takes the largest absolute
        /// sample in that column's sample range and draws a vertical bar of that height, mirrored
        /// around the centre line of the channel's horizontal lane.
        /// </summary>
        private BitmapSource PaintWaveForm(WaveData wd, double PixPerSec, int xPixOfs, int PixWidth, int PixHeight, UInt32 WavColor)
        {
            if (PixWidth == 0 || PixHeight == 0)
                return null;

            PixelFormat pf = PixelFormats.Bgra32;

            // Bgra32 has 32 bits per pixel, so a 300 pixel width gives (9600+7)/8 = 1200 bytes,
            // which converts back to 300 pixels.
            int bitmapStrideBytes = (PixWidth * pf.BitsPerPixel + 7) / 8;
            // It would be safe for the stride to be bigger than I think, because we're explicitly setting its value
            // rather than the BitmapSource calculating it, but let's be really paranoid and calc this in terms of pixels again
            // to avoid any potential alignment screwups.
            int bitmapStridePixels = bitmapStrideBytes * 8 / pf.BitsPerPixel;

            // It's a multiple of 4 since we're using UInt32s, and bitmapHeight below gives us the height in pixels - don't confuse
            // the two!
            UInt32[] Buffer = new UInt32[bitmapStrideBytes * PixHeight / 4];


            long bytesPerSample = wd.Format.wBitsPerSample / 8;
            long channels = wd.Format.nChannels;
            // Start frame of the chunk: at 100 pixels per second and 44100 Hz, an offset of 600
            // pixels is 6 s, or frame 264600; a 300 pixel chunk covers 132300 frames, 441 per
            // column.
            long StartSmp = (long)((xPixOfs / PixPerSec) * wd.Format.nSamplesPerSec + 0.5);
            long SmpCount = (long)((PixWidth / PixPerSec) * wd.Format.nSamplesPerSec + 0.5);
            double DiffSmp = (double)SmpCount / (double)PixWidth;
            // PixHeight / channels divides an int by a long before widening, so a 101 pixel height with
            // two channels gives lanes of 50; Mag scales MaxVal to half a lane.
            double YScale = PixHeight / channels;
            double Mag = YScale / 2 / wd.MaxVal;

            long Add = bytesPerSample * channels;

            DebugLog.Traceln(0, 0, "Paint Waveform {0}x{1}", PixWidth, PixHeight);
            for (int c = 0; c < channels; c++)
            {
                for (int xp = 0; xp < PixWidth; xp++)
                {
                    int val = 0;
                    long CurPos = StartSmp + (long)(DiffSmp * xp);
                    // Frames are interleaved, so a byte offset is (channel + frame * channels) *
                    // bytes per sample; for 16-bit stereo, frame 10 of channel 1 starts at byte
                    // 42.
                    CurPos = (c + CurPos * channels) * bytesPerSample;
                    long NextPos = StartSmp + (long)(DiffSmp * (xp + 1));
                    NextPos = (c + NextPos * channels) * bytesPerSample;
                    // Once a column's range would end past the data, the rest of this channel's
                    // columns are left transparent.
                    if (NextPos > wd.PCMData.Length) break;
                    for (long p = CurPos; p < NextPos; p += Add)
                    {
                        short smp;
                        // Two-byte samples are combined little-endian; one-byte samples are unsigned
                        // and centred on 128, so 128 is taken as silence.
                        if (bytesPerSample == 2)
                            smp = (short)(wd.PCMData[p] | (wd.PCMData[p + 1] << 8));
                        else
                            smp = (short)(wd.PCMData[p] - 128);
                        if (Math.Abs((int)smp) > val) val = Math.Abs((int)smp);
                    }
                    // With height 100, two channels and a peak equal to MaxVal, lane 1 centres at
                    // 75; YMax becomes 100 and is clamped to 99, and YMin mirrors it to 51.
                    int Y0 = (int)(YScale * c + YScale / 2);
                    int YMax = (int)(Y0 + val * Mag);
                    if (YMax >= PixHeight) YMax = PixHeight - 1;

                    int YMin = Y0 - (YMax - Y0);
                    if (YMin < Y0 - YScale / 2)
                        YMin = Y0 - (int)YScale / 2;
                    if( YMax > Y0 + YScale / 2 )
                        YMax = Y0 + (int)YScale / 2;

                    for (int y = YMin; y <= YMax; y++)
                    {
                        Buffer[xp + y * bitmapStridePixels] = WavColor;
                    }

                }

            }
            BitmapSource source = BitmapSource.Create(PixWidth, PixHeight, 96, 96, pf, null, Buffer, bitmapStrideBytes);
            DebugLog.Traceln(0, 0, "Paint Waveform done");

            return source;
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Redraws only when TimespanChanged actually rebuilt, which here means the size
            // changed.
            if (TimespanChanged(VisibleTimespan))
            {
                this.InvalidateVisual();
            }
        }

        private static void StatWaveSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WaveView obj = o as WaveView;
            obj.WaveSourceChanged((WaveData)e.NewValue);
        }

        private void WaveSourceChanged(WaveData wd)
        {
            _WavData = wd;

            // Clearing the remembered width defeats the unchanged-size check, so a new source
            // rebuilds even at the same size and timespan.
            OldActualWidth = 0;
            TimespanChanged(VisibleTimespan);
        }

        private static void StatTimespanChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WaveView obj = o as WaveView;
            obj.TimespanChanged((double)e.NewValue);
        }

        private bool TimespanChanged(double Timespan)
        {
            // No data, a timespan under 0.3 s, or a control not yet laid out returns false and
            // leaves the old grid in place.
            if (_WavData == null || Timespan < 0.3 || this.ActualWidth == 0)
                return false;

            if (OldActualWidth == this.ActualWidth && OldActualHeigh == this.ActualHeight && OldTimespan == Timespan)
                return false;

            OldActualWidth = this.ActualWidth;
            OldActualHeigh = this.ActualHeight;
            OldTimespan = Timespan;

            _PixPerSec = ActualWidth / Timespan;
            // Sound length in seconds: 1764000 bytes of 16-bit stereo at 44100 Hz is 1764000 / 16
            // * 8 = 882000 samples, which is 441000 frames, or 10 s.
            double SndLen = (_WavData.PCMData.Length / (double)_WavData.Format.wBitsPerSample *8d) / (double)_WavData.Format.nChannels / (double)_WavData.Format.nSamplesPerSec;

            int pixLen = (int)(_PixPerSec * SndLen);

            Grid waveGrid = new Grid();
            waveGrid.Width = pixLen;
            waveGrid.Height = ActualHeight;

            // Chunks are about two view widths wide: an 800 pixel view at 80 pixels per second
            // over 60 s gives pixLen 4800, and 4800/800/2 = 3 chunks of 1600 pixels; the last
            // chunk takes any remainder.
            int chunkCount = Math.Max(1, (int)((pixLen / ActualWidth) / 2));
            int chunkWidth = pixLen / chunkCount;

            for (int i = 0; i < chunkCount; i++)
            {
                int wavex = chunkWidth * i;
                if (i == chunkCount - 1)
                    chunkWidth = pixLen - wavex;

                Rectangle rect = new Rectangle();
                rect.Width = chunkWidth;
                rect.Height = ActualHeight;
                rect.Margin = new Thickness(wavex, 0, 0, 0);
                rect.HorizontalAlignment = HorizontalAlignment.Left;
                waveGrid.Children.Add(rect);
            }
            VisualBrush brush;

            brush = new VisualBrush(waveGrid);
            brush.Stretch = Stretch.None;
            brush.ViewboxUnits = BrushMappingMode.Absolute;
            _rect.Fill = brush;

            _brush = brush;
            _WaveGrid = waveGrid;

            CreateWaves();

            return true;
        }

        private void CreateWaves()
        {
            if (_WaveGrid == null || _WavData == null)
                return;

            double PixOffset;
            for (int i = 0; i < _WaveGrid.Children.Count; i++)
            {
                Rectangle rect = _WaveGrid.Children[i] as Rectangle;
                PixOffset = VisibleStartTime * _PixPerSec;

                // PixOffset becomes the gap between the chunk and the visible window, and zero
                // when they overlap; with the view at 2000 and 800 wide, a chunk at 3200 is 400
                // away, and so is a chunk spanning 0 to 1600.
                if (rect.Margin.Left >= PixOffset)
                {
                    PixOffset = rect.Margin.Left - PixOffset - ActualWidth;
                    if (PixOffset < 0)
                        PixOffset = 0;
                }
                else
                {
                    PixOffset = PixOffset - rect.Margin.Left - rect.Width;
                    if (PixOffset < 0)
                        PixOffset = 0;
                }

                // Chunks more than half a view width away lose their bitmap, so only the window
                // and its neighbours hold painted images.
                if (PixOffset > ActualWidth / 2)
                {
                    if (rect.Fill != null)
                    {
                        rect.Fill = null;
                        DebugLog.Traceln(0, 3, "Clear {0}", i);
                    }
                    continue;
                }
                if (rect.Fill == null)
                {
                    UInt32 WavCol = 0xFFFFFFFF;

                    BitmapSource bm = PaintWaveForm(_WavData, _PixPerSec, (int)rect.Margin.Left, (int)rect.Width, (int)ActualHeight, WavCol);
                    ImageBrush iBrush = new ImageBrush(bm);
                    iBrush.Stretch = Stretch.None;
                    rect.Fill = iBrush;
                    DebugLog.Traceln(0, 3, "Fill  {0}", i);
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (_brush != null)
            {
                CreateWaves();

                DebugLog.Traceln(0, 0, "AW={0} AH={1} VSt={2} VSp={3} PPS={4} RectStart={5}", ActualWidth, ActualHeight, VisibleStartTime, VisibleTimespan, _PixPerSec, VisibleStartTime * _PixPerSec);
                _brush.Viewbox = new Rect(VisibleStartTime * _PixPerSec, 0, ActualWidth, ActualHeight);
            }
        }

        private WaveData _WavData;
        private VisualBrush _brush;
        private Rectangle _rect;
        private Grid _WaveGrid;
        private double _PixPerSec;

        double OldActualWidth;
        double OldActualHeigh;
        double OldTimespan;
    }

}
