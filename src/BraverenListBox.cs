using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework;


namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Simple Listbox, with preset DataFormat for data sharing scheme
	/// drag.
	/// </summary>
	/// <remarks>Possibly easier to derive from MultiSelector?</remarks>
	public class BraverenListBox : ListBox
	{
		//**********************************************************************
		#region constructors


		/// <summary>
		/// Default constructor.
		/// </summary>
		public BraverenListBox()
		{
			_DragManager = new DragManager(this);
			_DragManager.CanDrag += OnCanDragCore;
			_DragManager.BeginDrag += OnBeginDrag;
			_DragManager.EndDrag += OnEndDrag;
			_DragManager.NoDrag += OnNoDrag;

			_DropManager = new DropManager(this);
			_DropManager.CanDrop += OnCanDropCore;
			_DropManager.CanDropRepeated += OnCanDropRepeatedCore;
			_DropManager.Dropped += OnDroppedCore;
		}

		#endregion

		// DRAG HANDLE SELF
		const string _DragHandleSelfFormatString = "DragHandleSelfBraverenListBox";
		//**********************************************************************
		#region events


		/// <summary>
		/// Event for extenally controlling the dragging of BraverenListBox items.
		/// </summary>
		public event CanDragEventHandler CanDrag;

		/// <summary>
		/// Event that notifies that items are about to be dragged.
		/// Externally controlling the DragDrop data portion of the op
		/// happens here.
		/// </summary>
		public event DraggingEventHandler BeginDrag;

		/// <summary>
		/// Event that notifies that dragging has completed.
		/// </summary>
		public event DraggingEventHandler EndDrag;

		/// <summary>
		/// This happens when the cursor has moved over the BraverenListBox.
		/// Use this to externally control the operations that are allowed.
		/// </summary>
		public event CanDropEventHandler CanDrop;

		/// <summary>
		/// This event handles dropped state.
		/// Use this to externally take care of the data that was dropped
		/// on us.
		/// </summary>
		public event DroppedEventHandler Dropped;

		/// <summary>
		/// When handled, copying items within this list is offered during dragging.
		/// </summary>
		public event CloneListBoxDataItemEventHandler CloneListBoxDataItem;

		#endregion

		#region fields and properties
		#region AllowDragFlags


		DragFlags	_AllowDragFlags;
		/// <summary>
		/// To select the options that this control offers during dragging.
		/// Reasonable defaults will be determined.
		/// </summary>
		public DragFlags AllowDragFlags
		{
			get { return _AllowDragFlags; }
			set { _AllowDragFlags = value; }
		}

		#endregion
		#region DragManager


		readonly DragManager _DragManager;

		#endregion
		#region AllowDropFlags


		DropFlags	_AllowDropFlags;
		/// <summary>
		/// To select the options that this control offers during dropping.
		/// Reasonable defaults will be determined.
		/// </summary>
		public DropFlags AllowDropFlags
		{
			get { return _AllowDropFlags; }

			set
			{
				_AllowDropFlags = value;
				_DropManager.AllowDropFlags = _AllowDropFlags;
			}
		}

		#endregion
		#region DropManager


		DropManager _DropManager;

		#endregion
		#region DragDataFormat


		// This is the actual custom handling part of the drag/drop scheme
		string	_DragDataFormat		= "BraverenListBoxSelection";
		/// <summary>
		/// Allow caller to attach data to the drag operation.
		/// Format must be valid and non empty.
		/// </summary>		
		public string DragDataFormat
		{
			get { return _DragDataFormat; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentException("DragDataFormat must be a valid non empty string.");
				}
				_DragDataFormat = value;
			}
		}

		#endregion
		#region DragFeedBackStyle
		/// <summary>Style to dress up a dragged item (of DragFeedbackControl type) during a drag-drop.</summary>
		public Style DragFeedBackStyle
		{
			get { return (Style) GetValue(DragFeedBackStyleProperty); }
			set { SetValue(DragFeedBackStyleProperty, value); }
		}

		/// <summary>Backing store for the DragFeedBackStyle property. </summary>
		public static readonly DependencyProperty DragFeedBackStyleProperty = DependencyProperty.Register("DragFeedBackStyle", typeof(Style), typeof(BraverenListBox), new UIPropertyMetadata(null));

		#endregion
		#region DropFeedBackStyle
		/// <summary>Style to dress up the drop feedback during a drag-drop.</summary>
		public Style DropFeedBackStyle
		{
			get { return (Style) GetValue(DropFeedBackStyleProperty); }
			set { SetValue(DropFeedBackStyleProperty, value); }
		}

		static void OnDropFeedBackStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenListBox o = (BraverenListBox) d;
			o._DropManager.DropFeedBackStyle = e.NewValue as Style;
		}

		/// <summary>Backing store for the DropFeedBackStyle property. </summary>
		public static readonly DependencyProperty DropFeedBackStyleProperty = DependencyProperty.Register("DropFeedBackStyle", typeof(Style), typeof(BraverenListBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDropFeedBackStyleChanged));
		#endregion
		#region Override/virtual methods


		/// <summary>
		/// Ensure that our BraverenPassiveListBoxItems and not standard ListBoxItems,
		/// are used.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new BraverenPassiveListBoxItem();
		}

		#endregion
		#endregion
		#region drag+drop handling and overridables


		void OnCanDragCore (object sender, CanDragEventArgs e)
		{
			if((_AllowDragFlags & DragFlags.Enable) == 0)
			{
				e.Handled = true;
				return;
			}// drag is not enabled

			// Only Visual based children are relevant to us.
			if((e.MouseButtonEventArgs.OriginalSource is Visual) == false) return;

			// Assume that the item being dragged is the item under the mouse cursor.
			ListBoxItem sourceLBI = VisualTree.FindAssignableParent
				<ListBoxItem>(e.MouseButtonEventArgs.OriginalSource as DependencyObject, true);
			
			if (null == sourceLBI) return; // cursor is not over an item
			e.RelatedSource = sourceLBI;

			// Derived classes and callers can adjust availability
			OnCanDrag(this, e);

			// Was drag blocked by derived classes or caller?
			if (e.CanDrag)
			{
				// Check to see if MouseDown should be cancelled ...
				// ... it should be cancelled if the item being dragged is selected already and one of the keyboard modifiers is
				// being pressed. This allows the user to select several items with the mouse and then remove one with Ctrl + LeftClick
				bool isMultiSelection = (SelectedItems.Count > 1);

				if (sourceLBI.IsSelected && (Keyboard.Modifiers == ModifierKeys.None))
				{
					if(isMultiSelection)
					{
						// Do not move focus to the dragged item,
						// leave the focus as it currently is.
						Focus();
						// Set MouseButtonEventArgs.Handled to true.
						e.MouseButtonEventArgs.Handled = true;
						// Want the NoDrag event
						e.WantNoDragEvent = true;
					}
				}
			}
		} // OnCanDragCore


		/// <summary>
		/// Allows derived classes and callers who use this control to manage 
		/// whether a drag op should even start.
		/// Call e.g. when the dragged-over is an item off down the bottom of a listbox
		/// where the user doesn't expect a drag to start.
		/// </summary>
		protected virtual void OnCanDrag (object sender, CanDragEventArgs e)
		{
			if(CanDrag != null)
			{
				CanDrag(sender, e);
				return;
			}
			e.CanDrag = true;
			e.Handled = true;
		} // OnCanDrag


		/// <summary>
		/// This is the main Drag handler.
		/// You may still cancel the drag by setting DataObject to null, but everything
		/// else is taken care of for you.
		/// </summary>
		protected virtual void OnBeginDrag (object sender, DraggingEventArgs e)
		{
			IList selectedItems = SelectedItems;
			if (0 == selectedItems.Count) return;

			bool feedbackRoot	= 0 != (_AllowDragFlags & DragFlags.PresetFeedbackRoot);
			bool feedbackChild	= 0 != (_AllowDragFlags & DragFlags.PresetFeedbackChild);
			if (feedbackRoot || feedbackChild)
			{// style shadow on the drag handler
				// Create the drag feedback from the UI-Elements that are currently
				// selected in the BraverenListBox.
				// The representation of a ListBox that is created automatically is very
				// small when the height of the items is small too, so we manually create
				// the drag feedback here.
				// prepare feedback
				//   for each OntoChild or BesideChild,
				//   drag feedback is determined by selection.
				List<UIElement> children = new List<UIElement>();

				// Show at most the preferred maximum number of ListBoxItems as part of the drop feedback
				ItemContainerGenerator icg = ItemContainerGenerator;
				int cnt = Math.Min(selectedItems.Count, DragFeedbackControl.PreferredMaximumNumberOfUIElements);
				for (int i = selectedItems.Count - cnt; i < selectedItems.Count; ++i)
				{
					ListBoxItem lbi = icg.ContainerFromItem(selectedItems[i]) as ListBoxItem;
					if (null == lbi) continue;

					if (feedbackRoot) children.Add(lbi);
					else if (feedbackChild)
					{
						ContentPresenter cp = VisualTree.FindAssignableChild<ContentPresenter>(lbi);
						if (null == cp) continue;
						if (VisualTreeHelper.GetChildrenCount(cp) > 0 &&
						    VisualTreeHelper.GetChild(cp, 0) is UIElement element) children.Add(element);
					}
				}

				if (children.Count > 0)
				{
					DragFeedbackControl feedback = new DragFeedbackControl(children, SelectedItems.Count);
					if (null != DragFeedBackStyle) feedback.Style = DragFeedBackStyle;
					e.DragFeedback = feedback;
				} // have some feedback to show.
			} // want feedback


			bool dataPreset		= (_AllowDragFlags & DragFlags.PresetData) == DragFlags.PresetData;
			if (dataPreset)
			{// Fill data object with content drag/drop handle self op.
				ObservableCollection<object> dataItems = new ObservableCollection<object>();
				foreach(object o in selectedItems) dataItems.Add(o);

				e.DataObject = new DataObject(_DragDataFormat, dataItems);
			} // PresetData - fill data obj for drag/drop handle self

			if ((_AllowDragFlags & DragFlags.RepositionSelf) == DragFlags.RepositionSelf)
			{
				e.AllowedEffects |= DragDropEffects.Move;
			}

			if ((_AllowDragFlags & DragFlags.CopySelf) == DragFlags.CopySelf &&
				CloneListBoxDataItem != null)
			{
				e.AllowedEffects |= DragDropEffects.Copy;
			}

			// Allow external control
			if (BeginDrag != null) BeginDrag(sender, e);
			else if(dataPreset && false == IsDragHandleSelf)
			{// if external control is not used, we need to determine the allowed effects
				e.AllowedEffects = DragDropEffects.Copy;
			}

			// BraverenListBox Special processing
			if(IsDragHandleSelf)
			{
				IDataObject dataObject = e.DataObject;
				if (dataObject != null)
				{
					_DragHandleSelfID = Guid.NewGuid();
					dataObject.SetData(_DragHandleSelfFormatString, _DragHandleSelfID);
				} // if we have a docobj
			} // IsDragHandleSelf
		} // OnBeginDrag


		/// <summary>
		/// Called when dragging has completed; raises the EndDrag event.
		/// </summary>
		protected virtual void OnEndDrag (object sender, DraggingEventArgs e)
		{
			if (EndDrag != null) EndDrag(sender, e);
		}


		/// <summary>
		/// Selects only the item under the mouse cursor.
		/// This is a workaround that gets called only when the selection did not change,
		/// when *no* dragging operation got perfomed.
		/// </summary>
		void OnNoDrag (object sender, DraggingEventArgs e)
		{
			// ListBox e.RelatedSource is ListBoxItem

			ListBoxItem sourceLBI = e.RelatedSource as ListBoxItem;

			// only done when no modifier key is pressed.
			if (sourceLBI != null && Keyboard.Modifiers == ModifierKeys.None)
			{
				SelectedItem = null;
				SelectedItem = ItemContainerGenerator.ItemFromContainer(sourceLBI);
			}
		}
		
		void OnCanDropCore(object sender, DropEventArgs e)
		{
			if ((int)_AllowDropFlags == 0)
			{
				e.DragEventArgs.Effects = DragDropEffects.None;
				e.DragEventArgs.Handled = true;
				return;
			}// dropping is not enabled

			SetupDropEventsArgs(e);

			// BraverenListBox Special processing
			if (IsDragHandleSelf && DragHandleSelfCanDrop(e)) return; // else we handle it at OntoRoot
			
			// Allow external control.
			if ((int)_AllowDropFlags != 0)
			{
				OnCanDrop(this, e);
			}
		}

		void OnCanDropRepeatedCore(object sender, DropEventArgs e)
		{
			if (IsDragHandleSelf)
			{
				SetupDropEventsArgs(e);
				if (DragHandleSelfCanDrop(e)) return; // else we handle it at OntoRoot
			}

			if ((int)_AllowDropFlags != 0)
			{
				SetupDropEventsArgs(e);
				// Give the containers a chance to update visuals for drag and drop feedback
				OnCanDrop(this, e);
			}
			else
			{
				e.DragEventArgs.Effects = DragDropEffects.None;
				e.DragEventArgs.Handled = true;
				e.Handled = true; // this is a way this event can be handled by derived classes
			}
		} // OnCanDropRepeatedCore

		void OnDroppedCore(object sender, DropEventArgs e)
		{
			// only operations in BraverenListBox are supported
			if (IsDragHandleSelf && DragHandleSelfDropped(e)) return;

			// Allow external component to handle the data and remove it,
			// depending on the e.Effects property.
			OnDropped(this, e);
		}

		/// <summary>
		/// Allows derived classes and callers to decide which drop effects are allowed.
		/// Without a CanDrop handler nothing can be dropped.
		/// </summary>
		protected virtual void OnCanDrop(object sender, DropEventArgs e)
		{
			if (CanDrop != null)
			{
				CanDrop(sender, e);
				e.DragEventArgs.Handled = true;
				return;
			}
			e.DragEventArgs.Effects = DragDropEffects.None;
		} // OnCanDrop

		/// <summary>
		/// Raises the Dropped event for data that was dropped on us.
		/// </summary>
		protected virtual void OnDropped(object sender, DropEventArgs e)
		{
			if (Dropped != null) Dropped(sender, e);
		} // OnDropped

		/// <summary>
		/// Determines the related target and the drop flags for the current mouse position.
		/// </summary>
		protected virtual void SetupDropEventsArgs (DropEventArgs e)
		{
			// assume source/dest feedback is same (cf before glide)
			// possible for override to change the e.RelatedTarget...
			e.RelatedTarget = GetRelatedTarget(e.DragEventArgs.OriginalSource);
			if (e.RelatedTarget is BraverenListBox)
			{
				e.DropFlags = DropFlags.OntoRoot;
				e.FeedbackDropFlags = DropFlags.OntoRoot;
			}
			else if (e.RelatedTarget is ListBoxItem)
			{
				e.DropFlags = GetDropFlagsForListBoxItemDrop(e);
				e.FeedbackDropFlags = e.DropFlags;
			}
			else
			{
				e.DropFlags = DropFlags.None;
				e.FeedbackDropFlags = DropFlags.None;
			}
		}

		/// <summary>
		/// Get the for this control "RelatedTarget", i.e. the container of the original
		/// source that is under the current mouse cursor.
		/// Alternatively, you can override this method to provide a custom behavior.
		/// </summary>
		protected virtual object GetRelatedTarget(object source)
		{
			DependencyObject dobj = source as DependencyObject;
			while (null != dobj)
			{
				if (dobj is BraverenListBox || dobj is ListBoxItem)
				{
					return dobj;
				}
				dobj = VisualTreeHelper.GetParent(dobj);
			}
			return dobj;
		}

		/// <summary>
		/// Determines which operation should be used, Beside or Onto.
		/// This implementation is called when dragging over a ListBoxItem
		/// (probably the descendant in the VisualTree)
		/// </summary>
		protected virtual DropFlags GetDropFlagsForListBoxItemDrop(DropEventArgs e)
		{
			DropFlags allow = e.AllowDropFlags;
			bool onto = 0 != (allow & DropFlags.OntoChild);
			bool beside = 0 != (allow & DropFlags.BesideChild);
			if (false == onto && false == beside) return DropFlags.None;

			// don't care beyond here
			if (onto && false == beside) return DropFlags.OntoChild;

			ListBoxItem visualItem = e.RelatedTarget as ListBoxItem;
			if (null == visualItem) return DropFlags.None;

			bool withLeft = 0 != (allow & DropFlags.LeftHandChild);
			bool withRight = 0 != (allow & DropFlags.RightHandChild);
			bool withAbove = 0 != (allow & DropFlags.AboveChild);
			bool withBelow = 0 != (allow & DropFlags.BelowChild);

			// Determine the drop operation based on the provided DropFlags
			Size renderSize = visualItem.RenderSize;
			Rect ontoRect = new Rect(renderSize);
			double w = renderSize.Width / 3d;
			double h = renderSize.Height / 3d;
			if (withLeft)
			{
				ontoRect.X += w;
				ontoRect.Width -= w;
			}
			if (withRight)
			{
				ontoRect.Width -= w;
			}
			if (withAbove)
			{
				ontoRect.Y += h;
				ontoRect.Height -= h;
			}
			if (withBelow)
			{
				ontoRect.Height -= h;
			}

			Point pos = e.DragEventArgs.GetPosition(visualItem);

			if (onto && ontoRect.Contains(pos)) return DropFlags.OntoChild;
			else if (withLeft && pos.X < ontoRect.Left) return DropFlags.LeftHandChild;
			else if (withRight && pos.X > ontoRect.Right) return DropFlags.RightHandChild;
			else if (withAbove && pos.Y < ontoRect.Top) return DropFlags.AboveChild;
			else if (withBelow && pos.Y > ontoRect.Bottom) return DropFlags.BelowChild;
			else return DropFlags.None;
		}

		#region Processing for IsDragHandleSelf scenario

		bool IsDragHandleSelf
		{ get { return (_AllowDragFlags & (DragFlags.RepositionSelf | DragFlags.CopySelf)) != 0; } }

		// identification of same BraverenListBox object to add self support
		Guid _DragHandleSelfID;

		// returns true and clears the OntoRoot flags if the drag started in this list;
		// else returns false
		bool DragHandleSelfCanDrop(DropEventArgs e)
		{
			IDataObject doj = e.DragEventArgs.Data;
			if (doj.GetDataPresent(_DragHandleSelfFormatString))
			{
				Guid dragID = (Guid) doj.GetData(_DragHandleSelfFormatString);
				if (dragID == _DragHandleSelfID)
				{
					// clear OntoRoot feedback
					e.DropFlags &= ~DropFlags.OntoRoot;
					e.FeedbackDropFlags &= ~DropFlags.OntoRoot;
					e.DragEventArgs.Effects = DropManager.GetSelfDropEffects(e.DragEventArgs);
					return true;
				}
			}
			return false;
		} // DragHandleSelfCanDrop

		bool DragHandleSelfDropped(DropEventArgs e)
		{
			IDataObject doj = e.DragEventArgs.Data;
			if (doj.GetDataPresent(_DragHandleSelfFormatString))
			{
				Guid dragID = (Guid) doj.GetData(_DragHandleSelfFormatString);
				if (dragID == _DragHandleSelfID)
				{
					IList dragItems = doj.GetData(_DragDataFormat) as IList;
					if (dragItems != null)
					{
						IList targetList = ItemsSource as IList;
						int dropIndex = ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);
						if (targetList == null ||
						    (e.DropFlags & DropFlags.BesideChild) == 0)
						{
							// do nothing
						}
						else
						{
							if (e.DropFlags == DropFlags.RightHandChild ||
							    e.DropFlags == DropFlags.BelowChild)
								++dropIndex;
							if (e.DragEventArgs.Effects == DragDropEffects.Copy)
							{
								// copy
								foreach (object obj in dragItems)
								{
									object objToAdd = CloneListBoxDataItem(obj);
									targetList.Insert(dropIndex++, objToAdd);
								}
							}
							else if (e.DragEventArgs.Effects == DragDropEffects.Move)
							{
								// move
								Type targetListType = targetList.GetType();
								MethodInfo moveMethodInfo = null;
								if (targetListType.IsGenericType &&
								    targetListType.GetGenericTypeDefinition() == typeof(ObservableCollection<>))
								{
									moveMethodInfo = targetListType.GetMethod("Move");
								}

								foreach (object obj in dragItems)
								{
									int index = targetList.IndexOf(obj);
									if (index >= 0)
									{
										if (index < dropIndex) --dropIndex;
										if (dropIndex != index)
										{
											if (moveMethodInfo != null)
											{
												moveMethodInfo.Invoke(targetList, new object[] {index, dropIndex++});
											}
											else
											{
												targetList.RemoveAt(index);
												targetList.Insert(dropIndex++, obj);
											}
										}
										else ++dropIndex; // already in place
									}
									else
									{
										targetList.Insert(dropIndex++, obj);
									}
								}
							} // if effect move
						} // have somewhere to drop it
					} // we have dragged items
					return true;
				} // our drag
			} // our format
			return false;
		} // DragHandleSelfDropped

		#endregion
		#endregion
	} // class BraverenListBox
}
