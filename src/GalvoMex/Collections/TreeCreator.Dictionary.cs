using System.Collections.Generic;

namespace GalvoMex.Collections
{
    public partial class TreeCreator<TSubject, TSubjectKey> where TSubject : class
    {
        /// <summary>
        /// Builds the tree of the subjects (keyed by their key) and returns its root: the subject with the root key, or a node
        /// without subject when there is none. <paramref name="nodeList"/> receives every node (the root included) by key.
        /// </summary>
        public ComplexTreeNode<TSubject> CreateTree(IDictionary<TSubjectKey, TSubject> subjects, IRelationalKeyProvider<TSubject, TSubjectKey> keyProvider, out Dictionary<TSubjectKey, ComplexTreeNode<TSubject>> nodeList)
        {
            nodeList = new Dictionary<TSubjectKey, ComplexTreeNode<TSubject>>();

            var rootKey = keyProvider.GetRootKey();
            TSubject rootSubject;
            subjects.TryGetValue(rootKey, out rootSubject);

            var root = new ComplexTreeNode<TSubject>(rootSubject);
            nodeList.Add(rootKey, root);

            foreach (var subject in subjects)
            {
                if (!EqualityComparer<TSubjectKey>.Default.Equals(subject.Key, rootKey))
                    CreateTree(nodeList, subject.Value, keyProvider, subjects);
            }

            return root;
        }
    }
}
