/*
 * Tests the three-state IsSelected of OptionSet. An active set derives its value from its options,
 * giving null when they are mixed, and pushes any assigned value down to every option. A passive
 * set stores its own value and leaves its options untouched.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Braveren.AppFramework.WPF;
using Xunit;

namespace AfWPFTools.Tests
{
    public class OptionSetTests
    {
        /// <summary>
        /// Builds an active set with one option per flag, named "o0", "o1" and so on, with values
        /// 0, 1, ….
        /// </summary>
        private static OptionSet ActiveSet(params bool[] selected)
        {
            var options = new ObservableCollection<Option>();
            for (int i = 0; i < selected.Length; i++)
                options.Add(new Option("o" + i, i, selected[i]));
            return new OptionSet("set", options, true);
        }

        [Fact]
        public void ActiveSetDerivesItsStateAndPushesItDown()
        {
            var set = ActiveSet(true, false, true);
            // With true, false, true the options disagree, so the derived state is null.
            Assert.Null(set.IsSelected);
            var changes = new List<string>();
            set.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            set.IsSelected = true;
            Assert.True(set.IsSelected);
            Assert.All(set.Options, o => Assert.True(o.IsSelected));
            // One assignment over three options makes the set itself raise IsSelected four times,
            // so listeners should not expect a single notification.
            Assert.Equal(4, changes.Count);
            Assert.All(changes, n => Assert.Equal("IsSelected", n));

            // Changing one option makes the set derive its state again, back to null.
            set.Options[1].IsSelected = false;
            Assert.Null(set.IsSelected);
            set.IsSelected = false;
            Assert.False(set.IsSelected);
        }

        [Fact]
        public void PassiveSetKeepsItsOwnValue()
        {
            var options = new ObservableCollection<Option> { new Option("a", null, true) };
            var set = new OptionSet("set", options, false);
            // The passive set starts at null even though its only option is selected, and the
            // assignment below does not reach that option.
            Assert.Null(set.IsSelected);
            set.IsSelected = false;
            Assert.False(set.IsSelected);
            Assert.True(options[0].IsSelected);
        }
    }
}
