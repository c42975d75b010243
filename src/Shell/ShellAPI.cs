/*
 * Gathers P/Invoke declarations and constants for shell32, shlwapi and user32, with structs laid
 * out like their native counterparts so they can be passed by ref. Three helpers wrap the calls
 * that need marshaling or cleanup: GetDesktopFolder turns the raw interface pointer into a
 * runtime-callable wrapper and drops the raw reference, GetMalloc hands back the allocator, and
 * GetIcon copies an HICON from SHGetFileInfo into a frozen WPF bitmap and then destroys the
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.AppFramework.WPF.Shell
{
    /// <summary>
    /// Declarations of the Windows shell namespace API (shell32, shlwapi) used by the folder browsers.
    /// </summary>
    public static class ShellAPI
    {
        /// <summary>
        /// The HRESULT for success, against which callers compare the returned codes.
        /// </summary>
        public const int S_OK = 0;

        // Passed by ref to IShellFolder.BindToObject, so it cannot be readonly.
        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");

        public enum CSIDL
        {
            DESKTOP = 0x0000,
            PERSONAL = 0x0005,
            MYMUSIC = 0x000d,
            MYVIDEO = 0x000e,
            DRIVES = 0x0011,
            NETWORK = 0x0012,
            WINDOWS = 0x0024,
            PROGRAM_FILES = 0x0026,
            MYPICTURES = 0x0027
        }

        [Flags]
        public enum SFGAO : uint
        {
            NONE = 0,
            STORAGE = 0x00000008,
            FOLDER = 0x20000000,
            FILESYSTEM = 0x40000000
        }

        [Flags]
        public enum SHCONTF : uint
        {
            FOLDERS = 0x0020,
            NONFOLDERS = 0x0040
        }

        [Flags]
        public enum SHGNO : uint
        {
            NORMAL = 0x0000,
            FORPARSING = 0x8000
        }

        [Flags]
        public enum SHGFI : uint
        {
            ICON = 0x000000100,
            DISPLAYNAME = 0x000000200,
            ATTRIBUTES = 0x000000800,
            /// <summary>
            /// LARGEICON adds no bit, so an icon request without SMALLICON yields the large icon.
            /// </summary>
            LARGEICON = 0x000000000,
            SMALLICON = 0x000000001,
            /// <summary>
            /// Makes SHGetFileInfo read its first argument as an ITEMIDLIST pointer rather than a
            /// path string, which the IntPtr overload depends on.
            /// </summary>
            PIDL = 0x000000008
        }

        /// <summary>STRRET: uType followed by the union of pOleStr, uOffset and cStr[MAX_PATH].</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct STRRET
        {
            public uint uType;
            public STRRETUNION data;
        }

        /// <summary>
        /// Size 260 reserves room for the native cStr[MAX_PATH] member so the union is as large as
        /// the native one; pOleStr and uOffset overlay each other at offset 0.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 260)]
        public struct STRRETUNION
        {
            [FieldOffset(0)]
            public IntPtr pOleStr;
            [FieldOffset(0)]
            public uint uOffset;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public SFGAO dwAttributes;
            /// <summary>
            /// ByValTStr with SizeConst marshals inline character arrays of 260 and 80, matching
            /// the native layout, so Marshal.SizeOf gives the correct cbFileInfo.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll")]
        public static extern int SHGetFolderLocation(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(out IntPtr ppshf);

        [DllImport("shell32.dll")]
        public static extern int SHGetMalloc(out IMalloc ppMalloc);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFileInfoW")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// Same entry point as the string overload; the pointer is only taken as an id list when
        /// SHGFI.PIDL is set.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFileInfoW")]
        public static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// The pidl is needed when the STRRET holds an offset into that item identifier rather than
        /// a string.
        /// </summary>
        [DllImport("shlwapi.dll")]
        public static extern int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, [MarshalAs(UnmanagedType.BStr)] out string pbstr);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Gets the desktop IShellFolder; the caller releases it.
        /// </summary>
        public static IShellFolder GetDesktopFolder()
        {
            IntPtr ppshf;
            SHGetDesktopFolder(out ppshf);
            // The wrapper holds its own reference to the object, so releasing the raw pointer
            // balances the reference SHGetDesktopFolder returned.
            IShellFolder folder = (IShellFolder)Marshal.GetTypedObjectForIUnknown(ppshf, typeof(IShellFolder));
            Marshal.Release(ppshf);
            return folder;
        }

        /// <summary>
        /// Gets the shell's task allocator; the caller releases it.
        /// </summary>
        public static IMalloc GetMalloc()
        {
            IMalloc malloc;
            SHGetMalloc(out malloc);
            return malloc;
        }

        /// <summary>
        /// Gets the small or large shell icon of a file or folder, or null when the shell has none for the path.
        /// </summary>
        public static ImageSource GetIcon(string path, bool large)
        {
            SHFILEINFO info = new SHFILEINFO();
            // hIcon stays zero when the shell has no icon for the path, which is the null case
            // below.
            SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI.ICON | (large ? SHGFI.LARGEICON : SHGFI.SMALLICON));
            if (info.hIcon == IntPtr.Zero)
                return null;

            try
            {
                // The bitmap is built from the icon's pixels, so the handle can be destroyed
                // afterwards; Freeze makes it immutable and usable from other threads.
                BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                icon.Freeze();
                return icon;
            }
            finally
            {
                // The finally destroys the handle from SHGetFileInfo even when the conversion
                // throws.
                DestroyIcon(info.hIcon);
            }
        }
    }
}
