/*
 * Adds mouse, lasso and keyboard selection to a WPF element and writes the result into a
 * SelectionModel. On mouse-down, a point hit test selects the first selectable item under the
 * cursor, and a left press also arms a lasso. Mouse-move grows the lasso and captures the mouse
 * once it passes the system drag distance. Mouse-up then either selects the items inside the lasso
 * or applies a click that was deferred because it landed on an already selected item. Ctrl
 * toggles, Shift selects a range from the anchor item, and no modifier selects one item;
 * ISelectionInfo supplies item lookup, ranges and arrow-key navigation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
   /// <example>
   /// <code>
   ///		SelectionAdorner adorner1 = new SelectionAdorner(myCanvas, new CanvasSelectionInfo(myCanvas), model);
   ///		AdornerLayer.GetAdornerLayer(myCanvas).Add(adorner1);
   /// </code>
   /// </example>
   public class SelectionAdorner<TVisual, TDataItem> :
      Adorner
      where TVisual: Visual
   {
      SelectionModel<TDataItem> _selectionModel;
      ISelectionInfo<TVisual, TDataItem> _selectionInfo;
      UIElement _target;
      TVisual _currentVisual;
      TVisual _anchorVisual;
      /// <summary>
      /// Anchor for Shift range selection; toggle and single selection move it, while range
      /// selection leaves it where it is.
      /// </summary>
      TDataItem _anchorItem;
      /// <summary>
      /// Both parameter fields are rebuilt from the same point or rectangle before each hit test;
      /// the type of this one decides whether the filter callback stops at the first hit.
      /// </summary>
      HitTestParameters _hitTestParameters;
      HitTestParameters _adornedHitTestParameters;
      Pen _lassoPen;
      Point _lassoAnchorPoint;
      Point _lassoEndPoint;
      SelectionMode _selectionMode;
      /// <summary>
      /// None until a left press arms the lasso (Initialized); it becomes Dragging only after the
      /// drag distance is exceeded, and mouse-up resets it to None.
      /// </summary>
      LassoStage _lassoSelect;
      AdornerLayer _adornerLayer;

      /// <summary>
      /// Collects the items found during a lasso hit test or a range selection, so that they are
      /// added to the model in a single SelectRange call.
      /// </summary>
      List<TDataItem> _selectionBuffer = new List<TDataItem>();

      /// <summary>
      /// Set when mouse-down hits an item that is already selected; the selection change is then
      /// applied on mouse-up, unless a lasso drag took place or a non-left button was released.
      /// </summary>
      bool _selectionPending;
      TVisual _selectedVisualPending;
      TDataItem _selectedItemPending;

      /// <summary>
      /// Reset before each point hit test and set by the filter callback when it finds any item;
      /// the mouse-down handler reads it to decide whether to clear the selection.
      /// </summary>
      bool _hitTestSuccessful;
      bool _handleOnlyLeftMouseButton = true;
      bool _isLassoEnabled = true;
      bool _modifySelectionModel = true;
      bool _selectOnPreviewMouseDown;

      /// <summary>
      /// Lasso rectangle in logical coordinates (relative to parent 
      /// element to which this adorner is added)
      /// </summary>
      public Rect LassoRect
      {
         // The Rect(Point, Point) constructor spans both corners, so dragging in any direction
         // gives a non-negative size.
         get { return new Rect(_lassoAnchorPoint, _lassoEndPoint); }
      }

      /// <summary>
      /// The mouse point of lasso gesture
      /// </summary>
      public Point LassoActivePoint
      {
         get { return _lassoEndPoint; }
      }

      public bool HandleOnlyLeftMouseButton
      {
         get { return _handleOnlyLeftMouseButton; }
         set { _handleOnlyLeftMouseButton = value; }
      }

      public bool IsLassoEnabled
      {
         get { return _isLassoEnabled; }
         set { _isLassoEnabled = value; }
      }

      public bool SelectOnPreviewMouseDown
      {
         get { return _selectOnPreviewMouseDown; }
         set
         {
            // Unsubscribes using the old flag before changing it, because DetachMouseDown picks
            // the event to remove from by the current flag; changing the flag first would leave
            // the old handler attached.
            if( _selectOnPreviewMouseDown == value )
            {
               return;
            }

            DetachMouseDown();
            _selectOnPreviewMouseDown = value;
            AttachMouseDown();
         }
      }

      public bool ModifySelectionModel
      {
         get { return _modifySelectionModel; }
         set { _modifySelectionModel = value; }
      }

      #region SelectionAdorner dependency properties

      public Brush LassoFillBrush
      {
         get { return (Brush)GetValue(LassoFillBrushProperty); }
         set { SetValue(LassoFillBrushProperty, value); }
      }

      /// <summary>
      /// AffectsRender makes a brush or thickness change redraw the lasso.
      /// </summary>
      public static readonly DependencyProperty LassoFillBrushProperty =
            DependencyProperty.Register(
                  "LassoFillBrush",
                  typeof(Brush),
                  typeof(SelectionAdorner<TVisual, TDataItem>),
                  new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent), FrameworkPropertyMetadataOptions.AffectsRender));

      public Brush LassoBorderBrush
      {
         get { return (Brush)GetValue(LassoBorderBrushProperty); }
         set { SetValue(LassoBorderBrushProperty, value); }
      }

      public static readonly DependencyProperty LassoBorderBrushProperty =
            DependencyProperty.Register(
                  "LassoBorderBrush",
                  typeof(Brush),
                  typeof(SelectionAdorner<TVisual, TDataItem>),
                  new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White), FrameworkPropertyMetadataOptions.AffectsRender));

      public double LassoBorderThickness
      {
         get { return (double)GetValue(LassoBorderThicknessProperty); }
         set { SetValue(LassoBorderThicknessProperty, value); }
      }

      public static readonly DependencyProperty LassoBorderThicknessProperty =
            DependencyProperty.Register("LassoBorderThickness",
                  typeof(double),
                  typeof(SelectionAdorner<TVisual, TDataItem>),
                  new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

      /// <summary>
      /// Fires when lasso tool rectangle changes.
      /// </summary>
      public event RoutedEventHandler LassoRectChanged
      {
         add { AddHandler(LassoRectChangedEvent, value); }
         remove { RemoveHandler(LassoRectChangedEvent, value); }
      }

      /// <summary>
      /// Raised on the adorner on every mouse move while the lasso is dragging, and bubbles up from
      /// there.
      /// </summary>
      public static readonly RoutedEvent LassoRectChangedEvent =
            EventManager.RegisterRoutedEvent(
                  "LassoRectChanged",
                  RoutingStrategy.Bubble,
                  typeof(RoutedEventHandler),
                  typeof(SelectionAdorner<TVisual, TDataItem>));

      #endregion SelectionAdorner dependency properties

      #region enumerations

      enum LassoStage
      {
         None,
         Initialized,
         Dragging
      }

      enum SelectionMode
      {
         SingleSelection,
         ToggleSelection,
         RangeSelection
      }

      #endregion

      #region ctors

      public SelectionAdorner( UIElement target, ISelectionInfo<TVisual, TDataItem> info, SelectionModel<TDataItem> selectionModel )
         : base(target)
      {
         _selectionModel = selectionModel;
         _selectionInfo = info;
         _target = target;

         AttachMouseDown();
         _target.MouseUp += OnTargetMouseUp;
         _target.MouseMove += OnTargetMouseMove;
         _target.KeyDown += OnTargetKeyDown;

         _lassoPen = new Pen();

         // The adorner itself ignores hit testing; it observes input only through the target's
         // events subscribed above.
         IsHitTestVisible = false;
      }

      #endregion ctors

      #region events

      public void Detach()
      {
         DetachMouseDown();
         _target.MouseUp -= OnTargetMouseUp;
         _target.MouseMove -= OnTargetMouseMove;
         _target.KeyDown -= OnTargetKeyDown;
         _lassoPen.Brush = null;
         _lassoPen.Thickness = 0;

         // The layer is non-null only if TargetAdornerLayer has already added this adorner to it.
         if( _adornerLayer != null )
         {
            _adornerLayer.Remove(this);
         }
      }

      /// <summary>
      /// The lasso handler always listens to MouseDown, while the selection handler uses either
      /// PreviewMouseDown or MouseDown, depending on the flag.
      /// </summary>
      void AttachMouseDown()
      {
         _target.MouseDown += OnTargetLassoMouseDown;
         if( _selectOnPreviewMouseDown )
         {
            _target.PreviewMouseDown += OnTargetMouseDown;
         }
         else
         {
            _target.MouseDown += OnTargetMouseDown;
         }
      }

      void DetachMouseDown()
      {
         _target.MouseDown -= OnTargetLassoMouseDown;
         if( _selectOnPreviewMouseDown )
         {
            _target.PreviewMouseDown -= OnTargetMouseDown;
         }
         else
         {
            _target.MouseDown -= OnTargetMouseDown;
         }
      }

      void OnTargetMouseDown( object sender, MouseButtonEventArgs e )
      {
         // Double and further clicks are ignored, so the second click of a double click does not
         // change the selection again.
         if( e.ClickCount > 1 )
         {
            return;
         }

         Point mousePos = e.GetPosition(AdornedElement);
         InitSelectionModeFromKeyboard();
         if( !DoPointHitTest(mousePos) )
         {
            // Clicking empty space clears the selection; ClearSelection does nothing when
            // ModifySelectionModel is false.
            ClearSelection();
         }
      }

      void OnTargetLassoMouseDown( object sender, MouseButtonEventArgs e )
      {
         if( e.ClickCount > 1 )
         {
            return;
         }

         // Only a left press with the lasso enabled arms it; anchor and end start equal, so
         // nothing is drawn yet.
         if( e.ChangedButton == MouseButton.Left && _isLassoEnabled )
         {
            Point lassoAnchorPoint = e.GetPosition(AdornedElement);
            _lassoAnchorPoint = lassoAnchorPoint;
            _lassoEndPoint = lassoAnchorPoint;
            _lassoSelect = LassoStage.Initialized;
         }
      }

      bool DoPointHitTest( Point p )
      {
         _hitTestParameters = new PointHitTestParameters(p);
         _adornedHitTestParameters = new PointHitTestParameters(p);
         _hitTestSuccessful = false;
         // All the selection work happens in the filter callback; the result callback only keeps
         // the walk going.
         VisualTreeHelper.HitTest(AdornedElement, HitTestFilterCB, HitTestResultCB, _hitTestParameters);
         return _hitTestSuccessful;
      }

      /// <summary>
      /// Sets the selction mode corresponding to keyboard modifier state.
      /// </summary>
      void InitSelectionModeFromKeyboard()
      {
         // Ctrl is checked first, so Ctrl+Shift acts as toggle selection.
         if( ( Keyboard.Modifiers & ModifierKeys.Control ) != 0 )
         {
            _selectionMode = SelectionMode.ToggleSelection;
         }
         else if( ( Keyboard.Modifiers & ModifierKeys.Shift ) != 0 )
         {
            _selectionMode = SelectionMode.RangeSelection;
         }
         else
         {
            _selectionMode = SelectionMode.SingleSelection;
         }
      }

      void OnTargetMouseMove( object sender, MouseEventArgs e )
      {
         // In preview mode, moves are ignored while another element holds mouse capture.
         if( _selectOnPreviewMouseDown && ( Mouse.Captured != null && Mouse.Captured != _target ) )
         {
            return;
         }

         if( _lassoSelect == LassoStage.None || e.LeftButton != MouseButtonState.Pressed )
         {
            return;
         }

         Point pCursor = e.GetPosition(AdornedElement);
         _lassoEndPoint = pCursor;

         if( _lassoSelect == LassoStage.Initialized )
         {
            Rect rect = GetLassoRect();
            // Both width and height must exceed the system minimum, so a purely horizontal drag,
            // whose height stays 0, never starts a lasso.
            if( rect.Width > SystemParameters.MinimumHorizontalDragDistance && rect.Height > SystemParameters.MinimumVerticalDragDistance )
            {
               // Capturing the mouse keeps moves and the release outside the target flowing to
               // these handlers.
               _target.CaptureMouse();
               _lassoSelect = LassoStage.Dragging;
            }
         }

         if( _lassoSelect == LassoStage.Dragging )
         {
            // Raise LassoRectChanged:
            RoutedEventArgs args = new RoutedEventArgs(LassoRectChangedEvent);
            RaiseEvent(args);

            if( TargetAdornerLayer != null )
            {
               // Reading TargetAdornerLayer adds this adorner to the layer on first use; Update
               // then redraws the lasso.
               TargetAdornerLayer.Update();
            }
         }
      }

      void DoRectHitTest( Rect rect )
      {
         // _hitTestSuccessful is not reset here, because the filter callback records lasso hits
         // into the batch buffer instead.
         _hitTestParameters = new GeometryHitTestParameters(new RectangleGeometry(rect));
         _adornedHitTestParameters = new GeometryHitTestParameters(new RectangleGeometry(rect));

         VisualTreeHelper.HitTest(AdornedElement, HitTestFilterCB, HitTestResultCB, _hitTestParameters);
      }

      void OnTargetMouseUp( object sender, MouseButtonEventArgs e )
      {
         // Capture is released and the lasso is redrawn on every button release, whatever the
         // button.
         _target.ReleaseMouseCapture();
         if( TargetAdornerLayer != null )
         {
            TargetAdornerLayer.Update();
         }

         if( _handleOnlyLeftMouseButton && e.ChangedButton != MouseButton.Left )
         {
            _selectionPending = false;
            return;
         }

         if( _lassoSelect == LassoStage.Dragging )
         {
            // The selection mode comes from the modifiers at mouse-down: Ctrl adds the lasso items
            // to the current selection, while any other mode replaces it.
            if( _selectionMode != SelectionMode.ToggleSelection )
            {
               ClearSelection();
            }

            SelectItemsInRect(new Rect(_lassoAnchorPoint, _lassoEndPoint));
         }
         else if( _selectionPending )
         {
            // A deferred click is applied with the mode that was read at mouse-down.
            SelectItem(_selectedVisualPending, _selectedItemPending);
            _currentVisual = _selectedVisualPending;
            if( _modifySelectionModel )
            {
               _selectionModel.SetCurrentItemActivate(_selectedItemPending);
            }
            _selectionPending = false;
         }

         // Collapsing the lasso to its anchor makes OnRender skip drawing it.
         _lassoEndPoint = _lassoAnchorPoint;
         _lassoSelect = LassoStage.None;
      }

      void BeginBatchSelection()
      {
         _selectionBuffer.Clear();
      }

      void EndBatchSelection()
      {
         // SelectRange skips items that are already selected.
         SelectRange(_selectionBuffer);
      }

      void AddToBatchSelection( TDataItem item )
      {
         _selectionBuffer.Add(item);
      }

      void SelectItemsInRect( Rect rect )
      {
         // A null answer means the selection info cannot list items by rectangle, so hit testing
         // is used instead; the stage is still Dragging here, so the filter callback buffers items
         // rather than selecting them.
         var items = _selectionInfo.GetItemsInRect(rect);
         if( items != null )
         {
            foreach( var item in items )
            {
               Select(item);
            }
         }
         else
         {
            BeginBatchSelection();
            DoRectHitTest(rect);
            EndBatchSelection();
         }
      }

      void OnTargetKeyDown( object sender, KeyEventArgs e )
      {
         // For keys other than navigation keys, these defaults leave the current visual unchanged.
         TVisual newVisual = _currentVisual;
         TDataItem newItem = default(TDataItem);
         bool handleKeyEvent = true;

         switch( e.Key )
         {
         case Key.Left:
            _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Previous, null, out newVisual, out newItem);
            break;
         case Key.Right:
            _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Next, null, out newVisual, out newItem);
            break;
         case Key.Up:
            _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Up, null, out newVisual, out newItem);
            break;
         case Key.Down:
            _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Down, null, out newVisual, out newItem);
            break;
         case Key.Home:
            _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.First, null, out newVisual, out newItem);
            break;
         case Key.End:
            _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Last, null, out newVisual, out newItem);
            break;
         default:
            handleKeyEvent = false;
            break;
         }

         // For keys that are not handled, the current item in the model is not touched.
         if( handleKeyEvent && _modifySelectionModel )
         {
            _selectionModel.SetCurrentItemActivate(newItem);
         }
         _currentVisual = newVisual;

         InitSelectionModeFromKeyboard();
         // && binds tighter than ||, so Space always selects the current item, while navigation
         // keys select it only when Ctrl is not held; Ctrl+arrow moves the current item without
         // changing the selection.
         if( ( e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End )
            && _selectionMode != SelectionMode.ToggleSelection
            || e.Key == Key.Space )
         {
            SelectItem(_currentVisual, _selectionModel.CurrentItem);
         }

         if( handleKeyEvent )
         {
            // Space is not in the switch, so it selects the item but leaves the event unhandled.
            e.Handled = true;
         }
      }

      HitTestFilterBehavior HitTestFilterCB( DependencyObject d )
      {
         // Nodes that are not TVisual, or that expose no selectable items, are passed through so
         // their children are still examined.
         TVisual visual = d as TVisual;
         if( visual != null )
         {
            var items = _selectionInfo.GetSelectableItems(visual, _adornedHitTestParameters, _hitTestParameters);
            if( items == null )
            {
               return HitTestFilterBehavior.Continue;
            }

            var hitTestSuccess = false;
            // During a lasso drag, every item of every visual hit is buffered.
            if( _lassoSelect == LassoStage.Dragging )
            {
               foreach( var item in items )
               {
                  AddToBatchSelection(item);
                  hitTestSuccess = true;
               }
            }
            else
            {
               // For a point click, only the first exposed item is used, because the loop breaks
               // after it.
               foreach( var item in items )
               {
                  if( hitTestSuccess )
                  {
                     break;
                  }

                  // An already selected item is deferred to mouse-up, leaving the existing
                  // selection intact for now.
                  if( _selectionModel.SelectedItems.Contains(item) )
                  {
                     _selectionPending = true;
                     _selectedVisualPending = visual;
                     _selectedItemPending = item;
                  }
                  else
                  {
                     _selectionPending = false;
                     SelectItem(visual, item);
                     _currentVisual = visual;
                     if( _modifySelectionModel )
                     {
                        _selectionModel.SetCurrentItemActivate(item);
                     }
                  }
                  hitTestSuccess = true;
                  break;
               }
            }

            if( hitTestSuccess )
            {
               _hitTestSuccessful = true;
            }
            if( hitTestSuccess )
            {
               // A point test stops at the first visual with items; a geometry test skips that
               // visual's children but goes on with its siblings.
               if( _hitTestParameters.GetType() == typeof(PointHitTestParameters) )
               {
                  return HitTestFilterBehavior.Stop;
               }
               else
               {
                  return HitTestFilterBehavior.ContinueSkipChildren;
               }
            }
            return HitTestFilterBehavior.Continue;
         }
         return HitTestFilterBehavior.Continue;
      }

      void SelectItem( TVisual visual, TDataItem item )
      {
         switch( _selectionMode )
         {
         // Toggle and single selection move the anchor; range selection keeps it, so repeated
         // Shift-clicks all extend from the same item.
         case SelectionMode.ToggleSelection:
            ToggleSelection(item);
            _anchorVisual = visual;
            _anchorItem = item;
            break;
         case SelectionMode.RangeSelection:
            RangeSelect(visual, item);
            break;
         case SelectionMode.SingleSelection:
            SingleSelect(item);
            _anchorVisual = visual;
            _anchorItem = item;
            break;
         }
      }

      void ClearSelection()
      {
         if( _modifySelectionModel )
         {
            _selectionModel.SelectedItems.Clear();
         }
      }

      void Select( TDataItem item )
      {
         if( !_modifySelectionModel )
         {
            return;
         }

         // Null items are skipped and duplicates are never added.
         if( item != null && !_selectionModel.SelectedItems.Contains(item) )
         {
            _selectionModel.SelectedItems.Add(item);
         }
      }

      void SelectRange( IEnumerable<TDataItem> items )
      {
         if( items == null )
         {
            return;
         }

         if( !_modifySelectionModel )
         {
            return;
         }

         // New items are gathered first and then added in one AddRange call.
         List<TDataItem> newSelectedItems = new List<TDataItem>();
         foreach( TDataItem item in items )
         {
            if( !_selectionModel.SelectedItems.Contains(item) )
            {
               newSelectedItems.Add(item);
            }
         }
         _selectionModel.SelectedItems.AddRange(newSelectedItems);
      }

      void SingleSelect( TDataItem item )
      {
         // If the item is already selected, everything else is removed around it: with [A,B,C,D]
         // and C at index 2, RemoveRange(3,1) gives [A,B,C], then RemoveRange(0,2) gives [C]. The
         // tail goes first so that the index stays valid.
         int index = _selectionModel.SelectedItems.IndexOf(item);
         if( index >= 0 )
         {
            _selectionModel.SelectedItems.RemoveRange(index + 1, _selectionModel.SelectedItems.Count - index - 1);
            _selectionModel.SelectedItems.RemoveRange(0, index);
         }
         else
         {
            ClearSelection();
            Select(item);
         }
      }

      void ToggleSelection( TDataItem item )
      {
         if( !_modifySelectionModel )
         {
            return;
         }

         if( _selectionModel.IsSelected(item) )
         {
            _selectionModel.SelectedItems.Remove(item);
         }
         else
         {
            Select(item);
         }
      }

      void RangeSelect( TVisual visual, TDataItem item )
      {
         ClearSelection();
         // A null range leaves the selection cleared.
         IEnumerable<TDataItem> batchItems = _selectionInfo.GetItemsInRange(_anchorVisual, _anchorItem, visual, item);
         if( batchItems != null )
         {
            BeginBatchSelection();
            foreach( TDataItem batchItem in batchItems )
            {
               AddToBatchSelection(batchItem);
            }
            EndBatchSelection();
         }
      }

      HitTestResultBehavior HitTestResultCB( HitTestResult result )
      {
         return HitTestResultBehavior.Continue;
      }

      #endregion events

      #region rendering

      protected override void OnRender( DrawingContext drawingContext )
      {
         base.OnRender(drawingContext);
         // A lasso with zero width or zero height is not drawn; this includes the state after
         // mouse-up.
         if( _lassoAnchorPoint.X == _lassoEndPoint.X || _lassoAnchorPoint.Y == _lassoEndPoint.Y )
         {
            return;
         }

         _lassoPen.Brush = LassoBorderBrush;
         _lassoPen.Thickness = LassoBorderThickness;
         drawingContext.DrawRectangle(LassoFillBrush, _lassoPen, GetLassoRect());
      }

      /// <summary>
      /// Normalises the two corners: anchor (50,40) and end (20,70) give x 20, y 40, width 30,
      /// height 30.
      /// </summary>
      Rect GetLassoRect()
      {
         return new Rect(Math.Min(_lassoAnchorPoint.X, _lassoEndPoint.X),
               Math.Min(_lassoAnchorPoint.Y, _lassoEndPoint.Y),
               Math.Abs(_lassoEndPoint.X - _lassoAnchorPoint.X),
               Math.Abs(_lassoEndPoint.Y - _lassoAnchorPoint.Y));
      }

      AdornerLayer TargetAdornerLayer
      {
         get
         {
            // The layer is looked up lazily and this adorner adds itself on first success; while
            // GetAdornerLayer returns null, later reads try again.
            if( _adornerLayer == null )
            {
               _adornerLayer = AdornerLayer.GetAdornerLayer(_target);
               if( _adornerLayer != null )
               {
                  _adornerLayer.Add(this);
               }
            }
            return _adornerLayer;
         }
      }

      #endregion rendering
   }
}
