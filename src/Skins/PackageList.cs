/*
 * Plain data classes that describe skin packages. Each PackageInfo names an assembly and namespace
 * and lists the skins it provides, and each skin carries an ID, a display name and the resource
 * type names it contributes.
 */
using System.Collections.Generic;
using System.Windows;


namespace Braveren.AppFramework.WPF.Skins
{
  public class ResourceList : List<string> {}

	public class PackageSkinInfo 
	{
		string _name;
    string _id;
		/// <summary>
		/// Created with the object and exposed only through a getter, so callers add type names to
		/// this existing list.
		/// </summary>
		ResourceList _resourceTypes = new ResourceList();
		public PackageSkinInfo()
		{}
		public string SkinName 
		{ 
			get { return _name; }
			set { _name = value; }
		}

    /// <summary>
    /// Excluded from localization; SkinInfo matches skins from different packages by this value.
    /// </summary>
    [LocalizabilityAttribute(LocalizationCategory.NeverLocalize)]
		public string SkinID 
		{ 
			get { return _id; }
			set { _id = value; }
		}
		
    public ResourceList ResourceTypes 
		{ 
			get { return _resourceTypes; }
		}
  }
	
  public class PackageInfo
	{	
		string _packageID;
		string _packageName;
		string _testControlType;
		string _assemblyName;
		string _nameSpace;

		List<PackageSkinInfo> _skins = new List<PackageSkinInfo>();
		
    public PackageInfo()
		{}	
					    
   	public string PackageName 
		{ 
			get { return _packageName; }
			set { _packageName = value; }
		}
		public string PackageAssemblyName
		{ 
			get { return _assemblyName; }
			set { _assemblyName = value; }
		}
    public string PackageNameSpace
    {
      get { return _nameSpace; }
      set { _nameSpace = value; }
    }
	
    [LocalizabilityAttribute(LocalizationCategory.NeverLocalize)]
		public string PackageID 
		{ 
			get { return _packageID; }
			set { _packageID = value; }
		}
		
    public List<PackageSkinInfo> Skins 
		{ 
			get { return _skins; }
		}

    public string TestControlType
		{
			get { return _testControlType; }
			set { _testControlType = value; }
		}
	}
	
  public class PackageInfoList : List<PackageInfo> {}
}
