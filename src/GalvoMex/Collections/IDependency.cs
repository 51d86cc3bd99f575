using System.Collections.Generic;

namespace GalvoMex.Collections
{
    /// <summary>
    /// A subject that depends on others; used by the TopologicalSorter.
    /// </summary>
    public interface IDependency<T>
    {
        /// <summary>
        /// Identifiers of the subjects this one depends on.
        /// </summary>
        IEnumerable<T> Dependencies { get; }

        /// <summary>
        /// True if <paramref name="dependency"/> identifies this subject.
        /// </summary>
        bool IdentifiesDependency(T dependency);
    }
}
