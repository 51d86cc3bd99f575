/*
 * Builds a parent/child tree of ComplexTreeNode objects from flat subjects, using a key provider
 * for each subject's own key and parent key. The public overloads index subjects by key, and a
 * recursive builder makes one node per key, building a subject's parent before attaching the
 * child. Built nodes are cached by key, which prevents duplicates and ends recursion on parent
 * loops. Subjects left without a parent raise MissingParentFound.
 */
using System;
using System.Collections.Generic;
using GalvoMex.Util;

namespace GalvoMex.Collections
{
    public class ParentLessSubjectFoundEventArgs<TSubject> : EventArgs where TSubject : class
    {
        public TSubject Subject { get; private set; }
        /// <summary>
        /// When a handler sets this, the subject is attached under the node at the provider's root
        /// key; otherwise it stays unattached.
        /// </summary>
        public bool AddUnderRoot { get; set; }

        internal ParentLessSubjectFoundEventArgs(TSubject subject)
        {
            Subject = subject;
        }
    }

    public partial class TreeCreator<TSubject, TSubjectKey> where TSubject : class
    {
        static TreeCreator()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(TreeCreator<TSubject, TSubjectKey>), "Core");
        }

        public ComplexTreeNode<TSubject> CreateTree(IEnumerable<TSubject> subjects, IRelationalKeyProvider<TSubject, TSubjectKey> keyProvider)
        {
            Dictionary<TSubjectKey, ComplexTreeNode<TSubject>> nodeList;
            return CreateTree(subjects, keyProvider, out nodeList);
        }

        public ComplexTreeNode<TSubject> CreateTree(IEnumerable<TSubject> subjects, IRelationalKeyProvider<TSubject, TSubjectKey> keyProvider, out Dictionary<TSubjectKey, ComplexTreeNode<TSubject>> nodeList)
        {
            var subsDictionary = new Dictionary<TSubjectKey, TSubject>();

            foreach (var sub in subjects)
                subsDictionary[keyProvider.GetKeyValueFor(sub)] = sub;

            return CreateTree((IDictionary<TSubjectKey, TSubject>)subsDictionary, keyProvider, out nodeList);
        }

        public ComplexTreeNode<TSubject> CreateTree(IDictionary<TSubjectKey, TSubject> subjects, IRelationalKeyProvider<TSubject, TSubjectKey> keyProvider)
        {
            Dictionary<TSubjectKey, ComplexTreeNode<TSubject>> nodeList;
            return CreateTree(subjects, keyProvider, out nodeList);
        }

        private ComplexTreeNode<TSubject> CreateTree(Dictionary<TSubjectKey, ComplexTreeNode<TSubject>> workingList, TSubject baseObject, IRelationalKeyProvider<TSubject, TSubjectKey> keyProvider, IDictionary<TSubjectKey, TSubject> collection)
        {
            ComplexTreeNode<TSubject> generatedNode, node = null;
            var selfKey = keyProvider.GetKeyValueFor(baseObject);

            // A subject reached again, directly or as another's parent, reuses its node.
            if (workingList.TryGetValue(selfKey, out generatedNode) == true)
                return generatedNode;

            generatedNode = (ComplexTreeNode<TSubject>)Activator.CreateInstance(typeof(ComplexTreeNode<TSubject>), baseObject);
            // Caching before resolving the parent lets a parent chain that leads back here stop
            // recursing.
            workingList.Add(selfKey, generatedNode);

            var parentKey = keyProvider.GetParentKeyValueFor(baseObject);

            if (workingList.TryGetValue(parentKey, out node) == true)
            {
            }
            else if (collection.TryGetValue(parentKey, out var recursiveNode) == true)
            {
                // The parent is built first, up its own chain, so it can receive this child.
                node = CreateTree(workingList, recursiveNode, keyProvider, collection);
            }
            else
            {
                ELROVANDiagnostics.TraceWarning("Parent not found for child - child will be added at root level [Parent: {0}, Child: {1}]", parentKey, selfKey);
            }

            // The node can't stay as its own parent
            if (SettingNodeAsParentWouldCreateCycle(node, generatedNode))
                node = null;

            // A subject whose parent key equals its own key finds itself in workingList, the cycle
            // check drops it, and it lands here.
            if (node == null)
            {
                // The local copy keeps a handler removed on another thread from causing a null
                // call.
                var e = MissingParentFound;

                var args = new ParentLessSubjectFoundEventArgs<TSubject>(generatedNode.Subject);

                if (e != null)
                    e(this, args);

                if (args.AddUnderRoot)
                    node = workingList[keyProvider.GetRootKey()];
            }

            if (node != null)
                node.Children.Add(generatedNode);
            
            return generatedNode;
        }

        private bool SettingNodeAsParentWouldCreateCycle(ComplexTreeNode<TSubject> parent, ComplexTreeNode<TSubject> node)
        {
            // Walks up Parent links from the proposed parent; reaching the node itself means
            // attaching would close a loop.
            return parent == null ? false : parent == node ? true : SettingNodeAsParentWouldCreateCycle(parent.Parent, node);
        }

        // Provide an event for the user to hook into the discovery of subjects 
        // which are missing a parent (set AddUnderRoot to add them to the root)
        public event EventHandler<ParentLessSubjectFoundEventArgs<TSubject>> MissingParentFound;
    }
}
