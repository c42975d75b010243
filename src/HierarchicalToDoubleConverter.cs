using System;
using System.Windows;
using System.Windows.Controls;//TreeView, TreeViewItem
using System.Windows.Data;//IValueConverter
using System.Windows.Media;//VisualTreeHelper
using System.Globalization;//CultureInfo

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// This class provides conversion between a TreeViewItem and a double.
	/// This is comes in use when drawing the connection lines in a TreeView.
	/// </summary>
	/// <remarks>
	/// This is generally not used by calling applications.
	/// </remarks>
	[ValueConversion(typeof(TreeViewItem), typeof(double))]
	public class HierarchicalToDoubleConverter : IValueConverter
	{
		private object GetParent(object source)
		{
			DependencyObject sourceAsDO = source as DependencyObject;
			while(sourceAsDO != null)
			{
				sourceAsDO = VisualTreeHelper.GetParent(sourceAsDO);
				if(sourceAsDO is TreeView || sourceAsDO is TreeViewItem)
					return sourceAsDO;
			}

			return sourceAsDO;
		}
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// default weight 1
			double weight = 1;
			if (parameter is string)
			{
				weight = Double.Parse((string)parameter, CultureInfo.InvariantCulture);
			}

			int hierarchyLvlCounter = 0;
			object converted = GetParent(value);
			while (converted != null && !(converted is TreeView))
			{
				converted = GetParent(converted);
				++hierarchyLvlCounter;
			}
			return hierarchyLvlCounter * weight;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

	} // class HierarchicalToDoubleConverter
}
