using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.GenericProperties;
using GalvoMex;
using Elrovan.Resource;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public abstract class ClientProperties : ObjectProperties
    {
        #region Properties

        public PropertyValue<int> SpeedWDS2WAS
        {
            get { return this.ReadValue<int>(new PropertyInfo<int>(Resource.Elrovan_common_0762, DEFAULTVALUE_SPEED_WDS2WAS, 0)); }
            set { WriteValue<int>(Resource.Elrovan_common_0762, value); }
        }
        /// <summary>
        /// Gets or sets the option to automatically detect Dispatcher IP addresses or not.
        /// </summary>
        public PropertyValue<YesNoType> AutodetectDispatcherList
        {
            get { return this.ReadValue(new PropertyInfo<YesNoType>(Resource.Elrovan_common_0746, YesNoType.YES, YesNoType.GLOBAL)); }
            set { WriteValue(Resource.Elrovan_common_0746, value); }
        }

        /// <summary>
        /// Gets or sets IP addresses of Dispatchers to connect to.
        /// </summary>
        public PropertyValue<string> DispatcherAddressList
        {
            get { return this.ReadValue(new PropertyInfo<string>(Resource.Elrovan_common_0749, "", string.Empty)); }
            set { WriteValue(Resource.Elrovan_common_0749, value); }
        }

        /// <summary>
        /// Tries to automatically detect Dispatcher IP addresses.
        /// </summary>
        public PropertyValue<YesNoType> TryAutodetectDispatcherAddressListFirst
        {
            get { return this.ReadValue(new PropertyInfo<YesNoType>(Resource.Elrovan_common_0703, YesNoType.NO, YesNoType.GLOBAL)); }
            set { WriteValue(Resource.Elrovan_common_0703, value); }
        }

        /// <summary>
        /// Gets or sets the option to retrieve the available list of Dispatchers.
        /// </summary>
        public PropertyValue<YesNoType> RetrieveCompleteDispatcherList
        {
            get { return this.ReadValue(new PropertyInfo<YesNoType>(Resource.Elrovan_common_0704, YesNoType.YES, YesNoType.GLOBAL)); }
            set { WriteValue(Resource.Elrovan_common_0704, value); }
        }

        /// <summary>
        /// Gets or sets the option to Retry or Schedule.
        /// </summary>
        public PropertyValue<DispatcherRecoveryType> DispatcherRecovery
        {
            get { return this.ReadValue(new PropertyInfo<DispatcherRecoveryType>(Resource.Elrovan_common_0706, DispatcherRecoveryType.RETRY, DispatcherRecoveryType.GLOBAL)); }
            set { WriteValue(Resource.Elrovan_common_0706, value); }
        }

        /// <summary>
        /// Gets or sets the action taken on the Dispatcher when the rest of the process fails.
        /// </summary>
        public PropertyValue<SnapshotActionType> SnapshotAction
        {
            get { return this.ReadValue(new PropertyInfo<SnapshotActionType>(Resource.Elrovan_common_0707, SnapshotActionType.DONOTHING, SnapshotActionType.GLOBAL)); }
            set { WriteValue(Resource.Elrovan_common_0707, value); }
        }

        /// <summary>
        /// Gets or sets process Dispatcher tasks in case of an issue.
        /// </summary>
        public PropertyValue<SnapshotSkipType> SnapshotSkip
        {
            get { return this.ReadValue(new PropertyInfo<SnapshotSkipType>(Resource.Elrovan_common_0708, SnapshotSkipType.NONE, SnapshotSkipType.GLOBAL)); }
            set { WriteValue(Resource.Elrovan_common_0708, value); }
        }

        /// <summary>
        /// Gets or sets the method for updating low level task status.
        /// </summary>
        public PropertyValue<LowLevelTaskStatusUpdateMethodType> LowLevelTaskStatusUpdateMethod
        {
            get { return this.ReadValue(new PropertyInfo<LowLevelTaskStatusUpdateMethodType>(Resource.Elrovan_common_0709, LowLevelTaskStatusUpdateMethodType.ONJOBCOMPLETION, LowLevelTaskStatusUpdateMethodType.GLOBAL)); }
            set { WriteValue(Resource.Elrovan_common_0709, value); }
        }

        /// <summary>
        /// Returns true if the client has settings to search for a dispatcher, false otherwise.
        /// </summary>
        public bool HasDispatcherLocationSettings
        {
            get { return XmlOperations.NodeExist(this.XmlDoc.DocumentElement, Resource.Elrovan_common_0651); }
        }

        public bool UseGlobalDispatcherDiscoverySettings
        {
            get { return this.GetUseGlobalSettingsAttribute(Resource.Elrovan_common_0746); }
            set { this.SetUseGlobalSettingsAttribute(Resource.Elrovan_common_0746, value); }
        }

        public bool UseGlobalDispatcherLocationsSettings
        {
            get { return this.GetUseGlobalSettingsAttribute(Resource.Elrovan_common_0704); }
            set { this.SetUseGlobalSettingsAttribute(Resource.Elrovan_common_0704, value); }
        }

        public LaunchWindow LaunchWindow
        {
            get { return GetLaunchWindow(); }
        }

        #endregion Properties

        #region Constructor

        protected ClientProperties(ObjectProperties parentProperties) : base(parentProperties) { }

        #endregion Constructor
    }
}
