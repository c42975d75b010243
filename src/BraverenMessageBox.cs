using System.Collections.Generic;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Shows a <see cref="MessageBoxView"/> in a modal window, and remembers the answer for a
    /// question the user ticked "Don't ask again" for.
    /// </summary>
    public static class BraverenMessageBox
    {
        private static readonly Dictionary<string, MessageBoxResult> s_DontAskAgain = new Dictionary<string, MessageBoxResult>();

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return Show(owner, messageBoxText, caption, button, icon, defaultResult, null, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the message box, unless the user ticked "Don't ask again" for <paramref name="dontAskAgainId"/>:
        /// then it returns the remembered answer at once.
        /// </summary>
        /// <param name="dontAskAgainId">The question's id, or null to show no "Don't ask again" check box.</param>
        /// <param name="daaResult">The answer remembered when the user ticks "Don't ask again".</param>
        /// <returns>The result of the button the user clicked.</returns>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, string dontAskAgainId, MessageBoxResult daaResult)
        {
            MessageBoxResult result;
            if (dontAskAgainId != null && s_DontAskAgain.TryGetValue(dontAskAgainId, out result))
            {
                return result;
            }

            var view = new MessageBoxView(dontAskAgainId, daaResult, messageBoxText, button, icon, defaultResult);
            var window = new Window();
            window.Title = caption;
            window.Content = view;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            if (owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            window.ShowDialog();
            return view.MessageBoxResult;
        }

        public static void SetDontAskAgain(string dontAskAgainId, MessageBoxResult result)
        {
            s_DontAskAgain[dontAskAgainId] = result;
        }
    }
}
