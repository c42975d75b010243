/*
 * Compares doubles with a tolerance that grows with their magnitude, and applies it per component
 * to sizes and vectors.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Tolerant comparison of doubles, as WPF's layout does it.
	/// </summary>
	internal static class DoubleUtil
	{
		internal const double DBL_EPSILON = 2.2204460492503131e-016;

		public static bool AreClose(double value1, double value2)
		{
			if (value1 == value2)
				return true;
			// The +10 keeps a floor near zero. Comparing 1 with 1+1e-15 gives eps = 12*2.22e-16 ≈
			// 2.66e-15 > |delta|, so they count as close.
			double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * DBL_EPSILON;
			double delta = value1 - value2;
			return (-eps < delta) && (eps > delta);
		}

		public static bool AreClose(Size size1, Size size2)
		{
			return AreClose(size1.Width, size2.Width) && AreClose(size1.Height, size2.Height);
		}

		public static bool AreClose(Vector vector1, Vector vector2)
		{
			return AreClose(vector1.X, vector2.X) && AreClose(vector1.Y, vector2.Y);
		}

		public static bool IsZero(double value)
		{
			// Uses the same floor as AreClose at zero: any magnitude below about 2.22e-15 counts
			// as zero.
			return Math.Abs(value) < 10.0 * DBL_EPSILON;
		}
	}
}
