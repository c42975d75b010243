using System;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
   /// <summary>
   /// Utility class with various static methods to distribute and move objects over 2D surface.
   /// </summary>
   public static class VisualObjectAlign
   {
      // ----------------------
      //  Size/rect functions
      // ----------------------

      /// <summary>
      /// Determines size of the object so that it best fits the container while preserving its size ratio.
      /// </summary>
      /// <returns>New object size</returns>
      public static Size FillWithRatio( Size objectSize, Size containerSize )
      {
         double widthScale  = objectSize.Width / containerSize.Width;
         double heightScale = objectSize.Height / containerSize.Height;
         double scale = Math.Max(widthScale, heightScale);
         return new Size((int)(objectSize.Width / scale), (int)(objectSize.Height / scale));
      }

      /// <summary>
      /// Calculates object bounds within container so that it fits the container 
      /// while preserving its size ratio. Resulting object bounds are center within container bounds.
      /// </summary>
      public static Rect FillWithRatio( Size objectSize, Rect containerRect )
      {
         Size newSize = FillWithRatio(objectSize, containerRect.Size);
         return new Rect(containerRect.Width / 2 - newSize.Width / 2 + containerRect.X,
            containerRect.Height / 2 - newSize.Height / 2 + containerRect.Y,
            newSize.Width, newSize.Height);
      }

      /// <summary>
      /// Determines the center point for the specified object size. The returned 
      /// coordinates are relative to top-left corner of the supposed object rect.
      /// </summary>
      public static Point CenterPoint( Size objectSize )
      {
         return new Point(objectSize.Width / 2, objectSize.Height / 2);
      }

      /// <summary>
      /// Determines the center point for the specified object rect. The returned 
      /// coordinates are relative to top-left corner of the supposed object rect.
      /// </summary>
      public static Point CenterPoint( Rect objectRect )
      {
         return new Point(objectRect.Width / 2, objectRect.Height / 2);
      }

      /// <summary>
      /// Centers specified object so that it is drawn 
      /// over anchor point with its center.
      /// </summary>
      public static Rect CenterOverPoint( Size objectSize, Point point )
      {
         return new Rect(point.X - objectSize.Width / 2, point.Y - objectSize.Height / 2, objectSize.Width, objectSize.Height);
      }

      /// <summary>
      /// Centers object so that it is drawn over anchor point with its center.
      /// </summary>
      public static Rect CenterOverPoint( Rect objectRect, Point point )
      {
         return new Rect(point.X - objectRect.Width / 2, point.Y - objectRect.Height / 2, objectRect.Width, objectRect.Height);
      }

      /// <summary>
      /// Centers object relatively to given container bounds.
      /// </summary>
      public static Rect CenterOverRect( Rect objectRect, Rect containerRect )
      {
         // CenterPoint is relative to the container's top-left corner, so the container's position is added.
         return CenterOverPoint(objectRect, CenterPoint(containerRect) + (Vector)containerRect.Location);
      }

      /// <summary>
      /// Moves point so that it fits given rectangle.
      /// </summary>
      public static Point MoveInto( Point point, Rect containerRect )
      {
         Point result = point;
         if( result.X < containerRect.X )
         {
            result.X = containerRect.X;
         }
         else if( result.X > containerRect.Right )
         {
            result.X = containerRect.Right;
         }

         if( result.Y < containerRect.Y )
         {
            result.Y = containerRect.Y;
         }
         else if( result.Y > containerRect.Bottom )
         {
            result.Y = containerRect.Bottom;
         }
         return result;
      }

      /// <summary>
      /// Determines position of specified point snapped to device pixels.
      /// </summary>
      public static Point SnapToDevicePixels( PresentationSource source, Point point )
      {
         if( source == null )
         {
            return point;
         }

         Point newPoint;
         newPoint = source.CompositionTarget.TransformToDevice.Transform(point);
         newPoint.X = Math.Round(newPoint.X);
         newPoint.Y = Math.Round(newPoint.Y);
         return source.CompositionTarget.TransformFromDevice.Transform(newPoint);
      }

      /// <summary>
      /// Determines position and size of specified rect snapped to device pixels.
      /// </summary>
      public static Rect SnapToDevicePixels( PresentationSource source, Rect rect )
      {
         if( source == null )
         {
            return rect;
         }

         Point p1 = SnapToDevicePixels(source, rect.Location);
         Point p2 = SnapToDevicePixels(source, rect.BottomRight);
         return new Rect(p1, p2);
      }

      public static Rect ConvertFromDevicePixels( PresentationSource source, Rect rect )
      {
         if( source == null || source.CompositionTarget == null )
         {
            return rect;
         }

         Matrix matrix = source.CompositionTarget.TransformFromDevice;
         Point p1 = matrix.Transform(rect.TopLeft);
         Point p2 = matrix.Transform(rect.BottomRight);
         return new Rect(p1, p2);
      }

      public static Rect ConvertToDevicePixels( PresentationSource source, Rect rect )
      {
         if( source == null || source.CompositionTarget == null )
         {
            return rect;
         }

         Matrix matrix = source.CompositionTarget.TransformToDevice;
         Point p1 = matrix.Transform(rect.TopLeft);
         Point p2 = matrix.Transform(rect.BottomRight);
         return new Rect(p1, p2);
      }

      // ----------------------
      //  Screen bounds stuff
      // ----------------------

      /// <summary>
      /// Moves bounds rect into screen bounds so that it's fully visible.
      /// </summary>
      public static Point MoveToScreenBounds( Rect bounds )
      {
         return MoveToScreenBounds(bounds, new Thickness(0));
      }

      /// <summary>
      /// Moves bounds rect into screen bounds so that it's fully visible.
      /// </summary>
      public static Point MoveToScreenBounds( Rect bounds, Thickness margin )
      {
         Point pos = bounds.Location;
         Rect screenRect = Screen.FromRect(bounds).WorkingArea;
         screenRect.Offset(margin.Left, margin.Top);
         screenRect.Width -= margin.Left + margin.Right;
         screenRect.Height -= margin.Top + margin.Bottom;

         // Calculate offsets:
         if( pos.X + bounds.Width > screenRect.Right )
            pos.X = screenRect.Right - bounds.Width;

         if( pos.X < screenRect.Left )
            pos.X = screenRect.Left;

         if( pos.Y + bounds.Height > screenRect.Bottom )
            pos.Y = screenRect.Bottom - bounds.Height;

         if( pos.Y < screenRect.Top )
            pos.Y = screenRect.Top;
         return pos;
      }

      public static Rect FitToScreenBounds( Rect bounds )
      {
         return FitToScreenBounds(bounds, new Thickness(0));
      }

      public static Rect FitToScreenBounds( Rect bounds, Thickness margin )
      {
         Rect screenRect = Screen.FromRect(bounds).WorkingArea;
         screenRect.Offset(margin.Left, margin.Top);
         screenRect.Width -= margin.Left + margin.Right;
         screenRect.Height -= margin.Top + margin.Bottom;

         Size screenSize = screenRect.Size;
         if( bounds.Width > screenSize.Width )
         {
            bounds.Width = screenSize.Width;
         }

         if( bounds.Height > screenSize.Height )
         {
            bounds.Height = screenSize.Height;
         }

         Rect newBounds = bounds;
         if( newBounds.Left < screenRect.Left )
         {
            newBounds.X = screenRect.Left;
         }
         else if( newBounds.Right > screenRect.Right )
         {
            newBounds.X = screenRect.Right - newBounds.Width;
         }

         if( newBounds.Top < screenRect.Top )
         {
            newBounds.Y = screenRect.Top;
         }
         else if( newBounds.Bottom > screenRect.Bottom )
         {
            newBounds.Y = screenRect.Bottom - newBounds.Height;
         }
         return newBounds;
      }
   }
}
