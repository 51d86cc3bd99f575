using System;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.Common
{
    /// <summary>
    /// Values shared across the Automation Manager.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Stands for "any agent" where a job has no specific agent.
        /// </summary>
        public static readonly Guid AAAGuid = new Guid("AAAAAAAA-AAAA-AAAA-AAAA-AAAAAAAAAAAA");

        /// <summary>
        /// Stands for "all" / a finished state where a guid is expected.
        /// </summary>
        public static readonly Guid FFFGuid = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");

        public static readonly Guid ZeroGuid = Guid.Empty;

        /// <summary>
        /// The date stored in the datastore where a date has no value.
        /// </summary>
        public static readonly DateTime NullDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// Start and end markers of a function in text, e.g. #[Upper(text)] or #[Guid].
        /// </summary>
        public const string BeginIdentifierTag = "#[";
        public const string EndIdentifierTag = ")]";

        /// <summary>
        /// Gets whether a date read from the datastore holds a value (is later than <see cref="NullDate"/>).
        /// </summary>
        public static bool IsValid(DateTime dateTime)
        {
            return dateTime > NullDate;
        }

        /// <summary>
        /// License settings that are complimentary licenses (their data holds no second part).
        /// </summary>
        public static readonly SettingType[] COMPLIMENTARY_LICENSE_TYPES = { SettingType.RESLICENSE_COMPLIMENTARY, SettingType.RESLICENSE_COMPLIMENTARY_REFRESH };

        /// <summary>
        /// Fixed IDs under which the component setup and update files are stored in the datastore.
        /// </summary>
        public static readonly Guid DISPATCHER_X86_MSI_GUID = new Guid("196450FF-9706-4DD8-B4DF-7F032CF622F0");
        public static readonly Guid DISPATCHER_X64_MSI_GUID = new Guid("F7C2273A-D6BC-4461-9AFD-261E0C6A2802");
        public static readonly Guid DISPATCHER_UPDATER_GUID = new Guid("4027AC8F-54B8-45AD-BABF-DC722AEA7737");
        public static readonly Guid AGENT_CSHARP_UPDATER_GUID = new Guid("E0EBA3F0-D6D2-4667-90D5-2B55E072DD48");
        public static readonly Guid AGENT_CSHARP_X86_MSI_GUID = new Guid("28609C12-1ABF-4D03-B548-A0E6C824997F");
        public static readonly Guid AGENT_CSHARP_X64_MSI_GUID = new Guid("EB98B05D-FC80-4020-AA35-6AEBD0A7E8ED");
        public static readonly Guid AGENT_X86_MSI_GUID = new Guid("3D1F8435-9180-4999-AD7F-1D1F8EC42AF0");
        public static readonly Guid CONSOLE_X86_MSI_GUID = new Guid("2D3C269D-8F16-4385-A1F1-8CA9B92B7677");
        public static readonly Guid DEPLOYER_GUID = new Guid("8E605884-B828-4ECE-B5CF-ED3E9DF82137");

        public static class Schedulers
        {
            public static readonly DateTime THE_BEGINNING_OF_TIME = NullDate;
            public static readonly DateTime THE_END_OF_TIME = new DateTime(9999, 12, 31);
        }
    }
}
