using System;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties.Logic;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    /// <summary>
    /// Manages the properties of a dispatcher.
    /// </summary>
    public class DispatcherProperties : ObjectProperties
    {
        public event CacheTimingChangedEventHandler CacheTimingChanged;

        public event CacheSpeedChangedEventHandler CacheSpeedChanged;

        public event CacheDurationChangedEventHandler CacheDurationChanged;

        public event ProtocolEncryptionChangedEventHandler ProtocolEncryptionChanged;

        public event WebApiStateChangedEventHandler WebApiStateChanged;

        public event WebApiUseSSLOrPortOrBaseAddressChangedEventHandler WebApiUseSSLOrPortOrBaseAddressChanged;

        private Guid DispatcherID { get; set; }

        public override PropertyOriginType SettingOrigin => PropertyOriginType.DISPATCHER_SETTING;

        /// <summary>
        /// The maximum bandwidth (in bytes per second) used for a single WDS to WAS connection.
        /// This property does not limit the cumulative bandwidth of all WDS to WAS connections for the Dispatcher, this is limited by the size of the VDI LAN or VPN link.
        /// </summary>
        public PropertyValue<int> SpeedWDS2WAS_NoSpeedLimit 
        {
            get
            {
                return ReadValue(new PropertyInfo<int>(Strings.ID_SPEED_WDS2WAS, DEFAULTVALUE_SPEED_WDS2WAS, 0));
            }
        }
        public PropertyValue<int> SpeedWDS2WAS
        {
            get
            {
                var speed = SpeedWDS2WAS_NoSpeedLimit;
                return new PropertyValue<int>(LimitSpeed(speed.Value), speed.SettingOrigin);
            }
            set
            {
                WriteValue(Strings.ID_SPEED_WDS2WAS, value);
            }
        }

        /// <summary>
        /// The maximum bandwidth (in bytes per second) used synchronizing the global cache from the database to the WDS, Default: -1 
        /// </summary>
        public PropertyValue<int> SpeedDB2WDS
        {
            get
            {
                var speed = ReadValue(new PropertyInfo<int>(Strings.ID_SPEED_DB2WDS, -1, 0));
                return new PropertyValue<int>(LimitSpeed(speed.Value), speed.SettingOrigin);
            }
            set
            {
                WriteValue(Strings.ID_SPEED_DB2WDS, value);
            }
        }

        /// <summary>
        /// Excludes a dispatcher from the list of selectable dispatchers when Devices connect to this Dispatcher.
        /// </summary>
        public PropertyValue<YesNoType> ExcludeFromDispatcherList
        {
            get { return ReadValue(new PropertyInfo<YesNoType>(Strings.ID_EXCLUDE_FOR_DEVICES, YesNoType.NO, YesNoType.GLOBAL)); }
            set { WriteValue(Strings.ID_EXCLUDE_FOR_DEVICES, value); }
        }

        /// <summary>
        /// The Cache Timing mode for the Dispatcher.
        /// </summary>
        public PropertyValue<DispatcherCacheTimingType> DispatcherCacheTiming
        {
            get { return ReadValue(new PropertyInfo<DispatcherCacheTimingType>(Strings.ID_DISPATCHER_CACHE_TIMING, DispatcherCacheTimingType.PRELOAD, DispatcherCacheTimingType.GLOBAL)); }
            set { WriteValue(Strings.ID_DISPATCHER_CACHE_TIMING, value); }
        }

        /// <summary>
        /// The Cache Availability mode for the Dispatcher.
        /// </summary>
        public PropertyValue<DispatcherCacheAvailabilityType> DispatcherCacheAvailability
        {
            get { return ReadValue(new PropertyInfo<DispatcherCacheAvailabilityType>(Strings.ID_DISPATCHER_CACHE_AVAILABILITY, DispatcherCacheAvailabilityType.SYNC, DispatcherCacheAvailabilityType.GLOBAL)); }
            set { WriteValue(Strings.ID_DISPATCHER_CACHE_AVAILABILITY, value); }
        }

        /// <summary>
        /// The Cache Keep Duration for the Dispatcher.
        /// </summary>
        public PropertyValue<string> DispatcherCacheDuration
        {
            get { return ReadValue(new PropertyInfo<string>(Strings.ID_DISPATCHER_CACHE_DURATION, Defines.INVALID_DURATION_SPAN, Defines.GLOBAL_DURATION_SPAN)); }
            set { WriteValue(Strings.ID_DISPATCHER_CACHE_DURATION, value); }
        }

        /// <summary>
        /// Which protocol type shall get used while communicate with server.
        /// </summary>
        public PropertyValue<ProtocolEncryptionDispatcherType> ProtocolEncryptionDispatcher
        {
            get { return ReadValue(new PropertyInfo<ProtocolEncryptionDispatcherType>(Strings.ID_PROTOCOL_ENCRYPTION_DISPATCHER, GetDefaultValueProtocolEncryptionDispatcher(), ProtocolEncryptionDispatcherType.GLOBAL)); }
            set { WriteValue(Strings.ID_PROTOCOL_ENCRYPTION_DISPATCHER, value); }
        }

        /// <summary>
        /// State for web api
        /// </summary>
        public PropertyValue<EnabledDisabledType> WebApiState
        {
            get
            {
                // avoid running web api on editions that do not support it
                if (!ProductEdition.SettingIsSupported(Strings.ID_FEATURE_WEB_API))
                    return new PropertyValue<EnabledDisabledType>(EnabledDisabledType.DISABLED);

                return ReadValue(new PropertyInfo<EnabledDisabledType>(Strings.ID_WEB_API_STATE, EnabledDisabledType.DISABLED, EnabledDisabledType.GLOBAL));
            }
            set { WriteValue(Strings.ID_WEB_API_STATE, value); }
        }

        /// <summary>
        /// Whether or not SSL should be used for the web api
        /// </summary>
        public PropertyValue<EnabledDisabledType> WebApiUseSSL
        {
            get { return ReadValue(new PropertyInfo<EnabledDisabledType>(Strings.ID_WEB_API_USE_SSL, EnabledDisabledType.DISABLED, EnabledDisabledType.GLOBAL)); }
            set { WriteValue(Strings.ID_WEB_API_USE_SSL, value); }
        }

        /// <summary>
        /// Port for web api
        /// </summary>
        public PropertyValue<int> WebApiPort
        {
            get
            {
                var defaultport = DefaultWebApiPort();
                var webport = ReadValue(new PropertyInfo<int>(Strings.ID_WEB_API_PORT, defaultport, 0));
                return new PropertyValue<int>(LimitPort(webport.Value, defaultport), webport.SettingOrigin);
            }
            set
            {
                if (value.Value < 1)
                    value = new PropertyValue<int>(DefaultWebApiPort());
                else if (value.Value > 65535)
                    value = new PropertyValue<int>(DefaultWebApiPort());

                WriteValue(Strings.ID_WEB_API_PORT, value);
            }
        }

        /// <summary>
        /// Base Address for web API
        /// </summary>
        public PropertyValue<string> WebApiBaseAddress
        {
            get
            {
                var value = ReadValue(new PropertyInfo<string>(Strings.ID_WEB_API_BASE_ADDRESS, string.Empty, string.Empty));
                return new PropertyValue<string>(value.Value, value.SettingOrigin);
            }
            set { WriteValue(Strings.ID_WEB_API_BASE_ADDRESS, value); }
        }

        public DispatcherProperties(GlobalProperties globalSettings, Guid dispatcherID) : base(globalSettings)
        {
            this.DispatcherID = dispatcherID;
        }

        public DispatcherProperties(GlobalProperties globalSettings, PropertiesEntity data) : base(globalSettings)
        {
            this.DispatcherID = data.OwnerID;
            Load(data);
        }

        /// <summary>
        /// This method will create a dispatcher object from db and load it.
        /// </summary>
        public static Result TryLoad(IDbClient dbClient, Guid dispatcherId, GlobalProperties globalProperties, out DispatcherProperties dispatcherProperties)
        {
            dispatcherProperties = null;

            PropertiesEntity data;
            var result = DispatcherDataAccess.TryGetDispatcherProperties(dbClient, dispatcherId, Guid.Empty, out data);
            if (!result.HasRecordsAffected)
                return result;

            dispatcherProperties = new DispatcherProperties(globalProperties, data);
            return result;
        }

        /// <summary>
        /// This method will reload current dispatcher from the Db.
        /// </summary>
        public Result TryReload()
        {
            Result result;
            IDbClient client = null;

            try
            {
                result = ClientPool.TryGetClient(out client);
                if (result)
                    result = TryReload(client);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = new FailedResult(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref client);
            }
            return result;
        }

        /// <summary>
        /// This method will reload current dispatcher from the Db.
        /// </summary>
        public Result TryReload(IDbClient dbClient)
        {
            PropertiesEntity data;
            var result = DispatcherDataAccess.TryGetDispatcherProperties(dbClient, DispatcherID, UpdateGUID, out data);
            if (!result.HasRecordsAffected)
                return result;

            if (data.UpdateGuid.IsValid())
                Load(data);

            return result;
        }

        /// <summary>
        /// Limit the speed
        /// </summary>
        private static int LimitSpeed(int speed)
        {
            if (speed != -1)
                speed = Math.Min(Math.Max(speed, 1024), 10485760);

            return speed;
        }

        /// <summary>
        /// Limit the port
        /// </summary>
        private static int LimitPort(int port, int defaultport)
        {
            if (port < 1 || port > 65535)
                port = defaultport;

            return port;
        }

        /// <summary>
        /// Return default port for web api
        /// </summary>
        private int DefaultWebApiPort()
        {
            int defaultport = 80;

            if (WebApiUseSSL.Value.Equals(EnabledDisabledType.ENABLED))
                defaultport = 443;

            return defaultport;
        }
    }
}
