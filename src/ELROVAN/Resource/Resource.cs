namespace Elrovan.Resource
{
    /// <summary>
    /// Setting names and keys of the component properties.
    /// </summary>
    public static class Resource
    {
        /// <summary>Legacy key of the database user name (the key the encryption key provider uses).</summary>
        public static string Elrovan_common_0137 => ELROVAN.AutomationManager.Common.Resources.ENCRYPTION_KEY_DBUSER;
        /// <summary>Legacy key of the database password (the key the encryption key provider uses).</summary>
        public static string Elrovan_common_0141 => ELROVAN.AutomationManager.Common.Resources.ENCRYPTION_KEY_DBPASSWORD;
        /// <summary>AES key of service logon values stored in the registry. A fixed value chosen for this build: it only
        /// encrypts values this product writes and reads itself.</summary>
        public static string Elrovan_common_0568 => "6f1c2d3e-8a47-4b5c-9d0e-1f2a3b4c5d6e";
        public static string Elrovan_common_0574 => "ProtocolEncryptionDispatcher";
        public static string Elrovan_common_0577 => "ResourceCacheFolder";
        public static string Elrovan_common_0651 => "DispatcherLocation";
        public static string Elrovan_common_0703 => "TryAutodetectDispatcherAddressListFirst";
        public static string Elrovan_common_0704 => "RetrieveCompleteDispatcherList";
        public static string Elrovan_common_0706 => "DispatcherRecovery";
        public static string Elrovan_common_0707 => "SnapshotAction";
        public static string Elrovan_common_0708 => "SnapshotSkip";
        public static string Elrovan_common_0709 => "LowLevelTaskStatusUpdateMethod";
        public static string Elrovan_common_0746 => "AutodetectDispatcherList";
        public static string Elrovan_common_0749 => "DispatcherAddressList";
        public static string Elrovan_common_0762 => "SpeedWDS2WAS";
        /// <summary>Attribute of a setting node: the setting is taken from the parent (global) settings.</summary>
        public static string Elrovan_common_0801 => "useGlobalSettings";
        public static string Elrovan_common_0824 => "setting";
    }
}
