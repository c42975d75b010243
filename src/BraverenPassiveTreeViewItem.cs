using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class BraverenPassiveTreeViewItem : TreeViewItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // only the innermost item under the mouse takes the click: the ancestor items see it
            // pass by unhandled and must not select themselves as well
            if (ItemsControl.ContainerFromElement(this, e.OriginalSource as DependencyObject) == null)
                base.OnMouseLeftButtonDown(e);

            // let other listeners know this item gets hit by the mouse as well
            e.Handled = false;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // once this container is overwritten, all child items should take the new class as well.
            return new BraverenPassiveTreeViewItem();
        }
    }
}
