/*
 * Change-notification signatures for dispatcher cache settings, plus enums for cache availability
 * and timing; both enums end in GLOBAL after their concrete choices.
 */
using Newtonsoft.Json;

using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.DataAccess;
using ELROVAN.AutomationManager.DataAccess.Tables;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.ObjectModel;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    /// <summary>
    /// Duration arrives as a string while speed arrives as an int.
    /// </summary>
    public delegate void CacheDurationChangedEventHandler(object sender, string newValue);
    public delegate void CacheSpeedChangedEventHandler(object sender, int newValue);
    /// <summary>
    /// Timing handler carries the enum value itself.
    /// </summary>
    public delegate void CacheTimingChangedEventHandler(object sender, DispatcherCacheTimingType newValue);

    public enum DispatcherCacheAvailabilityType
    {
        SYNC,
        ASYNC,
        GLOBAL
    }

    public enum DispatcherCacheTimingType
    {
        PRELOAD,
        ONDEMAND,
        GLOBAL
    }
}
