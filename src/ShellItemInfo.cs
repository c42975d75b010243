/*
 * Pairs a path with a nullable checked flag; the constructor sets both, and callers can only read
 * them.
 */
using System;

namespace Braveren.AppFramework.WPF
{
    public class ShellItemInfo
    {
        public ShellItemInfo(String path, bool? isChecked)
        {
            this.Path = path;
            this.IsChecked = isChecked;
        }

        public String Path { get; private set; }
        public bool? IsChecked { get; private set; }
    }
}
