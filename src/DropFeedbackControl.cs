/*
 * Overlay control that shows drag-and-drop feedback over whichever element it is currently pointed
 * at. Setting AdornedUIElement detaches any previous DropFeedbackAdorner and builds a new one for
 * the new element. That adorner takes this control, the optional container and the current sizing
 * and clipping flags. Later changes to DropFlags, MatchAttachedElementSize or ClipToContainer ask
 * the live adorner to refresh, and TopLeft passes position straight through to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Braveren.AppFramework.WPF
{
    public class DropFeedbackControl : Control
    {
        public static readonly DependencyProperty DropFlagsProperty;
        public static readonly DependencyProperty MatchAttachedElementSizeProperty;
        public static readonly DependencyProperty ClipToContainerProperty;

        // Optional adorner container
        private UIElement _AdornerContainer;
        private UIElement _AdornedUIElement;
        /// <summary>
        /// Present only while an element is being adorned; every member checks it for null before
        /// use.
        /// </summary>
        private DropFeedbackAdorner _Adorner;
        
        static DropFeedbackControl()
        {
            DropFlagsProperty = DependencyProperty.Register("DropFlags", typeof(DropFlags), typeof(DropFeedbackControl), new FrameworkPropertyMetadata(DropFlags.None));
            MatchAttachedElementSizeProperty = DependencyProperty.Register("MatchAttachedElementSize", typeof(bool), typeof(DropFeedbackControl), new FrameworkPropertyMetadata(true));
            ClipToContainerProperty = DependencyProperty.Register("ClipToContainer", typeof(bool), typeof(DropFeedbackControl), new FrameworkPropertyMetadata(false));

            // Points the control at its default theme style keyed by this type, so its look comes
            // from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropFeedbackControl), new FrameworkPropertyMetadata(typeof(DropFeedbackControl)));
        }

        public DropFeedbackControl(UIElement adornerContainer)
        {
            // Keeps the overlay from taking mouse and drag input meant for the elements
            // underneath.
            this.IsHitTestVisible = false;
            _AdornerContainer = adornerContainer;
        }

        /// <summary>
        /// Leaves the container null and hit testing at its default.
        /// </summary>
        public DropFeedbackControl()
        {
        }

        /// <summary>
        /// Indicates dragging flags such as Move, Copy, etc.
        /// </summary>
        public DropFlags DropFlags
        {
            get { return (DropFlags)GetValue(DropFlagsProperty); }
            set
            {
                // Only assignments through this property refresh the adorner; bindings, styles and
                // XAML call SetValue directly and do not trigger UpdateAdorner.
                SetValue(DropFlagsProperty, value);
                if (_Adorner != null)
                    _Adorner.UpdateAdorner();
            }
        }

        /// <summary>
        /// Indicates if the drop feedback should match the size of the attached UIElement.
        /// This can typically be used if the feedback is attached to a ListBoxItem, but is 
        /// set to false if the drop feedback is of the same nature as the attached element
        /// (eg. if the drop feedback is attached to an item which is being repositioned within
        /// the same ListBox).
        /// </summary>
        public bool MatchAttachedElementSize
        {
            get { return (bool)GetValue(MatchAttachedElementSizeProperty); }
            set
            {
                SetValue(MatchAttachedElementSizeProperty, value);
                if (_Adorner != null)
                    _Adorner.UpdateAdorner();
            }
        }

        /// <summary>
        /// Indicates if the drop feedback adorner should clip itself to the
        /// bounds of the container.
        /// </summary>
        /// <remarks>
        /// This may exhibit a rendering side-effect when zooming out of an 
        /// element which has this bit enabled.
        /// </remarks>
        public bool ClipToContainer
        {
            get { return (bool)GetValue(ClipToContainerProperty); }
            set
            {
                SetValue(ClipToContainerProperty, value);
                if (_Adorner != null)
                    _Adorner.UpdateAdorner();
            }
        }

        /// <summary>
        /// Reads as (0,0) and ignores writes while nothing is adorned.
        /// </summary>
        public Point TopLeft
        {
            get
            {
                if (_Adorner == null)
                    return new Point(0, 0);
                else
                    return _Adorner.TopLeft;
            }
            set
            {
                if (_Adorner != null)
                    _Adorner.TopLeft = value;
            }
        }

        public UIElement AdornedUIElement
        {
            get { return _AdornedUIElement; }
            set
            {
                // Assigning the same element again does nothing; assigning null only detaches.
                if (_AdornedUIElement != value)
                {
                    if (_Adorner != null)
                    {
                        // Detach and clean-up any existing adorner
                        _Adorner.Detach();
                        _Adorner = null;
                    }

                    _AdornedUIElement = value;

                    if (_AdornedUIElement != null)
                    {
                        // Create new adorner for the target adorned element
                        _Adorner = new DropFeedbackAdorner(this, _AdornedUIElement, _AdornerContainer, this.MatchAttachedElementSize, this.ClipToContainer);
                        // Clip state follows this control's own ClipToBounds, separate from
                        // ClipToContainer passed above.
                        _Adorner.IsClipEnabled = this.ClipToBounds;
                        _Adorner.Attach();

                        // Match ourselves with the data context of the item UI element we are adorning
                        FrameworkElement ffe = _AdornedUIElement as FrameworkElement;
                        if (ffe != null)
                        {
                            // The data context is copied once at attach time and does not follow
                            // later changes on the adorned element.
                            this.DataContext = ffe.DataContext;
                        }

                    }
                }
            }
        }
    }
}
