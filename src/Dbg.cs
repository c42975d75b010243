/*
 * Writes trace messages through ResDebug.wPrintf, prefixed with the namespace and a
 * caller-supplied location. The one-argument overloads pass the Default category, the Default
 * level and "-" as the location. Because TracelnDbg is marked Conditional("DEBUG"), its calls are
 * dropped from builds that do not define DEBUG.
 */
using AfBaseTools;

namespace Braveren.AppFramework.WPF
{
	internal class Dbg
	{
		#region Enums
		public enum Category
		{
			Default = 100,
			Controls = 101,
		}

		public enum Level
		{
			Default = 0,
			Fatal = 1,
			Error = 5,
			Warning = 10,
			Normal = 15,
			Info = 20,
			Verbose = 25
		}
		#endregion

		#region Static methods

		public static void Traceln(string msg)
		{
			Traceln(Category.Default, Level.Default, "-", msg);
		}

		public static void Traceln(Category category, Level level, string location, string msg)
		{
            // Both enums are cast to uint, so their raw numbers are passed on: Category 100 or
            // 101, and Level 0 to 25.
            ResDebug.wPrintf((uint)category, (uint)level, "Braveren.AppFramework.WPF (" + location + "): " + msg + "\n");
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void TracelnDbg(string msg)
		{
			Traceln(Category.Default, Level.Default, "-", msg);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void TracelnDbg(Category category, Level level, string location, string msg)
		{
            ResDebug.wPrintf((uint)category, (uint)level, "Braveren.AppFramework.WPF (" + location + "): " + msg + "\n");
		}
		#endregion
	}
}
