/*
 * Options for a shell browsing control: bit sets for root folders and for what to show, plus hooks
 * that report a directory's checked state.
 */
using System;

namespace Braveren.AppFramework.WPF
{
    [Flags]
    public enum RootFolderType
    {
        None = 0,
        DesktopFolder = 0x1,
        MyDocuments = 0x2,
        MyComputer = 0x4,
        Network = 0x8,
        SpecialFolder = 0x10
    }

    [Flags]
    public enum ShellBrowseConfig
    {
        None = 0,
        ShowItem = 0x1,
        ShowFolder = 0x2,
        ShowFileSystemOnly = 0x4,
        ShowStorageFolder = 0x8,
        /// <summary>
        /// A high bit kept clear of the show options so that both can share one value.
        /// </summary>
        AsyncChildFetch = 0x40000000
    }

    /// <summary>
    /// A null result gives a third, undecided state besides checked and unchecked.
    /// </summary>
    public delegate bool? GetDirCheckedStatusDelegate(string path);

    public interface IShellBrowseControlHelper
    {
        void GetDirCheckedStatus(string path, out bool? checkedStatus, out bool directoryEmpty);
    }
}
