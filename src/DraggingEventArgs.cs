using System;
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Arguments of DragManager.BeginDrag, EndDrag and NoDrag: the BeginDrag handler supplies the
	/// data, the allowed effects and the feedback that follows the cursor.
	/// </summary>
	public class DraggingEventArgs : EventArgs
	{
		private MouseEventArgs _MouseEventArgs;
		private object _RelatedSource;
		private IDataObject _DataObject;
		private DragDropEffects _AllowedEffects = DragDropEffects.None;
		private DragDropEffects _Effects = DragDropEffects.None;
		private UIElement _DragFeedback;
		private UIElement _DragFeedbackPlacementTarget;
		private Point _DragFeedbackOffset;

		public DraggingEventArgs( MouseEventArgs mouseEventArgs, object relatedSource )
		{
			_MouseEventArgs = mouseEventArgs;
			_RelatedSource = relatedSource;
		}

		public MouseEventArgs MouseEventArgs
		{
			get { return _MouseEventArgs; }
		}

		/// <summary>
		/// The item named by the CanDrag handler.
		/// </summary>
		public object RelatedSource
		{
			get { return _RelatedSource; }
		}

		/// <summary>
		/// The data to drag; without it no drag takes place.
		/// </summary>
		public IDataObject DataObject
		{
			get { return _DataObject; }
			set { _DataObject = value; }
		}

		public DragDropEffects AllowedEffects
		{
			get { return _AllowedEffects; }
			set { _AllowedEffects = value; }
		}

		/// <summary>
		/// The effect the drag ended with (on EndDrag).
		/// </summary>
		public DragDropEffects Effects
		{
			get { return _Effects; }
			internal set { _Effects = value; }
		}

		/// <summary>
		/// Shown under the cursor while dragging.
		/// </summary>
		public UIElement DragFeedback
		{
			get { return _DragFeedback; }
			set { _DragFeedback = value; }
		}

		/// <summary>
		/// The element the feedback is placed on; the dragged-from element when null.
		/// </summary>
		public UIElement DragFeedbackPlacementTarget
		{
			get { return _DragFeedbackPlacementTarget; }
			set { _DragFeedbackPlacementTarget = value; }
		}

		/// <summary>
		/// The point of the feedback that lies under the cursor.
		/// </summary>
		public Point DragFeedbackOffset
		{
			get { return _DragFeedbackOffset; }
			set { _DragFeedbackOffset = value; }
		}
	}
}
