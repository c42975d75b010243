/*
 * Tests that SelectionModel keeps its current item and its active flag apart from SelectedItems,
 * and checks which property notifications each change raises and in what order.
 */
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Xunit;

namespace AfWPFTools.Tests
{
    public class SelectionModelTests
    {
        [Fact]
        public void CurrentItemAndSelectionAreKeptApart()
        {
            var model = new SelectionModel<string>();
            var changes = new List<string>();
            model.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Setting the current item and activating it raises CurrentItem and then
            // IsCurrentItemActive.
            model.SetCurrentItemActivate("x");
            Assert.Equal(new[] { "CurrentItem", "IsCurrentItemActive" }, changes);
            Assert.True(model.IsCurrentItemActive);

            changes.Clear();
            // Repeating the same item while it is already active changes nothing, so no
            // notification is raised.
            model.SetCurrentItemActivate("x");
            Assert.Empty(changes);

            // The plain setter clears the active flag, and it does not add the item to
            // SelectedItems.
            model.CurrentItem = "y";
            Assert.Equal(new[] { "CurrentItem", "IsCurrentItemActive" }, changes);
            Assert.False(model.IsCurrentItemActive);
            Assert.False(model.IsSelected("y"));

            model.SelectedItems.Add("y");
            Assert.True(model.IsSelected("y"));
            model.SelectedItems.Remove("y");
            Assert.False(model.IsSelected("y"));
        }

        [Fact]
        public void FirstCurrentItemIsAnnouncedEvenWhenItEqualsTheDefault()
        {
            var model = new SelectionModel<int>();
            var changes = new List<string>();
            model.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Zero equals int's default, yet the first assignment still raises CurrentItem and
            // sets HasCurrentItem. The second assignment is then a no-op.
            model.CurrentItem = 0;
            model.CurrentItem = 0;
            Assert.Equal(new[] { "CurrentItem" }, changes);
            Assert.True(model.HasCurrentItem);
        }
    }
}
