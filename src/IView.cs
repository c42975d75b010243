using System.Windows.Markup;
using System.Collections.Generic;
using System.Windows;
using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Defines the basic abstraction of a view
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// returns the name of our view
        /// </summary>
        string ViewName
        {
            get;
        }

        /// <summary>
        /// returns the media-element that is associated with this view.
        /// 
        /// Returns null if our view is not WPF.
        /// </summary>
        FrameworkElement UIElement
        {
            get;
        }

        /// <summary>
        /// reference to our model
        /// </summary>
        IModel Model
        {
            get;
            set;
        }
        /// <summary>
        /// the view info we were initialzied with, or null if we weren't initialized yet
        /// </summary>
        MVCInfo MVCInfo
        {
            get;
        }

        /// <summary>
        /// the hint that was provided to this view.  Reading the hint from the view allows us to determine what OFF/Look/Kind
        /// is in use
        /// </summary>
        MvViewHint MvViewHint
        {
            get;
            set;
        }

        /// <summary>
        /// reference to the view that "owns" this view (initialized at construction of view, null for root views)
        /// </summary>
        IView ParentView
        {
            get;
            set;
        }

        /// <summary>
        /// initialization of a view.
        /// </summary>
        void Initialize(MVCInfo info);


        /// <summary>
        /// When called, should cause all of the work that was done in the Initalize function to be reversed.  
        /// This call would disconnect the application logic from the displayed UI.  This might also cause the model
        /// to be released.
        /// </summary>
        void Shutdown();

        void AddNestedView(IView view);
        void RemoveNestedView(IView view);

        IList<IView> NestedViews
        {
            get;
        }

        bool HasNestedViews
        {
            get;
        }

        void CreateChildViews();
        void DeleteChildViews();

        /// <summary>
        /// Find the sub-element based on its name.  Element names can be defined as in XAML.  Is a non-Recursive search.  Performs this job by
        /// asking our UIElement for its logical children to resolve their names.  Return null if cannot resolve.
        /// </summary>        
        FrameworkElement GetElementByName(string name);

        /// <summary>
        /// we support dynamic reconfiguration through the method
        /// </summary>
        bool Configure(MvViewHint hint);
        /// <summary>
        /// The inject method gives a top level client (i.e. the application) the opportunity to adjust the UI of the view.  The container element
        /// represents the XAML element that was just configured to the view, and can be used to locate a target element that the UI can use to insert its
        /// UI into the view tree.  So, if the client decides to override the target of the "EditTarget" injection point, and wants to replace that 
        /// element with other UI, this would be the place to do it.
        /// 
        /// </summary>
        ///         
        /// <param name="element">
        /// the element that was just configured, likely as a result of the Configure method
        /// </param>
        /// <param name="target">
        /// The target can be:
        /// * empty --> Indicates to the client that it has the opportunity to inject at the root of the view
        /// * null --> Indicates that the view has nothing else to configure.  Typically called at the completion of the Configure method.
        /// * 'name' --> the name of the object that is a pending configuration with root 'element'
        /// </param>
        /// <returns>
        /// returns true if the view has completed its configuration
        /// </returns>
        bool Inject(FrameworkElement element, String target);

        /// <summary>
        /// the find view functions heloo with navigating through the view linkage, i.e. up and down the nest.
        /// </summary>
        IView FindRootView();
        IView FindView(String toSearchFor, bool bRecurse);
        IView FindView(String toSearchFor, bool bRecurse, int index);

        /// <summary>
        /// Find this view's model, or a model nested in it, of the specified type.
        /// </summary>
        IModel FindModel(Type toSearchFor, bool bRecurse);
        IModel FindModel(Type toSearchFor, bool bRecurse, int index);

        /// <summary>
        /// Find any named element in this view. If not found, return null.Keep searching up the chain of parent views
        /// until found or no more parents views.
        /// </summary>
        FrameworkElement FindElementByName(string name, bool bRecurse);
        


    }

    /// <summary>
    /// Signature for a delegate that listens to a view shutting down
    /// </summary>
    public delegate void ViewShuttingDownEventHandler();
}
