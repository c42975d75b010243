using System.Collections.ObjectModel;

namespace Braveren.AppFramework.WPF.Shell
{
	/// <summary>
	/// This class is just a mixin of the generic ObservableCollection for the type ShellItem.
	/// </summary>
	public class ShellItemCollection : ObservableCollection<ShellItem>
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ShellItemCollection() { }
	}
}
