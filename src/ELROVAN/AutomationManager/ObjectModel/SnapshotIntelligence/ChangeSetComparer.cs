using System.Collections.Generic;
using ELROVAN.AutomationManager.Entities.SnapshotIntelligence;

namespace ELROVAN.AutomationManager.ObjectModel.SnapshotIntelligence
{
    /// <summary>
    /// Sorting ChangeSet Objects
    /// </summary>
    public class ChangeSetComparer : IComparer<ChangeSetInfo>
    {
        /// <summary>
        /// Gets or sets a value indicating whether [ascending].
        /// </summary>
        /// <value>
        /// <c>true</c> if [ascending]; otherwise, <c>false</c>.
        /// </value>
        public bool Ascending { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeSetComparer"/> class.
        /// </summary>
        public ChangeSetComparer(bool ascending)
        {
            Ascending = ascending;
        }

        /// <summary>
        /// Compares the specified changeset x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>The compare result.</returns>
        public int Compare(ChangeSetInfo x, ChangeSetInfo y)
        {
            if (Ascending)
                return x.CSN.Equals(y.CSN) ? x.JSN.CompareTo(y.JSN) : x.CSN.CompareTo(y.CSN);
            return x.CSN.Equals(y.CSN) ? y.JSN.CompareTo(x.JSN) : y.CSN.CompareTo(x.CSN);
        }
    }
}
