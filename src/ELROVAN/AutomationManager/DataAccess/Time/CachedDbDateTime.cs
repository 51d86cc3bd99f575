using System;
using GalvoMex;

namespace ELROVAN.AutomationManager.DataAccess.Time
{
    /// <summary>
    /// Represents the most recent cached date and time, taken from the database, along with the cached tick count
    /// </summary>
    public class CachedDbDateTime : Singleton<CachedDbDateTime>
    {
        private readonly object _cacheLock = new object();
        private DateTime _cachedDbUtcDateTime;
        private ulong _cachedUpdatedTickCount;

        /// <summary>
        /// Provides static access to the date and time provider instance
        /// </summary>
        ///
        public DateTime Value
        {
            get { return GetDateTime(); }
        }

        /// <summary>
        /// Creates an instance of this class
        /// </summary>
        protected CachedDbDateTime()
        {
            Update(TimeManager.GetSystemUtcDateTime());
            Refresh();
        }

        /// <summary>
        /// Updates the cached time and tick count
        /// </summary>
        /// <param name="utcDateTime">Central datetime taken from the database</param>
        public void Update(DateTime utcDateTime)
        {
            lock (_cacheLock)
            {
                _cachedDbUtcDateTime = utcDateTime;
                _cachedUpdatedTickCount = TimeManager.GetCurrentSystemTickCount();
            }
        }

        /// <summary>
        /// Returns the cached time of the last cached value, in a thread-safe manner
        /// </summary>
        /// <param name="uctDateTime">Cached most recent UTC time fetched from the central database server</param>
        /// <param name="tickCount">The system tick count, when the database time was cached, rather than the current system time</param>
        private void GetCachedData(out DateTime uctDateTime, out ulong tickCount)
        {
            lock (_cacheLock)
            {
                uctDateTime = _cachedDbUtcDateTime;
                tickCount = _cachedUpdatedTickCount;
            }
        }

        /// <summary>
        /// Attempts to refresh the cached time of the database
        /// </summary>
        private void Refresh()
        {
            DateTime utcDateTime;

            if (TimeManager.TryGetCentralUtcDateTime(out utcDateTime))
            {
                Update(utcDateTime);
            }
        }

        /// <summary>
        /// Represents the string constructor for date and time manager
        /// </summary>
        /// <returns>String-converted date and time</returns>
        public override string ToString()
        {
            var result = string.Format("{0}", Value);

            return result;
        }

        /// <summary>
        /// Gets the database time based on the last cached value and the current tick count
        /// </summary>
        /// <param name="checkForReliabiliy">Optional. Whether to check for time validity in the cached values. TROUBLESHOOTING USE ONLY</param>
        /// <returns>The UTC time as extracted from the cached database time and increment to the current so OS tick count in the app process context</returns>
        private DateTime GetDateTime(bool checkForReliabiliy = true)
        {
            DateTime dtNow;
            ulong tickCount;

            GetCachedData(out dtNow, out tickCount);

            // Get current local OS tick count
            ulong currentTickCount = TimeManager.GetCurrentSystemTickCount();

            // Calculate elapsed time since caching the time with the most recent tick count value
            tickCount = currentTickCount - tickCount;

            if (checkForReliabiliy)
            {
                // The cached value is only trusted for up to one minute
                if (tickCount < 0 || tickCount >= 60000)
                {
                    // Re-cache
                    Refresh();

                    // Retry
                    return GetDateTime(false);
                }
            }

            dtNow = dtNow.AddMilliseconds(tickCount);

            // Return the new utc time
            return dtNow;
        }

        /// <summary>
        /// Exposes implicit conversion to DateTime for description variables
        /// </summary>
        /// <param name="instance">The instance</param>
        public static implicit operator DateTime(CachedDbDateTime instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            return instance.Value;
        }
    }
}
