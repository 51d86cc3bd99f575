/*
 * Exposes Console-level settings as typed properties, each read through the base ReadValue with a
 * setting name and a default, and written back through WriteValue under the same name. Load passes
 * the entity to the base class. It then builds the SMTP and SNMP job notification objects from
 * child nodes of the XML document's root. The static TryLoad and the instance TryReload methods
 * borrow a database client from the pool, fetch the global properties entity, and return the
 * client in a finally block. Port settings replace values outside 1–65535 with a default, and some
 * settings depend on what the product edition supports.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.ObjectModel.GenericProperties;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.DataAccess.Security;


namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public class GlobalProperties : ObjectProperties
    {//This class represents a collection of settings which are deemed "global" because they are defined on Console level.

        public event CacheTimingChangedEventHandler CacheTimingChanged;

        public event ProtocolEncryptionChangedEventHandler ProtocolEncryptionChanged;

        public event CacheSpeedChangedEventHandler CacheSpeedChanged;
        public event CacheDurationChangedEventHandler CacheDurationChanged;

        public event WebApiStateChangedEventHandler WebApiStateChanged;

        public event WebApiUseSSLOrPortOrBaseAddressChangedEventHandler WebApiUseSSLOrPortOrBaseAddressChanged;

        public event DispatcherPushCommunicationPortChangedEventHandler DispatcherPushCommunicationPortChanged;



        /// <summary>
        /// Fixed to GLOBAL_SETTING whatever entity was loaded, so every instance reports the same
        /// origin.
        /// </summary>
        public override PropertyOriginType SettingOrigin
        {
            get { return PropertyOriginType.GLOBAL_SETTING; }
        }

        /// <summary>
        /// Each getter builds a PropertyInfo from the setting name, the default used when nothing
        /// is stored, and a third value of the same type. The setter writes under the same name
        /// string, so both strings must match exactly or a written value will not read back.
        /// </summary>
        public PropertyValue<int> SpeedWDS2WAS
        {
            get { return ReadValue(new PropertyInfo<int>("SpeedWDS2WAS", GlobalProperties.DEFAULTVALUE_SPEED_WDS2WAS, 0)); }
            set { WriteValue("SpeedWDS2WAS", value); }
        }

        public PropertyValue<int> SpeedDB2WDS
        {
            get { return ReadValue(new PropertyInfo<int>("SpeedDB2WDS", -1, 0)); }
            set { WriteValue("SpeedDB2WDS", value); }
        }

        public PropertyValue<YesNoType> AutodetectDispatcherList
        {
            get { return ReadValue(new PropertyInfo<YesNoType>("AutodetectDispatcherList", YesNoType.YES, YesNoType.GLOBAL)); }
            set { WriteValue("AutodetectDispatcherList", value); }
        }

        public PropertyValue<string> DispatcherAddressList
        {
            get { return ReadValue(new PropertyInfo<string>("DispatcherAddressList", "", string.Empty)); }
            set { WriteValue("DispatcherAddressList", value); }
        }

        public PropertyValue<YesNoType> TryAutodetectDispatcherAddressListFirst
        {
            get { return ReadValue(new PropertyInfo<YesNoType>("TryAutodetectDispatcherAddressListFirst", YesNoType.NO, YesNoType.GLOBAL)); }
            set { WriteValue("TryAutodetectDispatcherAddressListFirst", value); }
        }

        public PropertyValue<YesNoType> RetrieveCompleteDispatcherList
        {
            get { return ReadValue(new PropertyInfo<YesNoType>("RetrieveCompleteDispatcherList", YesNoType.YES, YesNoType.GLOBAL)); }
            set { WriteValue("RetrieveCompleteDispatcherList", value); }
        }

        public PropertyValue<DispatcherRecoveryType> DispatcherRecovery
        {
            get { return ReadValue(new PropertyInfo<DispatcherRecoveryType>("DispatcherRecovery", DispatcherRecoveryType.RETRY, DispatcherRecoveryType.GLOBAL)); }
            set { WriteValue("DispatcherRecovery", value); }
        }

        public PropertyValue<ProtocolEncryptionDispatcherType> ProtocolEncryptionDispatcher
        {
            // The default is computed by a method call on every read, not held as a literal like
            // the other defaults.
            get { return ReadValue(new PropertyInfo<ProtocolEncryptionDispatcherType>("ProtocolEncryptionDispatcher", GetDefaultValueProtocolEncryptionDispatcher(), ProtocolEncryptionDispatcherType.GLOBAL)); }
            set { WriteValue("ProtocolEncryptionDispatcher", value); }
        }

        public PropertyValue<YesNoType> ClockSync
        {
            get { return ReadValue(new PropertyInfo<YesNoType>("ClockSync", YesNoType.NO, YesNoType.GLOBAL)); }
            set { WriteValue("ClockSync", value); }
        }

        public PropertyValue<DispatcherCacheTimingType> DispatcherCacheTiming
        {
            get { return ReadValue(new PropertyInfo<DispatcherCacheTimingType>("DispatcherCacheTiming", DispatcherCacheTimingType.PRELOAD, DispatcherCacheTimingType.GLOBAL)); }
            set { WriteValue("DispatcherCacheTiming", value); }
        }

        public PropertyValue<DispatcherCacheAvailabilityType> DispatcherCacheAvailability
        {
            get { return ReadValue(new PropertyInfo<DispatcherCacheAvailabilityType>("DispatcherCacheAvailability", DispatcherCacheAvailabilityType.SYNC, DispatcherCacheAvailabilityType.GLOBAL)); }
            set { WriteValue("DispatcherCacheAvailability", value); }
        }

        public PropertyValue<string> DispatcherCacheDuration
        {
            // Kept as a plain string with no parsing or format check here, so whatever is written
            // is returned unchanged.
            get { return ReadValue(new PropertyInfo<string>("DispatcherCacheDuration", "720:00:00", string.Empty)); }
            set { WriteValue("DispatcherCacheDuration", value); }
        }

        public PropertyValue<int> LaunchTimeOut
        {
            // Unlike the port properties, no range check is applied, so zero or negative values
            // pass through both get and set.
            get { return ReadValue(new PropertyInfo<int>("LaunchTimeOut", 15, 0)); }
            set { WriteValue("LaunchTimeOut", value); }
        }

        public PropertyValue<SnapshotActionType> SnapshotAction
        {
            get { return ReadValue(new PropertyInfo<SnapshotActionType>("SnapshotAction", SnapshotActionType.DONOTHING, SnapshotActionType.GLOBAL)); }
            set { WriteValue("SnapshotAction", value); }
        }

        public PropertyValue<SnapshotSkipType> SnapshotSkip
        {
            get { return ReadValue(new PropertyInfo<SnapshotSkipType>("SnapshotSkip", SnapshotSkipType.NONE, SnapshotSkipType.GLOBAL)); }
            set { WriteValue("SnapshotSkip", value); }
        }

        public PropertyValue<LowLevelTaskStatusUpdateMethodType> LowLevelTaskStatusUpdateMethod
        {
            get { return ReadValue(new PropertyInfo<LowLevelTaskStatusUpdateMethodType>("LowLevelTaskStatusUpdateMethod", LowLevelTaskStatusUpdateMethodType.ONJOBCOMPLETION, LowLevelTaskStatusUpdateMethodType.GLOBAL)); }
            set { WriteValue("LowLevelTaskStatusUpdateMethod", value); }
        }

        public PropertyValue<int> WakeOnLanPort
        {
            get
            {
                PropertyValue<int> WakeOnLanPortValue = ReadValue(new PropertyInfo<int>("WakeOnLanPort", 3163, 0));
                // Out-of-range values fall back to 3163 on read as well as on write. For example,
                // a stored 70000 reads back as 3163. The fallback is built without the stored
                // value's SettingOrigin, whereas WebApiPort keeps it.
                return (WakeOnLanPortValue.Value < 1 || WakeOnLanPortValue.Value > 65535) ? new PropertyValue<int>(3163) : WakeOnLanPortValue;
            }
            set
            {
                // Writing 0 or 65536 stores 3163 instead, so an invalid port can never be
                // persisted through this setter.
                PropertyValue<int> Value = (value.Value < 1 || value.Value > 65535) ? new PropertyValue<int>(3163) : value;
                WriteValue("WakeOnLanPort", Value);
            }
        }

        public PropertyValue<WakeOnLanMethodType> WakeOnLanMethod
        {
            get { return ReadValue(new PropertyInfo<WakeOnLanMethodType>("WakeOnLanMethod", WakeOnLanMethodType.GLOBAL, WakeOnLanMethodType.GLOBAL)); }
            set { WriteValue("WakeOnLanMethod", value); }
        }

        public PropertyValue<TrustSettingStateType> VerifyTrust
        {
            get { return ReadValue(new PropertyInfo<TrustSettingStateType>("VerifyTrust", TrustSettingStateType.DISABLED, TrustSettingStateType.DISABLED)); }
            set { WriteValue("VerifyTrust", value); }
        }

        /// <summary>
        /// Assigned only in Load, so it stays null on an instance made with the parameterless
        /// constructor until Load is called.
        /// </summary>
        public MailNotification JobNotificationSMTP
        {
            get;
            private set;
        }

        public SNMPNotification JobNotificationSNMP
        {
            get;
            private set;
        }


        public PasswordAge PasswordAge
        {
            get;
            private set;
        }

        public PropertyValue<EnabledDisabledType> WebApiState
        {
            // On editions without Web API support, the stored value is never read and DISABLED is
            // returned. The setter still writes, so writing ENABLED there still reads back as
            // DISABLED.
            get { return ProductEdition.SettingIsSupported(Consts.Settings.WebApi) ? ReadValue(new PropertyInfo<EnabledDisabledType>("WebApiState", EnabledDisabledType.DISABLED, EnabledDisabledType.GLOBAL)) : new PropertyValue<EnabledDisabledType>(EnabledDisabledType.DISABLED); }
            set { WriteValue("WebApiState", value); }
        }

        public PropertyValue<EnabledDisabledType> WebApiUseSSL
        {
            get { return ReadValue(new PropertyInfo<EnabledDisabledType>("WebApiUseSSL", EnabledDisabledType.DISABLED, EnabledDisabledType.GLOBAL)); }
            set { WriteValue("WebApiUseSSL", value); }
        }

        public PropertyValue<int> WebApiPort
        {
            get
            {
                // The default depends on WebApiUseSSL at the moment of the read: 443 when SSL is
                // enabled, otherwise 80.
                int defaultPort = DefaultWebApiPort();
                PropertyValue<int> port = ReadValue(new PropertyInfo<int>("WebApiPort", defaultPort, 0));

                // LimitPort receives the same SSL-derived default. The returned value keeps the
                // origin of the stored setting rather than taking the default constructor's.
                return new PropertyValue<int>(LimitPort(port.Value, defaultPort), port.SettingOrigin);
            }
            set
            {
                // The fallback is resolved when the value is written. For example, with SSL
                // enabled, writing 0 stores 443, and that 443 stays stored even if SSL is disabled
                // later. So set WebApiUseSSL before writing an out-of-range port.
                PropertyValue<int> val = (value.Value < 1 || value.Value > 65535) ? new PropertyValue<int>(DefaultWebApiPort()) : value;
                WriteValue("WebApiPort", val);
            }
        }

        public PropertyValue<string> WebApiBaseAddress
        {
            get { return ReadValue(new PropertyInfo<string>("WebApiBaseAddress", string.Empty, string.Empty)); }
            set { WriteValue("WebApiBaseAddress", value); }
        }

        public PropertyValue<YesNoType> AllowAddToTeamProgrammatically
        {
            get { return ReadValue(new PropertyInfo<YesNoType>("AllowAddToTeamProgrammatically", YesNoType.YES, YesNoType.GLOBAL)); }
            set { WriteValue("AllowAddToTeamProgrammatically", value); }
        }

        public LaunchWindow LaunchWindow
        {
            get { return GetLaunchWindow(); }
        }

        public PropertyValue<EnabledDisabledType> RunbookWhoState
        {
            // Both RunbookWho settings are gated by the same edition check. When supported, this
            // one defaults to ENABLED, but unsupported editions always read DISABLED.
            get { return ProductEdition.SettingIsSupported(Consts.Settings.RunbookWho) ? ReadValue(new PropertyInfo<EnabledDisabledType>("RunbookWhoState", EnabledDisabledType.ENABLED, EnabledDisabledType.GLOBAL)) : new PropertyValue<EnabledDisabledType>(EnabledDisabledType.DISABLED); }
            set { WriteValue("RunbookWhoState", value); }
        }

        public PropertyValue<EnabledDisabledType> RunbookWhoEnhancedSecurityState
        {
            get { return ProductEdition.SettingIsSupported(Consts.Settings.RunbookWho) ? ReadValue(new PropertyInfo<EnabledDisabledType>("RunbookWhoEnhancedSecurityState", EnabledDisabledType.DISABLED, EnabledDisabledType.GLOBAL)) : new PropertyValue<EnabledDisabledType>(EnabledDisabledType.DISABLED); }
            set { WriteValue("RunbookWhoEnhancedSecurityState", value); }
        }

        public PropertyValue<EnabledDisabledType> DispatcherProxyState
        {
            get { return ReadValue(new PropertyInfo<EnabledDisabledType>("DispatcherProxyState", EnabledDisabledType.DISABLED, EnabledDisabledType.GLOBAL)); }
            set { WriteValue("DispatcherProxyState", value); }
        }

        public PropertyValue<string> DispatcherProxyServer
        {
            get { return ReadValue(new PropertyInfo<string>("DispatcherProxyServer", string.Empty, string.Empty)); }
            set { WriteValue("DispatcherProxyServer", value); }
        }

        public PropertyValue<string> DispatcherProxyPort
        {
            // The proxy port is held as a string with an empty default, so it gets none of the
            // 1–65535 handling the integer port settings have.
            get { return ReadValue(new PropertyInfo<string>("DispatcherProxyPort", string.Empty, string.Empty)); }
            set { WriteValue("DispatcherProxyPort", value); }
        }

        public PropertyValue<string> DispatcherProxyUsername
        {
            get { return ReadValue(new PropertyInfo<string>("DispatcherProxyUsername", string.Empty, string.Empty)); }
            set { WriteValue("DispatcherProxyUsername", value); }
        }

        public PropertyValue<string> DispatcherProxyPassword
        {
            get { return ReadValue(new PropertyInfo<string>("DispatcherProxyPassword", string.Empty, string.Empty)); }
            set { WriteValue("DispatcherProxyPassword", value); }
        }

        public PropertyValue<int> DispatcherPushPort
        {
            get
            {
                PropertyValue<int> DispatcherPushPortValue = ReadValue(new PropertyInfo<int>("DispatcherPushPort", 3162, 0));
                // Same pattern as WakeOnLanPort, with 3162 as both default and fallback. A stored
                // 0 reads back as 3162.
                return (DispatcherPushPortValue.Value < 1 || DispatcherPushPortValue.Value > 65535) ? new PropertyValue<int>(3162) : DispatcherPushPortValue;
            }
            set
            {
                PropertyValue<int> Value = (value.Value < 1 || value.Value > 65535) ? new PropertyValue<int>(3162) : value;
                WriteValue("DispatcherPushPort", Value);
            }
        }


        /// <summary>
        /// Does not call Load, so the notification properties stay null until Load is called
        /// explicitly.
        /// </summary>
        public GlobalProperties()
            : base(null)
        {
        }

        /// <summary>
        /// Passes null to the base and then loads from data. Load reads data.OwnerID, so data must
        /// not be null.
        /// </summary>
        public GlobalProperties(PropertiesEntity data)
            : base(null)
        {
            Load(data);
        }

        /// <summary>
        /// Loads the settings and the job notification settings (SMTP and SNMP) they hold.
        /// </summary>
        public override void Load(PropertiesEntity data)
        {
            // Runs before XmlDoc is read below, so the notifications are built from whatever
            // document the base holds after loading this entity.
            base.Load(data);

            XmlNode root = XmlDoc.DocumentElement;
            // A missing root element gives each notification a null node instead of skipping
            // construction. Only the SMTP notification also receives the entity's OwnerID.
            JobNotificationSMTP = new MailNotification(root == null ? null : root.SelectSingleNode(XmlTags.SMTP_NOTIFICATION_XML_TAG), data.OwnerID);
            JobNotificationSNMP = new SNMPNotification(root == null ? null : root.SelectSingleNode(XmlTags.SNMP_NOTIFICATION_XML_TAG));
        }

        #region Internal Load/Save operations can be done by others

        /// <summary>
        /// Wraps the client-taking overload with pooling. The Result is used as a condition, so the
        /// second query runs only when a client was obtained. Any exception is passed to
        /// ExceptionHandler, turned into a FailedResult, and leaves globalProperties null.
        /// </summary>
        public static Result TryLoad(out GlobalProperties globalProperties)
        {
            IDbClient dbClient = null;
            globalProperties = null;
            try
            {
                Result result = Datastore.ClientPool.TryGetClient(out dbClient);
   
                if (result)
                {
                    result = GlobalProperties.TryLoad(dbClient, out globalProperties);
                }

                return result;
            }
            catch(Exception e)
            {
                ExceptionHandler.HandleException(e);
                globalProperties = null;
                return new FailedResult(e);
            }
            finally
            {
                // Runs on every path, including when TryGetClient failed and dbClient is still
                // null. The reference is passed by ref so the pool can change the caller's
                // variable.
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
        }


        public static Result TryLoad(IDbClient dbClient, out GlobalProperties globalProperties)
        {
            globalProperties = null;

            PropertiesEntity entity;
            // Passes Guid.Empty as the update identifier, where TryReload passes the instance's
            // current UpdateGUID.
            Result result = SettingDataAccess.TryGetGlobalProperties(dbClient, Guid.Empty, out entity);
            // An instance is created only when the query reports affected records. Callers should
            // check globalProperties for null and not rely on the Result alone.
            if (result.HasRecordsAffected)
            {
                globalProperties = new GlobalProperties(entity);
            }

            return result;
        }

        /// <summary>
        /// Same pooling and exception handling as the static TryLoad. On failure, this instance
        /// keeps its current values.
        /// </summary>
        public Result TryReload()
        {
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);

                if (result)
                {
                    result = TryReload(dbClient);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        public Result TryReload(IDbClient dbClient)
        {
            PropertiesEntity entity;
            // Sends the instance's current UpdateGUID with the query, so what comes back depends
            // on the version this object last loaded.
            Result result = SettingDataAccess.TryGetGlobalProperties(dbClient, UpdateGUID, out entity);
            if (result.HasRecordsAffected)
            {
                // Load runs only when records came back and the returned UpdateGuid passes
                // IsValid. Otherwise every current setting and both notification objects are left
                // untouched.
                if (entity.UpdateGuid.IsValid())
                {
                    Load(entity);
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Looks up a child of the document root by the given name and reads its Enable attribute
        /// as a bool. It returns false when the document, root, node or attribute is missing.
        /// </summary>
        private bool IsJobNotificationEnabled(string name)
        {
            XmlNode node = null;
            if (XmlDoc != null)
            {
                if (XmlDoc.DocumentElement != null)
                {
                    node = XmlDoc.DocumentElement.SelectSingleNode(name);
                    if (node != null)
                        return XmlOperations.GetBoolAttributeValue(node, "Enable", false);
                }
            }
            return false;
        }



        private int DefaultWebApiPort()
        {
            // Reads WebApiUseSSL on every call, so the WebApiPort default follows the current SSL
            // setting: ENABLED gives 443, and any other value gives 80.
            return WebApiUseSSL.Value == EnabledDisabledType.ENABLED ? 443 : 80;
        }
    }
}
