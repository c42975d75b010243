/*
 * A templated shell browser that builds root shell items from flag settings and reports the item
 * the user selects in its template's items control. On Loaded, or later when ShellBrowseConfig or
 * VisibleRootFolderTypes change, UpdateRootItems refills ShellItems with one SbShellItem per
 * enabled root type, passing the current config, filter, helper and this control to each.
 * OnApplyTemplate finds PART_ItemsControl and hooks either TreeView or Selector selection changes,
 * which set SelectedShellItem and, through its callback, call the virtual
 * OnSelectedShellItemChanged. SelectShellItem walks the item tree along a file system path,
 * expanding ancestors and selecting the target. Changing ShellItemInfo raises the bubbling
 * CheckBoxClicked routed event.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
    public class ShellBrowseControl : Control, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Handed to each root item made in UpdateRootItems; items already built keep the helper
        /// they were given.
        /// </summary>
        public IShellBrowseControlHelper ShellHelper { get; set; }

        #region Dependency Properties

        public static readonly DependencyProperty ShellItemInfoProperty = DependencyProperty.Register("ShellItemInfo", typeof(ShellItemInfo), typeof(ShellBrowseControl), new FrameworkPropertyMetadata((object)null, new PropertyChangedCallback(OnShellItemInfoChanged)));

        public ShellItemInfo ShellItemInfo
        {
            get { return (ShellItemInfo)GetValue(ShellItemInfoProperty); }
            set { SetValue(ShellItemInfoProperty, value); }
        }

        /// <summary>
        /// Each change of ShellItemInfo, including to null, raises CheckBoxClicked from this
        /// control with the new info attached; setting the same value again raises nothing.
        /// </summary>
        private static void OnShellItemInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ShellBrowseControl ctrl = d as ShellBrowseControl;
            ShellItemInfo itemInfo = e.NewValue as ShellItemInfo;
            RoutedEventArgs newEventArgs = new SbShellItemCheckedRoutedEventArgs(ShellBrowseControl.CheckBoxClickedEvent, null, itemInfo);
            ctrl.RaiseEvent(newEventArgs);
        }

        // Provide CLR accessors for the event 
        public event RoutedEventHandler CheckBoxClicked
        {
            add { AddHandler(CheckBoxClickedEvent, value); }
            remove { RemoveHandler(CheckBoxClickedEvent, value); }
        }

        public static readonly RoutedEvent CheckBoxClickedEvent;


        /// <summary>
        /// Parsed as a display name against the desktop folder when the SpecialFolder root type is
        /// on; a null value skips that root.
        /// </summary>
        public static readonly DependencyProperty DefaultFolderProperty =
            DependencyProperty.Register("DefaultFolder", 
            typeof(string),
            typeof(ShellBrowseControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public string DefaultFolder
        {
            get { return (string)GetValue(DefaultFolderProperty); }
            set { SetValue(DefaultFolderProperty, value); }
        }

        /// <summary>
        /// Flags choosing which roots UpdateRootItems adds; the default is MyComputer alone.
        /// </summary>
        public static readonly DependencyProperty VisibleRootFolderTypesProperty = DependencyProperty.Register("VisibleRootFolderTypes",
            typeof(RootFolderType), 
            typeof(ShellBrowseControl),
            new FrameworkPropertyMetadata(RootFolderType.MyComputer, new PropertyChangedCallback(OnVisibleRootFolderTypesChanged)));

        public RootFolderType VisibleRootFolderTypes
        {
            get { return (RootFolderType)GetValue(VisibleRootFolderTypesProperty); }
            set { SetValue(VisibleRootFolderTypesProperty, value); }
        }

        /// <summary>
        /// Default shows items and folders from the file system only, with AsyncChildFetch; each
        /// root item gets the value current when UpdateRootItems runs.
        /// </summary>
        public static readonly DependencyProperty ShellBrowseConfigProperty =
               DependencyProperty.Register("ShellBrowseConfig",
               typeof(ShellBrowseConfig),
               typeof(ShellBrowseControl),
               new UIPropertyMetadata(ShellBrowseConfig.ShowItem | ShellBrowseConfig.ShowFolder | ShellBrowseConfig.ShowFileSystemOnly | ShellBrowseConfig.AsyncChildFetch, new PropertyChangedCallback(OnShellBrowseConfigChanged)));

        public ShellBrowseConfig ShellBrowseConfig
        {
            get { return (ShellBrowseConfig)GetValue(ShellBrowseConfigProperty); }
            set { SetValue(ShellBrowseConfigProperty, value); }
        }

        /// <summary>
        /// Has no change callback, so a new filter only reaches the roots on the next
        /// UpdateRootItems.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter",
            typeof(Predicate<Shell.PIDL>),
            typeof(ShellBrowseControl),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        public Predicate<PIDL> Filter
        {
            get { return (Predicate<PIDL>)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        
        public static readonly DependencyProperty AllowMultipleSelectionProperty =
            DependencyProperty.Register("AllowMultipleSelection",
            typeof(bool),
            typeof(ShellBrowseControl),
            new UIPropertyMetadata(false));

        public bool AllowMultipleSelection
        {
            get { return (bool)GetValue(AllowMultipleSelectionProperty); }
            set { SetValue(AllowMultipleSelectionProperty, value); }
        }
        
        public static readonly DependencyProperty SelectedShellItemProperty =
            DependencyProperty.Register("SelectedShellItem",
                typeof(SbShellItem),
                typeof(ShellBrowseControl),
                new FrameworkPropertyMetadata((object)null, new PropertyChangedCallback(OnSelectedShellItemChanged)));

        /// <summary>
        /// The setter is private; only the selection handlers change it, and its callback forwards
        /// to the virtual OnSelectedShellItemChanged.
        /// </summary>
        public SbShellItem SelectedShellItem
        {
            get { return (SbShellItem)GetValue(SelectedShellItemProperty); }
            private set { SetValue(SelectedShellItemProperty, value); }
        }

        #endregion

        static ShellBrowseControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShellBrowseControl), new FrameworkPropertyMetadata(typeof(ShellBrowseControl)));
            ShellBrowseControl.CheckBoxClickedEvent = EventManager.RegisterRoutedEvent("CheckBoxClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShellBrowseControl));
        }

        /// <summary>
        /// Kept for the control's life; UpdateRootItems clears and refills it rather than replacing
        /// it.
        /// </summary>
        private SbShellItemCollection m_ShellItems = new SbShellItemCollection();
        public SbShellItemCollection ShellItems { get { return m_ShellItems; } }

        public ShellBrowseControl()
        {
            // Roots are built on Loaded rather than here, so values set in markup are in place
            // first.
            Loaded += OnLoaded;

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part may be a TreeView, which is not a Selector, or a Selector such as a
            // ListBox; TreeView is tested first and just one of the two events is hooked.
            object content = GetTemplateChild("PART_ItemsControl");
            m_TreeView = content as TreeView;
            m_Selector = content as Selector;
            if (m_TreeView != null)
                m_TreeView.SelectedItemChanged += OnTreeViewSelectedItemChanged;
            else if (m_Selector != null)
                m_Selector.SelectionChanged += OnSelectorSelectionChanged;
        }

        /// <summary>
        /// Collects itemPath and its ancestors with Directory.GetParent, reverses them, then
        /// descends the collection matching each level by PIDL.Path; e.g. C:\a\b gives C:\, C:\a,
        /// C:\a\b, where the first two are expanded and the last selected. The walk stops at the
        /// first level with no match.
        /// </summary>
        public void SelectShellItem(SbShellItemCollection collection, string itemPath)
        {
            System.Collections.Generic.List<string> pathElements = new System.Collections.Generic.List<string>();
            string folderPath = itemPath;

            while (!string.IsNullOrEmpty(folderPath))
            {
                pathElements.Add(folderPath);
                System.IO.DirectoryInfo parent = System.IO.Directory.GetParent(folderPath);
                // GetParent of a root such as C:\ is null, so the root is the last path added.
                if (parent == null)
                    break;

                folderPath = parent.FullName;
            }

            pathElements.Reverse();


            SbShellItemCollection subCollection = collection;
            foreach (string path in pathElements)
            {
                SbShellItem item = null;
                foreach (object childItem in subCollection)
                {
                    SbShellItem shellItem = childItem as SbShellItem;
                    if (shellItem != null && shellItem.PIDL.Path == path)
                    {
                        item = shellItem;
                        break;
                    }
                }
                if (item == null)
                    break;

                // Only the exact itemPath is selected; every ancestor on the way is expanded.
                if (path.Equals(itemPath))
                    item.IsSelected = true;
                else
                    item.IsExpanded = true;

                // If the matched item's children hold no match for the next path, the walk ends at
                // that level.
                subCollection = item.Children;
            }
        }

        #region Event Handlers
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_ShellItems.Count != 0)       // Look to see whether UpdateRootItems was already called.
                return;

            UpdateRootItems();
        }

        /// <summary>
        /// Routes the static property callback to the instance virtual, so subclasses such as
        /// FolderSelectControl can react.
        /// </summary>
        private static void OnSelectedShellItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShellBrowseControl)d).OnSelectedShellItemChanged(e);
        }

        protected virtual void OnSelectedShellItemChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        // Before Loaded the root items are left to OnLoaded, when DefaultFolder, Filter and ShellHelper are set.
        private static void OnShellBrowseConfigChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (((ShellBrowseControl)d).IsLoaded)
                ((ShellBrowseControl)d).UpdateRootItems();
        }

        private static void OnVisibleRootFolderTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (((ShellBrowseControl)d).IsLoaded)
                ((ShellBrowseControl)d).UpdateRootItems();
        }

        void OnSelectorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selected object that is not an SbShellItem sets the property to null.
            SelectedShellItem = ((Selector)sender).SelectedItem as SbShellItem;
        }

        void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedShellItem = ((TreeView)sender).SelectedItem as SbShellItem;
        }

        #endregion

        #region Binding Event Handling

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Clears and rebuilds the roots in a fixed order: Desktop, My Documents, My Computer,
        /// DefaultFolder, Network; each flag adds at most one item, and with no flags set the
        /// collection stays empty, so OnLoaded rebuilds it again on the next Loaded.
        /// </summary>
        public void UpdateRootItems()
        {
            m_ShellItems.Clear();

            RootFolderType type = VisibleRootFolderTypes;

            if ((type & RootFolderType.DesktopFolder) != 0)
            {
                m_ShellItems.Add(SbShellItem.CreateForCSIDL(ShellAPI.CSIDL.DESKTOP, ShellBrowseConfig, Filter, null, this, ShellHelper));
            }

            if ((type & RootFolderType.MyDocuments) != 0)
            {
                m_ShellItems.Add(SbShellItem.CreateForCSIDL(ShellAPI.CSIDL.PERSONAL, ShellBrowseConfig, Filter, null, this, ShellHelper));
            }

            if ((type & RootFolderType.MyComputer) != 0)
            {
                m_ShellItems.Add(SbShellItem.CreateForCSIDL(ShellAPI.CSIDL.DRIVES, ShellBrowseConfig, Filter, null, this, ShellHelper));
            }

            if ((type & RootFolderType.SpecialFolder) != 0 && DefaultFolder != null)
            {
                IShellFolder ishellFolder = ShellAPI.GetDesktopFolder();
                uint eaten = 0;
                ShellAPI.SFGAO attrib = ShellAPI.SFGAO.NONE;
                IntPtr pidlPtr;
                // ParseDisplayName on the desktop folder turns the DefaultFolder path into an item
                // ID list in pidlPtr, which becomes the root item.
                ishellFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, DefaultFolder, ref eaten, out pidlPtr, ref attrib);

                m_ShellItems.Add(SbShellItem.CreateForPidl(pidlPtr, ShellBrowseConfig, Filter, null, this, ShellHelper));
            }

            if ((type & RootFolderType.Network) != 0)
            {
                m_ShellItems.Add(SbShellItem.CreateForCSIDL(ShellAPI.CSIDL.NETWORK, ShellBrowseConfig, Filter, null, this, ShellHelper));
            }
        }
        #endregion

        #region Private Data

        private TreeView m_TreeView;
        private Selector m_Selector;

        #endregion
    }
   
}
