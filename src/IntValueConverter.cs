/*
 * Supplies binding converters that compare an int with the converter parameter or invert a bool.
 * The int converters unbox both the bound value and the ConverterParameter. The parameter must
 * therefore be a boxed int rather than the string that XAML supplies for a plain attribute value.
 * These converters support only one-way bindings, because ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// This converter can be used with the Boolean value converter
    /// to create commands to change the visible skin panel.
    /// E.g.: 
    /// <Button Name="m_ButtonCommands" 
    ///    Style="{StaticResource Skin_ButtonSettings_Round}" 
    ///    ToolTip="{Binding Path=commands.ToggleShowTabsTooltip}"
    ///    Visibility="{Binding Path=RangesVisible, Converter={avidcontrol:BooleanInverseVisibilityConverter}}"
    ///    Click="OnSettingsPressToggleVisible" />
    ///    /// 
    /// <DataTemplate.Triggers>
    ///        <DataTrigger Binding="{Binding Path=Type}" Value="1">
    ///            <Setter TargetName="m_ButtonCommands" Property="Visibility" Value="Visible" />
    ///        </DataTrigger>
    ///       </DataTemplate.Triggers>
    ///
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntEqualValueConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Value 2 with parameter 2 gives true, and value 2 with parameter 3 gives false. A null or
        /// non-int value or parameter throws when it is unboxed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((int)value) == ((int)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }


    /// <summary>
    /// The opposite of IntEqualValueConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntNotEqualValueConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Follows the same unboxing rules as the equal converter; value 2 with parameter 3 gives
        /// true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(((int)value) == ((int)parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    /// <summary>
    /// Negation is its own inverse, so Convert and ConvertBack do the same thing and the converter
    /// works in two-way bindings: true becomes false and back again.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class NotBoolConverter : IValueConverter  
    {
        #region IValueConverter Members
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }

        #endregion
    }
}
