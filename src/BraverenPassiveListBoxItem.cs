using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// ListBoxItem that leaves the left mouse button down event unhandled,
	/// so that it keeps bubbling to its parents.
	/// </summary>
	public class BraverenPassiveListBoxItem : ListBoxItem
	{
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// pass the baton
		    e.Handled = false;
		}
    } // BraverenPassiveListBoxItem
}
