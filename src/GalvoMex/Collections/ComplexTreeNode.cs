using System.Collections.ObjectModel;

namespace GalvoMex.Collections
{
    /// <summary>
    /// A tree node holding a subject; adding a node to <see cref="Children"/> makes this node its <see cref="Parent"/>.
    /// </summary>
    public class ComplexTreeNode<TSubject>
    {
        public ComplexTreeNode(TSubject subject)
        {
            Subject = subject;
            Children = new ChildCollection(this);
        }

        public TSubject Subject { get; set; }

        public ComplexTreeNode<TSubject> Parent { get; private set; }

        public ChildCollection Children { get; private set; }

        /// <summary>
        /// The child nodes; keeps the <see cref="Parent"/> of the nodes in step (a node moved here is removed from its previous parent).
        /// </summary>
        public class ChildCollection : Collection<ComplexTreeNode<TSubject>>
        {
            private readonly ComplexTreeNode<TSubject> _Owner;

            internal ChildCollection(ComplexTreeNode<TSubject> owner)
            {
                _Owner = owner;
            }

            protected override void InsertItem(int index, ComplexTreeNode<TSubject> item)
            {
                if (item != null && item.Parent == _Owner && IndexOf(item) < index)
                    index--;
                Detach(item);
                base.InsertItem(index, item);
                item.Parent = _Owner;
            }

            protected override void SetItem(int index, ComplexTreeNode<TSubject> item)
            {
                this[index].Parent = null;
                Detach(item);
                base.SetItem(index, item);
                item.Parent = _Owner;
            }

            protected override void RemoveItem(int index)
            {
                this[index].Parent = null;
                base.RemoveItem(index);
            }

            protected override void ClearItems()
            {
                foreach (var child in this)
                    child.Parent = null;
                base.ClearItems();
            }

            private static void Detach(ComplexTreeNode<TSubject> item)
            {
                if (item == null)
                    throw new System.ArgumentNullException(nameof(item));

                if (item.Parent != null)
                    item.Parent.Children.Remove(item);
            }
        }
    }
}
