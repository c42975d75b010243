/*
 * Exposes a root shell folder and a selected shell item as dependency properties for this
 * control's default template to use. The static constructor registers both without change
 * callbacks and points the default style key at this type.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
    public class FileOpenControl : ContentControl
    {
        public static readonly DependencyProperty RootShellFolderProperty;
        public static readonly DependencyProperty SelectedShellItemProperty;

        static FileOpenControl()
        {
            RootShellFolderProperty = DependencyProperty.Register("RootShellFolder",
                typeof(ShellFolder),
                typeof(FileOpenControl),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

            SelectedShellItemProperty = DependencyProperty.Register("SelectedShellItem",
                typeof(ShellItem),
                typeof(FileOpenControl),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FileOpenControl),
                new FrameworkPropertyMetadata(typeof(FileOpenControl)));
        }

        public FileOpenControl()
        {
            // Being its own DataContext, the control lets template bindings with no explicit
            // source read RootShellFolder and SelectedShellItem directly; a DataContext inherited
            // from a parent is overridden.
            DataContext = this;
        }

        public ShellFolder RootShellFolder
        {
            get { return (ShellFolder)GetValue(RootShellFolderProperty); }
            set { SetValue(RootShellFolderProperty, value); }
        }

        public ShellItem SelectedShellItem
        {
            get { return (ShellItem)GetValue(SelectedShellItemProperty); }
            set { SetValue(SelectedShellItemProperty, value); }
        }
    }

}
