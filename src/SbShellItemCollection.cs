/*
 * Provides an observable collection of SbShellItem, so bound views are notified of adds, removes
 * and resets.
 */
using System.Collections.ObjectModel;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// SbShellItemCollection: a collection of SbShellItems
    /// </summary>
    public class SbShellItemCollection : ObservableCollection<SbShellItem>
    {
        public SbShellItemCollection() : base()
        {
        }
    }
}
