/*
 * Pairs a command's logic with its own RoutedCommand and attaches it to elements through an
 * attached property. Setting CreateCommandBinding.Command on an element replaces that element's
 * command bindings with one that routes the model's RoutedCommand to OnExecute and OnQueryEnabled.
 * Controls inside the element whose Command is that RoutedCommand then reach the model.
 */
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public abstract class CommandModel 
	{
		private RoutedCommand _routedCommand;

		public CommandModel()
		{
			// Each model gets its own RoutedCommand, so two models never answer each other's
			// requests.
			_routedCommand = new RoutedCommand();
		}

		/// <summary>
		/// The routed command of this command model
		/// </summary>
		public RoutedCommand Command { get { return _routedCommand; } }

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		abstract public void OnExecute(object sender, ExecutedRoutedEventArgs e);

		/// <summary>
		/// Query the CanExecute state.
		/// Override this function to return the canExecute value;
		/// by default the command can always execute.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public virtual void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			// Handling the query stops it routing on to bindings higher up the tree.
			e.Handled = true;
		}
	}

    /// <summary>
    /// CreateCommandBinding : attached property that binds a CommandModel to an element
    /// </summary>
    public static class CreateCommandBinding
    {
        public static CommandModel GetCommand(DependencyObject sender) { return (CommandModel)sender.GetValue(CommandProperty); }
        public static void SetCommand(DependencyObject sender, CommandModel command) { sender.SetValue(CommandProperty, command); }

        private static void OnCommandInvalidated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws when the property is set on something that is not a UIElement.
            UIElement uiElement = (UIElement)dependencyObject;
            // Clearing removes every binding already on the element, not just one added earlier
            // through this property.
            uiElement.CommandBindings.Clear();

            CommandModel commandModel = e.NewValue as CommandModel;
            if (commandModel != null)
            {
                uiElement.CommandBindings.Add(new CommandBinding(commandModel.Command, commandModel.OnExecute, commandModel.OnQueryEnabled));
            }

            // Asks WPF to query CanExecute again at once, so controls reflect the new binding
            // without waiting for the next input.
            CommandManager.InvalidateRequerySuggested();
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(CommandModel), typeof(CreateCommandBinding), new PropertyMetadata(OnCommandInvalidated));
    }
}
