using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Maintains a reference to its model, 
    /// and ensures it observes and responds appropriately to relevant model messages.
    /// </summary>
    /// <remarks>
    /// We choose to let the model tell us when its own life is ending (via the OnModelShuttingDown method) 
    /// so we don't have to know models' life-ending policies.
    /// 
    /// The base methods we implement here also implement an assumption of limited capabilities:
    /// Each view is "comprehensive", i.e. represents it's model completely.
    /// Therefore we don't have to manage multiple model-specific sub-views.
    /// However, we do need to pre-create "child" views to provide correct rendering of compound views.
    /// </remarks>
    /// <seealso cref="IView"/>
    public abstract class View : IView
    {
        /// <summary>
        /// List of child views.
        /// </summary>
        private IList<IView> _Views = new List<IView>();

        private IModel _Model;
        private MVCInfo _mvcInfo;
        private MvViewHint _viewHint;
        private IView _ParentView;

        #region IView interface


        /// <summary>
        /// This method is called by Shutdown. The model properly maintains the parent-child relationship 
        /// of itself and the view through the use of the ParentView property.
        /// </summary>
        public virtual void Shutdown()
        {
            DeleteChildViews();
            if (_Model != null)
            {
                ModelEventsUnsubscribe(_Model);
            }
            if (ParentView != null)
            {
                ParentView.RemoveNestedView(this);
            }
        }

        /// <summary>
        /// Calls Shutdown method.
        /// </summary>
        /// <param name="sender"> The model sending the event. </param>
        /// <param name="e"> ModelShuttingDownEventArgs event arguments. </param>
        public virtual void OnModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            // Shutdown regardless of the ModelShuttingDownEventArgs value.
            Shutdown();
        }
        /// <summary>
        /// Does nothing for a general view.
        /// </summary>
        /// <param name="model"> The model sending the OnModelNestedModelAdded. </param>
        public virtual void OnModelNestedModelAdded(IModel model)
        {
        }

        /// <summary>
        /// Does nothing for genreal view.
        /// </summary>
        /// <param name="model"> The model sending the OnModelNestedModelRemoved. </param>
        public virtual void OnModelNestedModelRemoved(IModel model)
        {
        }

        /// <summary>
        /// Adds the view to the Views list and sets this instance 
        /// as the parent of the view represented in the IView interface.
        /// </summary>
        public virtual void AddNestedView(IView view)
        {
            view.ParentView = this;
            _Views.Add(view);
        }

        /// <summary>
        /// Sets this instance as the parent of the view represented in the IView interface and
        /// removes the view from the Views list.
        /// </summary>
        public virtual void RemoveNestedView(IView view)
        {
            if (_Views.Contains(view))
            {
                view.ParentView = null;
                _Views.Remove(view);
            }
        }

        public IList<IView> NestedViews { get { return _Views; } }

        /// <summary>
        /// Iterates through the nested models of this Model and creates appropriate views 
        /// using the ModelViewManager.GetView and adds them using 
        /// AddNestedView to the Views list.
        /// </summary>
        /// <seealso cref="ModelViewManager.GetView"/>
        public virtual void CreateChildViews()
        {
            IView nestedView;
            foreach (IModel nestedModel in this.Model.NestedModels)
            {
                nestedView = ModelViewManager.GetView(nestedModel, this.MvViewHint);
                if (nestedView != null)
                {
                    AddNestedView(nestedView);
                }
            }
        }

        public bool HasNestedViews { get { return _Views.Count>0; } }

        /// <summary>
        /// Calls Shutdown for the nested views until the list is empty.
        /// Because Shutdown also removes the child from our nested views list, 
        /// we do not actually remove the child from the list.
        /// </summary>
        public virtual void DeleteChildViews()
        {
            // Because the shutdown of a child will cause the child to also remove it from the parent Views collection,
            // we always shut down the last child so that the remove doesn't mess us up.
            while (NestedViews.Count > 0)
            {
                NestedViews[NestedViews.Count - 1].Shutdown();
            }
        }

        public virtual FrameworkElement GetElementByName(string name)
        {
            switch (name)
            {
                // allows a view to test a view for specific element names
                case "MyListBox":
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Default does nothing.
        /// </summary>
        public virtual bool Configure(MvViewHint hint)
        {
            //assume most implemetnations acnnot change their hooks as they are chosen based on static info
            return true;
        }

        /// <summary>
        /// Default does nothing.
        /// </summary>
        public virtual bool Inject(FrameworkElement element, string target)
        {
            //assume most implemetnations cannot combine
            return true;
        }

        /// <summary>
        /// Finds the root parent view in the family, or this view if it has no parent. 
        /// </summary>
        public IView FindRootView()
        {
            IView rootView = this;
            while (rootView.ParentView != null)
            {
                rootView = rootView.ParentView;
            }

            return rootView;
        }

        /// <summary>
        /// Finds the view whose viewname property has a matching value first checking its nested views, 
        /// then will serach recursively.
        /// </summary>
        /// <param name="toSearchFor">Name of view to search for.</param>
        /// <param name="bRecurse">Indicates whether it should search recursively.</param>
        /// <returns> Returns the view or null, if not found.</returns>
        public IView FindView(string toSearchFor, bool bRecurse)
        {
            return FindViewFrom(this, toSearchFor, bRecurse, 0);
        }

        /// <summary>
        /// Finds the view whose viewname property has a matching value first checking its nested views, 
        /// then will serach recursively.
        /// </summary>
        /// <param name="toSearchFor">Name of view to search for.</param>
        /// <param name="bRecurse">Indicates whether it should search recursively.</param>
        /// <param name="index">The item to find</param>
        /// <returns> Returns the view or null, if not found.</returns>
        public IView FindView(string toSearchFor, bool bRecurse, int index)
        {
            return FindViewFrom(this, toSearchFor, bRecurse, index);
        }

        /// <summary>
        /// Finds the view whose viewname property has a matching value first checking its nested views, 
        /// then will serach recursively.
        /// </summary>
        /// <param name="startView">View to begin the search with.</param>
        /// <param name="toSearchFor">Name of view to search for.</param>
        /// <param name="bRecurse">Indicates whether it should search recursively.</param>
        /// <param name="index">the index of the item to find, the correct item, when 0 is decrimented will find the target, only return when the value of the index is 0</param>
        /// <returns> Returns the view or null, if not found.</returns>
        public static IView FindViewFrom(IView startView, string toSearchFor, bool bRecurse, int index)
        {
            return FindViewFrom(startView, toSearchFor, bRecurse, ref index);
        }

        /// <summary>
        /// The index is counted down across every subtree searched, so the matches of one nested
        /// view's subtree count against the index used for the next.
        /// </summary>
        private static IView FindViewFrom(IView startView, string toSearchFor, bool bRecurse, ref int index)
        {
            if (startView == null | toSearchFor == null)
                return null;

            // Look for name among our nested Views.
            foreach (IView nestedView in startView.NestedViews)
            {
                if (toSearchFor == nestedView.ViewName)
                {
                    if (index > 0)
                    {
                        index--;
                    }
                    else
                    {
                        return nestedView;
                    }
                }
            }
            // If we are not recursing, then we can't find the element.
            if (!bRecurse)
            {
                DebugLog.Traceln(0, 0, "FindView({0}) failed!", toSearchFor);
                return null; // could be interesting to return the model/view that was searched so the failed location can be diagnosed...
            }
            // Else we need to recurse through the nested views.
            IView el = null;
            foreach (IView nestedView in startView.NestedViews)
            {
                el = FindViewFrom(nestedView, toSearchFor, bRecurse, ref index);
                if (el != null)
                    return el;
            }
            DebugLog.Traceln(0, 0, "FindView({0}) failed!", toSearchFor);
            return null;
        }

        /// <summary>
        /// Finds the model first checking the models nested model, then will serach recursivly.
        /// </summary>
        /// <param name="toSearchFor">Name of model to search for.</param>
        /// <param name="bRecurse">Indicates whether it should search recursively.</param>
        /// <returns> Returns the model or null, if not found.</returns>
        public IModel FindModel(Type toSearchFor, bool bRecurse)
        {
            return FindModelFrom(this, toSearchFor, bRecurse, 0);
        }

        /// <summary>
        /// Finds the model first checking the models nested model, then will serach recursivly.
        /// </summary>
        /// <param name="toSearchFor">Name of model to search for.</param>
        /// <param name="bRecurse">Indicates whether it should search recursively.</param>
        /// <returns> Returns the model or null, if not found.</returns>
        public IModel FindModel(Type toSearchFor, bool bRecurse, int index)
        {
            return FindModelFrom(this, toSearchFor, bRecurse, index);
        }

        /// <summary>
        /// Finds the model first checking the models nested model, then will serach recursivly.
        /// </summary>
        /// <param name="startView">View to begin the search with.</param>
        /// <param name="toSearchFor">Name of model to search for.</param>
        /// <param name="bRecurse">Indicates whether it should search recursively.</param>
        /// <returns> Returns the model or null, if not found.</returns>
        public static IModel FindModelFrom(IView startView, Type toSearchFor, bool bRecurse, int index)
        {
            if (startView == null || toSearchFor == null)
                return null;

            IModel startModel = startView.Model;
            if (toSearchFor.IsAssignableFrom(startModel.GetType()))
            {
                if (index > 0)
                {
                    index--;
                }
                else
                {
                    return startModel;
                }
            }
            // Look for name among our nested Models.
            foreach (IModel nestedModel in startModel.NestedModels)
            {
                if (toSearchFor.IsAssignableFrom(nestedModel.GetType()))
                {
                    if (index > 0)
                    {
                        index--;
                    }
                    else
                    {
                        return nestedModel;
                    }
                }
            }
            // If we are not recursing, then we can't find the element.
            if (!bRecurse)
            {
                DebugLog.Traceln(0, 0, "FindModel({0}) failed!", toSearchFor.ToString());
                return null;
            }
            //Else we need to recurse through the nested models.
            IModel mod = null;
            foreach (IModel nestedModel in startModel.NestedModels)
            {
                mod = Braveren.AppFramework.WPF.Model.FindModelFrom(nestedModel, toSearchFor, true, ref index);
                if (mod != null)
                    return mod;
            }
            DebugLog.Traceln(0, 0, "FindModel({0}) failed!", toSearchFor.ToString());
            return null;
        }

        /// <summary>
        /// Finds the Framework element first using the GetElementByName method then iteratively checking its nested 
        /// views for a first match, if still not found then it iteratively checks all the nested views for a match.
        /// </summary>
        /// <param name="name">Name of view to search for.</param>
        /// <param name="bRecurse">Indicates whether it recuserly search.</param>
        /// <returns> Returns a framework element or null, if not found.</returns>
        /// <seealso cref="GetElementByName"/>
        public FrameworkElement FindElementByName(string name, bool bRecurse)
        {
            FrameworkElement el;
            if ((el = GetElementByName(name)) != null)
                return el;
            // Else look for name among our nested Views.
            if (HasNestedViews)
            {
                foreach (IView nestedView in NestedViews)
                {
                    if ((el = nestedView.GetElementByName(name)) != null)
                        return el;
                }
            }
            // If we are not recursing, then we can't find the element.
            if (!bRecurse)
            {
                DebugLog.Traceln(0, 0, "FindElementByName({0}) failed!", name);
                return null; // could be interesting to return the model/view that was searched so the failed location can be diagnosed...
            }
            // Else we need to recurse through the nested views.
            foreach (IView nestedView in NestedViews)
            {
                if ((el = nestedView.FindElementByName(name, bRecurse)) != null)
                    return el;
            }
            DebugLog.Traceln(0, 0, "FindElementByName({0}) failed!", name);
            return null; // could be interesting to return the model/view that was searched so the failed location can be diagnosed...
        }

        private void ModelEventsSubscribe(IModel m)
        {
            Model.ShuttingDown += new ModelShuttingDownEventHandler(OnModelShuttingDown);
            Model.NestedModelAdded += new NestedModelAddedEventHandler(OnModelNestedModelAdded);
            Model.NestedModelRemoved += new NestedModelRemovedEventHandler(OnModelNestedModelRemoved);
        }

        private void ModelEventsUnsubscribe(IModel m)
        {
            Model.ShuttingDown -= new ModelShuttingDownEventHandler(OnModelShuttingDown);
            Model.NestedModelAdded -= new NestedModelAddedEventHandler(OnModelNestedModelAdded);
            Model.NestedModelRemoved -= new NestedModelRemovedEventHandler(OnModelNestedModelRemoved);
        }

        #endregion

        public virtual IModel Model
        {
            get
            {
                return _Model;
            }
            set
            {
                if (_Model != null)
                {
                    ModelEventsUnsubscribe(_Model);
                }
                _Model = value;
                if (_Model != null)
                {
                    ModelEventsSubscribe(_Model);
                }
            }
        }

        public MVCInfo MVCInfo { get { return _mvcInfo; } } 

        public MvViewHint MvViewHint { get { return _viewHint; } set { _viewHint = value; } }

        /// <summary>
        /// Returns the name of the view.
        /// </summary>
        public abstract string ViewName { get; }

        public IView ParentView { get { return _ParentView; } 
            set {
                if (_ParentView != null && value != null && _ParentView != value)
                {
                    throw new Exception("Warning: View has multiple Parents!");
                }
                _ParentView = value; 
            } 
        }

        ///<summary>
        /// Returns the framework element for the view.
        ///</summary>
        public abstract FrameworkElement UIElement { get; }

        public virtual void Initialize(MVCInfo info)
        {
            _mvcInfo = info;

            if (HasNestedViews)
            {
                foreach (IView nestedView in NestedViews)
                {
                    nestedView.Initialize(info);
                }
            }
        }

    }

}
