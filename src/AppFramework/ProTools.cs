using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// The scale of a level meter: -60 dB to 0 dB across the meter's width.
	/// </summary>
	public static class ProTools
	{
		public const float MinDB = -60f;

		/// <summary>A level in dBFS to a fraction 0..1 of the meter.</summary>
		public static double dB2Pixel(float dB)
		{
			if (float.IsNaN(dB) || dB <= MinDB)
				return 0;
			if (dB >= 0)
				return 1;
			return (dB - MinDB) / -MinDB;
		}

		/// <summary>A linear peak level (0..1) to a fraction 0..1 of the meter.</summary>
		public static double PCM2Pixel(float level)
		{
			if (level <= 0)
				return 0;
			return dB2Pixel((float)(20 * Math.Log10(level)));
		}
	}
}
