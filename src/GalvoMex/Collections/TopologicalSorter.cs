/*
 * Orders items so each one comes after the items it depends on. Sort wraps each subject in a Node
 * and links it to the nodes whose subjects match its declared dependencies. A depth-first
 * post-order walk then lists each node only after its dependencies, and reverse puts dependents
 * first instead. Unresolved dependencies and cycles are traced as warnings and throw only when
 * throwOnError is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvoMex.Collections
{
    public static class TopologicalSorter
    {
        static TopologicalSorter()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(TopologicalSorter), "Core");
        }

        public static List<IDependency<T>> Sort<T>(IEnumerable<IDependency<T>> subjects, bool reverse = false, bool throwOnError = false)
        {
            var nodes = CreateNodes(subjects, throwOnError);
            var sortedNodes = SortNodes(nodes, reverse, throwOnError);

            return ExtractSubjects(sortedNodes);
        }
        
        public static List<Node<T>> SortNodes<T>(List<Node<T>> nodes, bool reverse = false, bool throwOnError = false)
        {
            var list = new List<Node<T>>();

            // Flags are reset because nodes passed in directly may still carry flags from an
            // earlier sort.
            nodes.ForEach(n => n.Visited = false);
            // Every node is tried as a start; nodes already reached return at once, and each start
            // becomes the Root of the nodes it reaches first.
            nodes.ForEach(n => Visit(n, list, n, throwOnError));

            if (reverse)
                list.Reverse();

            return list;
        }

        private static List<Node<IDependency<T>>> CreateNodes<T>(IEnumerable<IDependency<T>> subjects, bool throwOnError)
        {
            var nodes = subjects.Select(s => new Node<IDependency<T>>(s)).ToList();      

            foreach (var node in nodes)
            {
                foreach (var dep in node.Subject.Dependencies)
                {
                    // The first node whose subject identifies the dependency wins; later matches
                    // are ignored.
                    var ds = nodes.FirstOrDefault(ds2 => ds2.Subject.IdentifiesDependency(dep));

                    if (ds == null)
                    {
                        var msg = string.Format("{0} could not find a match {1} ", dep, node);
                        ELROVANDiagnostics.TraceWarning(msg + " ignoring this dependency while sorting.");

                        if (throwOnError == true)
                        {
                            throw new InvalidOperationException(msg + "; throwing exception from TopologicalSorter");
                        }

                        continue;
                    }

                    node.Dependencies.Add(ds);
                }
             
            }

            return nodes;
        }

        public static List<T> ExtractSubjects<T>(List<Node<T>> nodes)
        {
            return nodes.Select(n => n.Subject).ToList();
        }

        private static bool Visit<T>(Node<T> n, List<Node<T>> list, Node<T> root, bool throwOnError)
        {
            string message;

            // A visited node that is not yet in the list is still being walked, so reaching it
            // again means a cycle, and true tells the caller to report it.
            if (n.Visited == true)
                return !list.Contains(n);

            n.Visited = true;
            n.Root = root;

            foreach (var node in n.Dependencies)
            {
                // For A→B→A started at A, the inner Visit(A) returns true and the report comes
                // from B, naming B and A; nothing is reported while n is the root.
                if (Visit(node, list, root, throwOnError) == true && n != root)
                {
                    message = string.Format("Trying to reference {0} from {1}", n.Subject,
                                            node.Subject);

                    ELROVANDiagnostics.TraceWarning(message);

                    if (throwOnError == true)
                        throw new InvalidOperationException(message);
                }
            }

            // Appending after the loop puts every dependency ahead of n.
            list.Add(n);

            return false;
        }
    }
}
