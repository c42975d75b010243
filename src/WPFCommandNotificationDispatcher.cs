/*
 * Hands command notifications to a WPF Dispatcher at Send priority. On the dispatcher's own
 * thread, the delegate runs synchronously at once. From any other thread, it is queued and the
 * caller does not wait.
 */
using System;
using System.Windows.Threading;
using Braveren.AppFramework;

namespace Braveren.AppFramework.WPF
{
    public class WPFCommandNotificationDispatcher : ICommandNotificationDispatcher
    {
        public WPFCommandNotificationDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void BeginInvoke(Delegate d, object a, object b)
        {
            if (_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(DispatcherPriority.Send, d, a, b);
            }
            else
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Send, d, a, b);
            }
        }

        Dispatcher _dispatcher;
    }
}
