using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// User control views should use this base class, 
    /// instead of inheriting from the UserControl class directly.    
    /// </summary>
    /// <remarks>
    /// Provides default implementations of the functionality expected by the MVC framework.
    /// This frees the consumer of the class from having to implement it themselves.
    /// </remarks>
    /// <seealso cref="ModelViewManager.RegisterView"/>
    public class UserControlView : UserControl, IView, IPublicInterface
    {
        private class UCView : View
        {
            private readonly UserControlView m_Owner;
            public UCView(UserControlView owner) { m_Owner = owner; }
            public override string ViewName { get { return "UCView"; } }
            public override System.Windows.FrameworkElement UIElement { get { return null; } }

            // the nested views and the model's shutdown belong to the UserControlView, not to this inner view
            public override void AddNestedView(IView view)
            {
                view.ParentView = m_Owner;
                NestedViews.Add(view);
            }

            public override void OnModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
            {
                m_Owner.Shutdown();
            }
        }

        private IView m_View;

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <remarks>
        /// The consumer of this class is required to call RegisterView with a view factory for a subclass of this class.
        /// </remarks>
        /// <seealso cref="ModelViewManager.RegisterView"/>
        public UserControlView()
        {
            m_View = new UCView(this);
        }

        /// <summary>
        /// Gets the Description of this view.
        /// </summary>
        public virtual string Description { get { return "UserControlView base implementation (override Description !)"; } }
        /// <summary>
        /// Gets the ViewName of this view.
        /// </summary>
        public virtual string ViewName { get { return "UserControlView base implementation (override ViewName !)"; } }
        public virtual FrameworkElement UIElement { get { return this; } }


        #region IView interface
        /// <summary>
        /// Gets or sets the model of this view.
        /// </summary>
        /// <seealso cref="IModel"/>
        public IModel Model
        {
            get { return m_View.Model; }
            set { m_View.Model = value; DataContext = value; }
        }

        public MVCInfo MVCInfo { get { return m_View.MVCInfo; } }

        public MvViewHint MvViewHint { get { return m_View.MvViewHint; } set { m_View.MvViewHint = value; } }

        public IView ParentView { get { return m_View.ParentView; } set { m_View.ParentView = value; } }

        public void Initialize(MVCInfo info)
        {
            m_View.Initialize(info);
        }

        public void Shutdown()
        {
            m_View.Shutdown();
            if (ParentView != null)
            {
                ParentView.RemoveNestedView(this);
            }
        }

        public void AddNestedView(IView view)
        {
            m_View.AddNestedView(view);
        }

        public void RemoveNestedView(IView view)
        {
            m_View.RemoveNestedView(view);
        }

        public IList<IView> NestedViews { get { return m_View.NestedViews; } }
        public bool HasNestedViews { get { return m_View.HasNestedViews; } }

        public void CreateChildViews()
        {
            m_View.CreateChildViews();
        }

        public void DeleteChildViews()
        {
            m_View.DeleteChildViews();
        }

        public FrameworkElement GetElementByName(string name)
        {
            return m_View.GetElementByName(name);
        }

        public bool Configure(MvViewHint hint)
        {
            return m_View.Configure(hint);
        }

        public bool Inject(FrameworkElement element, string target)
        {
            return m_View.Inject(element, target);
        }

        public IView FindRootView()
        {
            return m_View.FindRootView();
        }
        
        public IView FindView(string toSearchFor, bool bRecurse)
        {
            return m_View.FindView(toSearchFor, bRecurse);
        }

        public IView FindView(string toSearchFor, bool bRecurse, int index)
        {
            return m_View.FindView(toSearchFor, bRecurse, index);
        }

        public IModel FindModel(Type toSearchFor, bool bRecurse)
        {
            return m_View.FindModel(toSearchFor, bRecurse);
        }

        public IModel FindModel(Type toSearchFor, bool bRecurse, int index)
        {
            return m_View.FindModel(toSearchFor, bRecurse, index);
        }

        public FrameworkElement FindElementByName(string name, bool bRecurse)
        {
            return m_View.FindElementByName(name, bRecurse);
        }
        #endregion

    }
}
