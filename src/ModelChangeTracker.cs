using System.Windows;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// The value of a ModelChangeTracker dependency property on a WPF element of type T, which
	/// exposes it through <see cref="IModelChangeTrackerTarget{T}.ChangeTracker"/>.
	/// </summary>
	public class ModelChangeTracker<T>
		where T : FrameworkElement, IModelChangeTrackerTarget<T>
	{
	}
}
