using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

using Braveren.AppFramework;


namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A tiling panel that maintains layout of an item list while lazily creating 
    /// only the elements that are visible.
    /// </summary>
    public class VirtualizingTilePanel
        : FrameworkElement
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VirtualizingTilePanel()
        {
            Items = new ObservableCollection<object>();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Given a UI control that was created by the panel, return the index of the 
        /// corresponding item, taking into account any virtual items.
        /// </summary>
        /// <param name="control">Control that was created by the panel.</param>
        /// <returns>Index of the item in the panel's array.</returns>
        public int GetPaddedItemIndexForControl( UIElement control )
        {
            int     idx = UiElements.IndexOf( control );
            if( idx < 0 )
                return -1;

            int     itemIdx = _uiElemToListItemMap[idx];
            return GetPaddedIndex( itemIdx );
        }

        /// <summary>
        /// Find out how many virtual items we've modelled.
        /// </summary>
        /// <returns>Number of "items".</returns>
        public int GetPaddedItemsCount()
        {
            int     idx = GetPaddedIndex( Items.Count - 1 );
            int     rows = idx / CalculateChildrenPerRow( RenderSize.Width );
            return (rows + 1) * CalculateChildrenPerRow( RenderSize.Width );
        }

#region dependency properties
        /// <summary>
        /// The database for the panel.
        /// </summary>
        /// <remarks>
        /// Replace the value of this property to change the panel contents.
        /// </remarks>
        public ObservableCollection<object> Items
        {
            get { return (ObservableCollection<object>) GetValue( ItemsProperty ); }
            set { SetValue( ItemsProperty, value ); }
        }
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            "Items",
            typeof( ObservableCollection<object> ),
            typeof( VirtualizingTilePanel ),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange,
                new PropertyChangedCallback( OnItemsPropertyChanged ) ) );

        /// <summary>
        /// Handle items collection replacement.
        /// </summary>
        private static void OnItemsPropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            VirtualizingTilePanel       panel = d as VirtualizingTilePanel;
            if( panel != null )
            {
                panel.UpdateItemsChangeHandler( e.OldValue as INotifyCollectionChanged , e.NewValue as INotifyCollectionChanged );
            }
        }


        /// <summary>
        /// Items that should cause the panel to layout a new line
        /// </summary>
        /// <remarks>
        /// This property allows a subset of the items in the <see cref="Items "/>
        /// property to cause the panel to allocate virtual padding space so that 
        /// the next element is positioned on a new line.
        /// </remarks>
        public ObservableCollection<object> LineBreakItems
        {
            get { return (ObservableCollection<object>) GetValue( LineBreakItemsProperty ); }
            set { SetValue( LineBreakItemsProperty, value ); }
        }
        public static readonly DependencyProperty LineBreakItemsProperty = DependencyProperty.Register(
            "LineBreakItems",
            typeof( ObservableCollection<object> ),
            typeof( VirtualizingTilePanel ),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange,
                new PropertyChangedCallback( OnLineBreakItemsPropertyChanged ) ) );

        /// <summary>
        /// Handle data items collection replacement.
        /// </summary>
        private static void OnLineBreakItemsPropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            VirtualizingTilePanel       panel = d as VirtualizingTilePanel;
        }


        /// <summary>
        /// The template for generating the panel's child UI elements.
        /// </summary>
        /// <remarks>
        /// All child elements are created using the same template.
        /// All items in the <see cref="Items"/> collection must be 
        /// compatible with the <see cref="DataTemplate.DataType"/>
        /// property of the template.
        /// </remarks>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate) GetValue( ItemTemplateProperty ); }
            set { SetValue( ItemTemplateProperty, value ); }
        }
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate",
            typeof( DataTemplate ),
            typeof( VirtualizingTilePanel ),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsRender ) );

        /// <summary>
        /// The template selector to pick the proper template for each item
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector) GetValue( ItemTemplateSelectorProperty ); }
            set { SetValue( ItemTemplateSelectorProperty, value ); }
        }
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register(
            "ItemTemplateSelector",
            typeof( DataTemplateSelector ),
            typeof( VirtualizingTilePanel ),
            new FrameworkPropertyMetadata(
                null ) );

#endregion

#region public interface

        /// <summary>
        /// Set an element pool for the panel to borrow panel visuals from and to return them to.
        /// </summary>
        public IFrameworkElementPool FrameworkElementPool
        {
            set { _elementPool = value; }
        }

        /// <summary>
        ///  Number of panel items that should be displayed on a line for the current available width.
        /// </summary>
        public int ChildrenPerRow
        {
            get { return CalculateChildrenPerRow( RenderSize.Width ); }
        }


        /// <summary>
        /// Width for each child UI element.
        /// </summary>
        public double ChildWidth
        {
            get { return _childSize.Width; }
            private set { _childSize.Width = value; }
        }

        /// <summary>
        /// Height of each child UI element
        /// </summary>
        public double ChildHeight
        {
            get { return _childSize.Height; }
            private set { _childSize.Height = value; }
        }

        /// <summary>
        /// Flag to enable automatic spacing between the panel items for extra width not used
        /// in the equispaced layout.
        /// </summary>
        public bool AutoItemSpacing
        {
            get { return _autoItemSpacing; }
            set { _autoItemSpacing = value; }
        }

        /// <summary>
        /// Given a reference to an item in the panel's <see cref="Items "/> collection, 
        /// get the logical bounding rect that the UIElement that will render the item would occupy.  If the 
        /// item is not found, Rect.Empty is returned.
        /// </summary>
        /// <param name="item">Item to check.</param>
        public Rect GetItemRect( object item )
        {
            if( _childSize.IsEmpty )
                return Rect.Empty;

            int         idx = GetPaddedItemIndex( item );
            if( idx == -1 )
                return Rect.Empty;

            int         childrenPerRow = CalculateChildrenPerRow( RenderSize.Width );
            return GetChildRect( idx, childrenPerRow, GetItemSpacing( RenderSize, childrenPerRow ) );
        }

        /// <summary>
        /// Given a rectangle in the logical pixel space of the panel, return 
        /// a IEnumerable list of the items whose logical bounds 
        /// span any part of the given rect.
        /// </summary>
        /// <param name="rect">Target logical rectangle.</param>
        /// <returns>Possibly empty list of items.</returns>
        public IEnumerable<object> GetItemsInRect( Rect rect )
        {
            List<Object>            itemsInRect = new List<Object>();
            foreach( Object item in Items )
            {
                Rect                r = GetItemRect( item );
                if( r.IntersectsWith( rect ) )
                    itemsInRect.Add( item );
            }

            return itemsInRect;
        }

        /// <summary>
        /// Ignoring the current available width and assuming we want the whole item line to fit
        /// in the viewport, return a width that accomondates this.
        /// </summary>
        /// <param name="itemsPerRow">Number of items per row to calculate.</param>
        /// <returns>Width that would be needed to fit the itemsPerRow on one line.</returns>
        public double GetChildWidthToFit( int itemsPerRow )
        {
            return RenderSize.Width / itemsPerRow;
        }


        /// <summary>
        /// Given the current panel size and the current item width via <see cref="ChildWidth"/>, 
        /// calculate how many items will fit on one panel "row".
        /// </summary>
        /// <param name="availableWidth">Width available to lay the panel items on.</param>
        /// <returns></returns>
        public int CalculateChildrenPerRow( double availableWidth )
        {
            int             childrenPerRow;

            if( availableWidth == double.PositiveInfinity )
                childrenPerRow = Math.Max( 1, Items.Count );
            else
                childrenPerRow = Math.Max( 1, (int) Math.Floor( availableWidth / ChildWidth ) );

            return childrenPerRow;
        }

        /// <summary>
        /// Given a panel item, return the index where it should 
        /// occur in the panel, taking into account any virtual spaces.
        /// </summary>
        /// <param name="queryPanelItem">Panel item that we're interested in.</param>
        /// <returns>
        /// Index of the panel item, or -1 if not found.
        /// </returns>
        public int GetPaddedItemIndex( Object queryPanelItem )
        {
            IComparable             comp = queryPanelItem as IComparable;

            if( comp != null )
            {
                // Try to constrain the search by constraining against the min and max item IDs.
                if( !_panelItemsBoundsValid )
                    CalcContainedPanelItemsBounds();

                if( comp.CompareTo( _panelItemsLowerBound ) < 0 || comp.CompareTo( _panelItemsUpperBound ) > 0 )
                    return -1;

                int distance = 0;
                foreach( Object thisItem in Items )
                {
                    if( comp.CompareTo( thisItem ) == 0 )
                        return GetPaddedIndex( distance );

                    distance++;
                }

            }
            else
            {
                int distance = 0;
                foreach( Object thisItem in Items )
                {
                    if( thisItem.Equals( queryPanelItem ) )
                        return GetPaddedIndex( distance );

                    distance++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Get the control that generated by the panel to visualise the item at the given index.
        /// </summary>
        /// <param name="paddedItemIndex">Index of the panel item to fetch a control for.</param>
        /// <returns>
        /// UIElement corresponding to the item, or null if the item is not currently materialised.
        /// </returns>
        public UIElement GetControlForPaddedItemIndex( int paddedItemIndex )
        {
            UIElement           ui = null;
            int                 itemIdx = GetUnpaddedIndex( paddedItemIndex );

            for( int i = 0; i < _uiElemToListItemMap.Count; i++ )
            {
                if( _uiElemToListItemMap[i] == itemIdx )
                {
                    ui = UiElements[i];
                    break;
                }
            }

            return ui;
        }

        /// <summary>
        /// Return the data item the panel is rendering at the given visual index.
        /// </summary>
        /// <param name="paddedItemIndex">Index of the panel item to fetch.</param>
        /// <returns>Element in the <see cref="Items"/> collection.</returns>
        public object GetItemForPaddedItemIndex( int paddedItemIndex )
        {
            int                     unpaddedIndex = GetUnpaddedIndex( paddedItemIndex );
            return Items[unpaddedIndex];
        }

#endregion

        /// <summary>
        /// Event handler for first time panel contents are rendered.
        /// </summary>
        protected virtual void OnLoaded( Object sender, RoutedEventArgs e )
        {
            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Normal, "VirtualizingTilePanel", "Enter OnLoaded()" );
            UpdateItemsChangeHandler( Items, Items ); // OnUnloaded released it
            RealizeChildrenIfAttached( RenderSize );
            InstallScrollHandlers();
            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Info, "VirtualizingTilePanel", "Exit OnLoaded()" );
        }

        /// <summary>
        /// Event handler for panel axing.
        /// </summary>
        protected virtual void OnUnloaded( object sender, RoutedEventArgs args )
        {
            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Normal, "VirtualizingTilePanel", "OnUnloaded()" );
            if( _elementPool != null )
            {
                UIElementCollection   uis = UiElements;
                HideUIElements( uis.Count );
            }

            UninstallScrollHandlers();
            ReleaseItemsChangedHandler( Items );
        }

        /// <summary>
        /// Remove all previously created elements.
        /// </summary>
        protected void PurgeUiElements()
        {
            AdjustUIElementCount( 0 );
            UiElements.Clear();
        }

        /// <summary>
        /// Initialisation hook.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized( e );
        }


        /// <summary>
        /// An enumerator for the child UI elements for the UIElementCollection.
        /// </summary>
        /// <remarks>
        /// This is a bit of a hack to ensure that the UI elements are only 
        /// realised when needed.
        /// </remarks>
        protected override IEnumerator LogicalChildren
        {
            get { return VisualChildrenCount > 0 ? UiElements.GetEnumerator() : new ArrayList().GetEnumerator(); }
        }


        /// <summary>
        /// Return a reference to a child visual by index.
        /// </summary>
        protected override Visual GetVisualChild( int index )
        {
            if( UiElements == null )
                throw new ArgumentOutOfRangeException( "index" );

            return UiElements[index];
        }

        /// <summary>
        /// Reports the number of child visuals <see cref="VisualCollection"/>.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                if( UiElements == null )
                    return 0;

                return UiElements.Count;
            }
        }

        /// <summary>
        /// Reference to the child UI elements.
        /// </summary>
        protected virtual UIElementCollection UiElements
        {
            get
            {
                if( _uiElements == null )
                    _uiElements = new UIElementCollection( this, this );

                return _uiElements;
            }
        }

        /// <summary>
        /// Determine the size that the panel would like to be.
        /// </summary>
        /// <param name="availableSize">Available size from parent layout.</param>
        /// <returns>Desired panel size.</returns>
        protected override Size MeasureOverride( Size availableSize )
        {
            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "Enter MeasureOverride()" );

            // Init the child dimensions by measuring the first child element
            Size    childSize = MeasureFirstElement( availableSize, false );

// WPF patch: when scrolling horizontally, the we don't seem to learn that the items changed.....
// On some grids/densities, the child size never changes when we scroll horizontally!
// Now we always remember whether the items have changed.
            if( childSize != _childSize || _itemsCollectionHasChanged )
            {
                _childSize = childSize;
                RealizeChildren( availableSize );
                _itemsCollectionHasChanged = false;
            }

            // Measure children
            foreach( FrameworkElement child in UiElements )
            {
                if( child.Visibility == Visibility.Visible )
                {
                    //--- Set all UI elements dimensions rather than measuring them individually.
                    child.Width = ChildWidth;
                    child.Height = ChildHeight;

                    child.Measure( availableSize );
                }
            }

            return CalculateExtent( availableSize, Items.Count );
        }

        /// <summary>
        /// Arrange out children in an effecient manner.
        /// </summary>
        /// <param name="finalSize">Size of the panel.</param>
        protected override Size ArrangeOverride( Size finalSize )
        {
            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "Enter ArrangeOverride()" );
            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "finalSize: " + finalSize );

            // Check to see if we actually arranged useful elements or not.
            if( RealizeChildren( finalSize ) )
            {
                // We created some new child elements, and the old measurement is not longer valid...
                InvalidateMeasure();
            }

            //--- Lay out the items
            {
                UIElementCollection uis = UiElements;

                int childrenPerRow = CalculateChildrenPerRow( finalSize.Width );
                double itemSpacing = GetItemSpacing( finalSize, childrenPerRow );

                for( int i = 0; i < uis.Count; i++ )
                {
                    if( uis[i].Visibility == Visibility.Visible )
                    {
                        int itemIndex = _uiElemToListItemMap[i];
                        if( itemIndex == -1 )
                        {
                            uis[i].Visibility = Visibility.Hidden;
                            continue;
                        }

                        ArrangeChild( GetPaddedIndex( itemIndex ), uis[i],
                                        finalSize, childrenPerRow, itemSpacing );
                    }
                }
            }

            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "Leave ArrangeOverride()" );
            return finalSize;
        }

        /// <summary>
        /// Return an item margin, which allows the panel items to be stretched out to fn the full width,
        /// leaving a 1/2-spaced border around the edges.
        /// </summary>
        private double GetItemSpacing( Size finalSize, int childrenPerRow )
        {
            if( !_autoItemSpacing || finalSize.Width == double.PositiveInfinity )
                return 0;

            double                  spacing = 0.5 * (finalSize.Width - childrenPerRow * ChildWidth) / childrenPerRow;
            return spacing >= 0 ? spacing : 0;
        }

        /// <summary>
        /// Update the panel state to reflect a new panel items collection.
        /// </summary>
        private void UpdateItemsChangeHandler( INotifyCollectionChanged oldCollection, INotifyCollectionChanged newCollection )
        {
            ReleaseItemsChangedHandler( oldCollection );

            if( newCollection != null )
                newCollection.CollectionChanged += OnItemsCollectionChanged;

            _itemsCollectionHasChanged = true;
            _panelItemsBoundsValid = false;
        }

        /// <summary>
        /// Remove event handler from panel items collection.
        /// </summary>
        /// <param name="notify">Notify interafce for items collection.</param>
        private void ReleaseItemsChangedHandler( INotifyCollectionChanged notify )
        {
            if( notify != null )
                notify.CollectionChanged -= OnItemsCollectionChanged;
        }

        /// <summary>
        /// Handle items actions in the panel item collection.
        /// </summary>
        private void OnItemsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            _panelItemsBoundsValid = false;
            _itemsCollectionHasChanged = true;
            InvalidateMeasure();
        }

        /// <summary>
        /// Calculate item type bounds for searching purposes.
        /// </summary>
        private void CalcContainedPanelItemsBounds()
        {
            bool                first = true;

            foreach( IComparable thisItem in Items )
            {
                if( first )
                {
                    _panelItemsLowerBound = thisItem;
                    _panelItemsUpperBound = thisItem;
                    first = false;
                }
                else
                {
                    if( _panelItemsLowerBound.CompareTo( thisItem ) > 0 )
                        _panelItemsLowerBound = thisItem; 

                    if( _panelItemsUpperBound.CompareTo( thisItem ) < 0 )
                        _panelItemsUpperBound = thisItem;
                }
            }
        }

        /// <summary>
        /// Measure the first element or create a temp element and measure it
        /// for all layout purposes.
        /// </summary>
        private Size MeasureFirstElement( Size availableSize, bool forceCreate )
        {
            if( Items.Count > 0 )
            {
                if( VisibleElementCount == 0 )
                    AdjustUIElementCount( 1 );

                FrameworkElement    c = UiElements[0] as FrameworkElement;
                if( c.DataContext == null )
                    c.DataContext = Items[0];

                c.Width = Double.NaN;
                c.Height = Double.NaN;
                c.Visibility = Visibility.Visible;
                c.Measure( new Size( double.PositiveInfinity, double.PositiveInfinity ) );
                return StretchSize( c, c.DesiredSize, availableSize );
            }
            else
            {
                return Size.Empty;
            }
        }

        /// <summary>
        /// Locate and hook up to the enclosing scrollviewer to monitor when
        /// we need to update child UI element realisation.
        /// </summary>
        private void InstallScrollHandlers()
        {
            DependencyObject    cur = this;
            do
            {
                cur = VisualTreeHelper.GetParent( cur );
                if( cur != null )
                {
                    ScrollViewer        sv = cur as ScrollViewer;
                    if( sv != null )
                    {
                        sv.ScrollChanged += OnScrollChanged;
                        _hookedScrollViewers.Add( sv );
                        Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Info, "VirtualizingTilePanel", 
                                "Installed ScrollChanged handler for ScrollViewer " + sv.GetHashCode() + " on panel " + GetHashCode() );
                    }
                }
            } while( cur != null );
        }

        /// <summary>
        /// Remove scrollviewer change handler.
        /// </summary>
        private void UninstallScrollHandlers()
        {
            foreach( ScrollViewer sv in _hookedScrollViewers )
            {
                sv.ScrollChanged -= OnScrollChanged;
                Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Info, "VirtualizingTilePanel",
                        "Uninstalled ScrollChanged handler for ScrollViewer " + sv.GetHashCode() + " on panel " + GetHashCode() );
            }

            _hookedScrollViewers.Clear();
        }

        /// <summary>
        /// Handle scrollviewer scroll event.
        /// </summary>
        private void OnScrollChanged( object sender, ScrollChangedEventArgs e )
        {
            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Info, "VirtualizingTilePanel",
                    "OnScrollChanged called on panel " + GetHashCode() + ", sender = " + sender.GetHashCode() );

            RealizeChildrenIfAttached( RenderSize );

            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Info, "VirtualizingTilePanel",
                    "Leave OnScrollChanged on panel " + GetHashCode() + ", sender = " + sender.GetHashCode() );
        }

        /// <summary>
        /// Create children if we're attach to a window.
        /// </summary>
        /// <returns>True if we changed the composition of the panel.</returns>
        private bool RealizeChildrenIfAttached( Size panelSize )
        {
            Window                  window =
                    VisualTree.FindAssignableParent<Window>( this );
            if( window != null && RealizeChildren( panelSize ) )
            {
                InvalidateArrange();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stretch the child size out to fill the panel if it thinks that would be a good idea
        /// </summary>
        private Size StretchSize( FrameworkElement elem, Size itemSize, Size availableSize )
        {
            if( elem.HorizontalAlignment == HorizontalAlignment.Stretch
                && availableSize.Width != double.PositiveInfinity )
            {
                itemSize.Width = availableSize.Width;
            }

            if( elem.VerticalAlignment == VerticalAlignment.Stretch
                && availableSize.Height != double.PositiveInfinity )
            {
                itemSize.Height = availableSize.Height;
            }

            return itemSize;
        }

#region child element layout

        /// <summary>
        /// Realise the required child UI elements and remove unused ones.  Other layout fixups are also performed here.
        /// </summary>
        /// <returns>
        /// Returns true if the panel changed.....
        /// </returns>
        private bool RealizeChildren( Size panelSize )
        {
            double width = panelSize.Width;
            int childrenPerRow = CalculateChildrenPerRow( width );

            //--- Work out how headers we have to insert
            CalculatePaddedItemIndices( childrenPerRow );

            int newFirstVisibleItemIndex, newLastVisibleItemIndex;
            int columnCount, childrenWeNeed, rowCount;

            CalcVisibleListRange( panelSize, out newFirstVisibleItemIndex, out newLastVisibleItemIndex,
                    out columnCount, out rowCount, out childrenWeNeed );


            NameScope.SetNameScope( this, new NameScope() );
            int newChildrenCount = Items.Count > 0 ? 1 : 0;

            if( newFirstVisibleItemIndex >= 0 )
            {
                newChildrenCount = Math.Min( Items.Count, childrenWeNeed );
            }

            // Make sure we have the right number of children.
            bool                hasChildCountChanged = AdjustUIElementCount( newChildrenCount );

            // Split the change into items divider layouts.
            bool                itemsChanged = false;
            if( newChildrenCount > 0 )
            {
                if( _firstVisibleItemIndex != newFirstVisibleItemIndex ||
                        _lastVisibleItemIndex != newLastVisibleItemIndex ||
                        _columnsVisible != columnCount ||
                        _visibleItemCount != childrenWeNeed ||
                        hasChildCountChanged ||
                        _itemsCollectionHasChanged )  // flag set in MeasureOverride() and CollectionChanged() event --> need to re-layout always if Items collection has changed since last item size calculation!
                {
                    itemsChanged = ReassignUIElements( newFirstVisibleItemIndex, newLastVisibleItemIndex,
                            childrenPerRow, columnCount );
                }
            }

            _firstVisibleItemIndex = newFirstVisibleItemIndex;
            _lastVisibleItemIndex = newLastVisibleItemIndex;
            _columnsVisible = columnCount;   // note this is #columns -- NOT line count!
            _visibleItemCount = childrenWeNeed;

            return newChildrenCount > 0 ? hasChildCountChanged || itemsChanged : false;
        }

        /// <summary>
        /// Calculate the range of elements from the panel item
        /// collection that will intersect the visible area.  This range finder assumes
        /// that all the panel items are ordered accordingly.
        /// </summary>
        /// <returns>
        /// False if the viewport has no size.
        /// </returns>
        private bool CalcVisibleListRange( Size panelSize, out int newFirstVisibleItemIndex, out int newLastVisibleItemIndex,
                out int newColumnsVisible, out int newRowsVisible, out int visibleItemCount )
        {
            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "Enter CalcVisibleListRange()" );

            Point panelBounds = new Point( 0, 0 );
            Point panelSizeRect = new Point( panelSize.Width, panelSize.Height );

            //------- Work out the axis-aligned size of the viewport and where is is with respect to the panel
            FrameworkElement cur = this;

            DependencyObject scr = this;
            List<Transform> transforms = new List<Transform>();        // Store the transforms we encouter on the way

            do
            {
                scr = VisualTree.FindAssignableParent<FrameworkElement>( scr, false );
                if( scr != null )
                {
                    FrameworkElement fe = scr as FrameworkElement;

                    // Transform up the chain...
                    if( cur.RenderTransform != null && cur.RenderTransform != Transform.Identity )
                    {
                        panelBounds = cur.RenderTransform.Inverse.Transform( panelBounds );
                        panelSizeRect = cur.RenderTransform.Inverse.Transform( panelSizeRect );

                        transforms.Add( cur.RenderTransform );
                    }

                    panelBounds = cur.TransformToAncestor( fe ).Transform( panelBounds );
                    panelSizeRect = cur.TransformToAncestor( fe ).Transform( panelSizeRect );

                    // Remove scrolled off bits from our clipping rect.
                    // Note that if a transform is applied to the scrollviewer, the size will be specified in transformed space
                    // so no need to handle this case as a problem.
                    if( fe.ActualWidth > 0 && fe.ActualHeight > 0 )
                    {
                        panelBounds.X = Math.Min( Math.Max( 0, panelBounds.X ), fe.ActualWidth );
                        panelBounds.Y = Math.Min( Math.Max( 0, panelBounds.Y ), fe.ActualHeight );

                        panelSizeRect.X = Math.Min( Math.Max( 0, panelSizeRect.X ), fe.ActualWidth );
                        panelSizeRect.Y = Math.Min( Math.Max( 0, panelSizeRect.Y ), fe.ActualHeight );
                    }

                    cur = fe;

                    if( panelSizeRect.Y - panelBounds.Y <= 0 || panelSizeRect.X - panelBounds.X <= 0 )
                    {
                        newFirstVisibleItemIndex = -1;
                        newLastVisibleItemIndex = -1;
                        newColumnsVisible = -1;
                        newRowsVisible = -1;
                        visibleItemCount = -1;
                        Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "viewport size 0: quitting CalcVisibleListRange()" );
                        return false;
                    }
                }
            } while( scr != null );

            // Calculate the scrolling offset & viewport bounds.
            double viewportWidth = panelSizeRect.X - panelBounds.X;
            double viewportHeight = panelSizeRect.Y - panelBounds.Y;

            //------ Reverse the stacking of transforms in enclosing controls
            foreach( Transform t in transforms )
            {
                panelBounds = t.Transform( panelBounds );
            }

            Point scrolledPos = cur.TransformToDescendant( this ).Transform( panelBounds );
            double vertOffset = scrolledPos.Y;
            double horzOffset = scrolledPos.X;

            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "calculated viewport size: "
                    + viewportWidth + " x " + viewportHeight + ", offset = " + horzOffset + ", " + vertOffset );

            // Now see if the viewport is visible.
            if( (vertOffset < panelSize.Height) && (vertOffset + viewportHeight >= 0) &&
                    (horzOffset < panelSize.Width) && (horzOffset + viewportWidth >= 0) )
            {
                GetVisibleRange( panelSize, viewportWidth, viewportHeight, horzOffset, vertOffset,
                        out newFirstVisibleItemIndex, out newLastVisibleItemIndex,
                        out newColumnsVisible, out newRowsVisible, out visibleItemCount );
            }
            else
            {
                newFirstVisibleItemIndex = -1;
                newLastVisibleItemIndex = -1;
                newColumnsVisible = -1;
                newRowsVisible = -1;
                visibleItemCount = -1;
            }

            return true;
        }


        // Moves elements from the listItems into the UI elements created by the panel.
        // UI elements that already show an item that stays visible keep their binding; the others are 
        // released and rebound to the visible items that have no UI element yet.
        private bool ReassignUIElements( int newItemStartIndex, int newItemEndIndex, int childrenPerRow, int columnCount )
        {
            bool                newItems = false;

            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "ReassignUIElements(): start=" + newItemStartIndex +
                    " end=" + newItemEndIndex + " children/row=" + childrenPerRow + " #cols=" + columnCount );

            _visibleItems.Clear();

            //--- What is the alignment of the newFirstVisibleItemIndex with respect to the row pitch?

            int                 alignment = GetPaddedIndex( newItemStartIndex ) % childrenPerRow;
            for( int i = newItemStartIndex; i <= newItemEndIndex; i++ )
            {
                int             paddedIndex = GetPaddedIndex( i );
                int             cellPos = paddedIndex % childrenPerRow;
                if( cellPos >= alignment && cellPos < alignment + columnCount )
                    _visibleItems.Add( i );
            }


            // Keep a list of visible cells that already have a correctly bound UI element.
            List<int> locatedItems = new List<int>();

            UIElementCollection     uis = UiElements;
            for( int i = 0; i < uis.Count; i++ )
            {
                int                 itemIndex = _uiElemToListItemMap[i];
                if( itemIndex >= 0 )
                {
                    //-- is the item this element shows still visible?
                    int             visibleCellIndex = _visibleItems.BinarySearch( itemIndex );
                    if( visibleCellIndex >= 0 )
                    {
                        FrameworkElement fe = uis[i] as FrameworkElement;

                        Object data = fe.DataContext;
                        bool duplicateItemBinding = true;
                        if( data != null )
                        {
                            IComparable comp = data as IComparable;
                            if( (comp != null && comp.CompareTo( Items[itemIndex] ) == 0)
                                || (comp == null && data.Equals( Items[itemIndex] )) )
                            {
                                locatedItems.Add( visibleCellIndex );
                                duplicateItemBinding = false;
                            }
                        }

                        if( duplicateItemBinding )
                        {
                            // This element is free to be reused.
                            _uiElemToListItemMap[i] = -1;
                        }
                    }
                    else
                    {
                        // This one is gone for recycling, so break its link with the panel item!
                        _uiElemToListItemMap[i] = -1;
                    }
                }
            }

            // Now for items that are still visible, remove them from the list of items to make visible, because we don't need
            // to change the content bound to them.
            foreach( int i in locatedItems )
            {
                _visibleItems[i] = -1;  // invalidate the index as being a change candidate, as now we know about a visible child UI element corresponding to it.
            }

            //--- So what is left in _visibleItems is the items that are visible but don't have a 
            //    binding to a UI in the panel......
            //
            // Find unmapped UIElements, remap them as needed.....
            int                 currentUiIndex = 0;
            FrameworkElement    ui;
            foreach( int i in _visibleItems )
            {
                if( i >= 0 )    // a location that we haven't already satisfied with a non-change?
                {
                    do
                    {
                        int         paneItemIndex = _uiElemToListItemMap[currentUiIndex];
                        if( paneItemIndex < 0 )
                            break;

                        currentUiIndex++;

                    } while( currentUiIndex < _uiElemToListItemMap.Count );

                    // Overwrite the UIElement mapping with the new one
                    _uiElemToListItemMap[currentUiIndex] = i;

                    // Need to re-show and re-link
                    ui = uis[currentUiIndex] as FrameworkElement;
                    ui.Visibility = Visibility.Visible;
                    ui.DataContext = Items[i];

                    // The selector picks the template for this item; the presenter takes the item as content
                    // too, as it resets its DataContext to its content when it applies a new template.
                    ContentPresenter    cp = ui as ContentPresenter;
                    if( cp != null && ItemTemplateSelector != null )
                    {
                        cp.Content = Items[i];
                        cp.ContentTemplate = ItemTemplateSelector.SelectTemplate( Items[i], this );
                    }

                    newItems = true;    // changed the mapping!
                }
            }

            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Info, "VirtualizingTilePanel", "ReassignUIElements(): " + UiElements.Count + " UI elements used" );
            return newItems;
        }

        /// <summary>
        /// Hide any UIElements we no longer need.
        /// </summary>
        /// <param name="itemCount">Number of elements to release.</param>
        private void HideUIElements( int itemCount )
        {
            UIElementCollection uis = UiElements;

            if( _elementPool == null )
            {
                for( int i = uis.Count - 1; i >= 0 && itemCount > 0; i-- )
                {
                    if( uis[i].Visibility == Visibility.Visible )
                    {
                        _uiElemToListItemMap[i] = -1;
                        uis[i].Visibility = Visibility.Collapsed;
                        ((FrameworkElement) uis[i]).DataContext = null;

                        itemCount--;
                    }
                }
            }
            else
            {
                // If we have a pool, we can't just hide as that allows for a memory leak with our unused UIElements forever saving bindings etc
                // so put them in the pool and remove them from the UIElements collection.
                for( int i = uis.Count - itemCount; i < uis.Count; i++ )
                {
                    ((FrameworkElement) uis[i]).DataContext = null;
                    _elementPool.AddElement( uis[i] as FrameworkElement );
                }

                // Remove them from use by us.....
                int             startIndex = uis.Count - itemCount;
                uis.RemoveRange( startIndex, itemCount );
                _uiElemToListItemMap.RemoveRange( startIndex, itemCount );
            }
        }

        /// <summary>
        /// Work out how many of the UIElements are currently visible.  With a pool, all the UIElements
        /// in the collection count as in use.
        /// </summary>
        private int VisibleElementCount
        {
            get
            {
                UIElementCollection uis = UiElements;
                if( _elementPool != null )
                    return uis.Count;

                int                 count = 0;
                foreach( UIElement ui in uis )
                {
                    if( ui.Visibility == Visibility.Visible )
                        count++;
                }

                return count;
            }
        }

        /// <summary>
        /// Make a UIElement visible without doing anyhting.
        /// </summary>
        private void ShowUIElement(UIElement elem)
        {
            if (elem.Visibility != Visibility.Visible)
                elem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Adjust the number of child UI elements to support changes in the
        /// child list count.
        /// </summary>
        /// <param name="newElementCount"></param>
        /// <returns>
        /// True if the panel layout changed.
        /// </returns>
        private bool AdjustUIElementCount( int newElementCount )
        {
            int                     oldCount = VisibleElementCount;
            bool                    hasChildCountChanged = (newElementCount != oldCount);

            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Info, "VirtualizingTilePanel", "AdjustUIElementCount(): need "
                    + newElementCount + " UIElements; visible are " + oldCount );

            UIElementCollection     uis = UiElements;
            int                     existingUiCount = uis.Count;
            if( newElementCount > oldCount )    // Add a few..
            {
                int             toAdd = newElementCount - oldCount;
                int             searchIndex = 0;
                for( int i = 0; i < toAdd; i++ )
                {
                    FrameworkElement    newBinding = null;
                    int                 bindIndex = 0;

                    // If we have a pool of UIElements, get one ready waiting for us!
                    if( _elementPool == null )
                    {
                        // Look for an existing, hidden UI element
                        while( searchIndex < existingUiCount )
                        {
                            UIElement   test = uis[searchIndex++];
                            if( test.Visibility != Visibility.Visible )
                            {
                                newBinding = test as FrameworkElement;
                                bindIndex = searchIndex - 1;
                                break;
                            }
                        }
                    }
                    else
                    {
                        newBinding = _elementPool.NextElement;

                        if( newBinding != null )
                        {

// WPF patch: when we initally create UI elements and set layout size properties
// to equal 0, the scrolling ability is broken in the parent.

                            newBinding.Width = 100;
                            newBinding.Height = 100;

                            newBinding.Visibility = Visibility.Collapsed;
                            uis.Add( newBinding );
                            _uiElemToListItemMap.Add( -1 );             // No mapping to list element yet!
                            bindIndex = uis.Count - 1;
                        }
                    }

                    if( newBinding == null )    // Need to create one
                    {
                        newBinding = CreateElementFromPanelItem( null );   // We bind this up later


// WPF patch: trying to prevent the relayout when scrolling causing a zero rendering effect.
newBinding.Width = 100;
newBinding.Height = 100;



                        newBinding.Visibility = Visibility.Collapsed;
                        uis.Add( newBinding );
                        _uiElemToListItemMap.Add( -1 );             // No mapping to list element yet!
                        bindIndex = uis.Count - 1;
                    }

                    _uiElemToListItemMap[bindIndex] = -1;
                }
            }
            else if( newElementCount < oldCount )   // Need to remove a few.....
            {
                HideUIElements( oldCount - newElementCount );
            }

            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Info, "VirtualizingTilePanel", "AdjustUIElementCount(): " + uis.Count + " UIElements in use" );

            return hasChildCountChanged;
        }

        /// <summary>
        /// Create a UI element using the <see cref="ItemTemplate"/> (or <see cref="ItemTemplateSelector"/>) and 
        /// set its content to the given item of the <see cref="Items"/> collection.
        /// </summary>
        /// <param name="panelItem">Element in the items collection to create a UI element for.</param>
        /// <returns>
        /// An element whose content is set to the panelItem.
        /// </returns>
        private FrameworkElement CreateElementFromPanelItem( Object panelItem )
        {
            ContentPresenter        tempParent = new ContentPresenter();
            tempParent.Visibility = Visibility.Collapsed;
            tempParent.Content = panelItem;
            tempParent.ContentTemplate = (ItemTemplateSelector != null) ? ItemTemplateSelector.SelectTemplate(panelItem, this) : this.ItemTemplate;
            tempParent.ApplyTemplate();
            tempParent.Name = "panelItem";

            // Now we have to peek through and get the right element out!
            FrameworkElement        realControl = VisualTreeHelper.GetChild( tempParent, 0 ) as FrameworkElement;

            // By design, this fixup of the alignment properties is done each time an element is created from
            // its first template (a template chosen later by the selector keeps it) and the initial size
            // measurement performed in MeasureOverride().
            tempParent.HorizontalAlignment = realControl.HorizontalAlignment;
            tempParent.VerticalAlignment = realControl.VerticalAlignment;
            tempParent.ClipToBounds = realControl.ClipToBounds;

            return tempParent;
        }


        /// <summary>
        /// Measure the desired panel size based on item renderings and the
        /// number that we're willing to fit in each 'line' of the panel.
        /// </summary>
        /// <param name="availableSize">Space granted to the panel by parent.</param>
        /// <param name="itemCount">Number of items that will be rendered.</param>
        /// <returns>Desired panel size.</returns>
        private Size CalculateExtent( Size availableSize, int itemCount )
        {
            if( itemCount == 0 )
                return new Size( 0, 0 );

            int childrenPerRow = CalculateChildrenPerRow( availableSize.Width );

            int paddedItemCount = GetPaddedIndex( itemCount - 1 ) + 1;
            int rowCount = (int) Math.Ceiling( (double) paddedItemCount / childrenPerRow );

            Size extent = new Size( childrenPerRow * ChildWidth, ChildHeight * rowCount );

            //--- Account for the spacing around each item in the cell
            double itemSpacing = GetItemSpacing( availableSize, childrenPerRow );
            return new Size( extent.Width + childrenPerRow * 2 * itemSpacing,
                    extent.Height + rowCount * 2 * itemSpacing );
        }

        /// <summary>
        /// Calculate the expected visible child list range that would fit into a given
        /// viewport with its scroll pointer at the indicated offset.
        /// </summary>
        /// <param name="width">Viewport width.</param>
        /// <param name="height">Viewport height.</param>
        /// <param name="horzOffset">Scroll offset from left.</param>
        /// <param name="vertOffset">Scroll offset from top.</param>
        /// <param name="firstVisibleItemIndex">Array start index for first item visible.</param>
        /// <param name="lastVisibleItemIndex">Array start index for last item visible.</param>
        /// <param name="columnsVisible">Number of columns to show.</param>
        /// <param name="rowsVisible">Number of rows to show.</param>
        /// <param name="visibleItemCount">Number of items to realise.</param>
        private void GetVisibleRange( Size panelSize, double width, double height, double horzOffset, double vertOffset,
                out int firstVisibleItemIndex, out int lastVisibleItemIndex,
                out int columnsVisible, out int rowsVisible,
                out int visibleItemCount            // Virtual count of the number of elements that would cover the area.
        )
        {
            firstVisibleItemIndex = -1;
            lastVisibleItemIndex = -1;
            columnsVisible = -1;
            rowsVisible = -1;
            visibleItemCount = -1;

            if( width == 0 || height == 0 )
                return;

            int childrenPerRow = CalculateChildrenPerRow( panelSize.Width );
            double itemSpacing = GetItemSpacing( panelSize, childrenPerRow );

            //-------- Column Index Calculations 
            int iChildCol = (int) Math.Max( 0, Math.Floor( (horzOffset) / ChildWidth ) );
            int iChildColEnd = (int) Math.Ceiling( (horzOffset + width) / ChildWidth ) - 1;

            int iChildRow = (int) Math.Max( 0, Math.Floor( (vertOffset) / (ChildHeight + 2 * itemSpacing) ) );
            int iChildRowEnd = (int) Math.Ceiling( (vertOffset + height) / (ChildHeight + 2 * itemSpacing) ) - 1;

            // make sure we get ALL the rows we need!
            iChildCol = Math.Max( 0, iChildCol - 1 );
            iChildColEnd = Math.Min( childrenPerRow - 1, iChildColEnd + 1 );

            iChildRow = Math.Max( 0, iChildRow - 1 );
            iChildRowEnd++;

            columnsVisible = (iChildColEnd - iChildCol) + 1;
            rowsVisible = (iChildRowEnd - iChildRow) + 1;

            // This is the first index we'd see on screen
            int firstItem = (iChildRow * childrenPerRow) + iChildCol;

            firstVisibleItemIndex = GetUnpaddedIndex( firstItem );

            if( Items.Count <= firstVisibleItemIndex )
            {
                firstVisibleItemIndex = -1;
                columnsVisible = -1;
                rowsVisible = -1;
                return;
            }

            //--- Simple "the last point in the viewport" method.
            int lastItem = iChildRowEnd * childrenPerRow + iChildCol + columnsVisible - 1;

            lastVisibleItemIndex = GetUnpaddedIndex( lastItem );
            lastVisibleItemIndex = Math.Min( Items.Count - 1, lastVisibleItemIndex );

            // Work out how may items we're displaying in the viewport.....
            int actualItems = lastVisibleItemIndex - firstVisibleItemIndex + 1;

            visibleItemCount = columnsVisible * (actualItems / childrenPerRow) + Math.Min( actualItems % childrenPerRow, columnsVisible );

            Dbg.Traceln( Dbg.Category.Controls, Dbg.Level.Verbose, "VirtualizingTilePanel", "GetVisibleRange(): first index=" + firstVisibleItemIndex +
                    " last index=" + lastVisibleItemIndex + " #rows=" + rowsVisible + " #cols=" + columnsVisible + " #items=" + visibleItemCount );
        }

        /// <summary>
        /// Arrange a child element in its final layout position.
        /// </summary>
        /// <param name="itemIndex">Index of the panel item that the child element represents.</param>
        /// <param name="child">UIElement to position.</param>
        /// <param name="finalSize">Panel size.</param>
        /// <param name="childrenPerRow">Number of cells per line.</param>
        /// <param name="margin">Margin to put around each cell.</param>
        private void ArrangeChild( int itemIndex, UIElement child, Size finalSize, int childrenPerRow, double margin )
        {
            child.Arrange( GetChildRect( itemIndex, childrenPerRow, margin ) );
        }


        /// <summary>
        /// Given a child index and some layout parameters, return the UIElement rect it should occupy.
        /// </summary>
        private Rect GetChildRect( int itemIndex, int childrenPerRow, double margin )
        {
            int r = itemIndex / childrenPerRow;
            int c = itemIndex % childrenPerRow;
            return new Rect( margin + c * (ChildWidth + 2 * margin), margin + r * (ChildHeight + 2 * margin),
                    ChildWidth, ChildHeight );
        }

        /// <summary>
        /// Store to allow caller to see how to pad out the data list to make
        /// virtual space in the panel.
        /// </summary>
        private struct IndexPadding
        {
            public int              Index;
            public int              Padding;
        }

        /// <summary>
        /// Figure out which padding is in effect for the rest of our layout if we have LineBreakItems set.
        /// </summary>
        /// <param name="childrenPerRow">Number of items per panel line.</param>
        private void CalculatePaddedItemIndices( int childrenPerRow )
        {
            _indexPaddings.Clear();

            if( LineBreakItems == null )
                return;

            List<int>               breakIndices = new List<int>();

            foreach( Object obj in LineBreakItems )
            {
                IComparable         comp = obj as IComparable;
                for( int i = 0; i < Items.Count; i++ )
                {
                    if( (comp != null && comp.CompareTo( Items[i] ) == 0)
                        || (comp == null && Items[i].Equals( obj )) )
                    {
                        breakIndices.Add( i );
                        break;
                    }
                }
            }

            int             offset = 0;
            foreach( int index in breakIndices )
            {
                IndexPadding        pad;
                pad.Index = index;
                pad.Padding = childrenPerRow - ((index + offset) % childrenPerRow) - 1; // Border condition when item == childrenPerRow
                _indexPaddings.Add( pad );
                offset += pad.Padding;
            }
        }

        /// <summary>
        /// Return the actual panel item index for a padded item index.
        /// </summary>
        /// <param name="itemIndex">Index of the item that would be displayed at the requested panel item index if there was no padding in effect.</param>
        private int GetPaddedIndex( int itemIndex )
        {
            int             offset = 0;
            foreach( IndexPadding pad in _indexPaddings )
            {
                if( pad.Index >= itemIndex )
                    break;

                offset += pad.Padding;
            }

            return itemIndex + offset;
        }

        /// <summary>
        /// Given a padded index, return the unpadded equivalent.
        /// </summary>
        private int GetUnpaddedIndex( int itemIndex )
        {
            if( _indexPaddings.Count == 0 )
                return Math.Min( itemIndex, Items.Count - 1 );

            int             offset = 0;
            foreach( IndexPadding pad in _indexPaddings )
            {
                if( pad.Index + offset >= itemIndex )
                    return itemIndex - offset;

                offset += pad.Padding;

                if( pad.Index + offset >= itemIndex )
                    return pad.Index;
            }

            return Math.Min( itemIndex - offset, Items.Count - 1 );
        }

#endregion

        /// <summary>
        /// Cached state of the last calculated visible range.
        /// </summary>
        private int                 _firstVisibleItemIndex = -1;
        private int                 _lastVisibleItemIndex = -1;
        private int                 _visibleItemCount = -1;
        private int                 _columnsVisible = -1;

        /// <summary>
        /// List of enclosing scrollviewers.
        /// </summary>
        private List<ScrollViewer>   _hookedScrollViewers = new List<ScrollViewer>();

        /// <summary>
        /// Element pool, if supplied.
        /// </summary>
        private IFrameworkElementPool _elementPool;

        /// <summary>
        /// Cache for contained collection analysis.
        /// </summary>
        private IComparable         _panelItemsLowerBound;
        private IComparable         _panelItemsUpperBound;
        private bool                _panelItemsBoundsValid;

        /// <summary>
        /// Set to true when items collection is replaced or changed.
        /// </summary>
        private bool                _itemsCollectionHasChanged;

        //--- Record the member index for each UI element.
        private List<int>           _uiElemToListItemMap = new List<int>();

        /// <summary>
        /// List fo virtual item indices where we have "skipped an item" to fake a line break
        /// according to <see cref="LineBreakItems"/>.
        /// </summary>
        private List<IndexPadding>  _indexPaddings = new List<IndexPadding>();

        /// <summary>
        /// Actual size of the child UIElements, as calculated by MeasureOverride().
        /// </summary>
        private Size                _childSize = Size.Empty;


        /// <summary>
        /// The panel maintains a pool of active UI items, some of which may not be referenced
        /// by visible items.  We just collapse them to take them out of play.
        /// </summary>
        private UIElementCollection _uiElements = null;


        /// <summary>
        /// List of visible items in the items collection.
        /// </summary>
        private List<int>           _visibleItems = new List<int>();

        /// <summary>
        /// Whether to stretch things out horizontally with a border between items.
        /// </summary>
        private bool                _autoItemSpacing = false;
    }
}
