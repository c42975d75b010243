using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using System.ComponentModel;
using System.Collections;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Derived from the WPF TreeView control, it adds drag-drop capabilities to the control
	/// as well as some additional events to provide more fine-grained differentiation from
	/// the default TreeView property changed event.
	/// </summary>
	public class BraverenTreeView : TreeView
	{
		#region BraverenTreeView Interface
		/// <summary>
		/// See DragDataFormat property.
		/// </summary>
		private string _DragDataFormat = "BraverenTreeViewSelection";

		//==============================================================================
		/// <summary>
		/// Gets/Sets the drag-drop data format. This is useful for distinguishing items from within/without the application.
		/// This property can be set in XAML.
		/// \par Default: BraverenTreeViewSelection
		/// </summary>
		public string DragDataFormat
		{
			get { return this._DragDataFormat; }
			set
			{
				// An empty string really wouldn't work in a DataObject [from testing].
				if (string.IsNullOrEmpty(value))
					throw new ArgumentException("DragDataFormat must be a valid non empty string.");

				this._DragDataFormat = value;
			}
		}

		#region HandleKeys Property

		private bool _handleKeys = true;

		public bool HandleKeys
		{
			get { return this._handleKeys; }
			set { this._handleKeys = value; }
		}

		/// <summary>
		/// Handle key down events for the treeview item
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (this._handleKeys)
			{
				base.OnKeyDown(e);
			}
		}
		#endregion

		#region BraverenTreeViewDragData Structure
		/// <summary>
		/// Internal structure which gets used when an item is dropped on the TreeView.
		/// Rather than requiring that the item be unique, which is not absolutely
		/// necessary, the source data object is preserved.
		/// </summary>
		public struct BraverenTreeViewDragData
		{
			/// \brief Item currently flagged for a drag operation.
			/// \par Item:
			/// Item currently flagged for a drag-drop operation. Set in
			/// BraverenTreeView.OnBeginDrag(object sender, DraggingEventArgs e) from the
			/// selection by default.
			public object Item;
			/// \brief Parent node items source;
			/// \par NodeItemsSource:
			/// Items source of the parent node of the dragged item. Set in
			/// BraverenTreeView.OnBeginDrag(object sender, DraggingEventArgs e).
			public IList NodeItemsSource;
		};
		#endregion

		#region ([Can][Begin][Do][End]Drag[Drop]) Events

		private CanDragEventHandler _CanDragHandler;
		public event CanDragEventHandler CanDrag
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this._CanDragHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this._CanDragHandler -= value; }
		}

		private DraggingEventHandler _BeginDragHandler;
		public event DraggingEventHandler BeginDrag
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this._BeginDragHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this._BeginDragHandler -= value; }
		}

		private DraggingEventHandler _EndDragHandler;
		public event DraggingEventHandler EndDrag
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this._EndDragHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this._EndDragHandler -= value; }
		}

		private CanDropEventHandler _CanDropHandler;
		public event CanDropEventHandler CanDrop
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this._CanDropHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this._CanDropHandler -= value; }
		}

		private DroppedEventHandler _DroppedHandler;
		public event DroppedEventHandler Dropped
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this._DroppedHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this._DroppedHandler -= value; }
		}
		#endregion
		#region Drag-Drop Properties

		#region AllowDragFlags Property
		private DragFlags _AllowDragFlags;
		public DragFlags AllowDragFlags
		{
			get { return this._AllowDragFlags; }
			set { this._AllowDragFlags = value; }
		}
		#endregion

		#region AllowDropFlags Property

		private DropFlags _AllowDropFlags;

		/// <summary>
		/// Gets or sets the allow drop flags for this <see cref="BraverenTreeView"/>.
		/// </summary>
		/// <value>
		/// The allow drop flags for this <see cref="BraverenTreeView"/>.
		/// </value>
		public DropFlags AllowDropFlags
		{
			get { return this._AllowDropFlags; }
			set
			{
				this._AllowDropFlags = value;
				this._DropManager.AllowDropFlags = this._AllowDropFlags;
			}
		}
		#endregion

		#region BesideChildMargin Property

		private double _BesideChildMargin = 3d;

		public double BesideChildMargin
		{
			get { return this._BesideChildMargin; }
			set { this._BesideChildMargin = value; }
		}
		#endregion

		#region DropFeedBackStyle Property

		public static readonly DependencyProperty DropFeedBackStyleProperty =
			DependencyProperty.Register("DropFeedBackStyle", typeof(Style), typeof(BraverenTreeView),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnDropFeedBackStyleChanged)));

		public Style DropFeedBackStyle
		{
			get { return (Style)GetValue(DropFeedBackStyleProperty); }
			set { SetValue(DropFeedBackStyleProperty, value); }
		}

		private static void OnDropFeedBackStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenTreeView treeView = (BraverenTreeView)d;
			treeView._DropManager.DropFeedBackStyle = e.NewValue as Style;
		}
		#endregion

		#region CloneTreeViewDataItem Event

		public delegate object CloneTreeViewDataItemEventHandler(object dataItem);
		private CloneTreeViewDataItemEventHandler _CloneTreeViewDataItemHandler;
		public event CloneTreeViewDataItemEventHandler CloneTreeViewDataItem
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this._CloneTreeViewDataItemHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this._CloneTreeViewDataItemHandler -= value; }
		}
		#endregion

		#region AutoInsertSelfDrop Property

		private bool _autoInsertSelfDrop = true;

		public bool AutoInsertSelfDrop
		{
			get { return this._autoInsertSelfDrop; }
			set { this._autoInsertSelfDrop = value; }
		}
		#endregion
		private DragManager _DragManager;
		private DropManager _DropManager;
		#endregion
		#endregion
		public BraverenTreeView()
			: base()
		{
			this._DragManager = new DragManager(this);
			this._DragManager.CanDrag += OnCanDragCore;
			this._DragManager.BeginDrag += OnBeginDrag;
			this._DragManager.EndDrag += OnEndDrag;
			this._DragManager.NoDrag += OnNoDrag;

			this._DropManager = new DropManager(this);
			this._DropManager.CanDrop += OnCanDropCore;
			this._DropManager.CanDropRepeated += OnCanDropRepeatedCore;
			this._DropManager.Dropped += OnDroppedCore;
		}
		#region TreeView Overides
		/// <inheritdoc />
		/// <remarks>Provides nesting capabilities for the treeview item. Not absolutely necessary.</remarks>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new BraverenPassiveTreeViewItem();
		}
		#endregion
		#region ICLOER core drag drop events
		private void OnCanDragCore(object sender, CanDragEventArgs e)
		{
			// if none are enabled... then nothing should return - not even selection.
			if ((this._AllowDragFlags & DragFlags.Enable) != DragFlags.Enable)
			{
				e.Handled = true;
				return;
			}

			// The action passes through here twice, so filter out source actions to the
			// treeview and then get the selected item. Everything else is a remap child
			// issue
			BraverenPassiveTreeViewItem tvi = VisualTree.FindParent<BraverenPassiveTreeViewItem>(e.MouseButtonEventArgs.OriginalSource as DependencyObject, true);
			if (tvi == null)
			{
				return;
			}

			// grab the actual drag-dragging item
			e.RelatedSource = tvi;

			// route event onwards to derived handler.
			OnCanDrag(this, e);
		}
		protected virtual void OnCanDrag(object sender, CanDragEventArgs e)
		{
			// if handled, then the caller should have already set CanDrag = true/false rather
			// it matters not since dragging falls back to whether the row isn't selected.
			if (this._CanDragHandler != null)
				this._CanDragHandler(sender, e);
			else
			{
				e.CanDrag = true;
				e.Handled = true;
			}
		}
		protected virtual void OnBeginDrag(object sender, DraggingEventArgs e)
		{
			// get the selected item.
			object item = this.SelectedItem;
			if (item == null)
				return;

			// The below two drag distinctions aren't strictly necessary, but the feedback
			// can't be done in within the DragDrop(...) function. we'll just create the
			// feedback objects here using the related source as the egg-child object.
			bool presetRootFeedback = (this._AllowDragFlags & DragFlags.PresetFeedbackRoot) != 0;
			bool presetChildFeedback = (this._AllowDragFlags & DragFlags.PresetFeedbackChild) != 0;
			if (presetRootFeedback || presetChildFeedback)
			{
				BraverenPassiveTreeViewItem treeViewItem = e.RelatedSource as BraverenPassiveTreeViewItem;
				if (treeViewItem != null)
				{
					if (presetRootFeedback)
					{
						DragFeedbackControl dfc = new DragFeedbackControl(treeViewItem);
						e.DragFeedback = dfc;
						e.DragFeedbackPlacementTarget = treeViewItem;
					}
					else if (presetChildFeedback)
					{
						ContentPresenter cp = VisualTree.FindAssignableChild<ContentPresenter>(treeViewItem);
						if (cp != null)
						{
							int childCount = VisualTreeHelper.GetChildrenCount(cp);
							if (childCount > 0)
							{
								UIElement childElement = VisualTreeHelper.GetChild(cp, 0) as UIElement;
								if (childElement != null)
								{
									DragFeedbackControl dfc = new DragFeedbackControl(childElement);
									e.DragFeedback = dfc;
									e.DragFeedbackOffset = e.MouseEventArgs.GetPosition(childElement);
								}
							}
						}
					}
				}
			}

			// DataObject and AllowedEffects don't strictly need to be set here, but if
			// the user drags and drops the item somewhere that's "allowed", albeit
			// illogical, it would have the effect of dragging an item and removing it
			// from wherever it was dragged.
			if ((this._AllowDragFlags & DragFlags.PresetData) == DragFlags.PresetData)
			{
				// Create the DataObject here to set which data will be dragged.
				BraverenTreeViewDragData Data = new BraverenTreeViewDragData();
				Data.Item = item; // <- this was the selected item or related source item
				Data.NodeItemsSource = this.GetParentNode(e.RelatedSource as DependencyObject).ItemsSource as IList;
				e.DataObject = new DataObject(this._DragDataFormat, Data);
			}
				// Set the appropriate reposition or copy flags.
			if ((this._AllowDragFlags & DragFlags.RepositionSelf) != 0)
			{
				e.AllowedEffects |= DragDropEffects.Move;
			}
			if (((this._AllowDragFlags & DragFlags.CopySelf) != 0) && (this._CloneTreeViewDataItemHandler != null))
			{
				e.AllowedEffects |= DragDropEffects.Copy;
			}

			// Now fire the begindrag event.
			if (this._BeginDragHandler != null)
				this._BeginDragHandler(sender, e);
			else if (((this._AllowDragFlags & DragFlags.PresetData) == DragFlags.PresetData) && (!IsDragHandleSelf))
			{
				// basic drag and drop... as per copy of above:
				e.AllowedEffects = DragDropEffects.Copy;
			}

			//	If this BraverenTreeView is pre-set to allow a DragHandleSelf drop (also when the client application
			//	handles BeginDrag), we delve into a bit of chicanery here and
			//	place some extra data in the IDataObject. This extra data fragment enables us to determine
			//	that we are dealing with an BraverenTreeView item being dropped on another one and so we can do
			//	some interesting things - decide if the drop is in the same TreeView, and move the dragged
			//	item to a new parent or position (or copy it) as appropriate.

			// create a unique guid used for the drag handle self items
			if (IsDragHandleSelf)
			{
				IDataObject idt = e.DataObject;
				if (idt != null)
				{
					// Create GUID to identify the drag handle self object (within the application).
					this._DragHandleSelfID = Guid.NewGuid();
					idt.SetData(BraverenTreeView._DragHandleSelfFormatString, this._DragHandleSelfID);
				}
			}
		}
		protected virtual void OnEndDrag(object sender, DraggingEventArgs e)
		{
			// typically return attributes to defaults utilising Drag/Drop Feedback control
			if (this._EndDragHandler != null)
				this._EndDragHandler(sender, e);
		}
		private void OnNoDrag(object sender, DraggingEventArgs e)
		{
		}
		private void OnCanDropCore(object sender, DropEventArgs e)
		{
			// If we don't allow drag-drop of any kind, stop here.
			if (this._AllowDropFlags == DropFlags.None)
			{
				e.DragEventArgs.Effects = DragDropEffects.None;
				e.DragEventArgs.Handled = true;
				return;
			}

			// If we allow drag-drop of the node itself...
			if (this.IsDragHandleSelf)
			{
				this.SetupDropEventsArgs(e);
				e.IsSelfDrop = this.DragHandleSelfCanDrop(e);
			}

			// Now pass on onward...
			this.OnCanDrop(this, e);
		}
		private void OnCanDropRepeatedCore(object sender, DropEventArgs e)
		{
			// If we don't allow ANY drag-drop at all... stop here.
			if (this._AllowDropFlags == DropFlags.None)
			{
				e.DragEventArgs.Effects = DragDropEffects.None;
				e.DragEventArgs.Handled = true;
				e.Handled = true;
				return;
			}

			// If we allow drag-drop onto itself...
			if (this.IsDragHandleSelf)
			{
				this.SetupDropEventsArgs(e);
				e.IsSelfDrop = this.DragHandleSelfCanDrop(e);
			}

			// Now pass on onward...
			this.OnCanDrop(this, e);
		}
		private void OnDroppedCore(object sender, DropEventArgs e)
		{
			// Auto-insert dropped nodes.
			if (this.IsDragHandleSelf && this.AutoInsertSelfDrop)
			{
				this.DragHandleSelfDropped(e);
			}

			this.OnDropped(this, e);
		}
		#endregion
		#region BraverenTreeView CLOER drag over helper items
		protected virtual void OnCanDrop(object sender, DropEventArgs e)
		{
			if (this._CanDropHandler != null)
				this._CanDropHandler(sender, e);
		}
		protected virtual void OnDropped(object sender, DropEventArgs e)
		{
			if (this._DroppedHandler != null)
				this._DroppedHandler(sender, e);
		}
		protected virtual void SetupDropEventsArgs(DropEventArgs e)
		{
			e.RelatedTarget = GetRelatedTarget(e.DragEventArgs.OriginalSource as DependencyObject);
			// if dropped in root view
			if (e.RelatedTarget is BraverenTreeView)
			{
				e.DropFlags = DropFlags.OntoRoot;
				e.FeedbackDropFlags = DropFlags.OntoRoot;
			}
			// dropped onto a child TreeViewItem
			else if (e.RelatedTarget is BraverenPassiveTreeViewItem)
			{
				e.DropFlags = this.GetDropFlagsForTreeViewItemDrop(e);
				e.FeedbackDropFlags = e.DropFlags;
			}
			else
			{
				e.DropFlags = DropFlags.None;
				e.FeedbackDropFlags = DropFlags.None;
			}
		}
		protected virtual object GetRelatedTarget(object source)
		{
			DependencyObject dependencyObject = source as DependencyObject;
			while (dependencyObject is DependencyObject)
			{
				// hmm if the control is for example a TextBox we may have to traverse it's
				// visual tree to find the parent treeview and if none are found use the
				// control, but the behaviour of the text box might be annoying to traverse
				// it since the user may lose the ability to highlight it (which shouldn't be
				// the case since this won't be called anyway)
				if ((dependencyObject is BraverenTreeView) || (dependencyObject is BraverenPassiveTreeViewItem))
				{
					return dependencyObject;
				}
				dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
			}
			// if nothing found and dependencyObject is indeed null, there is no parent's
			// specified, so just return the source dependency object (ie. in an override)
			return dependencyObject;
		}
		public virtual DropFlags GetDropFlagsForTreeViewItemDrop(DropEventArgs e)
		{
			DropFlags Flags = e.AllowDropFlags;
			bool bOnto = (Flags & DropFlags.OntoChild) != 0;
			bool bBeside = (Flags & DropFlags.BesideChild) != 0;
			
			// no flags set, return none
			if ((!bOnto) && (!bBeside))
				return DropFlags.None;

			// if just onto is specified return onto
			if ((bOnto) && (!bBeside))
				return DropFlags.OntoChild;

			BraverenPassiveTreeViewItem relatedTarget = e.RelatedTarget as BraverenPassiveTreeViewItem;
			// incorrect type of related target specified, so return none
			if (relatedTarget == null)
				return DropFlags.None;

			// onto beside flags specified, do the appropriate math to determine where the
			// item has been dropped in this instance accounting for the beside margin
			// If nothing's specified, then don't count that flag etc etc.
			bool bLeft = (Flags & DropFlags.LeftHandChild) != 0;
			bool bRight = (Flags & DropFlags.RightHandChild) != 0;
			bool bAbove = (Flags & DropFlags.AboveChild) != 0;
			bool bBelow = (Flags & DropFlags.BelowChild) != 0;

			// Initialise the rectangle to the actual size and just make necessary adjustments.
			Rect rectPassedIn = new Rect(relatedTarget.RenderSize);
			if (bLeft)
			{
				// X, Y == Top, Left side of the rectangle.
				rectPassedIn.X += this._BesideChildMargin;
				rectPassedIn.Width = Math.Max(0, rectPassedIn.Width - this._BesideChildMargin);
			}
			if (bRight)
			{
				rectPassedIn.Width = Math.Max(0, rectPassedIn.Width - this._BesideChildMargin);
			}
			if (bAbove)
			{
				rectPassedIn.Y += this._BesideChildMargin;
				rectPassedIn.Height = Math.Max(0, rectPassedIn.Height - this._BesideChildMargin);
			}
			if (bBelow)
			{
				rectPassedIn.Height = Math.Max(0, rectPassedIn.Height - this._BesideChildMargin);
			}

			Point pt = e.DragEventArgs.GetPosition(relatedTarget);
			if (bOnto && (rectPassedIn.Contains(pt) == true))
				return DropFlags.OntoChild;

			if (bLeft && (pt.X < rectPassedIn.Left))
				return DropFlags.LeftHandChild;
			if (bRight && (pt.X > rectPassedIn.Right))
				return DropFlags.RightHandChild;
			if (bAbove && (pt.Y < rectPassedIn.Top))
				return DropFlags.AboveChild;
			if (bBelow && (pt.Y > rectPassedIn.Bottom))
				return DropFlags.BelowChild;

			// if we are here then none of the conditions above woke up (ie. not left, not
			// right, not above, not below).
			return DropFlags.None;
		}
		#endregion
		#region DragHandleSelf Drop
		#region Properties / Methods
		private const string _DragHandleSelfFormatString = @"DragHandleSelfBraverenTreeView";
		private Guid _DragHandleSelfID;
		private bool IsDragHandleSelf
		{
			get
			{
				return ((this._AllowDragFlags & (DragFlags.RepositionSelf | DragFlags.CopySelf)) != 0);
			}
		}
		private bool DragHandleSelfCanDrop(DropEventArgs e)
		{
			IDataObject idt = e.DragEventArgs.Data;
			// Try to get the treeview item and the treeview out of the event argument and see if they're ours.
			if (idt.GetDataPresent(_DragHandleSelfFormatString) == true)
			{
				Guid IDValue = (Guid)idt.GetData(_DragHandleSelfFormatString);

				// If an BraverenTreeView was not set and our ID value is compared okay to the object previous recorded...
				if (IDValue == this._DragHandleSelfID)
				{
					e.DragEventArgs.Effects = DropManager.GetSelfDropEffects(e.DragEventArgs);
					return true;
				}
			}
			return false;
		}
		public ItemsControl GetParentNode(DependencyObject visual)
		{
			if (visual == null)
				return null;
			DependencyObject parentObject = VisualTreeHelper.GetParent(visual);
			if (parentObject == null)
				return null;
			parentObject = GetRelatedTarget(parentObject) as DependencyObject;
			if (parentObject == null)
				return null; // the concept of a root object is null
			if (parentObject is BraverenTreeView)
				return this;
			else if (parentObject is BraverenPassiveTreeViewItem)
				return parentObject as BraverenPassiveTreeViewItem;

			return null;
		}
		#endregion
		#region Event Handlers
		/// <summary>
		/// Moves or copies the dragged item to the position where it was dropped.
		/// </summary>
		/// <param name="e"></param>
		/// <returns>True if the drop was handled by this tree view, otherwise false.</returns>
		private bool DragHandleSelfDropped(DropEventArgs e)
		{
			// SetupDropEventsArgs sets DropFlags to None when the drop is over neither this
			// tree view nor one of its items.
			if (e.DropFlags == DropFlags.None)
				return true;

			IDataObject idt = e.DragEventArgs.Data;
			// Try to get the treeview item and the treeview out of the event argument and see if they're ours.
			if (idt.GetDataPresent(_DragHandleSelfFormatString) == true)
			{
				Guid IDValue = (Guid)idt.GetData(_DragHandleSelfFormatString);

				// If an BraverenTreeView was not set and our ID value is compared okay to the object previous recorded...
				if (IDValue == this._DragHandleSelfID)
				{
					// If we are in the same container as the one we started from
					BraverenTreeViewDragData DragData = (idt.GetData(this._DragDataFormat) as BraverenTreeViewDragData?).GetValueOrDefault();
					if ((DragData.Item != null) && (DragData.NodeItemsSource != null))
					{
                        bool bTreeViewParent = (e.DropFlags == DropFlags.OntoChild);
                        ItemsControl NewNodeItemsSource = e.RelatedTarget as ItemsControl;
                        if (bTreeViewParent == false)
                        {
                            NewNodeItemsSource = this.GetParentNode(e.RelatedTarget as DependencyObject);
                        }

                        if (NewNodeItemsSource == null) // pulled it out of thin air or the treeviewitem doesn't have a node parent.
                            return true;
                        IList NewItemsSource = NewNodeItemsSource.ItemsSource as IList;
                        if (NewItemsSource == null)
                            return true;

						int NewIndex = -1;
                        if (bTreeViewParent == false)
                        {
                            NewIndex = NewNodeItemsSource.ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);
                            if (e.DropFlags == DropFlags.BelowChild || e.DropFlags == DropFlags.RightHandChild)
                                ++NewIndex;
                        }

						// NB: A check, but not strictly necessary since the dragdrop operation will refuse
						// if and the AllowedDropEffect flag wasn't set on DragDropFlags.
						if ((e.DragEventArgs.Effects == DragDropEffects.Move) || 
							(e.DragEventArgs.Effects == DragDropEffects.Copy))
						{
							if (e.DragEventArgs.Effects == DragDropEffects.Move)
							{
								int CurrentIndex = DragData.NodeItemsSource.IndexOf(DragData.Item);
								if (bTreeViewParent == false)
								{
									// drop beside another: it's the same index, in the same directory
									if (NewItemsSource == DragData.NodeItemsSource && (NewIndex == CurrentIndex))
										return true;
								}
								// drop onto or into the item itself or one of its descendants: it can't hold itself
								for (ItemsControl Node = NewNodeItemsSource; Node is BraverenPassiveTreeViewItem; Node = this.GetParentNode(Node))
								{
									if (Node.DataContext == DragData.Item)
										return true;
								}
								
								// remove the old current index.
								if (CurrentIndex >= 0)
								{
									DragData.NodeItemsSource.Remove(DragData.Item);
									// the removal moved the later items of the same list up by one
									if (NewItemsSource == DragData.NodeItemsSource && CurrentIndex < NewIndex)
										--NewIndex;
								}
							}

							// Insert the item (a copy: its clone) into the collection where it now lives.
							object NewItem = (e.DragEventArgs.Effects == DragDropEffects.Copy) ? this._CloneTreeViewDataItemHandler(DragData.Item) : DragData.Item;
                            if (bTreeViewParent == true)
                            {
                                NewItemsSource.Add(NewItem);
                            }
                            else
                                NewItemsSource.Insert(NewIndex, NewItem);
						}

					}

					// the drag came from this tree view: it is handled here
					return true;
				}
			}

			// Didn't know it this belonged to this class... better not eat the message.
			return false;
		}
		#endregion
		#endregion
	}
}
