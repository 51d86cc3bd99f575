/*
 * Wraps a Result in EventArgs so event handlers receive it, set once by the constructor.
 */
using System;
using GalvoMex;

namespace ELROVAN.DataAccess
{
    public class DbAvailabilityChangedEventArgs : EventArgs
    {
        #region Constructor
        public DbAvailabilityChangedEventArgs(Result result) { Available = result; }
        #endregion

        #region Instance Properties
        /// <summary>
        /// The private setter stops code outside this class from replacing the value.
        /// </summary>
        public Result Available { get; private set; }
        #endregion
    }
}
