/*
 * Switches the application's skin. A Skin collects PackageInfo entries, merges them once into a
 * SkinInfo table, and swaps the ResourceDictionary types named by the selected skin in and out of
 * Application.Current.Resources.MergedDictionaries. SkinActivator creates a single Skin on its
 * first call and keeps it in a static field. Reading PackageNames, SkinNames or SkinIndex triggers
 * the one-time merge, which also selects skin 0, so packages must be added to Packages before any
 * of these is read. Selecting a skin loads its dictionaries by reflection, removes those only the
 * previous skin used, and raises PropertyChanged.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Windows;
using System.Reflection;

using Braveren.AppFramework;

using System.Resources;
using AfBaseTools;

using System.Windows.Controls;


namespace Braveren.AppFramework.WPF.Skins
{
  public static class SkinActivator
  {
    /// <summary>
    /// Repeated Activate calls reuse the instance held here.
    /// </summary>
    static Skin _skin = null;

    public static void Activate()
    {
      if (_skin == null)
      {
        _skin = new Skin();
      }
    }
  }

  public class Skin : INotifyPropertyChanged, ISkin, IPublicInterface
  {
    const uint RESDEBUG_USER = 800;
    const uint RESDEBUG_LEVEL = 0;
    const uint RESDEBUG_LEVEL_RESULT = 1;

    /// <summary>
    /// -1 means no skin has been loaded; otherwise it indexes the merged SkinInfo lists.
    /// </summary>
    int _skinIndex = -1;

    /// <summary>
    /// The same list that Packages returns; callers fill it before the first merge.
    /// </summary>
    public PackageInfoList _packageList = new PackageInfoList();


    SkinInfo _skinInfo = new SkinInfo();
    /// <summary>
    /// Set once the SkinInfo has been built and never reset in this class, so the merge runs once
    /// per Skin and later packages are not picked up.
    /// </summary>
    bool _isMerged = false;

    SkinTestWindow _skinTestWindow = null;


    public Skin()
    {
      ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL, "Skin: Skin() \n");

      // Existing merged dictionaries are removed at construction, leaving only the ones that skin
      // loading adds.
      Application.Current.Resources.MergedDictionaries.Clear();

      PublicInterface.Publish<ISkin>(this);
    }
    #region Skin implementation
    public string Description 
    { 
      get { return "Skin"; } 
    }

    #region From Skin: just redirection to SkinInfo
    public ObservableCollection<string> PackageNames
    {
      get
      {
        Merge();
        return _skinInfo.PackageNames; 
      }
    }

    public ObservableCollection<string> SkinNames
    {
      get
      {
        Merge();
        return _skinInfo.SkinNames;
      }
    }
    #endregion    
    
    public PackageInfoList Packages
    {
      get { return _packageList; }
    }

    public int SkinIndex
    {
      get
      {
        Merge();
        return _skinIndex;
      }
      set
      {
        // Merges without the automatic selection of skin 0 that Merge performs, so assigning an
        // index before any read loads that skin directly.
        if (_isMerged == false)
        {
          _skinInfo.Merge(Packages);
          _isMerged = true;
        }

        // Unchanged or out-of-range values are ignored silently; with an empty skin table no value
        // passes and the index stays -1.
        if ((value != _skinIndex) && (value < _skinInfo.Count) && (value >= 0))
        {
          // The new skin loads before the old one unloads; resources shared by both are skipped by
          // LoadSkin and kept by UnLoadSkin, so they stay merged throughout.
          LoadSkin(value);
          if (_skinIndex > -1)
          {
            UnLoadSkin(value, _skinIndex);
          }
          _skinIndex = value;

          ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL_RESULT, "----------- Application.Current.Resources.MergedDictionaries: %i \n", Application.Current.Resources.MergedDictionaries.Count );
          foreach (ResourceDictionary test in Application.Current.Resources.MergedDictionaries)
          {
            ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL_RESULT, "ResourceDictionary: %s \n", test.GetType().ToString());
          }

          this.OnPropertyChanged("SkinIndex");
        }
      }
    }    
    #endregion

    // must be called after all packages are registered.
    public void Merge()
    {
      if (_isMerged == false)
      {
        _skinInfo.Merge(Packages);
        _isMerged = true;
        // Goes through the setter, which loads skin 0 when at least one skin exists.
        SkinIndex = 0;
      }
    }

    /// <summary>
    /// OnPropertyChanged
    /// is executed whenever a property changes 
    /// </summary>
    /// <param name="propertyName"></param>
    void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Is ResoureReference used by the defined SkinIndex
    /// </summary>
    /// <param name="resReference"></param>
    /// <param name="skinIndex"></param>
    /// <returns></returns>

    bool isResInSkin(ResourceReference resReference, int skinIndex)
    {
      // IndexOf relies on ResourceReference equality, so the assembly, namespace and type name all
      // have to match an entry of that skin.
      return (_skinInfo.ResourceReferences[skinIndex].IndexOf(resReference) >= 0);
    }

    /// <summary>
    /// Is ResourceReference loaded Assembly and Type independent
    /// </summary>
    /// <param name="resReference"></param>
    /// <returns></returns>
    bool isResLoaded(ResourceReference resReference)
    {
      foreach (ResourceDictionary resourceDictionary in Application.Current.Resources.MergedDictionaries)
      {
        if (IsReferenced(resReference, resourceDictionary.GetType()))
        {
          return true;
        }
      }

      return false;
    }

    private bool IsReferenced(ResourceReference reference, Type type)
    {
      // Namespace and type name must match exactly, while the assembly name only has to begin the
      // type's full assembly name, so a simple name matches a full display name that adds version
      // and culture.
      return type.Namespace == reference.Namespace
        && type.Assembly.FullName.StartsWith(reference.AssemblyName)
        && type.Name == reference.ResourceTypeName;
    }

    /// <summary>
    /// UnLoadSkin
    /// Unload ResourceDictionaries in the MergedDictionaries,
    /// if they are only used by the old Skin.
    /// </summary>
    /// <param name="newIndex"></param>
    /// <param name="oldIndex"></param>
    void UnLoadSkin(int newIndex, int oldIndex)
    {
      // loop through old skin entries
      foreach (ResourceReference resRef in _skinInfo.ResourceReferences[oldIndex])
      {
        // is resRef used in new skin ?        
        if (isResInSkin(resRef, newIndex) == false)
        {
          // no, remove resource
          foreach (ResourceDictionary resDic in Application.Current.Resources.MergedDictionaries)
          {
            // Only the first matching dictionary is removed; the break right after Remove also
            // ends the foreach, since enumerating a modified collection would throw.
            if (IsReferenced(resRef, resDic.GetType()))
            {
              ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL, "Skin: UnLoadSkin NewIndex: %i,OldIndex: %i, Assembly: %s, RessourceTypeName: %s \n", newIndex, oldIndex, resRef.AssemblyName, resRef.ResourceTypeName);
              Application.Current.Resources.MergedDictionaries.Remove(resDic);
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// LoadSkin
    /// Load the ResourceDictionaries from the Resource Reference via the AssemblyName and NameSpace
    /// of the Assembly, where the Resources. 
    /// </summary>
    /// <param name="index"></param>
    void LoadSkin(int index)
    {
      // loop through new skin entries
      foreach (ResourceReference resRef in _skinInfo.ResourceReferences[index])
      {
        // check whether resRef is already loaded
        if (isResLoaded(resRef) == false)
        {
          // load the Resource
          // A: find the Assembly
          Assembly assembly = Assembly.Load(resRef.AssemblyName);
          // Assembly.Load throws on its own when the assembly cannot be found, so this check only
          // covers a null result.
          if (assembly == null)
          {
            throw new Exception("Can't find Package Assembly with name: " + resRef.AssemblyName);
          }

          // B: find the Resource's Type in the Assembly 
          string searchResName = resRef.Namespace + "." + resRef.ResourceTypeName;
          // Namespace My.Skins and type Dark, for example, give My.Skins.Dark; GetType returns
          // null when no such type exists.
          Type type = assembly.GetType(searchResName);
          if (type == null)
          {
            throw new Exception("Can't find Resource with name " + searchResName + " in Assembly " + resRef.AssemblyName);
          }

          // C: initialize and add
          ResourceDictionary newRes = (ResourceDictionary)Activator.CreateInstance(type);
          // The dictionary is created with its parameterless constructor, then InitializeComponent
          // is invoked by reflection to load its content before it is merged.
          type.GetMethod("InitializeComponent").Invoke(newRes, null);

          ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL, "Skin: LoadSkin Nr:%i, Assembly: %s, RessourceTypeName: %s \n", index, resRef.AssemblyName, resRef.ResourceTypeName);
          // Appended at the end, so for duplicate keys it takes precedence over dictionaries
          // merged earlier.
          Application.Current.Resources.MergedDictionaries.Add(newRes);
        }
      }
    }
    #region INotifyPropertyChanged Members for Binding purposes

    public event PropertyChangedEventHandler PropertyChanged;

    public bool ShowTestWindow
    {
      // True while a test window object is held, even if the user has since closed that window.
      get { return _skinTestWindow != null; }
      set
      {
        if (value != ShowTestWindow)
        {
          if (value == true)
          {
            _skinTestWindow = new SkinTestWindow(this);
            _skinTestWindow.DataContext = this;
            _skinTestWindow.Show();
          }
          else
          {
            // A window that is already closed is not closed again; the reference is dropped either
            // way.
            if (!_skinTestWindow.IsClosed)
              _skinTestWindow.Close();
            _skinTestWindow = null;
          }
          OnPropertyChanged("ShowTestWindow");
        }

      }
    }
    #endregion
  }
}
