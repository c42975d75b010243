using System;
using System.Windows.Data;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(Enum ), typeof(Boolean ))]
    public class EnumFlagToBoolConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, 
                                System.Globalization.CultureInfo culture )
        {
            // check value
           if ( value == null || !typeof( Enum ).IsAssignableFrom( value.GetType() ) )
                return DependencyProperty.UnsetValue;

            // check parameter
            if ( parameter == null || !(parameter is String) )
                return DependencyProperty.UnsetValue;
            
            // convert string to Enum (and constrain: parameter always is of the same type as the input value)
            Object e = Enum.Parse( value.GetType(), parameter as String );

            // extract bool information
            return ( ((Int32)e & (Int32)value) != 0 );
        }
        
        public object ConvertBack( object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture ) 
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
