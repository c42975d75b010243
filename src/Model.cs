/*
 * Forms a tree of models in which each node keeps a link to its parent and a list of nested
 * children. AddNestedModel and RemoveNestedModel update both the link and the list, then report
 * the change to this model and to every ancestor in turn. FindModelFrom searches the tree by type.
 * Initialize pushes one MVCInfo value down the whole subtree once the tree is built. Shutdown
 * takes the tree apart from the leaves up, raising ShuttingDown on each model before it leaves its
 * parent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// This class is the base class for Braveren Models. All Models must derive from it.
    /// </summary>
    public abstract class Model : IModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the parent link; null means this model is a root.
        /// </summary>
        private IModel _ParentModel;
        /// <summary>
        /// Gets/Sets the parent for this Model.
        /// Models are not bound to control as Controls on this side of the pattern are too intimate with Views and deal with binding.
        /// The parent tells Controls where to go to get other Models
        /// </summary>
        public IModel ParentModel
        {
            // A model holds one parent at a time. Setting a different non-null parent while one is
            // set throws, while setting null or the same parent again is allowed. To move a model,
            // first remove it from its old parent, which clears the link.
            set
            {
                if ( ( _ParentModel != null ) && ( value != null ) && ( _ParentModel != value ) )
                    throw new Exception( "Warning: Model has multiple Parents!" );
                _ParentModel = value;
            }
            get
            {
                return _ParentModel;
            }
        }

        /// <summary>
        /// A List of child Models for this Model. This List may not be null.
        /// </summary>
        private IList<IModel> _Models = new List<IModel>();

        /// <summary>
        /// A quick method to see if this Model has Nested Models
        /// Use instead of NestedModels.count > 0
        /// </summary>
        public bool HasNestedModels
        {
            get
            {
                return _Models.Count > 0;
            }
        }

        /// <summary>
        /// Gets the nested models.
        /// </summary>
        /// <value>The nested models.</value>
        public IList<IModel> NestedModels
        {
            // Returns the live list, not a copy; adding to it directly skips the parent link and
            // the added notifications that AddNestedModel performs.
            get
            {
                return _Models;
            }
        }

        /// <summary>
        /// Gets the root model; will return self if this model has no parent.
        /// </summary>
        public IModel FindRootModel()
        {
            // Follows ParentModel links upward until one is null, so a model with no parent is its
            // own root.
            IModel rootModel = this;
            while ( rootModel.ParentModel != null )
            {
                rootModel = rootModel.ParentModel;
            }
            return rootModel;
        }

        /// <summary>
        /// Function that returns the first occurrence of a model matching the class
        /// or super class given or NULL if not found.
        /// </summary>
        public IModel FindModel(Type toSearchFor, Boolean bRecurse)
        {
            return FindModelFrom(this,toSearchFor,bRecurse, 0);
        }

        /// <summary>
        /// Function that returns the Nth occurrence of a model matching the class
        /// or super class given or NULL if not found.
        /// </summary>
        public IModel FindModel(Type toSearchFor, Boolean bRecurse, int index)
        {
            return FindModelFrom(this,toSearchFor,bRecurse, index);
        }

        /// <summary>
        /// Function that does the real work of iterating through Model hierarchies looking for a given object.
        /// </summary>
        public static IModel FindModelFrom(IModel startModel, Type toSearchFor, Boolean bRecurse, int index)
        {
            return FindModelFrom(startModel, toSearchFor, bRecurse, ref index);
        }

        /// <summary>
        /// The index is counted down across every subtree searched, so the matches of one nested
        /// model's subtree count against the index used for the next.
        /// </summary>
        internal static IModel FindModelFrom(IModel startModel, Type toSearchFor, Boolean bRecurse, ref int index)
        {
            // A null start model or a null type returns null without tracing.
            if ((startModel == null) || (toSearchFor == null))
            {
                return null;
            }

            // first do a breadth first search ... check all the Model until one matches
            foreach (IModel iModel in startModel.NestedModels)
            {
                // IsAssignableFrom matches the exact type, its subclasses and, for an interface
                // type, any implementer. The start model itself is never tested, only its
                // descendants.
                if (toSearchFor.IsAssignableFrom(iModel.GetType()))
                {
                    // Example: children A, B, C and D, where B and D match, searched with index 1.
                    // B lowers the index to 0 and D is returned.
                    if (index <= 0)
                    {
                        return iModel;
                    }
                    else
                    {
                        --index;
                    } // else the index is a count down to which occurrence of the search object we are looking for
                }
            }

            // Without recursion only direct children are searched, and a miss is traced before
            // returning null.
            if (!bRecurse)
            {
                DebugLog.Traceln(0, 0,
                                                "FindModel({0}) failed!", toSearchFor.ToString() );
                return null;
            }

            // if that doesn't work, via depth first search
            foreach (IModel iModel in startModel.NestedModels)
            {
                // Each child's subtree is searched with the index as the search so far has left it
                // and lowers it further, so the matches inside one child's subtree count against
                // the next child; each level that misses writes its own trace line.
                IModel searchObj = FindModelFrom(iModel, toSearchFor, bRecurse, ref index);
                if (searchObj != null)
                {
                    return searchObj;
                }
            }

            DebugLog.Traceln(0, 0,
                                            "FindModel({0}) failed!", toSearchFor.ToString() );

            return null;
        }

        #region Model Notification Stuff

        MVCInfo _mvcInfo;

        #region Property Change Notification Infrastructure
        /// <summary>
        /// Fires when a property belonging to this model changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property belonging to the this model has changed.
        /// Is protected to allow derived model instances to use it.
        /// </summary>
        /// <param name="PropName">the property name</param>
        protected void OnPropertyChanged ( string PropName )
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs( PropName ) );
        }

        #endregion

        #region Shutting Down Event Infrastructure
        /// <summary>
        /// Raised when a Model has shutdown.
        /// </summary>
        protected void RaiseShuttingDownEvent(ModelShuttingDownEventArgs e)
        {
            // Runs the ShuttingDown handlers synchronously with the given arguments; with no
            // handlers attached nothing happens.
            if (ShuttingDown != null)
            {
                ShuttingDown(this, e);
            }
        }

        /// <summary>
        /// Fires when this Model has shutdown.
        /// </summary>
        public event ModelShuttingDownEventHandler ShuttingDown;
        #endregion

        #region Nested Model Added Event Infrastructure
        /// <summary>
        /// Event to notify that a nested model has been added.
        /// </summary>
        public event NestedModelAddedEventHandler NestedModelAdded;

        /// <summary>
        /// public method called by a nested child to notify of it's addition.
        /// Note: The child Model was added to the _Models list before this call was made.
        /// </summary>
        /// <param name="model">The IModel that was added</param>
        public virtual void NotifyNestedModelAdded( IModel model )
        {
            // Handlers receive only the added model. The call then moves to the parent, so every
            // ancestor up to the root reports the same model, nearest first.
            if ( NestedModelAdded != null )
            {
                NestedModelAdded( model );
            }

            // notify parents too

            if ((ParentModel != null) )
            {
                ParentModel.NotifyNestedModelAdded(model);
            }
        }

        #endregion

        #region Nested Model Removed Event Infrastructure
        /// <summary>
        /// Event to notify that a nested model has been removed.
        /// </summary>
        public event NestedModelRemovedEventHandler NestedModelRemoved;
        /// <summary>
        /// Public method used to notify all ancestors of the Nested Model's removal.
        /// </summary>
        /// <param name="model">The model being removed</param>
        public virtual void NotifyNestedModelRemoved(IModel model)
        {
            // Same upward walk as for additions. RemoveNestedModel calls this on the former
            // parent, so that model and its ancestors are told, but the removed model is not.
            if ( NestedModelRemoved != null )
            {
                NestedModelRemoved( model );
            }


            // notify parents too
            if ( ParentModel != null )
            {
                ParentModel.NotifyNestedModelRemoved( model );
            }
        }
        #endregion

        /// <summary>
        /// Nests the attempted child into this parent.
        /// Note that NO check is made for existing parentage.
        /// </summary>
        /// <param name="model">The child to be nested</param>
        public virtual void AddNestedModel( IModel model )
        {
            // The parent link is set before the list changes, so if the model belongs to another
            // parent the setter throws and this list stays unchanged. Adding the same model twice
            // to this parent is not rejected: it is listed twice and reported twice.
            model.ParentModel =this;
            _Models.Add( model );

            // this should notify all ancestors of the new nestling via the NestedModelAdded event
            NotifyNestedModelAdded( model );
        }

        /// <summary>
        /// Removes a nested Model from its parent if parent is this.
        /// </summary>
        /// <param name="model">The Model to remove if it's parent is this</param>
        public virtual void RemoveNestedModel(IModel model)
        {
            // A model not in this list is ignored without notice. Remove drops only the first
            // occurrence of a model listed twice.
            if (_Models.Contains(model))
            {
                model.ParentModel = null;			// now model's parent is null!
                _Models.Remove( model );			// remove model from nested models list

                // this should notify ancestors of the model's removal via the NestedModelRemovedEvent
                NotifyNestedModelRemoved( model );
            }
        }

        /// <summary>
        /// This function is called after the Model structure is built so that private member variables can be initialized
        /// by the MVCInfo struct.
        /// </summary>
        public virtual void Initialize(MVCInfo info)
        {
            // The whole current subtree gets the same info; models nested after this call keep
            // their previous value until Initialize runs on them.
            this._mvcInfo = info;
            foreach ( IModel subModel in this.NestedModels)
            {
                subModel.Initialize(info);
            }
        }

        /// <summary>
        /// PUbliic propert used to access the MVCInfo
        /// </summary>
        public MVCInfo MVCInfo
        {
            get
            {
                return this._mvcInfo;
            }
        }

        /// <summary>
        /// Tell all my nested Models to shutdown and remove themselves from their parents.
        /// Do this loop backwards because when a child shuts down it removes itself from its parent.
        /// </summary>
        public virtual bool Shutdown()
        {
            // Always shuts down the last child. The loop advances only because a child's Shutdown
            // detaches it from this list, which Model.Shutdown does through RemoveNestedModel. If
            // a child returns false, the remaining children stay, no ShuttingDown event is raised
            // and this model stays attached.
            while ( this.NestedModels.Count > 0)
            {
                if ( !this.NestedModels[ this.NestedModels.Count - 1].Shutdown() )
                {
                    return false;
                }
            }

            // ShuttingDown is raised before this model leaves its parent, so handlers still see
            // ParentModel; the removal that follows raises NestedModelRemoved on the parent and
            // its ancestors.
            ModelShuttingDownEventArgs eventArgs = new ModelShuttingDownEventArgs();

            // This event will let a Display (if any exists) know that it is time to shut down.
            this.RaiseShuttingDownEvent(eventArgs);

            // remove this model from its parent
            if (this.ParentModel != null)
            {
                this.ParentModel.RemoveNestedModel(this);
            }

            return true;
        }
        #endregion
    }
}
