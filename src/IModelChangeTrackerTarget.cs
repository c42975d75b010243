using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// This interface is required when a ModelChangeTracker Dependency Property Type
    /// is set on a WPF element.
    /// </summary>
    public interface IModelChangeTrackerTarget<T>
        where T : FrameworkElement, IModelChangeTrackerTarget<T>
    {
        ModelChangeTracker<T> ChangeTracker
        {
            get;
        }
    }
}
