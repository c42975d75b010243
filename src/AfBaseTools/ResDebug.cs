using System;
using System.Diagnostics;
using System.Text;

namespace AfBaseTools
{
	/// <summary>
	/// The debug-trace sink of the base tools: printf-style formatting to the trace output.
	/// </summary>
	public static class ResDebug
	{
		/// <summary>
		/// Formats <paramref name="format"/> printf-style (%s, %i, %d, %%) with <paramref name="args"/>
		/// and writes it, with its category and level, to the trace output. Never throws.
		/// </summary>
		public static void wPrintf(uint category, uint level, string format, params object[] args)
		{
			try
			{
				Trace.Write(string.Format("[{0}:{1}] {2}", category, level, Format(format, args)));
			}
			catch (Exception)
			{
			}
		}

		internal static string Format(string format, object[] args)
		{
			StringBuilder text = new StringBuilder();
			int next = 0;
			for (int i = 0; i < format.Length; i++)
			{
				char c = format[i];
				if (c != '%' || i + 1 >= format.Length)
				{
					text.Append(c);
					continue;
				}
				char spec = format[++i];
				if (spec == '%')
					text.Append('%');
				else if ((spec == 's' || spec == 'i' || spec == 'd') && args != null && next < args.Length)
					text.Append(Convert.ToString(args[next++]));
				else
					text.Append('%').Append(spec);
			}
			return text.ToString();
		}
	}
}
