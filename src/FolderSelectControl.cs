/*
 * Narrows the shell browser to file system folders and turns its selected item into a ShellFolder.
 * Whenever the base class reports a new SelectedShellItem, the override builds SelectedShellFolder
 * from that item's PIDL or clears it. OnApplyTemplate calls the base, which hooks the selection
 * events of PART_ItemsControl, then keeps its own typed references to the same part.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
    [TemplatePart(Name = "PART_ItemsControl", Type = typeof(ItemsControl))]
    public class FolderSelectControl : ShellBrowseControl
    {
        public static readonly DependencyProperty SelectedShellFolderProperty;

        static FolderSelectControl()
        {
            SelectedShellFolderProperty = DependencyProperty.Register("SelectedShellFolder",
            typeof(ShellFolder),
            typeof(FolderSelectControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FolderSelectControl),
                new FrameworkPropertyMetadata(typeof(FolderSelectControl)));
        }

        public FolderSelectControl()
        {
            // Replaces the base default, dropping ShowItem and AsyncChildFetch; the control is not
            // loaded yet, so the config callback does not rebuild the roots here.
            ShellBrowseConfig = ShellBrowseConfig.ShowFolder | ShellBrowseConfig.ShowFileSystemOnly;
        }

        public ShellFolder SelectedShellFolder
        {
            get { return (ShellFolder)GetValue(SelectedShellFolderProperty); }
            set { SetValue(SelectedShellFolderProperty, value); }
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        public override void OnApplyTemplate()
        {
            // The base call has to come first: it subscribes to the selection events that drive
            // OnSelectedShellItemChanged.
            base.OnApplyTemplate();

            object content = GetTemplateChild("PART_ItemsControl");
            m_SelectorTreeView = content as TreeView;
            m_SelectorListBox = content as ListBox;
            if (m_SelectorTreeView != null)
                return;
            else if (m_SelectorListBox != null)
                return;
        }

        protected override void OnSelectedShellItemChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnSelectedShellItemChanged(e);
            SbShellItem item = e.NewValue as SbShellItem;
            // A null selection or an item without children clears SelectedShellFolder; otherwise a
            // new ShellFolder is built around a new PIDL made from the item's pointer.
            SelectedShellFolder = (item != null && item.HasChildren) ? new ShellFolder(new PIDL(item.PIDL.Ptr, true), null) : null;
        }

        #region Private Data

        private TreeView m_SelectorTreeView;
        private ListBox m_SelectorListBox;

        #endregion
    }
}
