/*
 * Holds the xml element and attribute names of the SMTP and SNMP job notification settings. It
 * also holds the fixed text values that mark boot, log-on, approval and event triggers in master
 * job schedules.
 */
namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification
{
    /// <summary>
    /// Xml names of the job notification settings and the special schedule values of master jobs.
    /// </summary>
    public static class XmlTags
    {
        public const string SMTP_NOTIFICATION_XML_TAG = "JobNotificationSMTP";
        public const string SNMP_NOTIFICATION_XML_TAG = "JobNotificationSNMP";
        public const string ENABLED_XML_TAG = "Enable";
        public const string JOBSTATUS_XML_TAG = "JobStatus";

        public const string ADDRESS_NAME_XML_TAG = "server";
        public const string ADDRESS_PORT_XML_TAG = "port";
        public const string ADDRESS_LOGIN_XML_TAG = "login";
        public const string ADDRESS_PASSWORD_XML_TAG = "password";
        public const string PW_ENCRYPT_XML_TAG = "encrypted";
        public const string ADDRESS_SENDER_XML_TAG = "from";
        public const string ADDRESS_RECEIVER_XML_TAG = "to";
        public const string PRIORITY_ATTRIBUTE = "priority";

        /// <summary>
        /// These are values written inside a schedule, not tag names. ON_EVENT_VALUE contains a
        /// space and must match exactly.
        /// </summary>
        public const string ON_REBOOT_VALUE = "AtEveryBoot";
        public const string ON_LOG_ON_VALUE = "AtLogOn";
        public const string WHEN_APPROVED_VALUE = "WhenApproved";
        public const string ON_EVENT_VALUE = "On event";
    }

    /// <summary>SNMP version of the traps.</summary>
    public enum SNMPVersionType
    {
        /// <summary>
        /// Declaration order sets the underlying values: SNMPv1 is 0 and SNMPv2c is 1.
        /// </summary>
        SNMPv1,
        SNMPv2c
    }
}
