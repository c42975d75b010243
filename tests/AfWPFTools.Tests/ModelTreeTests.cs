/*
 * Tests the nested-model tree: nesting and removal events that reach ancestors, the rule of one
 * parent per model, search by type and index, and shutdown. Each test builds its own small tree of
 * NodeModel instances. All nodes in a tree share one log list, so the order of their ShuttingDown
 * events can be checked as a single sequence.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Xunit;

namespace AfWPFTools.Tests
{
    public class ModelTreeTests
    {
        /// <summary>
        /// Test node that appends its Name to the shared log when ShuttingDown is raised. Setting
        /// Refuse makes its Shutdown report failure.
        /// </summary>
        private class NodeModel : Model
        {
            public readonly List<string> Log;
            public readonly string Name;
            public bool Refuse;

            public NodeModel(string name, List<string> log)
            {
                Name = name;
                Log = log;
                ShuttingDown += (s, e) => Log.Add(Name);
            }

            public override bool Shutdown()
            {
                // When Refuse is true the && short-circuits, so base.Shutdown is never called and
                // this node adds nothing to the log. The refusal test relies on that.
                return !Refuse && base.Shutdown();
            }
        }

        /// <summary>
        /// A separate subtype used only so FindModel has a narrower type to search for. Because it
        /// derives from NodeModel, a search for NodeModel also counts it.
        /// </summary>
        private class LeafModel : NodeModel
        {
            public LeafModel(string name, List<string> log) : base(name, log) { }
        }

        [Fact]
        public void NestingIsReportedToEveryAncestor()
        {
            var log = new List<string>();
            var root = new NodeModel("root", log);
            var middle = new NodeModel("middle", log);
            var leaf = new LeafModel("leaf", log);
            // Middle is nested before any handler is attached, so this step records nothing.
            root.AddNestedModel(middle);
            var added = new List<string>();
            var removed = new List<string>();
            root.NestedModelAdded += m => added.Add("root:" + ((NodeModel)m).Name);
            middle.NestedModelAdded += m => added.Add("middle:" + ((NodeModel)m).Name);
            root.NestedModelRemoved += m => removed.Add("root:" + ((NodeModel)m).Name);
            leaf.NestedModelRemoved += m => removed.Add("leaf");

            // The event is raised on the direct parent first and then on the root, which is why
            // "middle:leaf" comes before "root:leaf".
            middle.AddNestedModel(leaf);
            Assert.Equal(new[] { "middle:leaf", "root:leaf" }, added);
            Assert.Same(middle, leaf.ParentModel);
            Assert.Same(root, leaf.FindRootModel());

            // Only "root:leaf" is recorded. The missing "leaf" entry shows that the removed
            // model's own NestedModelRemoved is not raised for its own detachment.
            middle.RemoveNestedModel(leaf);
            Assert.Equal(new[] { "root:leaf" }, removed);
            Assert.Null(leaf.ParentModel);
            Assert.False(middle.HasNestedModels);
        }

        [Fact]
        public void AModelTakesOnlyOneParent()
        {
            var log = new List<string>();
            var first = new NodeModel("first", log);
            var second = new NodeModel("second", log);
            var child = new NodeModel("child", log);
            first.AddNestedModel(child);

            // ThrowsAny leaves the exception type open. The check that second gained nothing shows
            // a failed add leaves both trees unchanged.
            Assert.ThrowsAny<Exception>(() => second.AddNestedModel(child));
            Assert.Empty(second.NestedModels);

            // Once detached, the child is free again and can be nested under a different parent.
            first.RemoveNestedModel(child);
            second.AddNestedModel(child);
            Assert.Same(second, child.ParentModel);
        }

        [Fact]
        public void FindModelSearchesByTypeAndIndex()
        {
            var log = new List<string>();
            var root = new NodeModel("root", log);
            var a = new LeafModel("a", log);
            var b = new NodeModel("b", log);
            var c = new LeafModel("c", log);
            var deep = new LeafModel("deep", log);
            var e = new NodeModel("e", log);
            var deeper = new LeafModel("deeper", log);
            root.AddNestedModel(a);
            root.AddNestedModel(b);
            root.AddNestedModel(c);
            root.AddNestedModel(e);
            b.AddNestedModel(deep);
            e.AddNestedModel(deeper);

            // The non-recursive search counts only root's direct children that match, in insertion
            // order. Here a is match 0 and c is match 1, so index 2 returns null.
            Assert.Same(a, root.FindModel(typeof(LeafModel), false));
            Assert.Same(c, root.FindModel(typeof(LeafModel), false, 1));
            Assert.Null(root.FindModel(typeof(LeafModel), false, 2));
            // Subtypes match too: a (a LeafModel) is match 0, so index 1 lands on b rather than on
            // e.
            Assert.Same(b, root.FindModel(typeof(NodeModel), false, 1));
            // A search with no match returns null rather than throwing.
            Assert.Null(b.FindModel(typeof(string), true));
            // The recursive search numbers all matching direct children before it descends. So a=0
            // and c=1 come first, and deep in b's subtree gets 2.
            Assert.Same(deep, root.FindModel(typeof(LeafModel), true, 2));
            // the count carries from b's subtree into e's
            Assert.Same(deeper, root.FindModel(typeof(LeafModel), true, 3));
        }

        [Fact]
        public void ShutdownTakesTheTreeApartLeavesFirst()
        {
            var log = new List<string>();
            var root = new NodeModel("root", log);
            var a = new NodeModel("a", log);
            var a1 = new NodeModel("a1", log);
            var b = new NodeModel("b", log);
            root.AddNestedModel(a);
            root.AddNestedModel(b);
            a.AddNestedModel(a1);

            // The log order b, a1, a, root shows three things: children shut down last-added
            // first, a child's subtree goes before the child itself, and the parent goes last.
            // Each shut-down child is also detached.
            Assert.True(root.Shutdown());
            Assert.Equal(new[] { "b", "a1", "a", "root" }, log);
            Assert.False(root.HasNestedModels);
            Assert.Null(a.ParentModel);
        }

        [Fact]
        public void ShutdownStopsAtAChildThatRefuses()
        {
            var log = new List<string>();
            var root = new NodeModel("root", log);
            var a = new NodeModel("a", log) { Refuse = true };
            var b = new NodeModel("b", log);
            root.AddNestedModel(a);
            root.AddNestedModel(b);

            // b was added last, so it shuts down first and is logged and removed. a then refuses,
            // which stops root before root logs itself, and a stays nested under root.
            Assert.False(root.Shutdown());
            Assert.Equal(new[] { "b" }, log);
            Assert.Equal(new List<IModel> { a }, root.NestedModels);
            Assert.Same(root, a.ParentModel);
        }
    }
}
