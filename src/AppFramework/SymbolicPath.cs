using System;

namespace Braveren.AppFramework
{
	public static class SymbolicPath
	{
		/// <summary>
		/// Expands the environment variables (%APPDATA%, %USERPROFILE%, ...) in a path.
		/// </summary>
		public static string ExpandSymbolicPath(string symbolicPath)
		{
			if (string.IsNullOrEmpty(symbolicPath))
				return symbolicPath;
			return Environment.ExpandEnvironmentVariables(symbolicPath);
		}
	}
}
