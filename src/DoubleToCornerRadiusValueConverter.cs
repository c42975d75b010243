/*
 * Turns a double into a CornerRadius of half that value. Without a parameter the radius goes on
 * every corner; with one, only the corners whose flags are set get it and the rest stay zero.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(double), typeof(System.Windows.CornerRadius))] 
    public class DoubleToCornerRadiusValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double; an int or null makes this cast throw.
            double doubleValue = (double)value;

            // For example, 20 gives a radius of 10 on each chosen corner.
            double rad = doubleValue/2;
            
            if (parameter == null) return new CornerRadius(rad);
            else
            {
                CornerRadius cr = new CornerRadius(0d);
                CornerRadiusValueConverterParam incomeParam = (CornerRadiusValueConverterParam)parameter;
                // For example, value 20 with BottomLeft and BottomRight set yields 10 on the two
                // bottom corners and 0 on the top ones.
                if ((incomeParam & CornerRadiusValueConverterParam.TopLeft) != 0) cr.TopLeft = rad;
                if ((incomeParam & CornerRadiusValueConverterParam.TopRight) != 0) cr.TopRight = rad;
                if ((incomeParam & CornerRadiusValueConverterParam.BottomLeft) != 0) cr.BottomLeft = rad;
                if ((incomeParam & CornerRadiusValueConverterParam.BottomRight) != 0) cr.BottomRight = rad;

                return cr;
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
