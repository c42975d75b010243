/*
 * Flag sets, handler delegates and advisor interfaces for drag and drop. A source advisor decides
 * what can be dragged and supplies the data, visual feedback and allowed effects, then learns the
 * final effect. A target advisor screens incoming data and handles the drop at a given point.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    [Flags]
    public enum DragFlags
    {
        None = 0,
        Enable = 0x1,
        PresetData = 0x10,
        PresetFeedbackRoot = 0x20,
        PresetFeedbackChild = 0x40,
        RepositionSelf = 0x100,
        CopySelf = 0x200,
        /// <summary>
        /// DefaultPreset is 0x1 | 0x10 | 0x20 = 0x31; adding RepositionSelf gives 0x131, and adding
        /// CopySelf after that gives 0x331.
        /// </summary>
        DefaultPreset = Enable | PresetData | PresetFeedbackRoot,
        DefaultPresetReposSelf = DefaultPreset | RepositionSelf,
        DefaultPresetReposCopySelf = DefaultPresetReposSelf | CopySelf
    }

    public enum DropFlags
    {
        None = 0,
        OntoRoot = 0x1,
        OntoChild = 0x100,
        LeftHandChild = 0x1000,
        RightHandChild = 0x2000,
        AboveChild = 0x4000,
        BelowChild = 0x8000,
        /// <summary>
        /// Although not marked as flags, the composite members are bit unions: BesideChild is
        /// 0xF000 and Child adds OntoChild for 0xF100. A test for any child drop therefore needs a
        /// mask rather than an equality check.
        /// </summary>
        BesideChild = LeftHandChild | RightHandChild | AboveChild | BelowChild,
        Child = OntoChild | BesideChild
    }

    public delegate void CanDragEventHandler(object sender, CanDragEventArgs e);
    public delegate void CanDropEventHandler(object sender, DropEventArgs e);
    public delegate void DraggingEventHandler(object sender, DraggingEventArgs e);
    public delegate void DroppedEventHandler(object sender, DropEventArgs e);
    public delegate void ClipboardEventHandler(object sender, ClipboardEventArgs e);
    public delegate object CloneListBoxDataItemEventHandler(object dataItem);

    /// <summary>
    /// Supplies the data and feedback for elements dragged from a source element
    /// </summary>
    public interface IDragSourceAdvisor
    {
        UIElement SourceUI
        {
            get;
            set;
        }

        DragDropEffects SupportedEffects
        {
            get;
        }

        DataObject GetDataObject(UIElement draggedElt);
        /// <summary>
        /// Returns the element shown as drag feedback for the dragged element.
        /// </summary>
        UIElement GetVisualFeedback(UIElement draggedElt);
        void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects);
        bool IsDraggable(UIElement dragElt);
    }

    /// <summary>
    /// Decides what a target element accepts and handles completed drops
    /// </summary>
    public interface IDropTargetAdvisor
    {
        UIElement TargetUI
        {
            get;
            set;
        }

        bool IsValidDataObject(IDataObject obj);
        void OnDropCompleted(object sender, DragEventArgs args, Point dropPoint);
    }
}
