/*
 * Builds the visual shown while dragging. Each supplied element becomes a Rectangle painted with a
 * VisualBrush of that element, and the rectangles are exposed through the read-only Items
 * collection for the control template to show. DisplayCount and PreferredLayoutType are plain
 * dependency properties with defaults 0 and LayoutType.Pile. PreferredMaximumNumberOfUIElements is
 * static, so a value set through it is shared by every instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Braveren.AppFramework.WPF
{
    public class DragFeedbackControl : Control
    {
        #region Class level variables

        private static int _sMaxNumOfUIElements = 10;
        /// <summary>
        /// Only this class holds the key, so Items can be set here and nowhere else; ItemsProperty
        /// is its public read-only counterpart.
        /// </summary>
        private static readonly DependencyPropertyKey ItemsPropertyKey;
        public static readonly DependencyProperty ItemsProperty;
        public static readonly DependencyProperty DisplayCountProperty;
        public static readonly DependencyProperty PreferredLayoutTypeProperty;

        #endregion

        #region Constructor
        static DragFeedbackControl()
        {
            ItemsPropertyKey = DependencyProperty.RegisterReadOnly("Items", typeof(ReadOnlyObservableCollection<UIElement>), typeof(DragFeedbackControl), new FrameworkPropertyMetadata(null));
            ItemsProperty = ItemsPropertyKey.DependencyProperty;
            DisplayCountProperty = DependencyProperty.Register("DisplayCount", typeof(int), typeof(DragFeedbackControl), new FrameworkPropertyMetadata(0));
            PreferredLayoutTypeProperty = DependencyProperty.Register("PreferredLayoutType", typeof(LayoutType), typeof(DragFeedbackControl), new FrameworkPropertyMetadata(LayoutType.Pile));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DragFeedbackControl), new FrameworkPropertyMetadata(typeof(DragFeedbackControl)));
        }

        /// <summary>
        /// Single-element drag: one rectangle and a DisplayCount of 1.
        /// </summary>
        public DragFeedbackControl(UIElement uiElement)
        {
            List<UIElement> uiElementList = new List<UIElement>();
            uiElementList.Add(uiElement);
            this.ConvertList(uiElementList);
            this.DisplayCount = 1;
        }

        /// <summary>
        /// Leaves Items null and DisplayCount at its default of 0.
        /// </summary>
        public DragFeedbackControl ()
        {
        }

        /// <summary>
        /// DisplayCount is taken as given and is not compared with the list length.
        /// </summary>
        public DragFeedbackControl(List<UIElement> uiElements, int displayCount)
        {
            this.ConvertList(uiElements);
            this.DisplayCount = displayCount;
        }

        #endregion

        #region Properties

        public ReadOnlyObservableCollection<UIElement> Items
        {
            get
            {
                return (ReadOnlyObservableCollection<UIElement>)this.GetValue(ItemsProperty);
            }
        }
        public int DisplayCount
        {
            get
            {
                return (int)this.GetValue(DisplayCountProperty);
            }
            set
            {
                this.SetValue(DisplayCountProperty, value);
            }
        }

        public LayoutType PreferredLayoutType
        {
            get
            {
                return (LayoutType)this.GetValue(PreferredLayoutTypeProperty);
            }
            set
            {
                this.SetValue(PreferredLayoutTypeProperty, value);
            }
        }

        public static int PreferredMaximumNumberOfUIElements
        {
            get
            {
                return _sMaxNumOfUIElements;
            }
            set
            {
                _sMaxNumOfUIElements = value;
            }
        }

        #endregion

        #region Private Helper Method
        /// <summary>
        /// Each call replaces Items with a new collection rather than adding to the old one.
        /// </summary>
        private void ConvertList(List<UIElement> uiElements)
        {
            ObservableCollection<UIElement> observableUIElements = new ObservableCollection<UIElement>();

            foreach (UIElement uiElement in uiElements)
            {
                Rectangle rect = new Rectangle();

                // RenderSize stays 0 until the element has been laid out, so the measured
                // DesiredSize is used instead; a rendered 120x40 button gives a 120x40 rectangle.
                if ((uiElement.RenderSize.Width > 0) && (uiElement.RenderSize.Height > 0))
                {
                    rect.Width = uiElement.RenderSize.Width;
                    rect.Height = uiElement.RenderSize.Height;
                }
                else
                {
                    rect.Width = uiElement.DesiredSize.Width;
                    rect.Height = uiElement.DesiredSize.Height;
                }

                // A VisualBrush paints the element's live appearance rather than a copied bitmap;
                // Uniform keeps its proportions and Left alignment pins it to the left edge when
                // the rectangle's shape differs.
                VisualBrush brush = new VisualBrush(uiElement);
                brush.Stretch = Stretch.Uniform;
                brush.AlignmentX = AlignmentX.Left;
                rect.Fill = brush;
                observableUIElements.Add(rect);
            }

            this.SetValue(ItemsPropertyKey, new ReadOnlyObservableCollection<UIElement>(observableUIElements));
        }

        #endregion
    }
}
