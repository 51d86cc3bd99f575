using System;
using System.Collections.Generic;

namespace GalvoMex.Collections
{
  public static class ExtensionMethods
  {
    /// <summary>
    /// A convenience method to sort a collection of IDependencies.
    /// </summary>
    /// <typeparam name="T">The type of subject being sorted.</typeparam>
    /// <param name="subjects">A collection of dependency items the sorting process needs to be able to access.</param>
    /// <param name="reverse">Whether or not the sorting should be reversed.</param>
    /// <param name="throwOnError">Whether or not to throw an exception should a sorting error occur.</param>
    /// <returns>A sorted list of all the particular items submitted.</returns>
    public static List<IDependency<T>> SortTopologically<T>(this List<IDependency<T>> subjects, bool reverse = false, bool throwOnError = false)
    {
      return TopologicalSorter.Sort(subjects, reverse, throwOnError);
    }

    /// <summary>
    /// A convenience method to sort a collection of IDependencies at the node level.
    /// </summary>
    /// <typeparam name="T">The type of subject being sorted.</typeparam>
    /// <param name="nodes">The collection of dependency-nodes the sorting process needs to be able to access.</param>
    /// <param name="reverse">Whether or not the sorting should be reversed.</param>
    /// <param name="throwOnError">Whether or not to throw an exception should a sorting error occur.</param>
    /// <returns>A sorted list of all the particular nodes submitted.</returns>
    public static List<Node<T>> SortNodesTopologically<T>(this List<Node<T>> nodes, bool reverse = false, bool throwOnError = false)
    {
      return TopologicalSorter.SortNodes(nodes, reverse, throwOnError);
    }
  }
}
