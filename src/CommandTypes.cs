/*
 * Enums and delegates for command contexts and view command lists, reporting whether an item was
 * loaded or unloaded and whether a command is registered or active.
 */
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public enum ActiveChangedAction
    {
        Loaded,
        Unloaded
    }

    public enum CommandState
    {
        Registered,
        Active
    }

    public delegate void ActiveContextsChangedHandler(UIElement sender, string Context, ActiveChangedAction action);

    public delegate void ActiveViewCommandListsChangedHandler(object key, ViewCommandList vcl, ActiveChangedAction action);
}
