using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF.Shell
{
    //
    // Represents an IShellFolder and exposes properties and methods to allow easy
    // access to the folder, maintains a tree of the folder and provides a way to
    // invalidate (refresh) the folder.
    //
    public class ShellFolder : ShellItem
    {
        private IShellFolder m_ShellFolder;
        private System.Windows.Data.CollectionViewSource m_CollectionViewItems;
        private System.Windows.Data.CollectionViewSource m_CollectionViewFolders;
        private ShellItemCollection m_Children = new ShellItemCollection();
        private bool m_IsChildItemVisible = true;  // default to true for showing normal(not just folders) shell items
        private bool m_IsChildFolderVisible = true;
        private bool m_ChildItemsValid = false;
        private bool m_ChildFoldersValid = false;
        private ShellAPI.SFGAO m_ChildFilter = 0;
        private EventHandlerT<bool> m_ChildItemFetchCallback = null;
        private EventHandlerT<bool> m_ChildFolderFetchCallback = null;

        public ShellFolder Parent { get; private set; }

        //
        // Create the desktop IShellFolder. This is the replacement for using
        // SHGetDesktopFolder which will also get the desktop IShellFolder but doesn't
        // easily allow us to control lifetime of the cleanup.
        //
        public static ShellFolder CreateDesktop()
        {
            return ShellFolder.CreateForCSIDL(ShellAPI.CSIDL.DESKTOP, null);
        }

        public static ShellFolder CreateForCSIDL(ShellAPI.CSIDL csidl, ShellFolder parent)
        {
            IntPtr pidlRaw = IntPtr.Zero;
            ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, csidl, out pidlRaw);
            return new ShellFolder(new PIDL(pidlRaw, false), parent);
        }

        public ShellFolder(IntPtr parentPidl, IntPtr pidl, ShellFolder parent) : this(new PIDL(Braveren.AppFramework.WPF.Shell.PIDL.ILCombine(parentPidl, pidl), false), parent) { }

        public ShellFolder(string path, ShellFolder parent) : base(new PIDL(path))
        {
            this.Parent = parent;
            if (Parent != null)
                this.IsChecked = Parent.IsChecked ?? true;
        }

        //-----------------------------------------------------------------------------
        // Assumes ownership of the PIDL
        //-----------------------------------------------------------------------------
        public ShellFolder(PIDL pidl, ShellFolder parent) : base(pidl)
        {
            this.Parent = parent;
            if (Parent != null)
                this.IsChecked = Parent.IsChecked ?? true;
        }

        protected override void Init()
        {
            // Start IsAsyncChildFetch as true to get the fastest possible loading of ShellFolders, then
            // set it manually to false if e.g. expanding nodes and wanting to wait for all results.
            this.IsAsyncChildFetch = true;
            
            PIDL shellPidl = this.PIDL;

            if (!shellPidl.IsFolder)
            {
                //
                // This shouldn't happen but just in case don't break client code
                throw new System.ArgumentException("PIDL isn't a folder.");
            }

            IntPtr shellFolderRaw;

            if (shellPidl.Equals(PIDL.Desktop))
            {
                ShellAPI.SHGetDesktopFolder(out shellFolderRaw);
                this.m_ShellFolder = (IShellFolder)Marshal.GetTypedObjectForIUnknown(shellFolderRaw, typeof(IShellFolder));
            }
            else
            {
                IShellFolder parentShellFolder = null;

                try
                {
                    IntPtr bindResultRaw;
                    int result = ShellAPI.GetDesktopFolder().BindToObject(shellPidl.Ptr, IntPtr.Zero, ref ShellAPI.IID_IShellFolder, out bindResultRaw);

                    if (result == ShellAPI.S_OK)
                    {
                        this.m_ShellFolder = (IShellFolder)Marshal.GetTypedObjectForIUnknown(bindResultRaw, typeof(IShellFolder));
                    }
                }
                finally
                {
                    if (parentShellFolder != null)
                        Marshal.ReleaseComObject(parentShellFolder);

                    parentShellFolder = null;
                }
            }
        }

        public bool IsAsyncChildFetch { get; set; }

        public bool HasChildren
        {
            get
            {
                return this.PIDL.IsFolder;
            }
        }

        //-----------------------------------------------------------------------------
        // ChildFilter provides a way for callers to filter that types of children
        // returned from the PIDL.
        //-----------------------------------------------------------------------------
        public ShellAPI.SFGAO ChildFilter
        {
            get
            {
                return this.m_ChildFilter;
            }

            set
            {
                this.m_ChildFilter = value;
            }
        }

        public bool IsChildItemVisible                // true if the ChildItems collection contains child ShellItems and not ShellFolders
        {
            get { return this.m_IsChildItemVisible; }
            set { this.m_IsChildItemVisible = value; }
        }

        public bool IsChildFolderVisible            // true if the ChildFolders collection contains child ShellFolders
        {
            get { return this.m_IsChildFolderVisible; }
            set { this.m_IsChildFolderVisible = value; }
        }

        //-----------------------------------------------------------------------------
        // Children is the list of child ShellItems and ShellFolders. Updates the
        // collection if it is no longer valid. Will not enumerated child items that
        // are folders (will instead create ShellFolder objects).
        //-----------------------------------------------------------------------------
        public ShellItemCollection Children
        {
            get
            {
                this.UpdateChildFolders();
                UpdateChildItems();

                return this.m_Children;
            }
        }

        public System.ComponentModel.ICollectionView ChildItems
        {
            get
            {
                if (m_CollectionViewItems == null)
                {
                    UpdateChildItems();
                }

                return m_CollectionViewItems.View;
            }
        }

        public System.ComponentModel.ICollectionView ChildFolders
        {
            get
            {
                if (m_CollectionViewFolders == null)
                {
                    UpdateChildFolders();
                }

                return m_CollectionViewFolders.View;
            }
        }

        protected System.Nullable<bool> _isChecked = false;
        public System.Nullable<bool> IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        protected void SetIsChecked(System.Nullable<bool> value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked)
                return;

            _isChecked = value;

            if (updateChildren && _isChecked.HasValue)
            {
                foreach (ShellItem child in Children)
                {
                    var childFolder = child as ShellFolder;
                    if (childFolder == null)
                    {
                        continue;
                    }

                    childFolder.SetIsChecked(_isChecked, true, false);
                }
            }

            if (updateParent && Parent != null)
            {
                var parent = Parent as ShellFolder;
                if (parent != null)
                {
                    parent.VerifyCheckState();
                }
            }

            OnPropertyChanged("IsChecked");
        }

        protected void VerifyCheckState()
        {
            // Without child folders the folder keeps its own state; else the first folder seeds it.
            System.Nullable<bool> state = this.IsChecked;
            bool isFirstFolder = true;
            for (int i = 0; i < this.Children.Count; ++i)
            {
                var current = this.Children[i];
                var folder = current as ShellFolder;

                if (folder == null)
                {
                    continue;
                }

                System.Nullable<bool> currentState = folder.IsChecked;
                if (isFirstFolder)
                {
                    state = currentState;
                    isFirstFolder = false;
                }
                else if (state != currentState)
                {
                    state = null;
                    break;
                }
            }
            SetIsChecked(state, false, true);
        }

        //-----------------------------------------------------------------------------
        // DisposeShellItem is where the ShellItem and the wrapped IShellItem gets cleaned
        // up but Dispose does not. If we have an IShellFolder that should be cleaned up
        // here too.
        //-----------------------------------------------------------------------------
        protected override void DisposeShellItem()
        {
            if (m_ShellFolder != null)
            {
                Marshal.ReleaseComObject(m_ShellFolder);
                m_ShellFolder = null;
            }

            base.DisposeShellItem();
        }

        //-----------------------------------------------------------------------------
        // Allows external clients to update command the ShellFolder that it should
        // update its child list.
        //-----------------------------------------------------------------------------
        public void UpdateChildFolders()
        {
            if (m_CollectionViewFolders == null)
            {
                m_CollectionViewFolders = new System.Windows.Data.CollectionViewSource();
                m_CollectionViewFolders.Source = m_Children;
                m_CollectionViewFolders.Filter += OnFilterShellFolders;
            }

            if (this.IsChildFolderVisible && m_ChildFoldersValid == false)
            {
                if (this.IsAsyncChildFetch)
                {
                    // Set to true immediately to avoid entering this function multiple times
                    m_ChildFoldersValid = true;

                    // asynchronously fetch the children 
                    if (m_ChildFolderFetchCallback == null)
                    {
                        m_ChildFolderFetchCallback = UpdateChildFoldersCore;
                        // Start the asynchronous request but don't use a callback, this way the UI is updated as items are added to the list rather than
                        // only after all items are fetched.
                        m_ChildFolderFetchCallback.BeginInvoke(true, null, null);
                    }
                }
                else
                {
                    // synchronously fetch the children; set valid first, as each new child checked from this
                    // folder verifies its check state, which reads Children again
                    m_ChildFoldersValid = true;
                    UpdateChildFoldersCore(false);
                }
            }
        }

        //-----------------------------------------------------------------------------
        // Enumerates the child folders and creates a new ShellFolder for each one,
        // sharing the visibility, async and ChildFilter settings of this folder.
        //-----------------------------------------------------------------------------
        private void UpdateChildFoldersCore(bool isAsync)
        {
            PIDL shellPidl = this.PIDL;
            IEnumIDList enumIdList = null;

            try
            {
                // Make sure we have valid PIDL and IShellFolder from Init.
                if (shellPidl == null || !shellPidl.IsFolder || m_ShellFolder == null)
                {
                    return;
                }

                int result = m_ShellFolder.EnumObjects(IntPtr.Zero, ShellAPI.SHCONTF.FOLDERS, out enumIdList);

                if (result == ShellAPI.S_OK)
                {
                    IntPtr pidlRaw = IntPtr.Zero;
                    int fetched = 0;
                    ShellAPI.SFGAO filter = this.ChildFilter;
                    while ((enumIdList.Next(1, ref pidlRaw, out fetched) == ShellAPI.S_OK) && (fetched == 1))
                    {
                        PIDL childPidl = new PIDL(Braveren.AppFramework.WPF.Shell.PIDL.ILCombine(this.PIDL.Ptr, pidlRaw), false);
                        Marshal.FreeCoTaskMem(pidlRaw);

                        if(childPidl.IsFolder)
                        {
                            if ((filter == 0) || ((childPidl.Attributes & filter) == filter))
                            {
                                if (isAsync)
                                {
                                    // Use a delegate and dispatcher to update the UI thread when an item becomes available
                                    var dispatcher = this.Dispatcher;
                                    dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new EventHandlerT<PIDL>(aPidl =>
                                    {
                                        ShellFolder folder = new ShellFolder(aPidl, this);
                                        folder.IsAsyncChildFetch = this.IsAsyncChildFetch;
                                        folder.IsChildItemVisible = this.IsChildItemVisible;
                                        folder.IsChildFolderVisible = this.IsChildFolderVisible;
                                        folder.ChildFilter = this.ChildFilter;

                                        m_Children.Add(folder);
                                    }), childPidl);
                                }
                                else
                                {
                                    ShellFolder folder = new ShellFolder(childPidl, this);
                                    folder.IsAsyncChildFetch = this.IsAsyncChildFetch;
                                    folder.IsChildItemVisible = this.IsChildItemVisible;
                                    folder.IsChildFolderVisible = this.IsChildFolderVisible;
                                    folder.ChildFilter = this.ChildFilter;

                                    m_Children.Add(folder);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                if (enumIdList != null)
                    Marshal.ReleaseComObject(enumIdList);

                enumIdList = null;
            }

            if (isAsync)
            {
                m_ChildFolderFetchCallback = null;
            }
        }

        public void UpdateChildItems()
        {
            if (m_CollectionViewItems == null)
            {
                m_CollectionViewItems = new System.Windows.Data.CollectionViewSource();
                m_CollectionViewItems.Source = m_Children;
                m_CollectionViewItems.Filter += OnFilterShellItems;
            }

            if (this.IsChildItemVisible && m_ChildItemsValid == false)
            {
                if (this.IsAsyncChildFetch)
                {
                    // Make sure we don't enter this function multiple times by setting it to the valid state first
                    // (call it optimistic locking)
                    m_ChildItemsValid = true;
                    // asynchronously fetch the children
                    if (m_ChildItemFetchCallback == null)
                    {
                        m_ChildItemFetchCallback = UpdateChildItemsCore;
                        m_ChildItemFetchCallback.BeginInvoke(true, null, null);
                    }
                }
                else
                {
                    // synchronously fetch the children
                    UpdateChildItemsCore(false);
                    m_ChildItemsValid = true;
                }
            }
        }

        //-----------------------------------------------------------------------------
        // Updates the list of child items that are not folders i.e. this only enum
        // files.
        //-----------------------------------------------------------------------------
        private void UpdateChildItemsCore(bool isAsync)
        {
            PIDL shellPidl = this.PIDL;
            IEnumIDList enumIdList = null;

            try
            {
                // Make sure we have valid PIDL and shell folder from Init.
                if (shellPidl == null || !shellPidl.IsFolder || m_ShellFolder == null)
                {
                    return;
                }

                int result = m_ShellFolder.EnumObjects(IntPtr.Zero, ShellAPI.SHCONTF.NONFOLDERS, out enumIdList);

                if (result == ShellAPI.S_OK)
                {
                    IntPtr pidlRaw = IntPtr.Zero;
                    int fetched = 0;
                    ShellAPI.SFGAO filter = this.ChildFilter;
                    while ((enumIdList.Next(1, ref pidlRaw, out fetched) == ShellAPI.S_OK) && (fetched == 1))
                    {
                        PIDL childPidl = new PIDL(Braveren.AppFramework.WPF.Shell.PIDL.ILCombine(this.PIDL.Ptr, pidlRaw), false);
                        Marshal.FreeCoTaskMem(pidlRaw);

                        // If no filter or attributes in the filter, enum all item
                        if ((filter == 0) || ((childPidl.Attributes & filter) == filter))
                        {
                            if (isAsync)
                            {
                                // Use a delegate and dispatcher to update the UI thread when an item becomes available
                                var dispatcher = this.Dispatcher;
                                dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new EventHandlerT<PIDL>(aPidl =>
                                {
                                    m_Children.Add(new ShellItem(aPidl));
                                }), childPidl);
                            }
                            else
                            {
                                m_Children.Add(new ShellItem(childPidl));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                if (enumIdList != null)
                    Marshal.ReleaseComObject(enumIdList);

                enumIdList = null;
            }

            if (isAsync)
            {
                m_ChildItemFetchCallback = null;
            }
        }

        //-----------------------------------------------------------------------------
        // OnFilterShellItems allows the client to customize the results to their needs
        // and only show the desired types from the IShellFolder.
        //-----------------------------------------------------------------------------
        private void OnFilterShellItems(object sender, System.Windows.Data.FilterEventArgs e)
        {
            e.Accepted = !(e.Item is ShellFolder);
        }

        private void OnFilterShellFolders(object sender, System.Windows.Data.FilterEventArgs e)
        {
            e.Accepted = e.Item is ShellFolder;
        }
    }
}
