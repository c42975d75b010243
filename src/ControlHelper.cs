/*
 * Compares a dependency property's current value on an object with the default from that object's
 * metadata.
 */
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public static class ControlHelper
    {
        /// <summary>
        /// Checks if the default value of the given dependency property is the same as the current value.
        /// </summary>
        /// <param name="dp">The dependency property to check.</param><param name="d">The object whose value is checked against the dependency property.</param><param name="fe">Not used.</param><param name="fce">Not used.</param>
        /// <returns>
        /// Returns true if the two values are equal, otherwise false
        /// </returns>
        public static bool HasDefaultValue(DependencyProperty dp, DependencyObject d, FrameworkElement fe, FrameworkContentElement fce)
        {
            // The metadata is looked up for the object's own type, so defaults overridden for that
            // type are used.
            PropertyMetadata pm = dp.GetMetadata(d);
            return Equals(pm.DefaultValue, d.GetValue(dp));
        }
    }
}
