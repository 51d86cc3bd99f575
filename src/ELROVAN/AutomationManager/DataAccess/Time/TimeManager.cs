using System;
using ELROVAN.AutomationManager.SystemInterop;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.DataAccess.Time
{
    public static class TimeManager
    {
       #region GetSystemTickCount ################################################################

        /// <summary>
        /// Gets the current system tick count
        /// </summary>
        /// <returns>The current system tick count</returns>
        public static ulong GetCurrentSystemTickCount()
        {
            ulong result = Kernel32.GetCurrentTickCount();

            return result;
        }

        #endregion GetSystemTickCount

        /// <summary>
        /// Gets the local system UTC date and time
        /// </summary>
        /// <returns>The current UTC date and time
        /// </returns>
        public static DateTime GetSystemUtcDateTime()
        {
            DateTime result = DateTime.UtcNow;

            return result;
        }

        /// <summary>
        /// Gets the actual central server UTC date and time
        /// </summary>
        /// <param name="utcDateTime">UTC Datetime Timestamp</param>
        /// <returns>True if non error occurred. False if some internal validation or any other error occurred during completion of this taskThe UTC date and time</returns>
        public static Result TryGetCentralUtcDateTime(out DateTime utcDateTime)
        {
            utcDateTime = DateTime.MinValue;

            Result result;
            IDbClient dbClient = null;

            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryGetCentralUtcDateTime(dbClient, out utcDateTime);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
            
            return result;
        }

        /// <summary>
        /// Gets the actual central server UTC date and time
        /// </summary>
        /// <param name="dbClient">Database client object</param>
        /// <param name="utcDateTime">UTC Datetime Timestamp</param>
        /// <returns>True if non error occurred. False if some internal validation or any other error occurred during completion of this taskThe UTC date and time</returns>
        public static Result TryGetCentralUtcDateTime(IDbClient dbClient, out DateTime utcDateTime)
        {
            utcDateTime = DateTime.MinValue;

            Result result;

            try
            {
                result = dbClient.TryGetUtcDateTime(out utcDateTime);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Checks if given number of seconds have passed since given start datetime.
        /// </summary>
        /// <param name="dtFrom">The from.</param>
        /// <param name="intervalSeconds">The interval seconds.</param>
        /// <returns>True if given interval has passed, false otherwise.</returns>
        public static bool IsElapsed(this DateTime dtFrom, int intervalSeconds)
        {
            bool result = dtFrom.IsElapsed(DateTime.Now, intervalSeconds);

            return result;
        }

        /// <summary>
        /// Checks if given number of seconds have passed since given start datetime.
        /// </summary>
        /// <param name="dtFrom">The from datetime value.</param>
        /// <param name="dtUntil">The until datetime value.</param>
        /// <param name="intervalSeconds">The interval seconds.</param>
        /// <returns>True if given interval has passed, false otherwise.</returns>
        public static bool IsElapsed(this DateTime dtFrom, DateTime dtUntil, int intervalSeconds)
        {
             int difference = GetDifference(dtFrom, dtUntil);

            bool result = (difference > intervalSeconds) ? true : false;

            return result;
        }

        /// <summary>
        /// Gets the absolute difference between the two datetime in seconds.
        /// </summary>
        /// <param name="dtFrom">The from.</param>
        /// <param name="dtUntil">The until.</param>
        /// <returns></returns>
        public static int GetAbsoluteDifference(DateTime dtFrom, DateTime dtUntil)
        {
            int result = Math.Abs(GetDifference(dtFrom, dtUntil));

            return result;
        }

        /// <summary>
        /// Gets the  datetime interval in seconds between the given two datetime values.
        /// </summary>
        /// <param name="dtFrom">The from.</param>
        /// <param name="dtUntil">The until.</param>
        /// <returns></returns>
        public static int GetDifference(DateTime dtFrom, DateTime dtUntil)
        {
            int result = (int)dtUntil.Subtract(dtFrom).TotalSeconds;

            return result;
        }
    }
}
