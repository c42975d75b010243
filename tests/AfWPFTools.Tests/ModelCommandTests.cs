/*
 * Checks ModelCommand's guard and its handling of null delegates, and StateModelCommand's change
 * notification.
 */
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Xunit;

namespace AfWPFTools.Tests
{
    public class ModelCommandTests
    {
        [Fact]
        public void GuardDecidesCanExecuteAndBlocksExecute()
        {
            bool allowed = false;
            var ran = new List<object>();
            // The guard reads the captured allowed flag, so CanExecute changes without the command
            // knowing; hence the manual OnCanExecuteChanged call.
            var cmd = new ModelCommand(p => ran.Add(p), p => allowed && p != null);
            int changed = 0;
            cmd.CanExecuteChanged += (s, e) => changed++;

            Assert.False(cmd.CanExecute("x"));
            cmd.Execute("x");
            Assert.Empty(ran);

            allowed = true;
            // CanExecuteChanged is raised only through this explicit call, so the count becomes 1.
            cmd.OnCanExecuteChanged(this, System.EventArgs.Empty);
            Assert.Equal(1, changed);
            Assert.True(cmd.CanExecute("x"));
            Assert.False(cmd.CanExecute(null));
            // Execute consults the guard itself: null is refused, so ran ends up holding only "x".
            cmd.Execute(null);
            cmd.Execute("x");
            Assert.Equal(new object[] { "x" }, ran);
        }

        [Fact]
        public void WithoutGuardTheActionAloneDecides()
        {
            object got = null;
            var cmd = new ModelCommand(p => got = p, null);
            Assert.True(cmd.CanExecute(null));
            cmd.Execute(7);
            Assert.Equal(7, got);

            // With no action at all CanExecute is false, and Execute must not throw.
            var empty = new ModelCommand(null, null);
            Assert.False(empty.CanExecute(null));
            empty.Execute(null);
        }

        [Fact]
        public void StateRaisesPropertyChangedOnlyWhenItChanges()
        {
            // Starts with State true, so setting true again raises nothing.
            var cmd = new StateModelCommand(p => { }, null, true);
            var names = new List<string>();
            cmd.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            cmd.State = true;
            Assert.Empty(names);
            cmd.State = false;
            Assert.False(cmd.State);
            Assert.Equal(new[] { "State" }, names);
        }
    }
}
