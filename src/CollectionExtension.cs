using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Basically switches on the collection type to differentiate between collection types.
	/// </summary>
	public abstract class CollectionOfTExtensionBase<CollectionType> : MarkupExtension where CollectionType : class
	{
		protected CollectionType _items;
		protected abstract Type GetCollectionType (Type typeArgument);

		/// <summary> You can use what is proposed for the collection.. </summary>
		public CollectionOfTExtensionBase (Type typeArgument)
		{
			_typeArgument = typeArgument;
		}

		/// <summary> You can use what is proposed for the collection.. </summary>
		public CollectionOfTExtensionBase ()
			: this(typeof(object))
		{
		}

		/// <summary> Gets the collection, which will begin life empty. </summary>
		public CollectionType Items
		{
			get
			{
				if (null == _items)
				{
					Type colType = GetCollectionType(TypeArgument);
					_items = Activator.CreateInstance(colType) as CollectionType;
				}
				return _items;
			}
		}

		Type _typeArgument;
		// Unfortunately it has to be a setter property.
		/// <summary> Set this to use a custom typeargument. </summary>
		public Type TypeArgument
		{
			get { return _typeArgument; }
			set
			{
				_typeArgument = value;
				if (null != _items)
				{
					object oldItems = _items;
					_items = null;
					CopyItems(oldItems);
				}
			}
		}

		/// <summary> Allow derived to copy/migrate items from provided old to new if TypeArgument changes. </summary>
		protected virtual void CopyItems (object oldItems)
		{
			IList oldList = oldItems as IList;
			IList items = Items as IList;
			for (int i = 0; i < oldList.Count; ++i)
				items.Add(oldList[i]);
		}

		/// <summary> Provides the collection that was built so far. </summary>
		public override object ProvideValue (System.IServiceProvider serviceProvider)
		{
			return Items;
		}
	}

	[ContentProperty("Items")]
	public class CollectionOfTExtension : CollectionOfTExtensionBase<IList>
	{
		protected override Type GetCollectionType (Type typeArgument)
		{
			return typeof(Collection<>).MakeGenericType(new Type[] {typeArgument});
		}
	} // class CollectionOfTExtension

	[ContentProperty("Items")]
	public class ListOfTExtension : CollectionOfTExtensionBase<IList>
	{
		protected override Type GetCollectionType (Type typeArgument)
		{
			return typeof(List<>).MakeGenericType(new Type[] {typeArgument});
		}
	} // class ListOfTExtension

	[ContentProperty("Items")]
	public class ObservableCollectionOfTExtension : CollectionOfTExtensionBase<IList>
	{
		protected override Type GetCollectionType (Type typeArgument)
		{
			return typeof(ObservableCollection<>).MakeGenericType(new Type[] {typeArgument});
		}
	} // class ObservableCollectionOfTExtension


	/// <summary>
	/// Markup Extension for a generic dictionary, keyed by KeyType with values of TypeArgument.
	/// </summary>
	public class DictionaryOfTExtension : CollectionOfTExtensionBase<IDictionary>
	{
		Type _keyType;
		public Type KeyType
		{
			get { return _keyType; }
			set { _keyType = value; }
		}

		protected override Type GetCollectionType (Type typeArgument)
		{
			return typeof(Dictionary<,>).MakeGenericType(new Type[] {_keyType, typeArgument});
		}

		protected override void CopyItems(object oldItems)
		{
			IDictionary dicOld = oldItems as IDictionary;
			IDictionary dicNew = Items as IDictionary;
			foreach (System.Collections.DictionaryEntry entry in dicOld)
				dicNew[entry.Key] = dicOld[entry.Key];
		}
	}//class DictionaryOfTExtension

}
