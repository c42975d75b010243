using System;

namespace Braveren.AppFramework.WPF.Shell
{
	public partial class ShellItem
	{
		/// <summary>
		/// Sort order of shell items: folders before files, then by display name, ignoring case.
		/// </summary>
		public int CompareTo(object obj)
		{
			ShellItem other = (ShellItem)obj;
			bool isFolder = this is ShellFolder;

			if (isFolder != (other is ShellFolder))
			{
				return isFolder ? -1 : 1;
			}

			return string.Compare(this.DisplayName, other.DisplayName, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
