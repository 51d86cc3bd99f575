/*
 * Exercises GalvoMex.Collections: topological sorting, ComplexTreeNode parenting, TreeCreator
 * building a tree from parent keys, PriorityQueue ordering and MonitoredQueue's worker. Step
 * implements IDependency<string> by naming the steps it comes after. Folder together with
 * FolderKeys gives TreeCreator each item's key, its parent key and the root key 0. The tests also
 * cover cycles, unknown dependencies, missing parents and a worker that throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalvoMex.Collections;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class CollectionTests
    {
        /// <summary>
        /// Dependencies holds the names of the steps this one comes after. IdentifiesDependency
        /// matches such a name against this step's Name.
        /// </summary>
        private class Step : IDependency<string>
        {
            public Step(string name, params string[] after) { Name = name; Dependencies = after; }
            public string Name { get; }
            public IEnumerable<string> Dependencies { get; }
            public bool IdentifiesDependency(string dependency) { return dependency == Name; }
            public override string ToString() { return Name; }
        }

        [Fact]
        public void TopologicalSortPutsDependenciesFirst()
        {
            // import comes after schema and unpack, and unpack comes after download.
            var steps = new[] { new Step("import", "schema", "unpack"), new Step("unpack", "download"), new Step("schema"), new Step("download") };

            var order = TopologicalSorter.Sort(steps).Cast<Step>().Select(s => s.Name).ToList();

            Assert.True(order.IndexOf("download") < order.IndexOf("unpack"));
            Assert.True(order.IndexOf("unpack") < order.IndexOf("import") && order.IndexOf("schema") < order.IndexOf("import"));
            // With reverse: true, import comes first, since no step depends on it.
            Assert.Equal("import", steps.ToList<IDependency<string>>().SortTopologically(reverse: true).Cast<Step>().First().Name);
            // The cycle a↔b does not throw without throwOnError, and both steps are still
            // returned.
            Assert.Equal(2, TopologicalSorter.Sort(new[] { new Step("a", "b"), new Step("b", "a") }).Count);
            // A dependency that matches no step throws only when throwOnError is set. Otherwise
            // the step is kept, as the next line shows.
            Assert.Throws<InvalidOperationException>(() => TopologicalSorter.Sort(new[] { new Step("a", "missing") }, throwOnError: true));
            Assert.Single(TopologicalSorter.Sort(new[] { new Step("a", "missing") }));
        }

        [Fact]
        public void TopologicalSortAcceptsAChainOfThree()
        {
            var chain = new[] { new Step("a", "b"), new Step("b", "c"), new Step("c") };

            // Each step must follow its dependency: c, then b, then a.
            Assert.Equal(new[] { "c", "b", "a" }, TopologicalSorter.Sort(chain, throwOnError: true).Cast<Step>().Select(s => s.Name));
        }

        [Fact]
        public void TreeNodeAddedAgainToItsParentMovesToTheEnd()
        {
            var parent = new ComplexTreeNode<string>("parent");
            var first = new ComplexTreeNode<string>("first");
            parent.Children.Add(first);
            parent.Children.Add(new ComplexTreeNode<string>("second"));

            // Adding first again moves it behind second rather than listing it twice, and its
            // parent stays the same.
            parent.Children.Add(first);

            Assert.Equal(new[] { "second", "first" }, parent.Children.Select(c => c.Subject));
            Assert.Same(parent, first.Parent);
        }

        private class Folder
        {
            public int Id, ParentId;
        }

        private class FolderKeys : IRelationalKeyProvider<Folder, int>
        {
            public int GetKeyValueFor(Folder item) { return item.Id; }
            public int GetParentKeyValueFor(Folder child) { return child.ParentId; }
            public int GetRootKey() { return 0; }
        }

        [Fact]
        public void TreeCreatorHangsChildrenUnderTheirParents()
        {
            // 3→2→1 chains up to the root. 4 points at a parent 9 that does not exist. 5 and 6
            // name each other, so neither reaches the root.
            var folders = new[] { new Folder { Id = 3, ParentId = 2 }, new Folder { Id = 2, ParentId = 1 }, new Folder { Id = 1 }, new Folder { Id = 4, ParentId = 9 }, new Folder { Id = 5, ParentId = 6 }, new Folder { Id = 6, ParentId = 5 } };
            var creator = new TreeCreator<Folder, int>();
            var orphans = new List<int>();
            // Records every orphan reported, and lets only folder 4 hang under the root.
            creator.MissingParentFound += (s, e) => { orphans.Add(e.Subject.Id); e.AddUnderRoot = e.Subject.Id == 4; };

            var root = creator.CreateTree(folders, new FolderKeys(), out Dictionary<int, ComplexTreeNode<Folder>> nodes);

            Assert.Null(root.Subject);
            // Folder 1 hangs under the root as the root-key child, and folder 4 is there only
            // because the handler allowed it.
            Assert.Equal(new[] { 1, 4 }, root.Children.Select(c => c.Subject.Id).OrderBy(i => i));
            Assert.Same(nodes[2], nodes[3].Parent);
            Assert.Same(nodes[1], nodes[2].Parent);
            Assert.Contains(4, orphans);
            // For the 5/6 cycle, the test only requires that at least one of the two has no
            // parent.
            Assert.True(nodes[5].Parent == null || nodes[6].Parent == null);
        }

        [Fact]
        public void PriorityQueueServesLowestPriorityFirstThenInOrder()
        {
            // The constructor argument is the default priority. CountsPerPriority shows both
            // unprioritised items at 5.
            var queue = new PriorityQueue<int, string>(5);
            queue.Enqueue("default-1");
            queue.Enqueue(1, new List<string> { "urgent-1", "urgent-2" });
            queue.Enqueue(9, "late");
            queue.Enqueue("default-2");

            Assert.Equal(5, queue.Count);
            Assert.Equal(new Dictionary<int, int> { { 1, 2 }, { 5, 2 }, { 9, 1 } }, queue.CountsPerPriority);
            // Lower numbers are served first, and items with equal priority come out in insertion
            // order.
            Assert.Equal(new[] { "urgent-1", "urgent-2", "default-1", "default-2", "late" }, Enumerable.Range(0, 5).Select(i => queue.Dequeue()));
            Assert.True(queue.IsEmpty);
            // Dequeuing from an empty queue returns null rather than throwing.
            Assert.Null(queue.Dequeue());
        }

        /// <summary>
        /// Puts every item the worker receives into a BlockingCollection the test thread can wait
        /// on, and throws for item 2.
        /// </summary>
        private class Collector : MonitoredQueue<int>
        {
            public readonly BlockingCollection<int> Seen = new BlockingCollection<int>();
            protected override void ItemDequeued(int entry)
            {
                Seen.Add(entry);
                if (entry == 2) throw new InvalidOperationException("item 2 fails");
            }
        }

        [Fact]
        public void MonitoredQueueHandsEveryItemToItsWorkerEvenAfterAFailure()
        {
            using (var queue = new Collector())
            {
                // Enqueued before monitoring starts, this item must still be handed over once the
                // worker runs.
                queue.Enqueue(1);
                queue.StartMonitoring();
                queue.Enqueue(new List<int> { 2, 3 });
                queue.Enqueue(4);

                var seen = new List<int>();
                for (var i = 0; i < 4; i++)
                {
                    // The ten-second timeout keeps the loop from waiting forever if an item never
                    // arrives.
                    Assert.True(queue.Seen.TryTake(out int item, TimeSpan.FromSeconds(10)));
                    seen.Add(item);
                }

                // Items 3 and 4 still arrive after item 2 threw.
                Assert.Equal(new[] { 1, 2, 3, 4 }, seen);
                queue.StopMonitoring();
                // After StopMonitoring the item stays queued. The sleep gives a worker that was
                // still running time to take it if it wrongly did.
                queue.Enqueue(5);
                Thread.Sleep(200);
                Assert.Equal(0, queue.Seen.Count);
                Assert.Equal(1, queue.Count);
            }
        }
    }
}
