/*
 * Shows its content in a ContentPresenter inside the template's PART_Host panel and builds a fresh
 * presenter on each content change. Without a Transition the old presenter is dropped at once.
 * With one, the new presenter is inserted beside the old one and the Transition takes over, and
 * its EndTransition later calls RemoveContentPresenter. OnApplyTemplate must find the host before
 * any swap can happen, since m_Host and m_CurrentContent are the state both overrides share.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A content control that plays its <see cref="Transition"/> between the old and the new content
    /// whenever its content changes; without a transition it swaps at once.
    /// </summary>
    [TemplatePart(Name = "PART_Host", Type = typeof(Panel))]
    public class TransitionPresenter : ContentControl
    {
        #region Private fields
        /// <summary>
        /// Null until a template with a Panel named PART_Host is applied; while it is null, content
        /// changes do nothing here beyond the base class.
        /// </summary>
        private Panel m_Host;
        /// <summary>
        /// The presenter for the latest content; every other child of the host belongs to a running
        /// transition and is removed on the next content change.
        /// </summary>
        private ContentPresenter m_CurrentContent;
        #endregion

        #region Dependency properties
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionPresenter), new UIPropertyMetadata(null));
        #endregion

        #region Static CLR wrapper
        /// <summary>
        /// Keys the default style on this type, which is how a theme's template with PART_Host gets
        /// applied.
        /// </summary>
        static TransitionPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitionPresenter), new FrameworkPropertyMetadata(typeof(TransitionPresenter)));
        }
        #endregion

        #region Public properties
        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }
        #endregion

        #region Internal members
        /// <summary>
        /// The panel that holds the content presenters and whatever a transition shows above them.
        /// </summary>
        internal Panel Host
        {
            get { return m_Host; }
        }

        internal void RemoveContentPresenter(ContentPresenter presenter)
        {
            // Clearing Content first releases the content object from this presenter before the
            // presenter leaves the host.
            presenter.Content = null;
            if (m_Host != null)
            {
                m_Host.Children.Remove(presenter);
            }
        }
        #endregion

        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A re-applied template starts over: the old presenter lets go of its content and a
            // new one is built for the new host.
            if (m_CurrentContent != null)
            {
                m_CurrentContent.Content = null;
                m_CurrentContent = null;
            }

            m_Host = GetTemplateChild("PART_Host") as Panel;
            if (m_Host != null)
            {
                m_CurrentContent = new ContentPresenter();
                m_CurrentContent.Content = Content;
                m_Host.Children.Add(m_CurrentContent);
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (m_Host == null)
            {
                return;
            }

            // a transition still running is cut short, so that no content is shown twice
            for (int i = m_Host.Children.Count - 1; i >= 0; i--)
            {
                var child = m_Host.Children[i];
                if (child != m_CurrentContent)
                {
                    var presenter = child as ContentPresenter;
                    if (presenter != null)
                    {
                        presenter.Content = null;
                    }
                    // Walking from the last index down keeps the indices still to visit valid
                    // after each RemoveAt.
                    m_Host.Children.RemoveAt(i);
                }
            }

            ContentPresenter oldPresenter = m_CurrentContent;
            m_CurrentContent = new ContentPresenter();
            m_CurrentContent.Content = newContent;

            Transition transition = Transition;
            if (transition == null)
            {
                // m_Host is set here, so OnApplyTemplate or an earlier change has already created
                // oldPresenter; it is not null.
                RemoveContentPresenter(oldPresenter);
                m_Host.Children.Add(m_CurrentContent);
                return;
            }

            // IsNewContentTopmost picks the z-order: appending draws the new presenter last, above
            // the old one, and index 0 puts it below. With children [old], true inserts at index
            // 1.
            m_Host.Children.Insert(transition.IsNewContentTopmost ? m_Host.Children.Count : 0, m_CurrentContent);
            transition.BeginTransition(this, oldPresenter, m_CurrentContent);
        }
        #endregion
    }
}
