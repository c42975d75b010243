using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	/// <summary>
	/// A named value with a description; a ValuePropertyBag holds these by name.
	/// </summary>
	public abstract class ValuePropertyBase
	{
		protected ValuePropertyBase(string name, string description)
		{
			Name = name;
			Description = description;
		}

		public string Name { get; private set; }
		public string Description { get; private set; }
	}

	public class ValueProperty<T> : ValuePropertyBase
	{
		public ValueProperty(string name, string description, T value)
			: base(name, description)
		{
			Value = value;
		}

		public T Value { get; private set; }
	}

	/// <summary>
	/// A double kept within min..max.
	/// </summary>
	public class ValuePropertyDouble : ValueProperty<double>
	{
		public ValuePropertyDouble(string name, string description, double min, double max, double value)
			: base(name, description, Math.Min(Math.Max(value, min), max))
		{
		}
	}

	/// <summary>
	/// An int kept within min..max.
	/// </summary>
	public class ValuePropertyInt : ValueProperty<int>
	{
		public ValuePropertyInt(string name, string description, int min, int max, int value)
			: base(name, description, Math.Min(Math.Max(value, min), max))
		{
		}
	}

	public class ValuePropertyBool : ValueProperty<bool>
	{
		public ValuePropertyBool(string name, string description, bool value)
			: base(name, description, value)
		{
		}
	}

	/// <summary>
	/// A property that holds other properties by name; it can itself be held by a bag.
	/// </summary>
	public class ValuePropertyBag : ValuePropertyBase
	{
		private readonly Dictionary<string, ValuePropertyBase> m_Properties = new Dictionary<string, ValuePropertyBase>();

		public ValuePropertyBag()
			: this(null)
		{
		}

		public ValuePropertyBag(string name)
			: base(name, "")
		{
		}

		/// <summary>
		/// Adds the property, replacing one of the same name.
		/// </summary>
		public void AddProperty(ValuePropertyBase property)
		{
			m_Properties[property.Name] = property;
		}

		/// <summary>
		/// Returns the property of that name if it is a T, or null.
		/// </summary>
		public T GetProperty<T>(string name) where T : ValuePropertyBase
		{
			ValuePropertyBase property;
			m_Properties.TryGetValue(name, out property);
			return property as T;
		}
	}
}
