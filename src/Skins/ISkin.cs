/*
 * Contract for a skin chooser that exposes the current skin index, observable lists of skin and
 * package names, a test-window switch and package details, plus a struct naming a resource's type,
 * assembly and namespace.
 */
using System.Collections.ObjectModel;

namespace Braveren.AppFramework.WPF.Skins
{
    public interface ISkin : IPublicInterface
    {
        int SkinIndex
        {
            get;
            set;
        }

        ObservableCollection<string> SkinNames
        {
            get;
        }

        ObservableCollection<string> PackageNames
        {
            get;
        }

        bool ShowTestWindow
        {
            get;
            set;
        }

        PackageInfoList Packages
        {
            get;
        }
    }

    public struct ResourceReference
    {
        public string ResourceTypeName;
        public string AssemblyName;
        public string Namespace;
    }
}
