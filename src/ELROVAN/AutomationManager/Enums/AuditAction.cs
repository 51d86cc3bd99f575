/*
 * Actions recorded in the audit trail, numbered 1 to 24 with Other set apart at 99, so zero is not
 * a named action.
 */
namespace ELROVAN.AutomationManager.Enums
{
    public enum AuditAction
    {
        Add = 1,
        Edit = 2,
        Remove = 3,
        Move = 4,
        EditDetails = 5,
        Register = 6,
        Unregister = 7,
        Logon = 8,
        Logoff = 9,
        LogonAttemptFailed = 10,
        Update = 11,
        Activate = 12,
        Reverted = 13,
        Clear = 14,
        Abort = 15,
        SecurityAccessDenied = 16,
        RemoteControl = 17,
        Unlocked = 18,
        Convert = 19,
        PrimaryTeamChanged = 20,
        OnHold = 21,
        Housekeeping = 22,
        LicensingRole = 23,	
        TelemetryRole = 24,
        /// <summary>
        /// Leaves 25 to 98 free for new actions.
        /// </summary>
        Other = 99
    }
}
