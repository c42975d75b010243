/*
 * Wraps SHBrowseForFolder: ShowDialog fills a BROWSEINFO with the active window as owner, the
 * caller's DetailsFlags and a callback, runs the modal dialog and turns the returned id list into
 * a file system path. The callback raises OnInitialized with the dialog's handle once it exists,
 * where a handler may call SetSelection to preselect a folder. Path keeps its value from the last
 * successful call.
 */
using System;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF.Shell
{
    /// <summary>
    /// The Windows folder browse dialog (SHBrowseForFolder).
    /// </summary>
    public class ShellFolderSelectDialog
    {
        [Flags]
        public enum BrowseInfoFlag : uint
        {
            BIF_RETURNONLYFSDIRS = 0x0001,
            BIF_VALIDATE = 0x0020,
            BIF_NEWDIALOGSTYLE = 0x0040
        }

        public class InitializedEventArgs : EventArgs
        {
            public InitializedEventArgs(IntPtr hwnd)
            {
                this.hwnd = hwnd;
            }

            /// <summary>The dialog's window handle.</summary>
            public IntPtr hwnd { get; private set; }
        }

        public delegate void InitializedEventHandler(ShellFolderSelectDialog sender, InitializedEventArgs args);

        /// <summary>
        /// Raised when the dialog has been created, before it is shown.
        /// </summary>
        public event InitializedEventHandler OnInitialized;

        public BrowseInfoFlag DetailsFlags { get; set; }

        /// <summary>
        /// The chosen folder, after ShowDialog returned true.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Shows the dialog modal to the active window; true when a folder was chosen.
        /// </summary>
        public bool? ShowDialog()
        {
            // Holding the delegate in a local, kept alive past the call, stops the collector from
            // freeing it while the native dialog can still call through the marshaled pointer.
            BrowseCallbackProc callback = OnBrowseCallback;
            // MAX_PATH UTF-16 characters at two bytes each, where the dialog writes the chosen
            // item's display name; it is freed in the finally.
            IntPtr displayName = Marshal.AllocCoTaskMem(MAX_PATH * 2);
            try
            {
                BROWSEINFO bi = new BROWSEINFO();
                bi.hwndOwner = GetActiveWindow();
                bi.pszDisplayName = displayName;
                bi.ulFlags = DetailsFlags;
                bi.lpfn = callback;

                IntPtr pidl = SHBrowseForFolder(ref bi);
                GC.KeepAlive(callback);
                // A zero result means the dialog was cancelled.
                if (pidl == IntPtr.Zero)
                    return false;

                // PIDL takes ownership of the returned id list and frees it on Dispose.
                using (PIDL chosen = new PIDL(pidl, false))
                {
                    // Empty when the chosen item is a virtual folder with no file system path.
                    Path = chosen.Path;
                }
                return true;
            }
            finally
            {
                Marshal.FreeCoTaskMem(displayName);
            }
        }

        /// <summary>
        /// Selects the folder path in the dialog whose handle is hwnd.
        /// </summary>
        public void SetSelection(IntPtr hwnd, string path)
        {
            // A wParam of 1 tells the dialog that lParam is a path string, marshaled as UTF-16 for
            // SendMessageW, rather than an id list.
            SendMessage(hwnd, BFFM_SETSELECTIONW, (IntPtr)1, path);
        }

        private int OnBrowseCallback(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData)
        {
            if (uMsg == BFFM_INITIALIZED && OnInitialized != null)
            {
                OnInitialized(this, new InitializedEventArgs(hwnd));
            }
            // Zero is returned for every message.
            return 0;
        }

        #region Win32

        private const int MAX_PATH = 260;
        private const uint BFFM_INITIALIZED = 1;
        private const uint BFFM_SETSELECTIONW = 0x0400 + 103;   // WM_USER + 103

        private delegate int BrowseCallbackProc(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

        /// <summary>
        /// Field order and CharSet mirror the wide-character BROWSEINFO, so lpszTitle marshals as a
        /// UTF-16 string and lpfn as a function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public BrowseInfoFlag ulFlags;
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHBrowseForFolderW")]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, string lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        #endregion
    }
}
