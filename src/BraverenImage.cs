/*
 * Image that can size a bitmap by its pixel count instead of its embedded DPI, so one image pixel
 * lands on one device pixel. When IsDpiIndependent is true and Source is a BitmapSource, measure
 * and arrange both skip the base sizing and call CalcDpiIndependentSize. That method converts the
 * pixel size to device-independent units through the window's composition target, then applies the
 * Stretch and StretchDirection scaling. In every other case the stock Image layout runs unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.AppFramework.WPF
{
    public class BraverenImage : Image
    {
        #region IsDpiIndependent

        /// <summary>
        /// Changing the flag invalidates measure and arrange, so toggling it at runtime re-runs
        /// both overrides.
        /// </summary>
        public static readonly DependencyProperty IsDpiIndependentProperty = DependencyProperty.Register(
            "IsDpiIndependent",
            typeof(bool),
            typeof(BraverenImage),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public bool IsDpiIndependent
        {
            get { return (bool)GetValue(IsDpiIndependentProperty); }
            set { SetValue(IsDpiIndependentProperty, value); }
        }

        #endregion IsDpiIndependent

        #region MeasureOverride

        protected override Size MeasureOverride(Size constraint)
        {
            if (!IsDpiIndependent || !(Source is BitmapSource))
                return base.MeasureOverride(constraint);

            return CalcDpiIndependentSize(constraint);
        }

        #endregion MeasureOverride

        #region ArrangeOverride

        /// <summary>
        /// Returns the same computed size as measure rather than the offered arrangeSize, so the
        /// element keeps its pixel-based size even when it is given more room.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (!IsDpiIndependent || !(Source is BitmapSource))
                return base.ArrangeOverride(arrangeSize);

            return CalcDpiIndependentSize(arrangeSize);
        }

        #endregion ArrangeOverride

        /// <summary>
        /// Returns an empty size when Source is not a bitmap or the element is not in an
        /// HwndSource-backed tree. Worked case: a 200x100 pixel bitmap on a 144 DPI display becomes
        /// 133.3x66.7 units. With 100x100 available and Stretch.Uniform, scaleX = 0.75 and scaleY =
        /// 1.5; the smaller 0.75 wins and the result is 100x50.
        /// </summary>
        private Size CalcDpiIndependentSize(Size availableSize)
        {
            Size desiredSize = new Size();
            BitmapSource bitmapSource = Source as BitmapSource;

            HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(this);
            if (bitmapSource == null || hwndSource == null)
                return desiredSize;

            // Convert image size from device pixels to device independent pixels
            var size = new Point(bitmapSource.PixelWidth, bitmapSource.PixelHeight);
            size = hwndSource.CompositionTarget.TransformFromDevice.Transform(size);

            desiredSize = new Size(size.X, size.Y);

            // Following code was copied as-is in order to check whether scaling is supported for Stretch Enum
            Stretch stretch = Stretch;
            StretchDirection stretchDirection = StretchDirection;
            double scaleX = 1d;
            double scaleY = 1d;
            // Infinity on an axis means the parent leaves that axis unconstrained. When both axes
            // are infinite, or Stretch is None, both scales stay 1 and the pixel-based size is
            // returned.
            bool isConstrainedWidth = !double.IsPositiveInfinity(availableSize.Width);
            bool isConstrainedHeight = !double.IsPositiveInfinity(availableSize.Height);

            if ((stretch == Stretch.Uniform || stretch == Stretch.UniformToFill || stretch == Stretch.Fill)
                 && (isConstrainedWidth || isConstrainedHeight))
            {
                // Compute scaling factors for both axes
                scaleX = DoubleUtil.IsZero(desiredSize.Width) ? 0.0 : availableSize.Width / desiredSize.Width;
                scaleY = DoubleUtil.IsZero(desiredSize.Height) ? 0.0 : availableSize.Height / desiredSize.Height;

                // With one axis unconstrained, the other axis's factor is copied so the aspect
                // ratio holds. Fill with both axes constrained keeps separate factors and may
                // distort the image.
                if (!isConstrainedWidth)
                    scaleX = scaleY;
                else if (!isConstrainedHeight)
                    scaleY = scaleX;
                else
                {
                    switch (stretch)
                    {
                        case Stretch.Uniform:
                            double minscale = scaleX < scaleY ? scaleX : scaleY;
                            scaleX = scaleY = minscale;
                            break;
                        case Stretch.UniformToFill:
                            double maxscale = scaleX > scaleY ? scaleX : scaleY;
                            scaleX = scaleY = maxscale;
                            break;
                        default:
                            break;
                    }
                }

                // UpOnly clamps each factor to at least 1 and DownOnly to at most 1. For example,
                // DownOnly turns 1.5 into 1, so the image never grows past its pixel size.
                switch (stretchDirection)
                {
                    case StretchDirection.UpOnly:
                        if (scaleX < 1.0)
                            scaleX = 1.0;
                        if (scaleY < 1.0)
                            scaleY = 1.0;
                        break;

                    case StretchDirection.DownOnly:
                        if (scaleX > 1.0)
                            scaleX = 1.0;
                        if (scaleY > 1.0)
                            scaleY = 1.0;
                        break;

                    default:
                        break;
                }
            }

            return new Size(desiredSize.Width * scaleX, desiredSize.Height * scaleY);
        }
    }
}
