/*
 * Routed event arguments that carry the ShellItemInfo of a checked shell item, set once in the
 * constructor.
 */
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public class SbShellItemCheckedRoutedEventArgs : RoutedEventArgs
    {
        public ShellItemInfo ShellItemInfo
        {
            get;
            private set;
        }

        public SbShellItemCheckedRoutedEventArgs(RoutedEvent routedEvent, object source, ShellItemInfo shellItemInfo)
            : base(routedEvent, source)
        {
            this.ShellItemInfo = shellItemInfo;
        }
    }
}
