using System;
using System.Data;

using ELROVAN.AutomationManager.Common.OperatingSystem;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.OperatingSystem.Networking;

namespace ELROVAN.AutomationManager.DataAccess.Components
{
    public static class AuditsDataAccess
    {
        public static string WisdomLogin
        {
            get { return AuditInfo.WisdomLogin; }
            set { AuditInfo.WisdomLogin = value; }
        }
        private static class AuditInfo
        {
            static AuditInfo()
            {
                WisdomLogin = "";

                WindowsLogin = OSManager.GetWindowsUserName();
                ComputerName = OSManager.GetComputerName();
                ComputerDomain = OSManager.GetComputerDomainName();

                NetworkInterfaceInfo networkInterfaceInfo = NetworkInterfaceDetector.GetNetworkInterfaceInfo();
                ComputerIPAddresses = networkInterfaceInfo.IPAddresses.ToString();
                ComputerMACAddresses = networkInterfaceInfo.MACAddresses;
            }

            public static string WisdomLogin { get; set; }
            public static string WindowsLogin { get; private set; }
            public static string ComputerName { get; private set; }
            public static string ComputerDomain { get; private set; }
            public static string ComputerIPAddresses { get; private set; }
            public static string ComputerMACAddresses { get; private set; }
        }

        private static string GetAuditActionText(AuditAction action)
        {
            switch (action)
            {
                case AuditAction.Abort:
                    return "ABORT";
                case AuditAction.Add:
                    return "ADD";
                case AuditAction.Edit:
                    return "EDIT";
                case AuditAction.EditDetails:
                    return "EDIT DETAILS";
                case AuditAction.Logoff:
                    return "LOG OFF";
                case AuditAction.Logon:
                    return "LOG ON";
                case AuditAction.LogonAttemptFailed:
                    return "LOG ON ATTEMPT FAILED";
                case AuditAction.Move:
                    return "MOVE";
                case AuditAction.Remove:
                    return "REMOVE";
                case AuditAction.Register:
                    return "REGISTER";
                case AuditAction.Reverted:
                    return "REVERTED";
                case AuditAction.Unregister:
                    return "UNREGISTER";
                case AuditAction.Update:
                    return "UPDATE";
                case AuditAction.Activate:
                    return "ACTIVATE";
                case AuditAction.Clear:
                    return "CLEAR";
                case AuditAction.SecurityAccessDenied:
                    return "SECURITY ACCESS DENIED";
                case AuditAction.RemoteControl:
                    return "REMOTE CONTROL";
                case AuditAction.Unlocked:
                    return "UNLOCKED";
                case AuditAction.Convert:
                    return "CONVERT";
                case AuditAction.PrimaryTeamChanged:
                    return "PRIMARY TEAM CHANGED";
                case AuditAction.OnHold:
                    return "ON HOLD";
                case AuditAction.Housekeeping:
                    return "HOUSEKEEPING";
                case AuditAction.LicensingRole:
                    return "LICENSING ROLE ASSIGNMENT";
                case AuditAction.TelemetryRole:
                    return "TELEMETRY ROLE ASSIGNMENT";
                case AuditAction.Other:
                    return "OTHER";
                default:
                    return "UNKNOWN";
            }
        }

        public static Result TryDeleteSnapshotDetectedAuditTrailForAgent(IDbClient dbClient, Guid agentId)
        {
            Result result;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                                    dbCommand.CommandText =
                "DELETE [Audit].[Log] " +
                "FROM   [Audit].[Log], [Audit].[Entry] " +
                "WHERE  [Audit].[Entry].[AuditId] = [Audit].[Log].[Id] " +
                "AND    [Audit].[Entry].[ObjectTypeId] = @ObjectType " +
                "AND    [Audit].[Entry].[ActionTypeId] = @ActionType " +
                "AND    [Audit].[Log].[ObjectId] = @ObjectId";
            dbCommand.AddParameterWithValue("@ObjectType", (int)ObjectType.SnapshotDetectedApplication);
            dbCommand.AddParameterWithValue("@ActionType", AuditAction.Other.ToString());
            dbCommand.AddParameterWithValue("@ObjectId", agentId);
                    result = dbClient.TryExecute(dbCommand, true);
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }
    }
}
