/*
 * Collection of ResourceReference values; each entry is built from an assembly name, a namespace
 * and a resource type name.
 */
using System.Collections.Generic;

namespace Braveren.AppFramework.WPF.Skins
{	
  public class ResourceReferenceList : List<ResourceReference>
	{
		public void Add( string assemblyName, string nameSpace, string resourceTypeName)
		{
			ResourceReference resRef;
			
			resRef.AssemblyName	= assemblyName;
			resRef.Namespace 		= nameSpace;
			resRef.ResourceTypeName = resourceTypeName;
			
			 base.Add(resRef);
		}
		public void OverwriteOrAdd(string assemblyName, string nameSpace, string resourceTypeName)
		{
			ResourceReference resRef;

			resRef.AssemblyName = assemblyName;
			resRef.Namespace = nameSpace;
			resRef.ResourceTypeName = resourceTypeName;

      // Matching uses the type name alone: an existing entry with that name, even from another
      // assembly, is replaced in its slot; otherwise the new reference is appended.
      int i = FindIndex(r => r.ResourceTypeName == resourceTypeName);
      if (i < 0)
      {
        base.Add(resRef);
      }
      else
      {
        this[i] = resRef;
      }
		}
	}
}
