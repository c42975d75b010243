/*
 * Lays out its children either as a stack offset diagonally by a fixed step, or as a centered pile
 * in which each child is turned by a random angle. LayoutType picks the mode, and both
 * MeasureOverride and ArrangeOverride switch on it. The size measured for a mode must match what
 * that mode's arrange places. Both overrides use the same constants: the pile step sets both the
 * extra measured room and the placement step, and the rotation limit sets both the measured bound
 * and the range of angles.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// BraverenMultiLayoutPanel is a special panel that supports
    /// multiple layout types. It supports these layout types:
    ///   Pile: overlapping elements
    ///   RandomPile: overlapping rotated elements
    /// 
    /// </summary>
    public class BraverenMultiLayoutPanel : Panel
    {
        /// <summary>
        /// Property: LayoutType
        /// </summary>
        public LayoutType LayoutType
        {
            // Its metadata marks it as affecting measure and arrange, so changing the mode re-runs
            // both overrides; the default is Pile.
            get { return (LayoutType)GetValue(LayoutTypeProperty); }
            set { SetValue(LayoutTypeProperty, value); }
        }

        /// <summary>
        /// LayoutTypeProperty
        /// </summary>
        public static readonly DependencyProperty LayoutTypeProperty = DependencyProperty.Register("LayoutType",
                                                                                                   typeof(LayoutType),
                                                                                                   typeof(BraverenMultiLayoutPanel),
                                                                                                   new FrameworkPropertyMetadata(LayoutType.Pile,
                                                                                                                                 FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                                                                                 FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// MeasureOverride
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {

            UIElementCollection items = InternalChildren;

            ItemsControl itemsOwner = ItemsControl.GetItemsOwner(this);
            if (itemsOwner != null)
            {
                int count = itemsOwner.Items.Count;
            }

            // Every child is measured against the panel's full constraint, so its desired size
            // leaves out the room taken by offsets or rotation; that room is added afterwards.
            Size result = constraint;
            Size desiredSize = new Size();

            LayoutType layoutType = LayoutType;
            int itemCount = items.Count;

            switch (layoutType)
            {                
                
                case LayoutType.RandomPile:
                    foreach (UIElement item in items)
                    {
                        // Measure the child.
                        item.Measure(result);
                        Size itemDesiredSize = item.DesiredSize;
                        desiredSize.Width    = Math.Max(desiredSize.Width, itemDesiredSize.Width);
                        desiredSize.Height   = Math.Max(desiredSize.Height, itemDesiredSize.Height);
                    }
                    
                    // A single child gets no compensation, because arrange leaves the last child,
                    // then the only one, at angle zero.
                    if (itemCount > 1)
                    {
                        // Compensate for the rotation of the random pile layout.
                        double halfWidth = 0.5 * desiredSize.Width;
                        double halfHeight = 0.5 * desiredSize.Height;

                        // Fifteen degrees converted to radians, about 0.2618.
                        const double maxRadianAngle = _cMaxRandomPileRotate * Math.PI / 180;

                        // Rotates the corner (halfWidth, halfHeight) by the maximum angle and
                        // doubles it to get an extent; a 100 x 60 child gives about 81.1 x 83.8,
                        // so height grows from 60 to 83.8 and width stays 100.
                        double offsetWidth  = 2 * (Math.Cos(maxRadianAngle) * halfWidth  - Math.Sin(maxRadianAngle) * halfHeight);
                        double offsetHeight = 2 * (Math.Sin(maxRadianAngle) * halfWidth  + Math.Cos(maxRadianAngle) * halfHeight);

                        desiredSize.Width   = Math.Max(desiredSize.Width, offsetWidth);
                        desiredSize.Height  = Math.Max(desiredSize.Height, offsetHeight);

                        // The same corner turned the other way; for 100 x 60 this gives about
                        // 112.1 x 32.1, so the final size is about 112.1 x 83.8, the larger value
                        // on each axis from both turns.
                        offsetWidth         = 2 * (Math.Cos(-maxRadianAngle) * halfWidth  - Math.Sin(-maxRadianAngle) * halfHeight);
                        offsetHeight        = 2 * (Math.Sin(-maxRadianAngle) * halfWidth  + Math.Cos(-maxRadianAngle) * halfHeight);

                        desiredSize.Width   = Math.Max(desiredSize.Width, offsetWidth);
                        desiredSize.Height  = Math.Max(desiredSize.Height, offsetHeight);
                    }
                    break;

                case LayoutType.Pile:
                    foreach (UIElement item in items)
                    {
                        // Measure the child.
                        item.Measure(result);
                        Size itemDesiredSize = item.DesiredSize;
                        desiredSize.Width    = Math.Max(desiredSize.Width, itemDesiredSize.Width);
                        desiredSize.Height   = Math.Max(desiredSize.Height, itemDesiredSize.Height);
                    }

                    // One child adds nothing; three 100 x 60 children measure as 110 x 70, the
                    // room arrange needs when it shifts each earlier child 5 further in each
                    // direction.
                    if (itemCount > 1)
                    {
                        // Add the offset required to display the multiple items.
                        // Each item is offset by _PileOffsetX and _PileOffsetY,
                        // so (itemCount - 1) * offset in each direction
                        desiredSize.Width  += (itemCount - 1) * _PileOffsetX;
                        desiredSize.Height += (itemCount - 1) * _PileOffsetY;
                    }
                    break;
            }

            // Return required size.
            return desiredSize;         
        }


        /// <summary>
        /// ArrangeOverride
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {   
            UIElementCollection items = Children;

            LayoutType layoutType = LayoutType;
            // Every child of the random pile is centered on this point of the final size, not
            // placed at the origin.
            Point center          = VisualObjectAlign.CenterPoint(finalSize);
            int itemCount         = items.Count;

            switch (layoutType)
            {
                case LayoutType.RandomPile:
                    // For the random placement, we offset the items using a rotate
                    // transformation. Then we place all of the items in the center
                    // of the parent.
                    Random random = new Random();
                    // Starting at zero leaves the last child, which is drawn on top, upright; each
                    // later iteration uses the angle drawn at the end of the one before.
                    double angle = 0;
                    for (int i = itemCount - 1; i >= 0; i--)
                    {
                        UIElement item = items[i];

                        // Only create a new transform if an existing one doesn't exist.
                        RotateTransform rt = null;
                        // An existing TransformGroup is reused and its first child taken as the
                        // rotation, so repeated arrange passes update one angle instead of
                        // stacking transforms.
                        TransformGroup tg = item.RenderTransform as TransformGroup;
                        if (tg == null)
                        {
                            tg = new TransformGroup();
                            rt = new RotateTransform();

                            // A centered origin makes each child turn about its own middle, so it
                            // stays over the panel center.
                            item.RenderTransformOrigin  = new Point(0.5, 0.5);
                            item.RenderTransform        = tg;
                            tg.Children.Add(rt);
                        }
                        else
                        {
                            rt = tg.Children.Count > 0 ? tg.Children[0] as RotateTransform : null;
                            if (rt == null)
                            {
                                // A group set by others gets the rotation put in front of its own transforms.
                                rt = new RotateTransform();
                                tg.Children.Insert(0, rt);
                            }
                        }

                        // Center the item at the end.
                        item.Arrange(VisualObjectAlign.CenterOverPoint(item.DesiredSize, center));

                        // As a render transform the angle does not change the arranged slot, which
                        // is why measure reserves the rotated extent itself.
                        rt.Angle = angle;

                        // Next(30) yields 0 to 29, so angles run from -15 to 14 degrees; a new
                        // generator is made on each arrange pass, so the angles are drawn again
                        // every pass.
                        angle = random.Next(30) - _cMaxRandomPileRotate; // -_cMaxRandomPileRotate to _cMaxRandomPileRotate - 1
                    }
                    break;

                case LayoutType.Pile:
                    Point iconPile = new Point(0, 0);
                    // Walking from the last child down puts indexes 2, 1 and 0 of three children
                    // at (0, 0), (5, 5) and (10, 10).
                    for (int i = itemCount - 1; i >= 0; i--)
                    {
                        UIElement item = items[i];
                        item.Arrange(new Rect(iconPile, item.DesiredSize));
                        iconPile.Offset(_PileOffsetX, _PileOffsetY);
                    }
                    break;
            }


            // Reports the full final size, whatever space the children take.
            return finalSize;
        }


        // Constants
        private const double _cMaxRandomPileRotate  = 15.0;
        private const double _PileOffsetX           = 5.0;
        private const double _PileOffsetY           = 5.0;
    }
}
