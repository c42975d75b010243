/*
 * Carries the state of one drag-and-drop operation over a target: the underlying WPF drag event, a
 * related target object and the drop flags the target allows. The chosen flags and the feedback
 * flags can never hold bits outside the allowed set, because the constructor and both setters mask
 * them with it. Handled and IsSelfDrop are plain flags that handlers set and read.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
   public class DropEventArgs : EventArgs
   {
      private DragEventArgs _DragEventArgs;
      private object _RelatedTarget;
      private DropFlags _AllowDropFlags;
      private DropFlags _DropFlags;
      private DropFlags _FeedbackDropFlags;
      private bool _Handled;
      private bool _SelfDrop;

      public DropEventArgs( DragEventArgs dragEventArgs, object relatedTarget, DropFlags allowDropFlags )
      {
         _DragEventArgs = dragEventArgs;
         _RelatedTarget = relatedTarget;
         _AllowDropFlags = allowDropFlags;
         // Starts from OntoRoot limited to the allowed flags, so if OntoRoot is not allowed, none
         // of its bits survive in the initial choice.
         _DropFlags = DropFlags.OntoRoot & _AllowDropFlags;
         _FeedbackDropFlags = _DropFlags;
      }

      public DragEventArgs DragEventArgs
      {
         get { return _DragEventArgs; }
         set { _DragEventArgs = value; }
      }

      public object RelatedTarget
      {
         get { return _RelatedTarget; }
         set { _RelatedTarget = value; }
      }

      public DropFlags AllowDropFlags
      {
         get { return _AllowDropFlags; }
      }

      public DropFlags DropFlags
      {
         get { return _DropFlags; }
         // Bits the target does not allow are dropped silently, so assigning one of them leaves
         // that bit cleared.
         set { _DropFlags = value & _AllowDropFlags; }
      }

      public bool IsSelfDrop
      {
         get { return _SelfDrop; }
         set { _SelfDrop = value; }
      }

      public DropFlags FeedbackDropFlags
      {
         get { return _FeedbackDropFlags; }
         set { _FeedbackDropFlags = value & _AllowDropFlags; }
      }

      public bool Handled
      {
         get { return _Handled; }
         set { _Handled = value; }
      }
   }
}
