/*
 * Builds a row of clickable steps inside a templated panel, one per whole number between Minimum
 * and Maximum plus the two ends, and marks the steps at or below Value. The control finds
 * PART_Panel when its template is applied, fills it in UpdateItems and sets each item's flags in
 * UpdateValues. Changes to Minimum or Maximum repeat both steps, while Value changes only refresh
 * the flags. Items never write Value directly: a click, or entering an item with the left button
 * held, runs SetRangeValueCommand on the ancestor control, and the command's class binding assigns
 * the double parameter to Value. Pointer movement tracks a separate hover value, shown through
 * IsInMouseOverRangeValue.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    [DefaultEvent("ValueChanged")]
    [DefaultProperty("Value")]
    [TemplatePart(Name = "PART_Panel", Type = typeof(Panel))]
    [System.Windows.Localizability(System.Windows.LocalizationCategory.Ignore)]
    public class BraverenDiscreteRangeControl : RangeBase
    {
        /// <summary>
        /// Items execute this command with the target value as its parameter. The class binding
        /// registered in the static constructor routes it to OnSetRangeValue, so the parameter must
        /// be a boxed double.
        /// </summary>
        internal static RoutedCommand SetRangeValueCommand = null;
        public static readonly DependencyProperty RangeControlItemStyleProperty;
        public static readonly DependencyProperty RangeControlItemStyleMinimumProperty;
        public static readonly DependencyProperty RangeControlItemStyleMaximumProperty;
        public static readonly DependencyProperty IsResetValueOnClickProperty;

        static BraverenDiscreteRangeControl()
        {
            // Styles for the middle, first and last items. A null style leaves an item on its
            // default style key.
            RangeControlItemStyleProperty = DependencyProperty.Register("RangeControlItemStyle", typeof(Style), typeof(BraverenDiscreteRangeControl), new UIPropertyMetadata(null));
            RangeControlItemStyleMinimumProperty = DependencyProperty.Register("RangeControlItemStyleMinimum", typeof(Style), typeof(BraverenDiscreteRangeControl), new UIPropertyMetadata(null));
            RangeControlItemStyleMaximumProperty = DependencyProperty.Register("RangeControlItemStyleMaximum", typeof(Style), typeof(BraverenDiscreteRangeControl), new UIPropertyMetadata(null));
            // When true, clicking the item whose value equals the current Value resets Value to
            // Minimum instead of keeping it.
            IsResetValueOnClickProperty = DependencyProperty.Register("IsResetValueOnClick", typeof(Boolean), typeof(BraverenDiscreteRangeControl), new UIPropertyMetadata(false));

            SetRangeValueCommand = new RoutedCommand("SetRangeValue", typeof(BraverenDiscreteRangeControl));
            CommandManager.RegisterClassCommandBinding(typeof(BraverenDiscreteRangeControl), new CommandBinding(SetRangeValueCommand, OnSetRangeValue));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(typeof(BraverenDiscreteRangeControl)));
            // Minimum and Maximum default to 0 and 5, which gives six items, and a change to
            // either rebuilds the items. Value binds two-way by default, so a bound source
            // receives the values set by clicks.
            MinimumProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnMinMaxChanged));
            MaximumProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnMinMaxChanged));
            ValueProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        }

        public Style RangeControlItemStyle
        {
            get { return (Style)GetValue(RangeControlItemStyleProperty); }
            set { SetValue(RangeControlItemStyleProperty, value); }
        }
        public Style RangeControlItemStyleMinimum
        {
            get { return (Style)GetValue(RangeControlItemStyleMinimumProperty); }
            set { SetValue(RangeControlItemStyleMinimumProperty, value); }
        }
        public Style RangeControlItemStyleMaximum
        {
            get { return (Style)GetValue(RangeControlItemStyleMaximumProperty); }
            set { SetValue(RangeControlItemStyleMaximumProperty, value); }
        }
        public Boolean IsResetValueOnClick
        {
            get { return (Boolean)GetValue(IsResetValueOnClickProperty); }
            set { SetValue(IsResetValueOnClickProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The panel must be found before the two updates, because both do nothing while it is
            // null. Any Minimum or Maximum change made before this point is picked up here.
            Panel = GetTemplateChild("PART_Panel") as Panel;
            UpdateItems();
            UpdateValues();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The preview pass tunnels before the items' own button handlers run, so the control
            // takes keyboard focus even though its items are not tab stops.
            if (!IsFocused)
            {
                Focus();
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            mMouseOverValue = double.NaN;
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Resetting to NaN clears every hover flag, because the comparison RangeValue <= NaN
            // is false for every item.
            mMouseOverValue = double.NaN;
            UpdateMouseOverValues();
            UpdateValues();
            base.OnMouseLeave(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Hit-tests the pointer position and walks up from the hit visual to its item. The
            // hover flags are recomputed only when the pointer reaches an item with a different
            // value, not on every move.
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (hitTestResult != null && hitTestResult.VisualHit != null)
            {
                BraverenDiscreteRangeControlItem item = VisualTree.FindParent<BraverenDiscreteRangeControlItem>(hitTestResult.VisualHit);
                if (item != null && item.RangeValue != mMouseOverValue)
                {
                    mMouseOverValue = item.RangeValue;
                    UpdateMouseOverValues();
                }
            }
            base.OnMouseMove(e);
        }

        protected Panel Panel
        {
            get { return mPanel; }
            set
            {
                mPanel = value;
            }
        }

        private static void OnSetRangeValue(object sender, ExecutedRoutedEventArgs e)
        {
            BraverenDiscreteRangeControl rangeControl = sender as BraverenDiscreteRangeControl;
            if (rangeControl != null)
            {
                // The unboxing cast needs a double parameter. Items pass either their double
                // RangeValue or the control's Minimum.
                rangeControl.Value = (double)e.Parameter;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BraverenDiscreteRangeControl rangeControl = d as BraverenDiscreteRangeControl;
            if (rangeControl != null)
            {
                rangeControl.UpdateValues();
            }
        }

        private static void OnMinMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BraverenDiscreteRangeControl rangeControl = d as BraverenDiscreteRangeControl;
            if (rangeControl != null)
            {
                rangeControl.UpdateItems();
                rangeControl.UpdateValues();
            }
        }

        /// <summary>
        /// Rebuilds all items from scratch. The whole steps come from truncating Minimum and
        /// Maximum to int, while the two end items keep the exact values. For example, Minimum 0.5
        /// and Maximum 3 give items 0.5, 1, 2 and 3. When Minimum equals Maximum, both end items
        /// are still added, with the same value.
        /// </summary>
        private void UpdateItems()
        {
            if (mPanel != null)
            {
                mPanel.Children.Clear();
                int iMin = (int)Minimum;
                int iMax = (int)Maximum;

                BraverenDiscreteRangeControlItem item = new BraverenDiscreteRangeControlItem(Minimum);
                if (RangeControlItemStyleMinimum != null)
                {
                    item.Style = RangeControlItemStyleMinimum;
                }
                mPanel.Children.Add(item);

                // Both bounds are exclusive, so the middle items never repeat the whole-number
                // values already held by the first and last items.
                for (int i = iMin + 1; i < iMax; i++)
                {
                    item = new BraverenDiscreteRangeControlItem(i);
                    if (RangeControlItemStyle != null)
                    {
                        item.Style = RangeControlItemStyle;
                    }
                    mPanel.Children.Add(item);
                }

                item = new BraverenDiscreteRangeControlItem(Maximum);
                if (RangeControlItemStyleMaximum != null)
                {
                    item.Style = RangeControlItemStyleMaximum;
                }
                mPanel.Children.Add(item);
            }
        }

        /// <summary>
        /// An item is in range when its value is at or below Value. With items 0 to 5 and Value 2,
        /// items 0, 1 and 2 are set and the rest are cleared. Every panel child is cast to the item
        /// type, so the panel may hold only the items added by UpdateItems.
        /// </summary>
        private void UpdateValues()
        {
            if (mPanel != null)
            {
                double selectedValue = Value;
                foreach (BraverenDiscreteRangeControlItem item in mPanel.Children)
                {
                    item.IsInRangeValue = item.RangeValue <= selectedValue;
                }
            }
        }

        private void ClearValues()
        {
            if (mPanel != null)
            {
                foreach (BraverenDiscreteRangeControlItem item in mPanel.Children)
                {
                    item.IsInRangeValue = false;
                }
            }
        }

        /// <summary>
        /// Applies the same rule as UpdateValues, but against the hovered value. For example,
        /// hovering item 3 flags items 0 to 3.
        /// </summary>
        private void UpdateMouseOverValues()
        {
            if (mPanel != null)
            {
                foreach (BraverenDiscreteRangeControlItem item in mPanel.Children)
                {
                    item.IsInMouseOverRangeValue = mMouseOverValue != double.NaN && item.RangeValue <= mMouseOverValue;
                }
            }
        }

        private Panel mPanel;
        /// <summary>
        /// NaN means no item is hovered. The value is reset on mouse enter and on mouse leave.
        /// </summary>
        private double mMouseOverValue = double.NaN;
    }

    /// <summary>
    /// A single step of the range control. It holds a fixed value given at construction and exposes
    /// two flags that the owning control sets for styling.
    /// </summary>
    public class BraverenDiscreteRangeControlItem : Control
    {
        private static bool sDefaultStyleKeyOverridden;

        public BraverenDiscreteRangeControlItem()
        {
            // DefaultStyleKey metadata can be overridden only once per type, so the static flag
            // limits the override to the first construction.
            if (!sDefaultStyleKeyOverridden)
            {
                sDefaultStyleKeyOverridden = true;
                FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControlItem), new FrameworkPropertyMetadata(typeof(BraverenDiscreteRangeControlItem)));
            }
        }

        public BraverenDiscreteRangeControlItem(double rangeValue)
            : this()
        {
            // Items stay out of the tab order, so focus goes to the owning control instead.
            this.IsTabStop = false;
            this.mRangeValue = rangeValue;
        }

        public double RangeValue
        {
            get { return mRangeValue; }
        }

        public bool IsInRangeValue
        {
            get { return (bool)GetValue(IsInRangeValueProperty); }
            set { SetValue(IsInRangeValueProperty, value); }
        }

        public bool IsInMouseOverRangeValue
        {
            get { return (bool)GetValue(IsInMouseOverRangeValueProperty); }
            set { SetValue(IsInMouseOverRangeValueProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            BraverenDiscreteRangeControl rangeControl = VisualTree.FindParent<BraverenDiscreteRangeControl>(this);
            if (rangeControl != null)
            {
                // When IsResetValueOnClick is set and this item already equals Value, the click
                // sends Minimum. Any other click sends this item's value.
                if (!rangeControl.IsResetValueOnClick || mRangeValue != rangeControl.Value)
                {
                    BraverenDiscreteRangeControl.SetRangeValueCommand.Execute(mRangeValue, rangeControl);
                }
                else
                {
                    BraverenDiscreteRangeControl.SetRangeValueCommand.Execute(rangeControl.Minimum, rangeControl);
                }
            }
            // The event is marked handled even when no owning control is found, so the click does
            // not bubble further.
            e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Entering an item while the left button is held sets Value to that item, so dragging
            // across items moves the selection.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                BraverenDiscreteRangeControl rangeControl = VisualTree.FindParent<BraverenDiscreteRangeControl>(this);
                if (rangeControl != null)
                {
                    BraverenDiscreteRangeControl.SetRangeValueCommand.Execute(mRangeValue, rangeControl);
                }
            }
        }

        /// <summary>
        /// Registered as attached properties but read and written through the instance wrappers.
        /// Neither property affects layout when it changes.
        /// </summary>
        public static readonly DependencyProperty IsInRangeValueProperty = DependencyProperty.RegisterAttached("IsInRangeValue", typeof(bool), typeof(BraverenDiscreteRangeControlItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty IsInMouseOverRangeValueProperty = DependencyProperty.RegisterAttached("IsInMouseOverRangeValue", typeof(bool), typeof(BraverenDiscreteRangeControlItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        private double mRangeValue;
    }
}
