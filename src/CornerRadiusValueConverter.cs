/*
 * Masks a CornerRadius binding value so that only the corners named by the converter parameter
 * keep their radius and the others become zero. With no parameter, the value passes through
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(System.Windows.CornerRadius), typeof(System.Windows.CornerRadius))] 
    public class CornerRadiusValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null)
            {
                // The parameter must be a CornerRadiusValueConverterParam and the value a
                // CornerRadius; any other type makes these casts throw.
                CornerRadiusValueConverterParam incomeParam = (CornerRadiusValueConverterParam)parameter;
                CornerRadius incomeRadius = (CornerRadius)value;
                CornerRadius cr = new CornerRadius(0d);
                // Each set flag copies one corner from the input. For example, radius 4 on every
                // corner with TopLeft and TopRight set yields 4 on the top corners and 0 on the
                // bottom ones.
                if ((incomeParam & CornerRadiusValueConverterParam.TopLeft) != 0) cr.TopLeft = incomeRadius.TopLeft;
                if ((incomeParam & CornerRadiusValueConverterParam.TopRight) != 0) cr.TopRight = incomeRadius.TopRight;
                if ((incomeParam & CornerRadiusValueConverterParam.BottomLeft) != 0) cr.BottomLeft = incomeRadius.BottomLeft;
                if ((incomeParam & CornerRadiusValueConverterParam.BottomRight) != 0) cr.BottomRight = incomeRadius.BottomRight;

                return cr;

            }
            else
            {
                return value;
            }
  
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
