namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Describes the kind of change made to the contents of a collection.
    /// </summary>
    public enum ContainedCollectionChangedAction
    {
        Added,
        AboutToRemove,
        Cleared,
        Reset
    }

    public delegate void ContainedCollectionChangedEventHandler(object sender, ContainedCollectionChangedEventArgs e);

    /// <summary>
    /// Use for Collection objects that should give notification of changes to their contents.
    /// </summary>
    public interface INotifyContainedCollectionChanged
    {
        event ContainedCollectionChangedEventHandler ContainedCollectionChanged;
    }
}
