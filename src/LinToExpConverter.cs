/*
 * A one-way WPF value converter that bends a linear double into an exponential one, with the
 * exponent strength passed as an invariant-culture string parameter; ConvertBack never converts.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF {
  [ValueConversion(typeof(double), typeof(double))]
  public class LinToExpConverter: IValueConverter {

    private double power(double x, double d) {
      // Strength 0 would give 0/0, so x is returned unchanged; x = 0.5 with strength 2 gives 9/99
      // ≈ 0.091.
      if (d == 0.0) return x;
      return (Math.Pow(10.0,x*d)-1.0)/(Math.Pow(10.0,d)-1.0);
    }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      if (!(parameter is string)) return Binding.DoNothing;
      var d = double.Parse((string)parameter, System.Globalization.CultureInfo.InvariantCulture);
      return power((double)value, d);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return Binding.DoNothing;
    }

    #endregion
  }
}
