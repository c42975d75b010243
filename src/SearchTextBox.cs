/*
 * A text box that adds a clear command and a drop-down ContextMenu property. It takes its look
 * from a style keyed to its own type rather than to the base class. The static command is bound on
 * each instance, so any part of the control's template that raises CmdDeleteText reaches that
 * instance's handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Search textbox
    /// </summary> 
    public class SearchTextBox : BraverenInfoTextBox
    {

        public static RoutedCommand CmdDeleteText = new RoutedCommand();
        public static readonly DependencyProperty DropDownMenuProperty = DependencyProperty.Register("DropDownMenu", typeof(ContextMenu), typeof(SearchTextBox), new UIPropertyMetadata(null));

        static SearchTextBox()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        public SearchTextBox() : base()
        {
            // Binding the shared command here makes each box handle CmdDeleteText raised inside
            // it.
            CommandBindings.Add(new CommandBinding(CmdDeleteText, ExecuteDeleteText));
        }

        public ContextMenu DropDownMenu
        {
            get { return (ContextMenu)GetValue(DropDownMenuProperty); }
            set { SetValue(DropDownMenuProperty, value); }
        }

        # region Command executors

        private void ExecuteDeleteText(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking the command handled stops it routing on to bindings on ancestor elements.
            e.Handled = true;
            Text = null;
        }
        #endregion
    }
}
