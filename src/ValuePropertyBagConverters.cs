/*
 * Binding converters that map one named value inside a nested ValuePropertyBag to a double, int or
 * bool and back. The bound bag holds a sub-bag per view, looked up by ViewGuid, and that sub-bag
 * holds the named value. Convert reads it, and if the sub-bag or the value is absent it first adds
 * it, built from the default in the converter parameter. ConvertBack leaves the bound bag alone
 * and returns a new outer bag holding a new view bag with just the one value. ViewGuid must be set
 * before either direction runs, or CheckGuid throws.
 */
using System;

using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    public class ValuePropertyBagConverterBase
    {
        /// <summary>
        /// Name of the per-view sub-bag; Convert looks it up and ConvertBack gives it to the bag it
        /// builds.
        /// </summary>
        private string _viewGuid;
        public string ViewGuid
        {
            get { return _viewGuid; }
            set { _viewGuid = value; }
        }
        /// <summary>
        /// Checks if guid has been set
        /// </summary>
        protected void CheckGuid()
        {
            // Only null counts as unset here.
            if (_viewGuid == null)
                throw new ArgumentException("Property ViewGuid must be set before using converter!");
        }
    };

    /// <summary>
    /// Converts a double to a ValuePropertyBag and back
    /// </summary>
   [ValueConversion(typeof(double), typeof(ValuePropertyBag))]
   public class ValuePropertyBagToDoubleConverter : ValuePropertyBagConverterBase, IValueConverter
   {
       /// <summary>
       /// The paremeter must be a string composed of:
       /// "PropertyName;DefaultValue;Min;Max"
       /// </summary>
       public object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
       {
           CheckGuid();
           // Wrong input types give Binding.DoNothing, which leaves the binding target's current
           // value in place, rather than an exception.
           if (parameter == null || !(parameter is string) || !(value is ValuePropertyBag))
               return System.Windows.Data.Binding.DoNothing;
           string paramString = (string)parameter;
           // A parameter such as "Zoom;1.5;0.1;10" splits into name Zoom, default 1.5, min 0.1 and
           // max 10; with fewer than four parts nothing is done.
           string[] paramArray = paramString.Split(new char[] { ';' });
           if (paramArray.Length < 4)
               return System.Windows.Data.Binding.DoNothing;
           string nameString = paramArray[0];
           // Parsed with the invariant culture, so the parameter always uses a dot as decimal
           // separator whatever the UI culture; a part that is no number makes Double.Parse throw.
           double defaultval = Double.Parse(paramArray[1], System.Globalization.CultureInfo.InvariantCulture);
           double minval = Double.Parse(paramArray[2], System.Globalization.CultureInfo.InvariantCulture);
           double maxval = Double.Parse(paramArray[3], System.Globalization.CultureInfo.InvariantCulture);

           ValuePropertyBag viewCustomBag = value as ValuePropertyBag;
           // The first Convert for a view creates this sub-bag and adds it to the bound bag, so
           // later calls on the same bag find it.
           ValuePropertyBag viewBag = viewCustomBag.GetProperty<ValuePropertyBag>(ViewGuid);

           if (viewBag == null)
           {
               viewBag = new ValuePropertyBag(ViewGuid);
               viewCustomBag.AddProperty(viewBag);
           }

           // The property is created from the parameter only when the name is absent; afterwards
           // the stored value is returned and a changed default in the parameter has no effect.
           ValuePropertyBase val = viewBag.GetProperty<ValuePropertyDouble>(nameString);
           if (val == null)
           {
               val = new ValuePropertyDouble(nameString, "", minval, maxval, defaultval);
               viewBag.AddProperty(val);
           }

           // Returns the stored value, not the default, once the property exists.
           return (val as ValuePropertyDouble).Value;
       }
       public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
       {
           CheckGuid();
           // Only a boxed double passes; any other type from the target returns DoNothing.
           if (parameter == null || !(parameter is string) || !(value is Double))
               return System.Windows.Data.Binding.DoNothing;
           string paramString = (string)parameter;
           string[] paramArray = paramString.Split(new char[] { ';' });
           if (paramArray.Length < 4)
               return System.Windows.Data.Binding.DoNothing;

           string nameString = paramArray[0];

           // The default part is not read here, because the new property takes its value from the
           // target; min and max are passed on as given.
           double minval = Double.Parse(paramArray[2], System.Globalization.CultureInfo.InvariantCulture);
           double maxval = Double.Parse(paramArray[3], System.Globalization.CultureInfo.InvariantCulture);

            ValuePropertyDouble propResult = new ValuePropertyDouble(nameString, "",
                                                minval, maxval, (Double)value);
            // Builds the same two levels Convert reads, outer bag then view bag then property, but
            // as new objects; the bag that came in through Convert is not changed in this
            // direction.
            ValuePropertyBag viewBag = new ValuePropertyBag(ViewGuid);
            viewBag.AddProperty(propResult);
            ValuePropertyBag customBag = new ValuePropertyBag();
            customBag.AddProperty(viewBag);
            return customBag;
        }
   }

    /// <summary>
    /// Converts a int to a ValuePropertyBag and back
    /// </summary>
    [ValueConversion(typeof(int), typeof(ValuePropertyBag))]
    public class ValuePropertyBagToIntConverter : ValuePropertyBagConverterBase, IValueConverter
    {
        /// <summary>
        /// The paremeter must be a string composed of:
        /// "PropertyName;DefaultValue;Min;Max"
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            CheckGuid();
            if (parameter == null || !(parameter is string) || !(value is ValuePropertyBag))
                return System.Windows.Data.Binding.DoNothing;
            string paramString = (string)parameter;
            string[] paramArray = paramString.Split(new char[] { ';' });
            if (paramArray.Length < 4)
                return System.Windows.Data.Binding.DoNothing;
            string nameString = paramArray[0];
            // Int32.Parse takes no fractional part, so a parameter like "Count;2.5;0;10" throws at
            // the default.
            int defaultval = Int32.Parse(paramArray[1]);
            int minval = Int32.Parse(paramArray[2]);
            int maxval = Int32.Parse(paramArray[3]);

            ValuePropertyBag viewCustomBag = value as ValuePropertyBag;
            ValuePropertyBag viewBag = viewCustomBag.GetProperty<ValuePropertyBag>(ViewGuid);

            if (viewBag == null)
            {
                viewBag = new ValuePropertyBag(ViewGuid);
                viewCustomBag.AddProperty(viewBag);
            }

            ValuePropertyBase val = viewBag.GetProperty<ValuePropertyInt >(nameString);
            if (val == null)
            {
                // Min and max come from the parameter only when the property is first created
                // here.
                val = new ValuePropertyInt(nameString, "", minval, maxval, defaultval);
                viewBag.AddProperty(val);
            }
            
            return (val as ValuePropertyInt).Value;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            CheckGuid();
            // Only a boxed Int32 passes; a double from the target returns DoNothing.
            if (parameter == null || !(parameter is string) || !(value is Int32 ))
                return System.Windows.Data.Binding.DoNothing;
            string paramString = (string)parameter;
            string[] paramArray = paramString.Split(new char[] { ';' });
            if (paramArray.Length < 4)
                return System.Windows.Data.Binding.DoNothing;
            string nameString = paramArray[0];
            int minval = Int32.Parse(paramArray[2]);
            int maxval = Int32.Parse(paramArray[3]);

            ValuePropertyInt propResult = new ValuePropertyInt(nameString, "",
                                                minval, maxval, (Int32)value);
            ValuePropertyBag viewBag = new ValuePropertyBag(ViewGuid);
            viewBag.AddProperty(propResult);
            ValuePropertyBag customBag = new ValuePropertyBag();
                // The result holds a single view bag under an outer bag without a name argument.
                customBag.AddProperty(viewBag);
                return customBag;

        }
    }

    /// <summary>
    /// Converts a bool to a ValuePropertyBag and back
    /// </summary>
    [ValueConversion(typeof(bool), typeof(ValuePropertyBag))]
    public class ValuePropertyBagToBoolConverter : ValuePropertyBagConverterBase, IValueConverter
    {

        /// <summary>
        /// The paremeter must be a string composed of:
        /// "PropertyName;DefaultValue"
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            CheckGuid();
            if (parameter == null || !(parameter is string) || !(value is ValuePropertyBag))
                return System.Windows.Data.Binding.DoNothing;
            string paramString = (string)parameter;
            string[] paramArray = paramString.Split(new char[] { ';' });
            // The bool parameter has two parts, name and default; min and max do not apply.
            if (paramArray.Length < 2)
                return System.Windows.Data.Binding.DoNothing;
            string nameString = paramArray[0];
            // Boolean.Parse accepts "true" or "false" in any letter case, as in "ShowGrid;true";
            // other text throws.
            bool defaultval = Boolean.Parse(paramArray[1]);

            ValuePropertyBag viewCustomBag = value as ValuePropertyBag;
            ValuePropertyBag viewBag = viewCustomBag.GetProperty<ValuePropertyBag>(ViewGuid);

            if (viewBag == null)
            {
                viewBag = new ValuePropertyBag(ViewGuid);
                viewCustomBag.AddProperty(viewBag);
            }

            ValuePropertyBase val = viewBag.GetProperty<ValuePropertyBool>(nameString);
            if (val == null)
            {
                // The new property gets the parsed default, which Convert then returns.
                val = new ValuePropertyBool(nameString, "", defaultval);
                viewBag.AddProperty(val);
            }

            return (val as ValuePropertyBool).Value;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            CheckGuid();
            if (parameter == null || !(parameter is string) || !(value is bool))
                return System.Windows.Data.Binding.DoNothing;
            string paramString = (string)parameter;
            string[] paramArray = paramString.Split(new char[] { ';' });
            if (paramArray.Length < 1)
                return System.Windows.Data.Binding.DoNothing;
            // A parameter without ';' is used whole as the name; this direction needs only the
            // name.
            string nameString = paramArray[0];


            // The value from the target becomes the property's value, in a bag of the same shape
            // as the other two converters return.
            ValuePropertyBool propResult = new ValuePropertyBool(nameString, "",(Boolean)value);
            ValuePropertyBag viewBag = new ValuePropertyBag(ViewGuid);
            viewBag.AddProperty(propResult);
            ValuePropertyBag customBag = new ValuePropertyBag();
            customBag.AddProperty(viewBag);
            return customBag;
        }
    }

}
