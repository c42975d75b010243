/*
 * Makes checkboxes that share a SelectionGroup behave like radio buttons in Single mode. Loaded
 * checkboxes register in a static map keyed by their group and leave it when unloaded, and a click
 * in Single mode unchecks every other registered box of the group and checks this one. Other modes
 * toggle normally.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF {

  public class GroupCheckBox : CheckBox {
    private static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(GroupCheckBox), new FrameworkPropertyMetadata(SelectionMode.Single));
    private static readonly DependencyProperty SelectionGroupProperty = DependencyProperty.Register("SelectionGroup", typeof(object), typeof(GroupCheckBox), new FrameworkPropertyMetadata(null));

    public SelectionMode SelectionMode {
      get { return (SelectionMode)GetValue(SelectionModeProperty); }
      set { SetValue(SelectionModeProperty, value); }
    }
    public object SelectionGroup {
      get { return (object)GetValue(SelectionGroupProperty); }
      set { SetValue(SelectionGroupProperty, value); }
    }

    public GroupCheckBox() : base() {
      Loaded += new RoutedEventHandler(OnLoaded);
      Unloaded += new RoutedEventHandler(OnUnloaded);
    }

    /// <summary>
    /// Static, so shared by every GroupCheckBox in the process; a group's list is dropped once its
    /// last box unloads.
    /// </summary>
    private static Dictionary<object, List<GroupCheckBox>> _checkBoxes = new Dictionary<object, List<GroupCheckBox>>();

    public void OnLoaded(object sender, RoutedEventArgs e) {
      List<GroupCheckBox> list;
      // SelectionGroup must be non-null at load, because Dictionary rejects a null key.
      if (!_checkBoxes.TryGetValue(SelectionGroup, out list)){
        list = new List<GroupCheckBox>();
        _checkBoxes.Add(SelectionGroup, list);
      }
      if (!list.Contains(this))
        list.Add(this);
    }

    public void OnUnloaded(object sender, RoutedEventArgs e) {
      List<GroupCheckBox> list;
      if (_checkBoxes.TryGetValue(SelectionGroup, out list)) {
        list.Remove(this);
        if (list.Count == 0)
          _checkBoxes.Remove(SelectionGroup);
      }
      
    }

    protected override void OnClick() {
      if (SelectionMode == SelectionMode.Single) {
        // This box must be loaded so its group exists; clicking a box that is already checked
        // keeps it checked.
        foreach (GroupCheckBox chk in _checkBoxes[SelectionGroup]) {
          if (chk != this)
            chk.IsChecked = false;
        }
        this.IsChecked = true;
      } else {
        base.OnClick();
      }
    }
  }
}
