using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Braveren.AppFramework.WPF.Shell
{
    /// <summary>
    /// Owns an absolute ITEMIDLIST and answers the shell's questions about the item it names.
    /// </summary>
    public class PIDL : IDisposable
    {
        private IntPtr m_Ptr;
        private static PIDL s_Desktop;

        /// <summary>
        /// Wraps a PIDL: takes ownership of it, or with clone set, of a copy of it.
        /// </summary>
        public PIDL(IntPtr pidl, bool clone)
        {
            m_Ptr = clone ? ILClone(pidl) : pidl;
        }

        /// <summary>
        /// Creates the PIDL of a fully qualified file system path.
        /// </summary>
        public PIDL(string path)
        {
            m_Ptr = ILCreateFromPath(path);
        }

        ~PIDL()
        {
            Free();
        }

        /// <summary>
        /// The PIDL of the desktop, the root of the shell namespace.
        /// </summary>
        public static PIDL Desktop
        {
            get
            {
                if (s_Desktop == null)
                {
                    IntPtr pidl;
                    ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, ShellAPI.CSIDL.DESKTOP, out pidl);
                    s_Desktop = new PIDL(pidl, false);
                }
                return s_Desktop;
            }
        }

        public IntPtr Ptr
        {
            get { return m_Ptr; }
        }

        /// <summary>
        /// The file system path, empty for virtual folders such as Computer.
        /// </summary>
        public string Path
        {
            get
            {
                StringBuilder path = new StringBuilder(260);
                return SHGetPathFromIDList(m_Ptr, path) ? path.ToString() : string.Empty;
            }
        }

        public string DisplayName
        {
            get
            {
                ShellAPI.SHFILEINFO info = new ShellAPI.SHFILEINFO();
                ShellAPI.SHGetFileInfo(m_Ptr, 0, ref info, (uint)Marshal.SizeOf(info), ShellAPI.SHGFI.PIDL | ShellAPI.SHGFI.DISPLAYNAME);
                return info.szDisplayName;
            }
        }

        public ShellAPI.SFGAO Attributes
        {
            get
            {
                ShellAPI.SHFILEINFO info = new ShellAPI.SHFILEINFO();
                ShellAPI.SHGetFileInfo(m_Ptr, 0, ref info, (uint)Marshal.SizeOf(info), ShellAPI.SHGFI.PIDL | ShellAPI.SHGFI.ATTRIBUTES);
                return info.dwAttributes;
            }
        }

        public bool IsFolder
        {
            get { return (Attributes & ShellAPI.SFGAO.FOLDER) != 0; }
        }

        /// <summary>
        /// Compares the id-lists, not the references.
        /// </summary>
        public override bool Equals(object obj)
        {
            PIDL other = obj as PIDL;
            return other != null && ILIsEqual(m_Ptr, other.m_Ptr);
        }

        public override int GetHashCode()
        {
            return Path.GetHashCode();
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        private void Free()
        {
            if (m_Ptr != IntPtr.Zero)
            {
                ILFree(m_Ptr);
                m_Ptr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns a newly allocated PIDL of pidl2 appended to pidl1.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

        [DllImport("shell32.dll")]
        private static extern IntPtr ILClone(IntPtr pidl);

        [DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ILIsEqual(IntPtr pidl1, IntPtr pidl2);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ILCreateFromPathW")]
        private static extern IntPtr ILCreateFromPath(string pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetPathFromIDListW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);
    }
}
