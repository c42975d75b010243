using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public enum SelectionAdornerNavigationPoint
    {
        Previous,
        Next,
        Up,
        Down,
        First,
        Last,
        /// This is a rather generalized navigation that is used to describe movement type
        /// operations toward a visual, e.g. it could be used for tabbing through controls,
        /// or for finding nested visuals.
        TowardVisual,
    }

    /// <summary>
    /// This interface is for customizing the behavior of a SelectionAdorner when used within
    /// a control, such as an ItemsControl.  It is meant to follow an association between visuals
    /// and their data, and provide details about how to enumerate them.  This additional information
    /// is required by the SelectionAdorner, in order to properly format its Selection Model and return
    /// objects that represent "selectable items."
    /// </summary>
    /// <typeparam name="TVisual"></typeparam>
    /// <typeparam name="TDataItem"></typeparam>
    public interface ISelectionInfo<TVisual, TDataItem>
    {
        /// <summary>
        /// This method is called by the SelectionAdorner whenever it needs to determine the set of objects
        /// represented by a mouse click, rect, point, etc.
        /// </summary>
        /// <param name="testElement">This is the element that was directly tested for a hit by the HitTestParameter.
        /// Provided to make it easy to specify a root for the NextInTree method</param>
        /// <param name="hitParam">This is the direct hit test parameter that was used in the test.  It is provided so that
        /// appropriate visual cues, like mouse location, can be used as hints to determine what set of
        /// pointers should be returned.</param>
        /// <param name="adornedParam">This is the hit test parameter for the adorned visual (i.e.:e.ClickThroughElement).  This is mostly
        /// useful when implementing a SelectionInfo that operates within a container like Canvas.  In such cases,
        /// no lookup link exists for elements within the canvas, but you may still wish to handle selection within it.</param>
        /// <returns>Returns an enumeration of the selected items based on the test element provided.</returns>
        IEnumerable<TDataItem> GetSelectableItems(TVisual testElement, HitTestParameters adornedParam, HitTestParameters hitParam);

        /// <summary>
        /// This method is called by the SelectionAdorner when the navigation point requires moving to a new "sister" control for
        /// the current origin visual.
        /// </summary>
        void Navigate(TVisual originElement, TDataItem originItem, SelectionAdornerNavigationPoint nav, object param, out TVisual visual, out TDataItem item);
        IEnumerable<TDataItem> GetItemsInRect(Rect rect);
        IEnumerable<TDataItem> GetItemsInRange(TVisual beginElement, TDataItem beginItem, TVisual endElement, TDataItem endItem);
    }
}
