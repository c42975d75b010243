using System;

namespace Braveren.AppFramework
{
	public static class OSVersionUtil
	{
		/// <summary>Windows NT 6.0 (Vista) or later.</summary>
		public static bool IsWindowsVistaOrBetter
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
			}
		}

		/// <summary>Windows NT 5.1 or 5.2 (XP, XP x64, Server 2003).</summary>
		public static bool IsWindowsXP
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				return os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor >= 1;
			}
		}
	}
}
