using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Base of the effects a <see cref="TransitionPresenter"/> plays when its content changes.
    /// </summary>
    public abstract class Transition : DependencyObject
    {
        #region Dependency properties
        public static readonly DependencyProperty IsNewContentTopmostProperty =
            DependencyProperty.Register("IsNewContentTopmost", typeof(bool), typeof(Transition), new UIPropertyMetadata(true));
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets whether the new content is put above the old content while the transition runs.
        /// </summary>
        public bool IsNewContentTopmost
        {
            get { return (bool)GetValue(IsNewContentTopmostProperty); }
            set { SetValue(IsNewContentTopmostProperty, value); }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Begins the transition; this default ends it at once.
        /// </summary>
        /// <param name="transitionElement">The parent <see cref="TransitionPresenter"/> element.</param>
        /// <param name="oldContent">The old content.</param>
        /// <param name="newContent">The new content.</param>
        protected internal virtual void BeginTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            EndTransition(transitionElement, oldContent, newContent);
        }

        /// <summary>
        /// Ends the transition: the presenter drops the old content.
        /// </summary>
        protected void EndTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            transitionElement.RemoveContentPresenter(oldContent);
            OnTransitionEnded(transitionElement, oldContent, newContent);
        }

        /// <summary>
        /// Called when the transition has ended, to undo what it changed.
        /// </summary>
        protected virtual void OnTransitionEnded(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
        }
        #endregion
    }
}
