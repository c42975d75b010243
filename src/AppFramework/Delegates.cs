using System;

namespace Braveren.AppFramework
{
	public delegate void EventHandlerT();

	public delegate void EventHandlerT<T>(T arg);

	/// <summary>
	/// Marshals a command's change notification, a delegate taking (sender, args), to the UI thread.
	/// </summary>
	public interface ICommandNotificationDispatcher
	{
		void BeginInvoke(Delegate d, object a, object b);
	}
}
