using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(BitmapMetadata), typeof(String))]
    public class MetaDataRateConverter : IValueConverter
    {
        ///<summary>
        /// This function gets BitmapMetadata RATING of the image file, then multiplies it with the maxValue passed as parameter
        /// </summary>
        /// <param name="value">path of the image file</param>
        /// <param name="targetType">targetType of value</param>
        /// <param name="parameter">MaxValue(double) of maximum rating,</param>
        /// <param name="culture">language</param>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String uri = (String)value;
            double maxValue;
            
            try
            {
                maxValue = (double)parameter;
            }
            catch (InvalidCastException)
            {
               maxValue = System.Convert.ToDouble((String)parameter);
            }
            try
            {
                double rating =0;
                using (Stream imageStreamSource = new FileStream(uri, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    BitmapDecoder decoder = BitmapDecoder.Create(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                    BitmapMetadata meta = (BitmapMetadata)decoder.Frames[0].Metadata;

                    rating = meta.Rating;
                }
                    return maxValue * rating;

            }
            catch (Exception)
            {

                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
