using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Converts a ContextGesture to the key string of its SingleKeyGesture.
    /// </summary>
    [ValueConversion(typeof(ContextGesture), typeof(string))]
    public class ContextGestureConverter : IValueConverter
    {
        /// <summary>
        /// Convert a ContextGesture to SingleKeyGesture.ToString().
        /// </summary>
        /// <param name="value">Value produced by the binding source.</param>
        /// <param name="targetType">Type of the binding target property.</param>
        /// <param name="parameter">Converter parameter.</param>
        /// <param name="culture">Culture in which to convert.</param>
        /// <returns>SingleKeyGesture.ToString() or an empty string.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(System.String))
            {
                return "";
            }

            // return empty if there is no value
            if (value == null)
            {
                return "";
            }

            // implicity return values that are already formatted
            if (value.GetType() == typeof(System.String))
            {
                return value;
            }

            // return empty if not ContextGesture
            if (value.GetType() != typeof(ContextGesture))
            {
                return "";
            }

            ContextGesture gesture = value as ContextGesture;
            if (gesture.Gesture is SingleKeyGesture)
            {
                return (gesture.Gesture as SingleKeyGesture).ToString();
            }
            return "";
        }

        /// <summary>
        /// Convert a SingleKeyGesture string to a ContextGesture. Not
        /// yet implemented.
        /// </summary>
        /// <param name="value">Value that is produced by the binding target.</param>
        /// <param name="targetType">Type to convert to.</param>
        /// <param name="parameter">Converter parameter.</param>
        /// <param name="culture">Culture in which to convert.</param>
        /// <returns>Always null.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
