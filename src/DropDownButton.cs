/*
 * Toggle button that opens its context menu below itself on click, with its checked state bound to
 * whether that menu is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    public class DropDownButton : ToggleButton
    {
        public DropDownButton()
        {
            // The path is resolved on this button, so IsChecked follows DropDownMenu.IsOpen and
            // clears itself when the menu closes.
            Binding binding = new Binding("DropDownMenu.IsOpen");
            binding.Source = this;
            this.SetBinding(ToggleButton.IsCheckedProperty, binding);
        }

        public ContextMenu DropDownMenu
        {
            get { return (ContextMenu)GetValue(DropDownMenuProperty); }
            set { SetValue(DropDownMenuProperty, value); }
        }

        public static readonly DependencyProperty DropDownMenuProperty =
                    DependencyProperty.Register("DropDownMenu",
                                                typeof(ContextMenu),
                                                typeof(DropDownButton),
                                                new UIPropertyMetadata(null));

        /// <summary>
        /// base.OnClick is not called, so the button never toggles itself. A click only opens the
        /// menu, and with no DropDownMenu set it does nothing.
        /// </summary>
        protected override void OnClick()
        {
            ContextMenu dropDownMenu = this.DropDownMenu;
            if (dropDownMenu != null)
            {
                dropDownMenu.PlacementTarget = this;
                dropDownMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                dropDownMenu.IsOpen = true;
            }
        }
    }

}
