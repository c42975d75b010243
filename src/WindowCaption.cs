using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The title bar of a themed <see cref="BraverenWindow"/>: the window's icon, title and control box.
    /// A double click maximizes or restores the window; a single click stays unhandled, so that
    /// the window moves itself.
    /// </summary>
    [TemplatePart(Name = "PART_WindowControlBox", Type = typeof(WindowControlBox))]
    public class WindowCaption : Control
    {
        #region Private fields
        private WindowControlBox m_WindowControlBox;
        #endregion

        #region Static CLR wrapper
        static WindowCaption()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCaption), new FrameworkPropertyMetadata(typeof(WindowCaption)));
        }
        #endregion

        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_WindowControlBox = GetTemplateChild("PART_WindowControlBox") as WindowControlBox;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2 && m_WindowControlBox != null && m_WindowControlBox.IsMaximizeVisible)
            {
                m_WindowControlBox.ToggleMaximize();
                e.Handled = true;
            }
        }
        #endregion
    }
}
