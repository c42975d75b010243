/*
 * Chains value converters. ConverterStack is a list of ConverterStackItem entries, each pairing a
 * converter with an optional parameter, and the list acts as one IValueConverter. Convert feeds
 * the value through the items from first to last and ConvertBack from last to first, with each
 * result becoming the next input. An item's own parameter wins over the one passed to the stack,
 * and each converter's ValueConversion attribute, read by reflection on every call, supplies the
 * type passed to it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using System.Reflection;

namespace Braveren.AppFramework.WPF
{
	public class ConverterStackItem
	{
		#region Public properties

		/// <summary>
		/// Must be set before the stack converts, because the loops call GetType on it.
		/// </summary>
		public IValueConverter	Converter
		{
			get { return _converter; }
			set { _converter = value; }
		}

		/// <summary>
		/// When left null, the item uses whatever parameter the binding passes to the stack.
		/// </summary>
		public object			Parameter
		{
			get { return _parameter; }
			set { _parameter = value; }
		}
		#endregion
		#region Member varialbes

		private IValueConverter		_converter;
		private object				_parameter;
		#endregion
	}

	/// <summary>
	/// A stack of value converters.
	/// Usead in Xaml like:
	/// <Window.Resources>
	///		<local:ConverterStack x:Key="BooleanToBackgroundBrushConverterStack">
	///			<local:BooleanToEnumConverter FalseValue="True"    TrueValue="False" Parameter="FactoryOptions.Editable:Editable" />
	///			<local:BooleanToEnumConverter FalseValue="Editable">
	///				<local:BooleanToEnumConverter.TrueValueParameter>
	///					<local:StringConverterParameter Parameter="FactoryOptions.SetByRule" FallthroughValueIfNotMatched="NonEditableDefaultValue"/>
	///				</local:BooleanToEnumConverter.TrueValueParameter>
	///			</local:BooleanToEnumConverter>
	///			<local:EnumToBoolConverter EnumValue="NonEditable" />
	///			<local:BooleanToBrushConverter TrueBrush="{StaticResource NonEditableBackgroundBrush}" FalseBrush="{StaticResource EditableBackgroundBrush}"/>
	///		</local:ConverterStack>
	///</Window.Resources>		 
	/// </summary>
	/// <remarks>
	/// Converters which do not have the ValueConversionAttribute attribute informing what the input and output types are
	/// get the type that was passed to the stack.  It is also possible that
	/// you will not get what you expected when either input or output is not of type object, since those types do not report
	/// sufficient information to be able to do a proper type conversion.
	/// </remarks>
	[ValueConversion(typeof(object), typeof(object))]
	public class ConverterStack : List<ConverterStackItem>, IValueConverter
	{
		#region IValueConverter implementation

		/// <summary>
		/// Successivly applies all the converters in the stack onto the given value.
		/// </summary>
		/// <param name="value">The value to convert.  This becomes the input to the first converter in the stack.</param>
		/// <param name="targetType">The type to convert to.  This is tracked through the stack as a single Type instance.</param>
		/// <param name="parameter">This value will be used as the parameter for every converter in the stack which does not have its own ConverterParameter set.</param>
		/// <param name="culture">The CultureInfo to use, which is simply passed through to every converter.</param>
		/// <returns>Returns the converted value.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// An empty stack returns the value unchanged.
			Object oRes = value;

			foreach (ConverterStackItem item in this)
			{
				// Reset for each item so one item's own parameter does not carry over to the next.
				Object param	= parameter;
				if (item.Parameter != null)
				{
					 param = item.Parameter;
				}

				ValueConversionAttribute conversionAttrib = (ValueConversionAttribute)Attribute.GetCustomAttribute(item.Converter.GetType(), typeof(ValueConversionAttribute));
				// With an attribute, the converter receives its declared TargetType instead of the
				// caller's. For example, a converter marked [ValueConversion(typeof(double),
				// typeof(string))] in a stack bound to a Brush target gets typeof(string). Without
				// an attribute it gets the stack's targetType.
				oRes = item.Converter.Convert(oRes,conversionAttrib == null ? targetType : conversionAttrib.TargetType, param , culture);
			}

			return oRes;
		}

		/// <summary>
		/// Successivly applies all the converters in the stack in reverse order onto the given value.
		/// </summary>
		/// <param name="value">The value to convert.  This becomes the input to the first converter in the stack.</param>
		/// <param name="targetType">The type to convert to.  This is tracked through the stack as a single Type instance.</param>
		/// <param name="parameter">This value will be used as the parameter for every converter in the stack which does not have its own ConverterParameter set.</param>
		/// <param name="culture">The CultureInfo to use, which is simply passed through to every converter.</param>
		/// <returns>Returns the converted value.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Object oRes = value;

			// Walking from the last index down undoes the forward order; for items A, B and C this
			// calls C.ConvertBack, then B, then A.
			for(int i = Count - 1; i >= 0; i--)
			{
				ConverterStackItem item		= this[i];
				Object param	= item.Parameter != null ? item.Parameter : parameter;
				ValueConversionAttribute	conversionAttrib	= (ValueConversionAttribute)Attribute.GetCustomAttribute(item.Converter.GetType(), typeof(ValueConversionAttribute));
				// On the way back the attribute's SourceType is the requested type, which is the
				// type the converter accepted going forward.
				oRes							= item.Converter.ConvertBack(oRes, conversionAttrib == null ? targetType : conversionAttrib.SourceType, param, culture);
			}

			return oRes;
		}
		#endregion
	}
}
