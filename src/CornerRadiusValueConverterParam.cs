using System;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// The corners that CornerRadiusValueConverter and DoubleToCornerRadiusValueConverter fill.
	/// </summary>
	[Flags]
	public enum CornerRadiusValueConverterParam
	{
		TopLeft = 1,
		TopRight = 2,
		BottomLeft = 4,
		BottomRight = 8
	}
}
