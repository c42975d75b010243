/*
 * Data types around ViewCommands: a template describing how and where a command is shown, a
 * serializable ViewCommand list that carries a collection of such templates, and two dictionary
 * types keyed by string and by object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public class ViewCommandTemplate
    {
        /// <summary>
        /// The command context whose listeners receive the template
        /// </summary>
        public string SourceContext { get; set; }
        /// <summary>
        /// The Type of the listener control that hosts the ViewCommand; null matches any type.
        /// </summary>
        public Type HostType { get; set; }

        public String HostName { get; set; }

        /// <summary>
        /// Complete UI representation of the ViewCommand
        /// </summary>
        public FrameworkTemplate Template { get; set; }
    }

    [Serializable]
    public class ViewCommandList : SerializableObservableCollection<ViewCommand>
    {
        #region Constructor
        public ViewCommandList() : base() { }
        protected ViewCommandList(System.Runtime.Serialization.SerializationInfo info,
                                         System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        #endregion

        /// <summary>
        /// Not written by the inherited GetObjectData, so a deserialized list starts with the empty
        /// collection from this initializer; the setter accepts any value, null included.
        /// </summary>
        [NonSerialized]
        ObservableCollection<ViewCommandTemplate> _ViewCommandTemplates = new ObservableCollection<ViewCommandTemplate>();
        public ObservableCollection<ViewCommandTemplate> ViewCommandTemplates
        {
            get
            {
                return _ViewCommandTemplates;
            }
            set
            {
                _ViewCommandTemplates = value;
            }
        }
    }



    public class ContextDictionary : Dictionary<string, List<UIElement>>
    {
        public ContextDictionary() : base()
        {
        }
    }

    /// <summary>
    /// Keys are plain objects, so lookups follow the key type's Equals and GetHashCode.
    /// </summary>
    public class ActiveCommandDictionary : Dictionary<object, ViewCommandList>
    {
        public ActiveCommandDictionary() : base()
        {
        }
    }

}
