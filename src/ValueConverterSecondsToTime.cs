/*
 * Formats a double as an hh:mm:ss.sss string and parses such text back, keeping the last formatted
 * value as the fallback for text that cannot be parsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// ValueConverter. 
    /// Converts :
    /// - Value  : double seconds (or other values in double format eg. framenumber) to formatted Timecode string in hh:mm:ss.sss  format.
    /// -ConvertBack :  parses the timecode and returns it in seconds.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class ValueConverterSecondsToTime : IValueConverter
    {
        /// <summary>
        /// Shared per converter instance, so an instance used by several bindings falls back to
        /// whichever value it converted last.
        /// </summary>
        double _oldValue = 0;

        // Convert Seconds to Timecode for display
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is double))
                return "00:00:00.000";

            double v = (double)value;
            _oldValue = v;

            // Example: 3725.5 gives h=1 leaving 125.5, m=2 leaving 5.5, s=5 leaving 0.5, and
            // ms=500, shown as 01:02:05.500; the added 0.1 keeps a fraction like 0.2999 from
            // truncating to 299.
            int h = (int)(v / 3600);
            v -= h * 3600;
            int m = (int)(v / 60);
            v -= m * 60;
            int s = (int)v;
            v -= s;
            int ms = (int)(v * 1000 + 0.1);

            return h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2") + "." + ms.ToString("D3");
        }

        // Convert timecode back to seconds
        // If the text can't be parsed, the last converted value is returned
        public object ConvertBack(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            try
            {
                TimeSpan ts = TimeSpan.Parse((string)value);
                return ts.TotalSeconds;
            }
            catch
            {
                return _oldValue;
            }
        }

    }
}
