/*
 * Shared enums, delegates and two small interfaces used by the framework's controls. Several enums
 * are bit sets whose combined members are unions of single bits, while the rest are plain choices.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public enum AnimatedWindowAnimationType
    {
        None,
        Fade,
        Flip
    }

    public enum BraverenOverlayPanelOverlayMode
    {
        Automatic,
        Clipping,
        Transparency
    }

    public enum CustomWindowStyle
    {
        System,
        Theme
    }

    public enum DelayImageLoadOptions
    {
        LoadNew,
        Reload
    }

    public enum EditTextControlFlags
    {
        /// <summary>
        /// Each value is a single bit meant to be combined: trigger bits sit in the low byte, and
        /// 0x100 and 0x200 set what happens once editing starts, so StartEditOnF2 |
        /// SelectTextOnStart is 0x104.
        /// </summary>
        StartEditOnClick = 0x1,
        StartEditOnDoubleClick = 0x2,
        StartEditOnF2 = 0x4,
        StartEditOnEnter = 0x8,
        StartEditOnGotFocus = 0x10,
        SelectTextOnStart = 0x100,
        SetCursorToClickPosition = 0x200
    }

    public delegate void EditTextChangedEventHandler(object sender, EditTextChangedEventArgs e);

    public enum ExtendedTextTrimming
    {
        None,
        CharacterEllipsis,
        WordEllipsis,
        PathEllipsis
    }

    public enum HorizontalHideMode
    {
        None,
        CenterToEdges,
        LeftToRight,
        RightToLeft
    }

    public enum VerticalHideMode
    {
        None,
        CenterToEdges,
        TopToBottom,
        BottomToTop
    }

    public enum LayoutType
    {
        Default,
        HorizontalStack,
        VerticalStack,
        Wrap,
        Pile,
        RandomPile
    }

    public enum RotateDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    [Flags]
    public enum StandardDialogButtons
    {
        None = 0,
        Ok = 0x1,
        Cancel = 0x2,
        /// <summary>
        /// OkCancel is 0x1 | 0x2 = 3, so a HasFlag(Ok) test is true for it as well.
        /// </summary>
        OkCancel = Ok | Cancel
    }

    public enum TransitionViewEffect
    {
        Default,
        Switch,
        Fade,
        CrossFade,
        Wipe
    }

    public enum TransitionViewState
    {
        A,
        B
    }

    [Flags]
    public enum WindowRestoreMode
    {
        None = 0,
        Location = 0x1,
        Size = 0x2,
        State = 0x4,
        /// <summary>
        /// Bounds is 0x1 | 0x2 = 3 and All adds State for 7, while None restores nothing.
        /// </summary>
        Bounds = Location | Size,
        All = Bounds | State
    }

    public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);

    /// <summary>
    /// Implemented by editors whose changes can be applied or discarded
    /// </summary>
    public interface IApplyCancel
    {
        /// <summary>
        /// Each returns a bool reporting the outcome of applying or discarding the pending changes.
        /// </summary>
        bool ApplyChanges();
        bool CancelChanges();
    }

    /// <summary>
    /// A pool of reusable framework elements
    /// </summary>
    public interface IFrameworkElementPool
    {
        void AddElement(FrameworkElement elem);

        FrameworkElement NextElement
        {
            get;
        }
    }
}
