/*
 * Makes checkboxes that share a SelectionGroup behave like radio buttons in Single mode. Loaded
 * checkboxes register in a static map keyed by their group, move when the group changes and leave
 * it when unloaded; a box without a group is in none. A click in Single mode unchecks every other
 * registered box of the group and checks this one, then raises Click and runs the command. Other
 * modes toggle normally.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF {

  public class GroupCheckBox : CheckBox {
    private static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(GroupCheckBox), new FrameworkPropertyMetadata(SelectionMode.Single));
    private static readonly DependencyProperty SelectionGroupProperty = DependencyProperty.Register("SelectionGroup", typeof(object), typeof(GroupCheckBox), new FrameworkPropertyMetadata(null, OnSelectionGroupChanged));

    public SelectionMode SelectionMode {
      get { return (SelectionMode)GetValue(SelectionModeProperty); }
      set { SetValue(SelectionModeProperty, value); }
    }
    public object SelectionGroup {
      get { return GetValue(SelectionGroupProperty); }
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
      // A box without a group is registered nowhere, because Dictionary rejects a null key.
      if (SelectionGroup == null)
        return;
      if (!_checkBoxes.TryGetValue(SelectionGroup, out list)){
        list = new List<GroupCheckBox>();
        _checkBoxes.Add(SelectionGroup, list);
      }
      if (!list.Contains(this))
        list.Add(this);
    }

    public void OnUnloaded(object sender, RoutedEventArgs e) {
      List<GroupCheckBox> list;
      if (SelectionGroup != null && _checkBoxes.TryGetValue(SelectionGroup, out list)) {
        list.Remove(this);
        if (list.Count == 0)
          _checkBoxes.Remove(SelectionGroup);
      }
      
    }

    private static void OnSelectionGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      // A loaded box leaves its old group and joins the new one.
      GroupCheckBox chk = (GroupCheckBox)d;
      List<GroupCheckBox> list;
      if (e.OldValue != null && _checkBoxes.TryGetValue(e.OldValue, out list)) {
        list.Remove(chk);
        if (list.Count == 0)
          _checkBoxes.Remove(e.OldValue);
      }
      if (chk.IsLoaded)
        chk.OnLoaded(chk, null);
    }

    protected override void OnClick() {
      // In Single mode a loaded box with a group is registered in it; clicking a box that is
      // already checked keeps it checked (OnToggle). The base click raises Click and runs the command.
      if (SelectionMode == SelectionMode.Single && SelectionGroup != null) {
        foreach (GroupCheckBox chk in _checkBoxes[SelectionGroup]) {
          if (chk != this)
            chk.IsChecked = false;
        }
      }
      base.OnClick();
    }

    protected override void OnToggle() {
      if (SelectionMode == SelectionMode.Single)
        this.IsChecked = true;
      else
        base.OnToggle();
    }
  }
}
