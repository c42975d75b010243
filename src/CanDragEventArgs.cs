using System;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Arguments of DragManager.CanDrag, raised when the mouse button goes down on the attached
	/// element: the handler allows the drag, names the dragged item and may ask for NoDrag.
	/// </summary>
	public class CanDragEventArgs : EventArgs
	{
		private MouseButtonEventArgs _MouseButtonEventArgs;
		private object _RelatedSource;
		private bool _CanDrag;
		private bool _Handled;
		private bool _WantNoDragEvent;

		public CanDragEventArgs( MouseButtonEventArgs mouseButtonEventArgs )
		{
			_MouseButtonEventArgs = mouseButtonEventArgs;
		}

		public MouseButtonEventArgs MouseButtonEventArgs
		{
			get { return _MouseButtonEventArgs; }
		}

		/// <summary>
		/// The item to drag; handed on to BeginDrag, EndDrag and NoDrag.
		/// </summary>
		public object RelatedSource
		{
			get { return _RelatedSource; }
			set { _RelatedSource = value; }
		}

		/// <summary>
		/// A drag starts only when this is set to true.
		/// </summary>
		public bool CanDrag
		{
			get { return _CanDrag; }
			set { _CanDrag = value; }
		}

		/// <summary>
		/// Marks the decision as made.
		/// </summary>
		public bool Handled
		{
			get { return _Handled; }
			set { _Handled = value; }
		}

		/// <summary>
		/// Asks for the NoDrag event when the button goes up without a drag.
		/// </summary>
		public bool WantNoDragEvent
		{
			get { return _WantNoDragEvent; }
			set { _WantNoDragEvent = value; }
		}
	}
}
