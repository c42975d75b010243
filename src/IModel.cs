using System.Collections.Generic;
using System.ComponentModel;
using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// defines the interface for a Model component
    /// </summary>
    public interface IModel : INotifyPropertyChanged 
    {
        /// <summary>
        /// Called by the view framework to initialize a model.  
        /// </summary>
        void Initialize(MVCInfo info);

        /// <summary>
        /// Called by the view framework to shutdown a model.  Actually, the model returns true if it permits the 
        /// framework to shutdown or false if it wishes to block the frameworks efforts to shutdown.  
        /// 
        /// Causes the IModel to raise the ShuttingDown event.
        /// </summary>
        bool Shutdown();

        /// <summary>
        /// Raised when a connector is requesting this model to shut itself down, and give it an opportunity to block
        /// the disconnect effort.
        /// </summary>
        event ModelShuttingDownEventHandler ShuttingDown;

        /// <summary>
        /// reference to the model that owns this model.  Null if this is the root model
        /// </summary>
        IModel ParentModel
        {
            get;
            set;
        }

        /// <summary>
        /// the MVC Info that was provided to this model at initialization
        /// </summary>
        MVCInfo MVCInfo
        {
            get;
        }

        /// <summary>
        /// list of models that are nested inside of this one.  Can be zero length.  Is never null
        /// </summary>
        IList<IModel> NestedModels
        {
            get;
        }

        /// <summary>
        /// returns true if this model has any children.  Equivalent to NestedModels.Count > 0
        /// </summary>
        bool HasNestedModels
        {
            get;
        }

        /// <summary>
        /// adds a new nested model
        /// </summary>
        void AddNestedModel(IModel model);

        /// <summary>
        /// removes a nested model
        /// </summary>
        void RemoveNestedModel(IModel model);

        /// <summary>
        /// Optional API.  If a Model wishes to track models added/removed to its nested model collection, it can listen to these events.  Note, these events would be added to the
        /// model by the view when the model is initialized
        /// 
        /// call to this should be made by AddNestedModel
        /// </summary>
        void NotifyNestedModelAdded(IModel model);

        /// <summary>
        /// use to notify a model that a nested model has been removed from this model
        /// </summary>
        /// <param name="model"></param>
        void NotifyNestedModelRemoved(IModel model);

        /// <summary>
        /// Event raised whenever a nested model is added to this models nested model collection
        /// </summary>
        event NestedModelAddedEventHandler NestedModelAdded;

        /// <summary>
        /// Event raised whenever a nested model is removed to this models nested model collection
        /// </summary>
        event NestedModelRemovedEventHandler NestedModelRemoved;

        /// <summary>
        /// find this models root parent model object.  If this model has no parent, the model returns itself.
        /// </summary>
        IModel FindRootModel();

        /// <summary>
        /// find the first nested model of the given type, searching deeper levels too if bRecurse is set.  Returns null if none is found.
        /// </summary>
        IModel FindModel(Type toSearchFor, bool bRecurse);

                /// <summary>
        /// as above, but returns the match at a specific index (0 for the first).  Returns null if that match doesn't exist.
        /// </summary>
        IModel FindModel(Type toSearchFor, bool bRecurse, int index);



    }

    #region Handler Types

    /// <summary>
    /// Signature for a delegate that wishes to listen to and respond to a Model Shutting Down Event
    /// </summary>
    public delegate void ModelShuttingDownEventHandler(Object sender, ModelShuttingDownEventArgs e);

    /// <summary>
    /// Signatures for a delegate that wishes to listen to and respond to a nested model get added and/or removed.
    /// </summary>
    public delegate void NestedModelAddedEventHandler(IModel model);
    public delegate void NestedModelRemovedEventHandler(IModel model);

    
    #endregion


}
