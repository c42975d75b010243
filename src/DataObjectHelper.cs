/*
 * Wraps drag-and-drop data so that objects which cannot be serialized travel as a small
 * serializable reference. SetDataNonSerialized parks the object in a static dictionary keyed by
 * its format and puts only the format string into the data object. GetData unwraps such a
 * reference back to the stored object (null in another app domain or process, where nothing is
 * stored) and returns any other data unchanged.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace Braveren.AppFramework.WPF
{   /// <summary>
    /// This static class helps setting unserializable data through drag and drop.
    /// </summary>
    public class DataObjectHelper
    {
        /// <summary>
        /// This method sets none serializable data to the data object.
        /// This helps when a drop operation happens a target of the same application but not within teh same app domain.
        /// </summary>
        /// <param name="dataObject">The target data object.</param>
        /// <param name="format">The  data format specifier.</param>
        /// <param name="data">The none serializable object to set.</param>
        public static void SetDataNonSerialized(System.Windows.IDataObject dataObject, string format, object data) 
        {
            dataObject.SetData(format, new SerializableRef(data, format));
        }

        public static void SetData(System.Windows.IDataObject dataObject, string format, object data)
        {
            dataObject.SetData(format, data);
        }

        public static object GetData(System.Windows.IDataObject dataObject, string format)
        {
            object data = dataObject.GetData(format);
            SerializableRef reference = data as SerializableRef;
            if (reference != null)
            {
                return reference.Data;
            }
            return data;
        }

        #region Internal classes

        [Serializable]
        class SerializableRef
        {
            [NonSerialized]
            static System.Collections.Generic.Dictionary<string, object> _internalData;
            /// <summary>
            /// The only instance field, and so the only value that serialization carries.
            /// </summary>
            string _dataFormat;

            public object Data
            {
                get
                {
                    // null in another app domain or process, which holds no stored object
                    object data = null;
                    if (_internalData != null)
                        _internalData.TryGetValue(_dataFormat, out data);
                    return data;
                }
            }

            public SerializableRef(object dataObject, string dataFormat)
            {
                StoreDataObject(dataObject, dataFormat);
            }

            void StoreDataObject(object dataObject, string dataFormat)
            {
                if (_internalData == null)
                {
                    _internalData = new Dictionary<string, object>();
                }

                _internalData[dataFormat] = dataObject;
                _dataFormat = dataFormat;
            }
        }


        #endregion
    }
}
