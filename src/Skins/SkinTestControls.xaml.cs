/*
 * Shows the test controls supplied by the current skin's packages. The constructor fetches the
 * ISkin service and makes it the DataContext before loading the XAML; the Initialized handler
 * loads each package's assembly, creates its test control by type name and stacks it, and the list
 * box handler scrolls the stack to the control at the selected index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using System.Reflection;

namespace Braveren.AppFramework.WPF.Skins
{
    public partial class SkinTestControls : UserControl
    {
        ISkin _skin;
         public SkinTestControls()
        {
            // Set before InitializeComponent so the DataContext and _skin exist when the XAML
            // bindings and the Initialized handler run; a null skin leaves the stack empty.
            _skin = PublicInterface.Get<ISkin>();
            this.DataContext = _skin;
            InitializeComponent();

        }
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // look at all the packages
            if (_skin != null)
            {
                foreach (PackageInfo packageInfo in _skin.Packages)
                {
                    // load the assembly
                    Assembly packageAssembly = Assembly.Load(packageInfo.PackageAssemblyName);
                    if (packageAssembly == null)
                        throw new Exception("Can't find Package Assembly with name: " + packageInfo.PackageAssemblyName);

                    // look for the TestControl in the package (assumes userControl with no constructor params)
                    string fullTypeName = packageInfo.PackageNameSpace + "." + packageInfo.TestControlType;
                    // The name is namespace and type joined by a dot, e.g. namespace A.B and type
                    // Test give A.B.Test; a missing type throws rather than being skipped.
                    Type type = packageAssembly.GetType(fullTypeName);
                    if (type == null)
                        throw new Exception("Can't find TestControl with type: " + fullTypeName);

                    // Create the TestControl
                    UserControl testControl = (UserControl)Activator.CreateInstance(type);

                    testControlStack.Children.Add(testControl);

                }  
            }
       
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Bring the selected control into view.
            int selectedIndex = (sender as ListBox).SelectedIndex;
            // The index is taken to match the stacking order; -1 for no selection or an index past
            // the stack does nothing.
            if (selectedIndex >= 0 && selectedIndex < testControlStack.Children.Count)
            {
                (testControlStack.Children[selectedIndex] as UserControl).BringIntoView();
            }  
        }
    }
}
