/*
 * Tests that WrappedBraverenObservableCollection forwards changes to its inner collection as
 * standard single-item events sent by the wrapper itself. A list that applies each event at its
 * index must stay equal to the inner collection after every event. Range operations therefore
 * arrive split into one event per item, and Clear called on the wrapper reaches the inner
 * collection and arrives as Reset.
 */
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
        public void InnerChangesArriveAsSingleItemStandardEventsFromTheWrapper()
        {
            var inner = new BraverenObservableCollection<string>();
            var wrapper = new WrappedBraverenObservableCollection<string>(inner);
            // what a bound view keeps: a copy that follows the events, one item at its index each
            var view = new List<string>();
            var actions = new List<NotifyCollectionChangedAction>();
            var properties = new List<string>();
            // The equality check at the end of this handler runs after each event. It requires
            // correct indices in every event, and it requires that the inner collection already
            // holds the change when the event arrives.
            wrapper.CollectionChanged += (s, e) =>
            {
                Assert.Same(wrapper, s);
                actions.Add(e.Action);
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        Assert.Single(e.NewItems);
                        view.Insert(e.NewStartingIndex, (string)e.NewItems[0]);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        Assert.Single(e.OldItems);
                        Assert.Equal(view[e.OldStartingIndex], e.OldItems[0]);
                        view.RemoveAt(e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Move:
                        Assert.Equal(view[e.OldStartingIndex], e.NewItems[0]);
                        view.RemoveAt(e.OldStartingIndex);
                        view.Insert(e.NewStartingIndex, (string)e.NewItems[0]);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        Assert.Single(e.NewItems);
                        // Replace locates the old item by value, which is enough here because the
                        // test's items are distinct.
                        view[view.IndexOf((string)e.OldItems[0])] = (string)e.NewItems[0];
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        view = new List<string>(wrapper);
                        break;
                }
                Assert.Equal(inner, view);
            };
            wrapper.PropertyChanged += (s, e) => { Assert.Same(wrapper, s); properties.Add(e.PropertyName); };

            // Four items added as a range produce four separate Add events, and the wrapper also
            // raises a Count property change.
            inner.AddRange(new List<string> { "a", "b", "c", "d" });
            Assert.Equal(4, actions.Count);
            Assert.Contains("Count", properties);

            // Moving "a" from index 0 to index 2 shifts "b" and "c" left.
            inner.Move(0, 2);
            Assert.Equal(new[] { "b", "c", "a", "d" }, wrapper);

            inner[1] = "z";
            Assert.Equal(new[] { "b", "z", "a", "d" }, view);

            // Removing "z" and "a" produces two Remove events. That makes 8 in total: 4 Add, 1
            // Move, 1 Replace and 2 Remove.
            inner.RemoveRange(1, 2);
            Assert.Equal(new[] { "b", "d" }, view);
            Assert.Equal(8, actions.Count);

            // Clear on the wrapper empties the inner collection, and the ninth event, at index 8,
            // is a Reset.
            wrapper.Clear();
            Assert.Equal(NotifyCollectionChangedAction.Reset, actions[8]);
            Assert.Empty(inner);
        }
    }
}
