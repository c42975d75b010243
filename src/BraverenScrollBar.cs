/*
 * Extends the WPF scroll bar so that, while the thumb is dragged, a tooltip showing
 * AutoToolTipContent floats beside it. Class handlers registered in the static constructor route
 * the thumb's drag-started, drag-delta and drag-completed events to overridable instance methods.
 * Drag start swaps the thumb's own tooltip for a shared auto tooltip and opens it. Each delta
 * keeps the tooltip open and forces its popup to recompute its position, and completion closes it
 * and restores the saved tooltip. Where the tooltip sits is worked out by a custom placement
 * callback from AutoToolTipPlacement and Orientation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    public class BraverenScrollBar : ScrollBar
    {
        /// <summary>
        /// The one tooltip reused across drags; it is created on the first drag that has a non-None
        /// placement and is retargeted to the template's thumb when the template is reapplied.
        /// </summary>
        private ToolTip _autoToolTip;
        /// <summary>
        /// Holds whatever the thumb's ToolTip was when a drag began, so it can be put back when the
        /// drag completes.
        /// </summary>
        private object _thumbOriginalToolTip;
        /// <summary>
        /// Reflection handle for the popup's non-public Reposition method, looked up on first use
        /// and shared by all instances; while it is null, repositioning is skipped.
        /// </summary>
        private static System.Reflection.MethodInfo _sPopupRepositonMethodInfo = null;
 
 

        #region Constructors

        static BraverenScrollBar()
        {
            // Placement defaults to None, which turns the drag tooltip off; the validate callback
            // rejects anything but None, TopLeft and BottomRight, such as an arbitrary integer
            // cast to the enum.
            AutoToolTipPlacementProperty = DependencyProperty.Register("AutoToolTipPlacement", typeof(AutoToolTipPlacement), typeof(BraverenScrollBar), new FrameworkPropertyMetadata(AutoToolTipPlacement.None), new ValidateValueCallback(OnValidateAutoToolTipPlacement));
            AutoToolTipContentProperty = DependencyProperty.Register("AutoToolTipContent", typeof(object), typeof(BraverenScrollBar), new FrameworkPropertyMetadata(null));

            // Class handlers receive the thumb's bubbling drag events for every instance of this
            // type; each static handler then forwards to the matching virtual instance method.
            EventManager.RegisterClassHandler(typeof(BraverenScrollBar), Thumb.DragStartedEvent, new DragStartedEventHandler(OnThumbDragStarted));
            EventManager.RegisterClassHandler(typeof(BraverenScrollBar), Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnThumbDragDelta));
            EventManager.RegisterClassHandler(typeof(BraverenScrollBar), Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnThumbDragCompleted));
        }

        #endregion
 
        #region Public properties

        public AutoToolTipPlacement AutoToolTipPlacement
        {
            get { return (AutoToolTipPlacement)GetValue(AutoToolTipPlacementProperty); }
            set { SetValue(AutoToolTipPlacementProperty, value); }
        }

        public object AutoToolTipContent
        {
            get { return GetValue(AutoToolTipContentProperty); }
            set { SetValue(AutoToolTipContentProperty, value); }
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty AutoToolTipPlacementProperty;
        public static readonly DependencyProperty AutoToolTipContentProperty;

        #endregion

        #region AttachedProperties

        /// <summary>
        /// Reads the placement from any element and throws ArgumentNullException for a null
        /// element; the other three accessors follow the same pattern.
        /// </summary>
        public static AutoToolTipPlacement GetAutoToolTipPlacement(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (AutoToolTipPlacement)element.GetValue(AutoToolTipPlacementProperty);
        }

        public static void SetAutoToolTipPlacement(DependencyObject element, AutoToolTipPlacement placement)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(AutoToolTipPlacementProperty, placement);
        }

        public static object GetAutoToolTipContent(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return element.GetValue(AutoToolTipContentProperty);
        }
        public static void SetAutoToolTipContent(DependencyObject element, Object content)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(AutoToolTipContentProperty, content);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// A new template can bring a new thumb, so an existing tooltip is pointed at the new
        /// Track's thumb, or at nothing when the template has no Track.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_autoToolTip != null)
                _autoToolTip.PlacementTarget = Track != null ? Track.Thumb : null;
        }
        #endregion

        #region Private methods

        // OnValidateAutoToolTipPlacement
        private static bool OnValidateAutoToolTipPlacement(object o)
        {
            AutoToolTipPlacement newValue = (AutoToolTipPlacement)o;
            return (newValue == AutoToolTipPlacement.None || newValue == AutoToolTipPlacement.TopLeft || newValue == AutoToolTipPlacement.BottomRight);
        }


        // OnThumbDragStarted
        private static void OnThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            BraverenScrollBar scrollBar = sender as BraverenScrollBar;
            if (scrollBar != null)
                scrollBar.OnThumbDragStarted(e);
        }
        /// <summary>
        /// Acts only when the source is a Thumb and placement is not None. The content is bound to
        /// this control's AutoToolTipContent, so a value updated during the drag shows at once.
        /// </summary>
        protected virtual void OnThumbDragStarted(DragStartedEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            if (thumb != null && AutoToolTipPlacement != AutoToolTipPlacement.None)
            {
                _thumbOriginalToolTip = thumb.ToolTip;
                if (_autoToolTip == null)
                {
                    _autoToolTip = new ToolTip();
                    _autoToolTip.Placement = PlacementMode.Custom;
                    _autoToolTip.PlacementTarget = thumb;
                    _autoToolTip.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(AutoToolTipCustomPlacementCallback);
                }

                thumb.ToolTip = _autoToolTip;
                Binding contentBinding = new Binding("AutoToolTipContent");
                contentBinding.Source = this;
                _autoToolTip.SetBinding(ContentControl.ContentProperty, contentBinding);

                // The tooltip is opened before repositioning; RepositionPopup does nothing when
                // the tooltip's Parent is not a Popup.
                _autoToolTip.IsOpen = true;
                RepositionPopup(_autoToolTip.Parent as Popup);
            }
        }


        // OnThumbDragDelta
        private static void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            BraverenScrollBar scrollBar = sender as BraverenScrollBar;
            if (scrollBar != null)
                scrollBar.OnThumbDragDelta(e);
        }
        /// <summary>
        /// Acts only when the source is the Track's own thumb, and calls RepositionPopup on every
        /// delta so the popup follows the moving thumb rather than staying where it first opened.
        /// </summary>
        protected virtual void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            if (Track != null && thumb == Track.Thumb && AutoToolTipPlacement != AutoToolTipPlacement.None)
            {
                if (_autoToolTip == null)
                {
                    _autoToolTip = new ToolTip();

                    Binding contentBinding = new Binding("AutoToolTipContent");
                    contentBinding.Source = this;
                    _autoToolTip.SetBinding(ContentControl.ContentProperty, contentBinding);
                }

                // Reasserts the auto tooltip and its open state on each delta in case either was
                // changed mid-drag, assigning only when the value differs.
                if (thumb.ToolTip != _autoToolTip)
                    thumb.ToolTip = _autoToolTip;

                if (!_autoToolTip.IsOpen)
                    _autoToolTip.IsOpen = true;

                RepositionPopup(_autoToolTip.Parent as Popup);
            }
        }


        // OnThumbDragCompleted
        private static void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            BraverenScrollBar scrollBar = sender as BraverenScrollBar;
            if (scrollBar != null)
                scrollBar.OnThumbDragCompleted(e);
        }
        /// <summary>
        /// Closes the tooltip and hands the thumb back the tooltip saved at drag start, under the
        /// same Thumb and non-None placement conditions as drag start.
        /// </summary>
        protected virtual void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            if (thumb != null && AutoToolTipPlacement != AutoToolTipPlacement.None)
            {
                if (_autoToolTip != null)
                    _autoToolTip.IsOpen = false;

                thumb.ToolTip = _thumbOriginalToolTip;
            }
        }

        /// <summary>
        /// Invokes the popup's non-public Reposition method through reflection so an already open
        /// popup recomputes its position; a null popup or a lookup that finds no method makes this
        /// a no-op.
        /// </summary>
        private void RepositionPopup(Popup popup)
        {
            if (popup == null)
                return;

            if (_sPopupRepositonMethodInfo == null)
                _sPopupRepositonMethodInfo = popup.GetType().GetMethod("Reposition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            if (_sPopupRepositonMethodInfo != null)
                _sPopupRepositonMethodInfo.Invoke(popup, null);
        }

        // AutoToolTipCustomPlacementCallback
        private CustomPopupPlacement[] AutoToolTipCustomPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // Offsets are relative to the thumb, the placement target. For example, for horizontal
            // TopLeft with a thumb 40 wide and a tooltip 100 by 20, the point is ((40 - 100) *
            // 0.5, -20) = (-30, -20), centred above the thumb. Vertical TopLeft puts the tooltip
            // to the thumb's left, vertically centred, while BottomRight uses the thumb's height
            // or width to place it below or to the right.
            AutoToolTipPlacement placement = this.AutoToolTipPlacement;
            if (placement == AutoToolTipPlacement.TopLeft)
            {
                if (Orientation == Orientation.Horizontal)
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(new Point((targetSize.Width - popupSize.Width) * 0.5, -popupSize.Height), PopupPrimaryAxis.Horizontal)
                    };
                else
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(new Point(-popupSize.Width, (targetSize.Height - popupSize.Height) * 0.5), PopupPrimaryAxis.Vertical)
                    };
            }
            else if (placement == AutoToolTipPlacement.BottomRight)
            {
                if (Orientation == Orientation.Horizontal)
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(new Point((targetSize.Width - popupSize.Width) * 0.5, targetSize.Height), PopupPrimaryAxis.Horizontal)
                    };
                else
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(new Point(targetSize.Width, (targetSize.Height - popupSize.Height) * 0.5), PopupPrimaryAxis.Vertical)
                    };
            }

            // For None, an empty array offers the popup no custom position.
            return new CustomPopupPlacement[0];
        }

        // GetAutoToolTipNumber
        private string GetAutoToolTipNumber()
        {
            // Create a NumberFormatInfo based on the current culture
            System.Globalization.NumberFormatInfo culture = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
            // Formats Value with the culture's group separators and no decimals; for example,
            // 1234.6 with "N" becomes "1,235" under a culture using commas. The clone is needed
            // because CurrentInfo can be read-only.
            culture.NumberDecimalDigits = 0; // for now just use zero
            return Value.ToString("N", culture);
        }
        #endregion
    }
}
