/*
 * Borderless, transparent WPF window that shows, hides, closes and moves itself with storyboard
 * animations. Position and size go through the Bounds dependency property. Every change to it,
 * including each frame of a RectAnimation, is converted to device pixels and applied to the native
 * window with SetWindowPos. Show and hide storyboards may also animate Opacity. When
 * LinkedUIElement is set, a TransitionPresenter from the template gets a transition chosen by
 * ShowAnimationType or HideAnimationType. Completion handlers clear IsAnimating and copy the final
 * Bounds size into Width and Height; hide handlers also hide the window and, when asked, close it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The template is expected to contain a TransitionPresenter named PART_TransitionPresenter;
    /// OnApplyTemplate stores it, and AnimateIn and AnimateOut hand it content and transitions.
    /// </summary>
    [TemplatePart(Name = "PART_TransitionPresenter", Type = typeof(TransitionPresenter))]
    public class AnimatedWindow : Window
    {
        #region Private fields
        /// <summary>
        /// Win32 SetWindowPos flag bits, combined with bitwise OR; SetBounds passes SWP_NOACTIVATE
        /// | SWP_NOZORDER, which is 0x14, so the window keeps its activation state and z-order and
        /// the insert-after handle is ignored.
        /// </summary>
        private const int SWP_NOSIZE = 0x1;
        private const int SWP_NOMOVE = 0x2;
        private const int SWP_NOZORDER = 0x4;
        private const int SWP_NOACTIVATE = 0x0010; //don't do WM_SETFOCUS

        /// <summary>
        /// Native call that moves and resizes a window in device pixels; SetBounds does not look at
        /// its return value.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetWindowPos")]
        private static extern int SetWindowPos(
            IntPtr hwnd,             /* Window handle */
            IntPtr hwndInsertAfter,  /* Placement-order handle */
            int x,       /* Horizontal position */
            int y,       /* Vertical position */
            int cx,      /* Width */
            int cy,      /* Height */
            int wFlags);     /* Window positioning flags */

        private IntPtr m_HWnd = IntPtr.Zero;
        /// <summary>
        /// Set by AnimateOut and read by OnHideAnimationCompleted to decide whether to close after
        /// hiding.
        /// </summary>
        private bool m_CloseOnAnimationEnd;
        /// <summary>
        /// Null until OnApplyTemplate runs, or when the template has no matching part.
        /// </summary>
        private TransitionPresenter m_TransitionPresenter;
        /// <summary>
        /// Cached on the first successful lookup in SetBounds; stays null until the native window
        /// exists.
        /// </summary>
        private HwndSource m_HwndSource;
        #endregion

        #region Dependency properties
        /// <summary>
        /// Outer rectangle of the window in device-independent units; the default Rect.Empty means
        /// no explicit bounds and SetBounds ignores it. The change callback forwards every new
        /// value, animated or not, to SetBounds.
        /// </summary>
        public static readonly DependencyProperty BoundsProperty =
            DependencyProperty.Register("Bounds", typeof(Rect), typeof(AnimatedWindow), new FrameworkPropertyMetadata(Rect.Empty, OnBoundsChanged));

        /// <summary>
        /// Both animation types default to Flip and are only applied when LinkedUIElement is set.
        /// </summary>
        public static readonly DependencyProperty ShowAnimationTypeProperty =
            DependencyProperty.Register("ShowAnimationType", typeof(AnimatedWindowAnimationType), typeof(AnimatedWindow), new UIPropertyMetadata(AnimatedWindowAnimationType.Flip));

        public static readonly DependencyProperty HideAnimationTypeProperty =
            DependencyProperty.Register("HideAnimationType", typeof(AnimatedWindowAnimationType), typeof(AnimatedWindow), new UIPropertyMetadata(AnimatedWindowAnimationType.Flip));

        /// <summary>
        /// When true, the show storyboard fades Opacity from 0 to 1; the hide flag below makes the
        /// hide storyboard fade it to 0.
        /// </summary>
        public static readonly DependencyProperty IsShowOpacityAnimatedProperty =
            DependencyProperty.Register("IsShowOpacityAnimated", typeof(bool), typeof(AnimatedWindow), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsHideOpacityAnimatedProperty =
            DependencyProperty.Register("IsHideOpacityAnimated", typeof(bool), typeof(AnimatedWindow), new UIPropertyMetadata(true));

        /// <summary>
        /// Show, hide and AnimateTo durations each default to 300 ms; the show Flip transition runs
        /// for 90% of ShowDuration.
        /// </summary>
        public static readonly DependencyProperty ShowDurationProperty =
            DependencyProperty.Register("ShowDuration", typeof(TimeSpan), typeof(AnimatedWindow), new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));

        public static readonly DependencyProperty HideDurationProperty =
            DependencyProperty.Register("HideDuration", typeof(TimeSpan), typeof(AnimatedWindow), new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));

        public static readonly DependencyProperty AnimateToDurationProperty =
            DependencyProperty.Register("AnimateToDuration", typeof(TimeSpan), typeof(AnimatedWindow), new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));

        /// <summary>
        /// When non-null, show and hide configure the presenter's transition, and hide paints a
        /// snapshot of this element into the presenter.
        /// </summary>
        public static readonly DependencyProperty LinkedUIElementProperty =
            DependencyProperty.Register("LinkedUIElement", typeof(UIElement), typeof(AnimatedWindow), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Read-only to callers; only this class sets it through the private key, to true when a
        /// storyboard starts and to false in each completion handler.
        /// </summary>
        private static readonly DependencyPropertyKey IsAnimatingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsAnimating", typeof(bool), typeof(AnimatedWindow), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsAnimatingProperty = IsAnimatingPropertyKey.DependencyProperty;
        #endregion

        #region Static CLR wrapper
        static AnimatedWindow()
        {
            // Makes the default style lookup use this type as its key, so a style defined for
            // AnimatedWindow applies instead of the plain Window one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedWindow), new FrameworkPropertyMetadata(typeof(AnimatedWindow)));
        }
        #endregion

        #region Constructor
        public AnimatedWindow()
        {
            // Storyboard.Begin(this) resolves target names in this window's name scope;
            // registering the window under the name AnimatedWindow lets every animation target it
            // with SetTargetName.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("AnimatedWindow", this);
            // WPF requires WindowStyle.None whenever AllowsTransparency is true, and both must be
            // set before the window is shown; transparency is what lets the Opacity fades reveal
            // what lies behind the window.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the bounds (outer region) of the window
        /// </summary>
        /// <value>The bounds.</value>
        public Rect Bounds
        {
            get { return (Rect)GetValue(BoundsProperty); }
            set { SetValue(BoundsProperty, value); }
        }
        public AnimatedWindowAnimationType ShowAnimationType
        {
            get { return (AnimatedWindowAnimationType)GetValue(ShowAnimationTypeProperty); }
            set { SetValue(ShowAnimationTypeProperty, value); }
        }

        public AnimatedWindowAnimationType HideAnimationType
        {
            get { return (AnimatedWindowAnimationType)GetValue(HideAnimationTypeProperty); }
            set { SetValue(HideAnimationTypeProperty, value); }
        }

        public bool IsShowOpacityAnimated
        {
            get { return (bool)GetValue(IsShowOpacityAnimatedProperty); }
            set { SetValue(IsShowOpacityAnimatedProperty, value); }
        }

        public bool IsHideOpacityAnimated
        {
            get { return (bool)GetValue(IsHideOpacityAnimatedProperty); }
            set { SetValue(IsHideOpacityAnimatedProperty, value); }
        }

        public TimeSpan ShowDuration
        {
            get { return (TimeSpan)GetValue(ShowDurationProperty); }
            set { SetValue(ShowDurationProperty, value); }
        }

        public TimeSpan HideDuration
        {
            get { return (TimeSpan)GetValue(HideDurationProperty); }
            set { SetValue(HideDurationProperty, value); }
        }

        public TimeSpan AnimateToDuration
        {
            get { return (TimeSpan)GetValue(AnimateToDurationProperty); }
            set { SetValue(AnimateToDurationProperty, value); }
        }

        public UIElement LinkedUIElement
        {
            get { return (UIElement)GetValue(LinkedUIElementProperty); }
            set { SetValue(LinkedUIElementProperty, value); }
        }

        public bool IsAnimating
        {
            get { return (bool)GetValue(IsAnimatingProperty); }
            private set { SetValue(IsAnimatingPropertyKey, value); }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Shows this instance with animation.
        /// </summary>
        public void ShowAnimated()
        {
            // Rect.Empty at both ends means no Bounds animation, so only the opacity fade and the
            // presenter transition run.
            AnimateIn(Rect.Empty, Rect.Empty);
        }

        /// <summary>
        /// Shows this instance with animation.
        /// </summary>
        /// <param name="from">Indicates where the animation starts from.</param>
        /// <param name="to">Indicates where this instance will play animation to.</param>
        public void ShowAnimated(Rect from, Rect to)
        {
            AnimateIn(from, to);
        }

        /// <summary>
        /// Hides this instance with animation.
        /// </summary>
        public void HideAnimated()
        {
            // false keeps the window alive after hiding; the CloseAnimated overloads pass true.
            AnimateOut(Rect.Empty, false);
        }

        /// <summary>
        /// Hides this instance with animation.
        /// </summary>
        /// <param name="to">Indicates where this instance will play animation to.</param>
        public void HideAnimated(Rect to)
        {
            AnimateOut(to, false);
        }

        /// <summary>
        /// Closed this instance with animation.
        /// </summary>
        public void CloseAnimated()
        {
            AnimateOut(Rect.Empty, true);
        }

        /// <summary>
        /// Closed this instance with animation.
        /// </summary>
        /// <param name="to">Indicates where this instance will play animation to.</param>
        public void CloseAnimated(Rect to)
        {
            AnimateOut(to, true);
        }

        /// <summary>
        /// Animates Bounds from the window's current Left, Top, Width and Height to the given
        /// rectangle; an empty target returns at once and leaves IsAnimating unchanged. HoldEnd
        /// keeps Bounds at the target afterwards, and OnAnimateToCompleted copies its size into
        /// Width and Height.
        /// </summary>
        public virtual void AnimateTo(Rect to)
        {
            if (to == Rect.Empty)
            {
                return;
            }

            var storyboard = new Storyboard();
            storyboard.Completed += OnAnimateToCompleted;

            var transition = new RectAnimation();
            transition.From = new Rect(Left, Top, this.Width, this.Height);
            transition.To = to;
            transition.Duration = AnimateToDuration;
            transition.FillBehavior = FillBehavior.HoldEnd;
            Storyboard.SetTargetName(transition, "AnimatedWindow");
            Storyboard.SetTargetProperty(transition, new PropertyPath(BoundsProperty));
            storyboard.Children.Add(transition);

            IsAnimating = true;
            storyboard.Begin(this);
        }
        #endregion

        #region Event handlers
        private static void OnBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AnimatedWindow)d).OnBoundsChanged(e);
        }
        private void OnBoundsChanged(DependencyPropertyChangedEventArgs e)
        {
            SetBounds((Rect)e.NewValue);
        }

        /// <summary>
        /// SetBounds does nothing before the native window exists, so a Bounds value set before
        /// Show is applied here once the HwndSource has been created.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            SetBounds(this.Bounds);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // as yields null when the part is missing or of another type; SetupShowTransition and
            // SetupHideTransition then return without doing anything.
            m_TransitionPresenter = GetTemplateChild("PART_TransitionPresenter") as TransitionPresenter;
        }
        /// <summary>
        /// With HoldEnd the animated Bounds stays in effect after completion, and SyncBounds turns
        /// its width and height into the window's Width and Height.
        /// </summary>
        protected virtual void OnAnimateToCompleted(object sender, EventArgs e)
        {
            IsAnimating = false;
            SyncBounds();
        }

        protected virtual void OnShowAnimationCompleted(object sender, EventArgs e)
        {
            IsAnimating = false;
            SyncBounds();
        }

        protected virtual void OnHideAnimationCompleted(object sender, EventArgs e)
        {
            IsAnimating = false;
            SyncBounds();
            // The window is hidden in every case; closing is then queued at Background priority,
            // so Close runs after this Completed handler has returned rather than inside it.
            this.Hide();

            if (m_CloseOnAnimationEnd)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT(() =>
                {
                    this.Close();
                }));
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds one storyboard with an optional opacity fade and an optional Bounds animation,
        /// places and shows the window, configures the presenter, then starts the storyboard so
        /// OnShowAnimationCompleted runs at the end.
        /// </summary>
        protected virtual void AnimateIn(Rect from, Rect to)
        {
            var storyboard = new Storyboard();
            storyboard.Completed += OnShowAnimationCompleted;

            if (IsShowOpacityAnimated)
            {
                var transition = new DoubleAnimation();
                transition.From = 0;
                transition.To = 1.0;
                transition.Duration = ShowDuration;
                transition.FillBehavior = FillBehavior.HoldEnd;
                Storyboard.SetTargetName(transition, "AnimatedWindow");
                Storyboard.SetTargetProperty(transition, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(transition);
            }

            if (to != Rect.Empty)
            {
                // The start rectangle falls back first to the current Bounds, then to Left, Top,
                // Width and Height; ShowAnimated(Rect.Empty, new Rect(0, 0, 400, 300)) on a window
                // with empty Bounds therefore starts from its present placement.
                if (from == Rect.Empty)
                {
                    from = this.Bounds;
                }

                if (from == Rect.Empty)
                {
                    from = new Rect(this.Left, this.Top, this.Width, this.Height);
                }

                var transition = new RectAnimation();
                transition.From = from;
                transition.To = to;
                transition.Duration = ShowDuration;
                transition.FillBehavior = FillBehavior.HoldEnd;
                Storyboard.SetTargetName(transition, "AnimatedWindow");
                Storyboard.SetTargetProperty(transition, new PropertyPath(BoundsProperty));
                storyboard.Children.Add(transition);
            }

            // Set before Show so that OnSourceInitialized applies the start rectangle and the
            // window first appears there; when no target was given, from is applied as passed
            // without animation, and Rect.Empty leaves the placement untouched.
            this.Bounds = from;
            this.Show();

            if (LinkedUIElement != null)
            {
                SetupShowTransition(m_TransitionPresenter);
            }

            // Each show gives the presenter the window's Content again, replacing any snapshot
            // rectangle left by an earlier hide.
            m_TransitionPresenter.Content = this.Content;

            IsAnimating = true;
            storyboard.Begin(this);
        }

        /// <summary>
        /// Stores the close flag and builds a storyboard with an optional Bounds animation to `to`
        /// and an optional fade to 0, then starts it; OnHideAnimationCompleted later hides and, if
        /// requested, closes.
        /// </summary>
        private void AnimateOut(Rect to, bool bClose)
        {
            m_CloseOnAnimationEnd = bClose;

            var storyboard = new Storyboard();
            storyboard.Completed += OnHideAnimationCompleted;

            if (to != Rect.Empty)
            {
                var transition = new RectAnimation();
                transition.From = new Rect(this.Left, this.Top, this.Width, this.Height);
                transition.To = to;
                transition.Duration = HideDuration;
                transition.FillBehavior = FillBehavior.HoldEnd;
                Storyboard.SetTargetName(transition, "AnimatedWindow");
                Storyboard.SetTargetProperty(transition, new PropertyPath(BoundsProperty));
                storyboard.Children.Add(transition);
            }

            if (IsHideOpacityAnimated)
            {
                var transition = new DoubleAnimation();
                // No From value, so the fade starts from the current Opacity rather than from 1.
                transition.To = 0;
                transition.Duration = HideDuration;
                transition.FillBehavior = FillBehavior.HoldEnd;
                Storyboard.SetTargetName(transition, "AnimatedWindow");
                Storyboard.SetTargetProperty(transition, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(transition);
            }

            if (LinkedUIElement != null)
            {
                SetupHideTransition(m_TransitionPresenter);

                // A Rectangle filled with a VisualBrush of the linked element becomes the
                // presenter's content, so the transition shows that element's rendering in place
                // of the window content.
                var rectangle = new Rectangle();
                rectangle.Fill = new VisualBrush(this.LinkedUIElement);
                m_TransitionPresenter.Content = rectangle;
            }

            // The presenter transition adds nothing to the storyboard, so with no target rectangle
            // and the opacity fade off, the window hides (and closes) at once and IsAnimating is
            // not touched.
            if (storyboard.Children.Count == 0)
            {
                this.Hide();
                if (bClose)
                {
                    this.Close();
                }
            }
            else
            {
                IsAnimating = true;
                storyboard.Begin(this);
            }
        }

        /// <summary>
        /// Only the three listed enum values change the presenter's Transition; any other value
        /// leaves the previous transition in place, and a null presenter makes this a no-op.
        /// </summary>
        protected virtual void SetupShowTransition(TransitionPresenter transitionPresenter)
        {
            if (transitionPresenter == null)
            {
                return;
            }

            switch (this.ShowAnimationType)
            {
                
                case AnimatedWindowAnimationType.None:
                    transitionPresenter.Transition = null;
                    break;
                case AnimatedWindowAnimationType.Fade:
                    var fadeTransition = new TransitionFade();
                    fadeTransition.Duration = ShowDuration;
                    transitionPresenter.Transition = fadeTransition;
                    break;
                case AnimatedWindowAnimationType.Flip:
                    var flipTransition = new TransitionRotate3D();
                    flipTransition.Direction = RotateDirection.Left;
                    flipTransition.Angle = 0;
                    flipTransition.Contained = true;
                    // The flip is shorter than the show storyboard: the default 300 ms
                    // ShowDuration gives 270 ms.
                    flipTransition.Duration = TimeSpan.FromMilliseconds(ShowDuration.TotalMilliseconds * 0.9);
                    transitionPresenter.Transition = flipTransition;
                    break;
            }
        }

        private void SetupHideTransition(TransitionPresenter transitionPresenter)
        {
            if (transitionPresenter == null)
            {
                return;
            }

            switch (this.HideAnimationType)
            {
                
                case AnimatedWindowAnimationType.None:
                    transitionPresenter.Transition = null;
                    break;
                case AnimatedWindowAnimationType.Fade:
                    var fadeTransition = new TransitionFade();
                    fadeTransition.Duration = HideDuration;
                    transitionPresenter.Transition = fadeTransition;
                    break;
                case AnimatedWindowAnimationType.Flip:
                    var flipTransition = new TransitionRotate3D();
                    flipTransition.Direction = RotateDirection.Left;
                    flipTransition.Angle = 0;
                    flipTransition.Contained = true;
                    // Unlike the show case, the hide flip uses the full HideDuration.
                    flipTransition.Duration = HideDuration;
                    transitionPresenter.Transition = flipTransition;
                    break;
            }
        }

        /// <summary>
        /// Copies only the width and height of Bounds into Width and Height; the position stays
        /// wherever SetWindowPos put it, and an empty Bounds leaves the size alone.
        /// </summary>
        private void SyncBounds()
        {
            var bounds = this.Bounds;
            if (bounds.IsEmpty)
            {
                return;
            }

            this.Width = bounds.Width;
            this.Height = bounds.Height;
        }

        /// <summary>
        /// Converts a device-independent rectangle to device pixels with the composition target's
        /// TransformToDevice and moves the native window there. Example: at a 1.5 device scale,
        /// Rect(100, 50, 400, 300) becomes position (150, 75) and size (600, 450); the int casts
        /// drop any fraction.
        /// </summary>
        private void SetBounds(Rect bounds)
        {
            if (bounds.IsEmpty)
            {
                return;
            }

            if (m_HwndSource == null)
            {
                // FromVisual yields null until the window has a presentation source, so earlier
                // calls do nothing and the lookup is tried again on the next call.
                m_HwndSource = PresentationSource.FromVisual(this) as HwndSource;
            }
            if (m_HwndSource != null)
            {
                var transform = m_HwndSource.CompositionTarget.TransformToDevice;
                Point location = bounds.Location;
                Point size = new Point(bounds.Width, bounds.Height);
                Point locationDpiAdjusted = transform.Transform(location);
                Point sizeDpiAdjusted = transform.Transform(size);
                SetWindowPos(m_HwndSource.Handle, IntPtr.Zero, (int)locationDpiAdjusted.X, (int)locationDpiAdjusted.Y, (int)sizeDpiAdjusted.X, (int)sizeDpiAdjusted.Y, SWP_NOACTIVATE | SWP_NOZORDER);
            }
        }
        #endregion
    }
}
