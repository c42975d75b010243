/*
 * Presents the fixed, ready local drives as a tree of checkable folders and keeps a flat list of
 * the full paths the user has checked. Folder objects load their subdirectories lazily and each
 * one reports IsSelected changes to a single shared LocalFolders owner. The owner adds or removes
 * the path and announces that SelectedFolders changed. FolderPicker builds the owner on Loaded,
 * makes it the DataContext for the XAML tree, and re-raises that change as the bubbling
 * SelectedFoldersChanged routed event. The chain runs checkbox binding, then Folder.IsSelected,
 * then LocalFolders.OnFolderPropertyChanged, then FolderPicker.OnLocalFoldersPropertyChanged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// One node of the folder tree: a directory plus its checkbox state, with children created on
    /// demand and all tied to the same LocalFolders owner.
    /// </summary>
    public class Folder : INotifyPropertyChanged
    {
        #region inpc
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        
        private DirectoryInfo _dirInfo;
        private bool _isSelected;
        /// <summary>
        /// Stays null until SubFolders is first read; SelectedSubFolders uses that null to tell
        /// "never loaded" apart from "loaded but empty".
        /// </summary>
        private List<Folder> _subFolders = null;
        /// <summary>
        /// Shared by every node of a tree, so a selection anywhere at any depth is reported to the
        /// same SelectedFolders list.
        /// </summary>
        private LocalFolders _owner;

        public List<Folder> SubFolders
        {
            get 
            {
                // Directories are read only on first access, so a drive's whole hierarchy is never
                // scanned up front; later calls return the same cached list even if the disk has
                // changed.
                if (_subFolders == null)
                {
                    _subFolders = new List<Folder>();
                    foreach (DirectoryInfo di in _dirInfo.GetDirectories())
                    {
                        Folder subFolder = new Folder(di, _owner);
                        _subFolders.Add(subFolder);
                        // Children report straight to the owner rather than to this node, which is
                        // why a parent never has to relay its descendants' selections.
                        subFolder.PropertyChanged += 
                            new PropertyChangedEventHandler(_owner.OnFolderPropertyChanged);
                    }
                }
                return _subFolders; 
            }
        }

        /// <summary>
        /// Returns null when the children were never loaded, an empty list when they were loaded
        /// but none is checked, and otherwise only the checked direct children, not deeper levels.
        /// </summary>
        public List<Folder> SelectedSubFolders
        {
            get
            {
                if (_subFolders == null)
                    return null;

                List<Folder> sub = new List<Folder>();
                foreach (Folder folder in _subFolders)
                {
                    if (folder.IsSelected)
                        sub.Add(folder);
                }
                return sub;
            }
        }

        public Folder(DriveInfo d, LocalFolders owner)
        {
            _owner = owner;
            _dirInfo = d.RootDirectory;
        }
        public Folder(DirectoryInfo di, LocalFolders owner)
        {
            _owner= owner;
            _dirInfo = di;
        }

        public String Name { get { return _dirInfo.Name; } }
        public String FullName { get { return _dirInfo.FullName; } }
        /// <summary>
        /// Selecting a folder has no effect on its subfolders; each node is checked independently.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // The notification is raised even when the value is unchanged, and the owner
                // reacts to every notification, so setting true twice adds the path twice.
                NotifyPropertyChanged("IsSelected");
            }
        }
    }

    /// <summary>
    /// Model behind the picker: holds the root folders for binding and the flat, ordered list of
    /// selected full paths.
    /// </summary>
    public class LocalFolders : INotifyPropertyChanged
    {
        #region inpc
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        private List<Folder> _roots;
        /// <summary>
        /// Paths appear in the order they were checked; unchecking removes the first matching
        /// entry.
        /// </summary>
        private ObservableCollection<String> _selectedFolders;

        public LocalFolders()
        {
            _roots = new List<Folder>();
            _selectedFolders = new ObservableCollection<string>();
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo d in drives)
            {
                // Drives that are not fixed, or not ready, are left out, so no root node exists
                // for them.
                if (d.DriveType == DriveType.Fixed && d.IsReady)
                {
                    Folder folder = new Folder(d, this);
                    _roots.Add(folder);
                    folder.PropertyChanged +=
                        new PropertyChangedEventHandler(OnFolderPropertyChanged);
                }
            }
        }

        /// <summary>
        /// Public because every Folder, at any depth, subscribes this handler directly.
        /// </summary>
        public void OnFolderPropertyChanged(Object sender, PropertyChangedEventArgs args)
        {
            Folder folder = sender as Folder;
            if (args.PropertyName == "IsSelected")
            {
                if (folder.IsSelected)
                    _selectedFolders.Add(folder.FullName);
                else
                    _selectedFolders.Remove(folder.FullName);
            }
            // Raised after any folder property change, not only IsSelected, so listeners may be
            // told of a change when the list is the same.
            NotifyPropertyChanged("SelectedFolders");
        }

        public ObservableCollection<String> SelectedFolders
        {
            get { return _selectedFolders; }
        }
        public List<Folder> RootFolders { get { return _roots; } }
    }

    /// <summary>
    /// Interaction logic for FolderPicker.xaml
    /// </summary>
    public partial class FolderPicker : UserControl
    {
        private LocalFolders _localFolders;

        /// <summary>
        /// Bubbles, so an ancestor element can handle selection changes without holding a reference
        /// to the picker.
        /// </summary>
        public static readonly RoutedEvent SelectedFoldersChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedFoldersChanged",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FolderPicker));

        public event RoutedEventHandler SelectedFoldersChanged
        {
            add { AddHandler(SelectedFoldersChangedEvent, value); }
            remove { RemoveHandler(SelectedFoldersChangedEvent, value); }
        }

        /// <summary>
        /// Bound by the XAML tree via ElementName, letting callers restyle the TreeView without
        /// retemplating the control.
        /// </summary>
        public static readonly DependencyProperty TreeViewStyleProperty =
            DependencyProperty.Register("TreeViewStyle",
            typeof(Style), typeof(FolderPicker),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure
                    | FrameworkPropertyMetadataOptions.AffectsArrange)
            );

        public Style TreeViewStyle
        {
            get { return (Style)GetValue(TreeViewStyleProperty); }
            set { SetValue(TreeViewStyleProperty, value); }
        }

        public static readonly DependencyProperty TreeViewCheckBoxStyleProperty =
            DependencyProperty.Register("TreeViewCheckBoxStyle",
            typeof(Style), typeof(FolderPicker),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure
                    | FrameworkPropertyMetadataOptions.AffectsArrange)
            );

        public Style TreeViewCheckBoxStyle
        {
            get { return (Style)GetValue(TreeViewCheckBoxStyleProperty); }
            set { SetValue(TreeViewCheckBoxStyleProperty, value); }
        }

        public FolderPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the model created in OnLoaded, so it must not be enumerated before the control has
        /// loaded; results are yielded lazily from the live collection.
        /// </summary>
        public IEnumerable<String> SelectedFolders
        {
            get
            {
                foreach (String f in _localFolders.SelectedFolders)
                {
                    yield return f;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Each Loaded builds a fresh model, so drives are rescanned and any earlier selection
            // is dropped when the control is loaded again.
            _localFolders = new LocalFolders();
            _localFolders.PropertyChanged +=
                   new PropertyChangedEventHandler(OnLocalFoldersPropertyChanged);
            DataContext = _localFolders;
        }

        /// <summary>
        /// Translates the model's plain property notification into the routed event that consumers
        /// of the control handle.
        /// </summary>
        public void OnLocalFoldersPropertyChanged(Object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedFolders")
            {
                RoutedEventArgs newEventArgs =
                    new RoutedEventArgs(FolderPicker.SelectedFoldersChangedEvent);
                RaiseEvent(newEventArgs);
            }
        }
    }
}
