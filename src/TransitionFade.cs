using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System;

namespace Braveren.AppFramework.WPF
{
    public class TransitionFade : Transition
    {
        #region Constructors
        /// <summary>
        /// TransitionFade
        /// </summary>
        static TransitionFade()
        {
            DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(TransitionFade), new UIPropertyMetadata(Duration.Automatic));
            IsNewContentTopmostProperty.OverrideMetadata(typeof(TransitionFade), new FrameworkPropertyMetadata(false));
        }
        
        #endregion

        #region Public Fields

        public static readonly DependencyProperty DurationProperty;
        
        #endregion

        #region Overrides
        /// <summary>
        /// Begins the transition.
        /// </summary>
        /// <param name="transitionElement">The parent <see cref="TransitionPresenter"/> element.</param>
        /// <param name="oldContent">The old content.</param>
        /// <param name="newContent">The new content.</param>
        protected internal override void BeginTransition(
        TransitionPresenter transitionElement,
        ContentPresenter oldContent,
        ContentPresenter newContent)
        {
            // Fade old content out; when that has completed, end the transition.
            DoubleAnimation oldContentFade = new DoubleAnimation(0.0, Duration);
            oldContentFade.Completed += delegate { EndTransition(transitionElement, oldContent, newContent); };
            oldContent.BeginAnimation(ContentPresenter.OpacityProperty, oldContentFade);
        }

        /// <summary>
        /// Called when the transition has completed. Removes the fade animation
        /// from the old content.
        /// </summary>
        /// <param name="transitionElement">The <see cref="TransitionPresenter"/> that wraps the content.</param>
        /// <param name="oldContent"><see cref="ContentPresenter"/> hosting the old content.</param>
        /// <param name="newContent"><see cref="ContentPresenter"/> hosting the new content.</param>
        protected override void OnTransitionEnded(
        TransitionPresenter transitionElement,
        ContentPresenter oldContent,
        ContentPresenter newContent)
        {
            oldContent.BeginAnimation(ContentPresenter.OpacityProperty, null);
        }
        #endregion

        #region Properties

        /// <summary>
        /// How long should the transition take to complete.
        /// </summary>
        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
        #endregion
    }
}
