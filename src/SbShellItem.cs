/*
 * Bindable tree node for a Windows shell namespace entry identified by a PIDL, with lazy child
 * loading and a tri-state checkbox. A folder's Children starts out holding only the shared s_Dummy
 * placeholder. Setting IsExpanded to true replaces it by enumerating the folder through
 * IShellFolder, filtered by the config flags and the predicate, either inline or posted to the
 * Dispatcher. Checking pushes a definite state down through Subfolders with SetIsChecked and pulls
 * a combined state up with VerifyCheckState, which also consults the helper's stored status. The
 * IsChecked setter also reports to ParentControl and spreads a HandCheck flag over the subtree,
 * and new children read that flag in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF
{
    public class SbShellItem : System.Windows.Threading.DispatcherObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Null only for the placeholder, which several members test for.
        /// </summary>
        private Shell.PIDL m_Pidl;
        private bool m_IsExpanded;
        /// <summary>
        /// Bit flags, tested with &amp;, that choose which entries enumeration keeps and whether
        /// children are added through the Dispatcher. They are passed unchanged to every child.
        /// </summary>
        private ShellBrowseConfig m_Config;
        private Predicate<Shell.PIDL> m_Filter;
        private SbShellItemCollection m_Children;
        private bool m_IsSelected;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public static SbShellItem CreateForCSIDL(Shell.ShellAPI.CSIDL csidl, ShellBrowseConfig config, Predicate<Shell.PIDL> filter,
                            SbShellItem parent, ShellBrowseControl parentControl, IShellBrowseControlHelper helper)
        {

            IntPtr pidl;
            Shell.ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, csidl, out pidl);

            return new SbShellItem(new Shell.PIDL(pidl, false), config, filter, parent, parentControl, helper);
        }

        public static SbShellItem CreateForPidl(IntPtr pidl, ShellBrowseConfig config, Predicate<Shell.PIDL> filter,
                            SbShellItem parent, ShellBrowseControl parentControl, IShellBrowseControlHelper helper)
        {
            return new SbShellItem(new Shell.PIDL(pidl, false), config, filter, parent, parentControl, helper);
        }

        //
        // Extensions
        //
        bool _firstExpand = true;
        /// <summary>
        /// Holds only the folder children, filled in step with m_Children during enumeration. The
        /// check logic walks this list, not Children, so plain items never affect check states.
        /// </summary>
        SbShellItemCollection _subfolders = new SbShellItemCollection();
        /// <summary>
        /// Null stands for the mixed state.
        /// </summary>
        protected bool? _isChecked = false;

        public SbShellItem(Shell.PIDL pidl, ShellBrowseConfig config, Predicate<Shell.PIDL> filter,
                            SbShellItem parent, ShellBrowseControl parentControl, IShellBrowseControlHelper helper)
        {
            HandCheck = false;
            m_Pidl = pidl;
            m_Config = config;
            m_Filter = filter;
            ParentControl = parentControl;
            Parent = parent;
            ShellHelper = helper;
            // A child created under a hand-checked parent starts checked. This runs the full
            // IsChecked setter, so it also notifies ParentControl, marks the child hand-checked
            // and has the parent re-verify its own state.
            if (parent != null && parent.HandCheck)
            {
                IsChecked = true;
            }
        }

        public Shell.PIDL PIDL
        {
            get { return m_Pidl; }
        }

        public string DisplayName
        {
            get
            {
                // The placeholder reports "Dummy", which SetHandCheck uses to skip it.
                if (m_Pidl == null)
                    return "Dummy";
                return m_Pidl.DisplayName;
            }
        }

        public bool HasChildren
        {
            get
            {
                if (m_Pidl == null)
                    return false;
                return m_Pidl.IsFolder;
            }
        }

        public bool HasSubfolders
        {
            get
            {
                // Reads Children, so before the first expansion it sees only the placeholder,
                // whose PIDL is null. It therefore returns false even for folders that have
                // subfolders, and only becomes accurate once enumeration has filled Children.
                bool hasSubfolders = false;
                if (this.PIDL != null && this.PIDL.IsFolder)
                {
                    foreach (var item in this.Children)
                    {
                        if(item.PIDL == null || !item.PIDL.IsFolder)
                        { continue; }
                        hasSubfolders = true;
                        break;
                    }
                }
                return hasSubfolders;
            }
        }
        public SbShellItemCollection Children
        {
            get
            {
                // A folder gets the placeholder so its Children is non-empty before it is
                // enumerated; a non-folder gets an empty list.
                if (m_Children == null)
                {
                    m_Children = new SbShellItemCollection();
                    if (HasChildren)
                        m_Children.Add(s_Dummy);
                }
                return m_Children;
            }
        }

        public SbShellItemCollection Subfolders
        {
            get
            {
                return _subfolders;
            }
        }

        public SbShellItem Parent { get; private set; }

        public ShellBrowseControl ParentControl { get; private set; }

        public IShellBrowseControlHelper ShellHelper { get; private set; }

        public bool HandCheck { get; private set; }

        public bool IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                return m_IsExpanded;
            }
            set
            {
                if (m_IsExpanded != value)
                {
                    m_IsExpanded = value;
                    // Enumeration runs only while the placeholder is still present, so collapsing
                    // and re-expanding does not re-read the folder. UpdateChildren removes the
                    // placeholder by clearing the list.
                    if (m_IsExpanded && Children.Contains(s_Dummy))
                        UpdateChildren();
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public System.Windows.Media.ImageSource SmallIcon
        {
            get
            {
                return Shell.ShellAPI.GetIcon(m_Pidl.Path, false);
            }
        }

        public System.Windows.Media.ImageSource LargeIcon
        {
            get
            {
                return Shell.ShellAPI.GetIcon(m_Pidl.Path, true);
            }
        }

        // this handles the actual notification
        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void UpdateChildren()
        {
            // Clearing both lists before refilling keeps Children and Subfolders consistent with
            // each other.
            if (m_Pidl == null || !HasChildren)
                return;
            Children.Clear();
            _subfolders.Clear();
            UpdateChildren((m_Config & ShellBrowseConfig.AsyncChildFetch) != 0);
        }

        /// <summary>
        /// Special check for folders without subfolders (items only) 
        /// if not checked their parent checkmark shouldn't be checked
        /// </summary>
        /// <param name="check"></param>
        public void SetSpecialCheckItem(bool? check)
        {
            // With no subfolders known, check is taken as given, with one exception. If the
            // directory on disk does have subdirectories (for instance because they are not loaded
            // yet) and check differs from the parent's state, the result becomes mixed. Example:
            // parent false, check true, disk has a subdirectory → _isChecked = null.
            if (!HasSubfolders)
            {
                if (this.PIDL != null && this.PIDL.IsFolder && !string.IsNullOrEmpty(this.PIDL.Path))
                {
                    var rootFolderInfo = new System.IO.DirectoryInfo(this.PIDL.Path);
                    if (rootFolderInfo.Exists)
                    {
                        var subFolders = rootFolderInfo.GetDirectories("*.*", System.IO.SearchOption.TopDirectoryOnly);
                        if (subFolders.Length > 0 && this.Parent != null && check != this.Parent.IsChecked)
                            check = null;
                    }
                }
                _isChecked = check;
            }
            else
            {
                // With subfolders, check is kept only when every subfolder agrees: true needs all
                // of them true and false needs all of them false. A null subfolder counts against
                // both, and any disagreement makes the item mixed. Nothing propagates up or down
                // here; only the change event fires.
                bool allTrue = true;
                bool allFalse = true;

                foreach (var subfolder in this.Subfolders)
                {
                    if (allTrue && (!subfolder.IsChecked ?? true))
                        allTrue = false;

                    if (allFalse && (subfolder.IsChecked ?? true))
                        allFalse = false;

                    if (!allTrue && !allFalse)
                        break;
                }

                if (check == true && allTrue)
                    _isChecked = true;
                else if (check == false && allFalse)
                    _isChecked = false;
                else
                    _isChecked = null;
            }
            OnPropertyChanged("IsChecked");
        }

        private void UpdateChildren(bool isAsync)
        {
            Shell.IShellFolder folder = null;
            try
            {
                IntPtr ppv;
                // The desktop is the root of the shell namespace, so it is fetched directly. Every
                // other folder is bound from the desktop using its absolute PIDL.
                if (m_Pidl.Equals(Shell.PIDL.Desktop))
                {
                    Shell.ShellAPI.SHGetDesktopFolder(out ppv);
                    folder = (Shell.IShellFolder)Marshal.GetTypedObjectForIUnknown(ppv, typeof(Shell.IShellFolder));
                    Marshal.Release(ppv);
                }
                else
                {
                    int hr = Shell.ShellAPI.GetDesktopFolder().BindToObject(m_Pidl.Ptr, IntPtr.Zero, ref Shell.ShellAPI.IID_IShellFolder, out ppv);
                    if (hr == Shell.ShellAPI.S_OK)
                        folder = (Shell.IShellFolder)Marshal.GetTypedObjectForIUnknown(ppv, typeof(Shell.IShellFolder));
                }
                Shell.IEnumIDList enumerator = null;
                try
                {
                    // SHCONTF flags decide what EnumObjects returns; SFGAO bits are tested
                    // afterwards per entry, and an entry must carry every requested bit. For
                    // example, with FILESYSTEM and STORAGE both requested, an entry having only
                    // FILESYSTEM is dropped.
                    Shell.ShellAPI.SFGAO uFlags = 0;
                    Shell.ShellAPI.SHCONTF flags = 0;
                    if ((m_Config & ShellBrowseConfig.ShowFolder) != 0)
                        flags |= Shell.ShellAPI.SHCONTF.FOLDERS;
                    if ((m_Config & ShellBrowseConfig.ShowItem) != 0)
                        flags |= Shell.ShellAPI.SHCONTF.NONFOLDERS;
                    if ((m_Config & ShellBrowseConfig.ShowFileSystemOnly) != 0)
                        uFlags |= Shell.ShellAPI.SFGAO.FILESYSTEM;
                    if ((m_Config & ShellBrowseConfig.ShowStorageFolder) != 0)
                        uFlags |= Shell.ShellAPI.SFGAO.STORAGE;

                    int hr = folder.EnumObjects(IntPtr.Zero, flags, out enumerator);
                    if (hr == Shell.ShellAPI.S_OK)
                    {
                        IntPtr temp = IntPtr.Zero;
                        int fetched;
                        while (enumerator.Next(1, ref temp, out fetched) == Shell.ShellAPI.S_OK && fetched == 1)
                        {
                            // Next yields a PIDL relative to this folder, which ILCombine joins
                            // with this node's PIDL into an absolute one before the relative copy
                            // is freed. The loop takes one entry per call until Next stops
                            // returning S_OK or fetches nothing.
                            Shell.PIDL pidl = new Shell.PIDL(Shell.PIDL.ILCombine(PIDL.Ptr, temp), false);
                            Marshal.FreeCoTaskMem(temp);
                            if (uFlags == 0 || (pidl.Attributes & uFlags) == uFlags)
                            {
                                if (m_Filter == null || m_Filter(pidl))
                                {
                                    // In async mode the child node is built now but added to
                                    // Children and Subfolders later, at Background priority on
                                    // this object's Dispatcher.
                                    if (isAsync)
                                    {
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                            new EventHandlerT<SbShellItem>(aShellItem =>
                                            {
                                                m_Children.Add(aShellItem);
                                                if (aShellItem.PIDL != null && aShellItem.PIDL.IsFolder)
                                                    _subfolders.Add(aShellItem);
                                            }),
                                            new SbShellItem(pidl, m_Config, m_Filter, this, this.ParentControl, this.ShellHelper));
                                    }
                                    else
                                    {
                                        var shellItem = new SbShellItem(pidl, m_Config, m_Filter, this, this.ParentControl, this.ShellHelper);
                                        m_Children.Add(shellItem);
                                        if (shellItem.PIDL != null && shellItem.PIDL.IsFolder)
                                        {
                                            _subfolders.Add(shellItem);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the loop; children already added stay, and the error goes
                    // only to the console.
                    Console.WriteLine(ex.ToString());
                }
                finally
                {
                    // Both COM references are released in finally blocks, so they are freed even
                    // when enumeration throws.
                    if (enumerator != null)
                        Marshal.ReleaseComObject(enumerator);
                    enumerator = null;
                }
            }
            finally
            {
                if (folder != null)
                    Marshal.ReleaseComObject(folder);
                folder = null;
            }
        }

        /// <summary>
        /// Gets or sets the is checked.
        /// </summary>
        /// <value>The is checked.</value>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // SetIsChecked runs only on a real change, but the lines after it run on every
                // assignment, even with the same value. ParentControl receives a new ShellItemInfo
                // and the HandCheck flag is rewritten.
                if (value != _isChecked)
                    SetIsChecked(value, true, true);

                if (ParentControl != null)
                    ParentControl.ShellItemInfo = new ShellItemInfo(this.PIDL.Path, value);

                // Only true counts as a hand check; false and null both clear HandCheck for this
                // item and its loaded subfolders.
                bool check = false;

                if (value == true)
                {
                    check = true;
                }

                SetHandCheck(this, check);

                if (this.PIDL != null)
                    Console.WriteLine("IsChecked: " + this.PIDL.Path + " - SET HandCheck: " + this.HandCheck.ToString());
            }
        }

        private void SetHandCheck(SbShellItem folder, bool handCheck)
        {
            // Entries with no path, or a path shorter than 3 characters, are left untouched along
            // with their whole subtree, since recursion stops here. Only folders get the flag.
            if (folder.PIDL == null || string.IsNullOrEmpty(folder.PIDL.Path))
                return;

            if (folder.PIDL.Path.Length < 3)
                return;

            if (folder == null || folder.PIDL == null || !folder.PIDL.IsFolder)
                return;

            folder.HandCheck = handCheck;

            if (folder.Subfolders.Count > 0)
            {
                foreach (var subfolder in folder.Subfolders)
                {
                    if (subfolder.DisplayName == "Dummy")
                        continue;
                    // Recurses depth-first over loaded subfolders only. Folders not yet expanded
                    // pick the flag up later, when their children are constructed.
                    SetHandCheck(subfolder, handCheck);
                }
            }
        }

        /// <summary>
        /// Sets the is checked.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="updateChildren">if set to <c>true</c> [update children].</param>
        /// <param name="updateParent">if set to <c>true</c> [update parent].</param>
        protected void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {

            // This equality test ends the recursion in both directions. A subfolder already in the
            // target state stops the downward walk, and a parent whose combined state is unchanged
            // stops the upward one.
            if (value == _isChecked)
                return;

            _isChecked = value;

            // A definite value is pushed to all subfolders with updateParent false, so each child
            // does not re-verify this node. A null is not pushed, so a mixed state leaves the
            // children as they are.
            if (updateChildren && _isChecked.HasValue && this.Subfolders.Count > 0)
            {
                foreach (var subfolder in this.Subfolders)
                {
                    subfolder.SetIsChecked(_isChecked, true, false);
                }
            }

            if (updateParent && this.Parent != null)
            {
                var parent = Parent;

                if (parent != null)
                {
                    parent.VerifyCheckState();
                }
            }
            OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Verifies the state of the check.
        /// </summary>
        private void VerifyCheckState()
        {
            Console.WriteLine("---------------VerifyCheckState " + this.PIDL.Path);
            // The combined state is the common value of all subfolders, or null as soon as two
            // differ; with no subfolders the item keeps its own value. Example: subfolders true,
            // true, false give null.
            bool? state = null;
            if (Subfolders.Count > 0)
            {
                for (int i = 0; i < Subfolders.Count; ++i)
                {
                    bool? current = Subfolders[i].IsChecked;
                    if (i == 0)
                    {
                        state = current;
                    }
                    else if (state != current)
                    {
                        state = null;
                        break;
                    }
                }
            }
            else
            {
                state = this.IsChecked;
            }

            // The helper's stored status can veto a definite state. True survives only if the
            // helper reports the directory as checked or hand-checked, and false only if it
            // reports it as unchecked or hand-checked; otherwise the state becomes null. Example:
            // all subfolders true, but the helper reports null and no hand check, gives null.
            if (ShellHelper != null)
            {
                bool handCheck;
                bool? dirCheckState;
                this.ShellHelper.GetDirCheckedStatus(this.PIDL.Path, out dirCheckState, out handCheck);

                if (state == true && (dirCheckState == true || handCheck == true))
                {
                    state = true;
                }
                else if (state == true)
                {
                    state = null;
                }
                
                if (state == false && (dirCheckState == false || handCheck == true))
                {
                    state = false;
                }
                else if (state == false)
                {
                    state = null;
                }
            }

            // updateChildren is false, so recomputing never overwrites the subfolders the state
            // was derived from. updateParent continues the walk toward the root.
            SetIsChecked(state, false, true);
        }

        /// <summary>
        /// One placeholder shared by all nodes. Its null PIDL makes DisplayName "Dummy" and
        /// HasChildren false, and its null parent keeps the constructor from checking it.
        /// </summary>
        private static SbShellItem s_Dummy = new SbShellItem(null, ShellBrowseConfig.None, null, null, null, null);
    }
}
