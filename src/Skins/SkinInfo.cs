/*
 * Combines the skin declarations of several packages into one table keyed by skin ID. Skin names,
 * IDs and resource reference lists are kept in three lists that share one index per skin, while
 * package names are kept separately. Merge clears everything and rebuilds it in package order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AfBaseTools;


namespace Braveren.AppFramework.WPF.Skins
{

  public class SkinInfo
  {
    const uint RESDEBUG_USER = 800;
    const uint RESDEBUG_LEVEL = 0;

    ObservableCollection<string> _packageNames = new ObservableCollection<string>();
    ObservableCollection<string> _names = new ObservableCollection<string>();
    /// <summary>
    /// Parallel to _names and _resourceReferences: index i in each of them describes the same skin.
    /// </summary>
    List<string> _ids = new List<string>();
    List<ResourceReferenceList> _resourceReferences = new List<ResourceReferenceList>();

    public ObservableCollection<string> SkinNames
    {
      get { return _names; }
    }

    public ObservableCollection<string> PackageNames
    {
      get { return _packageNames; }
    }

    public List<ResourceReferenceList> ResourceReferences
    {
      get { return _resourceReferences; }
    }
    public int Count
    {
      get { return this.SkinNames.Count; }
    }

    void Clear()
    {
      ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL, "SkinInfo: Clear() \n");
      _packageNames.Clear();
      _names.Clear();
      _resourceReferences.Clear();
      _ids.Clear();
    }
    /// <summary>
    /// Linear search by ID that returns -1 when the ID is absent, which Merge treats as a new skin.
    /// </summary>
    int findIDIndex(string id)
    {
      return _ids.FindIndex(delegate(string searchid)
      {
        return searchid == id;
      });
    }


    /// <summary>
    /// Merges a set of PackageInfo's to get the complete SkinInfo
    /// </summary>
    /// <param name="packets"></param>
    public void Merge(PackageInfoList packets)
    {
      // because we merge we must clear our info at first
      Clear();

      ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL, "SkinInfo: Merge \n");

      // merge all entries into this object
      foreach (PackageInfo packageInfo in packets)
      {
        // Every package is recorded here, even one that declares no skins.
        PackageNames.Add(packageInfo.PackageName);
        ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL, "Merge Package: Name: %s, from Assembly: %s\n", packageInfo.PackageName, packageInfo.PackageAssemblyName);

        foreach (PackageSkinInfo packageSkinInfo in packageInfo.Skins)
        {
          // search for existing entries                    
          int iPos = findIDIndex(packageSkinInfo.SkinID);

          // An ID seen for the first time appends one entry to each parallel list, with references
          // to this package's assembly and namespace.
          if (iPos < 0) // entry doesn't exist
          {
            // add new entry
            _names.Add(packageSkinInfo.SkinName);
            _ids.Add(packageSkinInfo.SkinID);
            ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL, "Add Name: %s, ID: %s\n", packageSkinInfo.SkinName, packageSkinInfo.SkinID);

            ResourceReferenceList references = new ResourceReferenceList();

            foreach (string resName in packageSkinInfo.ResourceTypes)
            {
              references.Add(packageInfo.PackageAssemblyName, packageInfo.PackageNameSpace, resName);
            }
            _resourceReferences.Add(references);
          }
          else // entry exists
          {
            // merge entry
            ResDebug.wPrintf(RESDEBUG_USER, RESDEBUG_LEVEL, "Merge Name: %s, ID: %s\n", packageSkinInfo.SkinName, packageSkinInfo.SkinID);

            // change skin name
            _names[iPos] = packageSkinInfo.SkinName;

            // change or add resource type(s)
            foreach (string resName in packageSkinInfo.ResourceTypes)
            {
              // A later package with the same skin ID overrides by resource type name. If package
              // A lists Colors and Brushes and package B lists Colors for that ID, the skin ends
              // up with B's Colors in the first slot followed by A's Brushes. The last package's
              // skin name wins.
              _resourceReferences[iPos].OverwriteOrAdd(packageInfo.PackageAssemblyName, packageInfo.PackageNameSpace, resName);
            }
          }
        }
      }
    }
  }
}
