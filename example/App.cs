/*
 * Starts the example application: after the base start-up it registers the library view factory, a
 * "Main" command context and a Ctrl+G greet command that shows a message box, then opens the main
 * window. MainWindow reuses the two constants below, so its context and command name match these
 * registrations.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;

namespace Example
{
    /// <summary>
    /// The application: BraverenApplication creates and publishes the settings at start-up and
    /// saves them at exit.
    /// </summary>
    public class App : BraverenApplication
    {
        public const string MainContext = "Main";
        public const string GreetCommand = "Example.Greet";

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ModelViewManager.RegisterView(new LibraryViewFactory());

            CommandRegistry.RegisterContext(MainContext);
            ViewCommand greet = CommandRegistry.RegisterCommand(GreetCommand, "Greets the reader", null,
                new ContextGesture(MainContext, Key.G, ModifierKeys.Control));
            // MainWindow here is the Application property, which WPF sets to the first window
            // created, the one shown below, so that window owns the box.
            greet.Command = new ModelCommand(p => BraverenMessageBox.Show(MainWindow, "Hello, reader.", "Example",
                MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK), null);

            // Created last: its constructor uses the greet command's name and asks
            // ModelViewManager for a view, so both registrations above come first.
            new MainWindow().Show();
        }
    }
}
