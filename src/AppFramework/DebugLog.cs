using System;
using AfBaseTools;

namespace Braveren.AppFramework
{
	/// <summary>
	/// One trace line with a composite ({0}) format, by category and level.
	/// </summary>
	public static class DebugLog
	{
		public static void Traceln(uint category, uint level, string format, params object[] args)
		{
			string text;
			try
			{
				text = (args == null || args.Length == 0) ? format : string.Format(format, args);
			}
			catch (FormatException)
			{
				text = format;
			}
			ResDebug.wPrintf(category, level, "%s\n", text);
		}
	}
}
