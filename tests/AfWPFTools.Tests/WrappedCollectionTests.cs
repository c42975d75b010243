using System.Collections.Generic;
using System.Collections.Specialized;
using Braveren.AppFramework.WPF;
using Braveren.ObjectModel;
using Xunit;

namespace AfWPFTools.Tests
{
    public class WrappedCollectionTests
    {
        [Fact]
        public void InnerChangesArriveAsStandardEventsFromTheWrapper()
        {
            var inner = new BraverenObservableCollection<string>();
            var wrapper = new WrappedBraverenObservableCollection<string>(inner);
            var events = new List<NotifyCollectionChangedEventArgs>();
            var properties = new List<string>();
            wrapper.CollectionChanged += (s, e) => { Assert.Same(wrapper, s); events.Add(e); };
            wrapper.PropertyChanged += (s, e) => { Assert.Same(wrapper, s); properties.Add(e.PropertyName); };

            inner.AddRange(new List<string> { "a", "b", "c" });
            var add = events[0];
            Assert.Equal(NotifyCollectionChangedAction.Add, add.Action);
            Assert.Equal(new[] { "a", "b", "c" }, add.NewItems);
            Assert.Equal(0, add.NewStartingIndex);
            Assert.Contains("Count", properties);

            inner.Move(0, 2);
            var move = events[1];
            Assert.Equal(NotifyCollectionChangedAction.Move, move.Action);
            Assert.Equal(0, move.OldStartingIndex);
            Assert.Equal(2, move.NewStartingIndex);
            Assert.Equal(new[] { "b", "c", "a" }, wrapper);

            inner[1] = "z";
            var replace = events[2];
            Assert.Equal(NotifyCollectionChangedAction.Replace, replace.Action);
            Assert.Equal(new[] { "z" }, replace.NewItems);
            Assert.Equal(new[] { "c" }, replace.OldItems);

            inner.RemoveRange(0, 2);
            var remove = events[3];
            Assert.Equal(NotifyCollectionChangedAction.Remove, remove.Action);
            Assert.Equal(new[] { "b", "z" }, remove.OldItems);
            Assert.Equal(0, remove.OldStartingIndex);

            wrapper.Clear();
            Assert.Equal(NotifyCollectionChangedAction.Reset, events[4].Action);
            Assert.Empty(inner);
        }
    }
}
