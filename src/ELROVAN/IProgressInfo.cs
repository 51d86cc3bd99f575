using System;
using GalvoMex;

namespace ELROVAN
{
    /// <summary>
    /// One step of a long running operation, as reported to a <see cref="ReportProgress"/> callback.
    /// </summary>
    public interface IProgressInfo
    {
        /// <summary>Identifies the step; reports of the same step carry the same ID.</summary>
        Guid ID { get; }

        /// <summary>What the step does.</summary>
        string Description { get; }

        /// <summary>The outcome of the step; null while it runs.</summary>
        Result Result { get; }
    }

    /// <summary>
    /// Receives the progress (0..100) of a long running operation and the step it is at.
    /// </summary>
    public delegate void ReportProgress(int percentage, IProgressInfo progressInfo);
}
