/*
 * A graph vertex that wraps a subject, with a visited flag and a list of dependency nodes for
 * traversal.
 */
using System.Collections.Generic;

namespace GalvoMex.Collections
{
  public class Node<T>
  {
    public T Subject { get; private set; }
    public bool Visited { get; set; }
    public List<Node<T>> Dependencies { get; private set; }
    public Node<T> Root { get; set; } // only valid in cycle resolution...

    public Node(T subject)
    {
      Subject = subject;
      // Starts empty and never null, and the private setter keeps this same list for the node's
      // lifetime.
      Dependencies = new List<Node<T>>();
    }
  }
}
