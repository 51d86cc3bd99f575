/*
 * Writes audit records and removes some of them, in two tables that share one id: [Audit].[Log]
 * holds who acted, when and from which machine, and [Audit].[Entry] holds what was done. Machine
 * and Windows user details are read once into the private AuditInfo class and reused for every
 * record, and WisdomLogin is the only part callers can change. TryInsertAudit writes the Log row
 * first and the Entry row only after that succeeds. Every failure, including a thrown exception,
 * comes back as a Result rather than escaping.
 */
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
        /// <summary>
        /// Writing this first runs AuditInfo's static constructor, which sets the value to empty,
        /// and then stores the caller's value, which goes into every Log row written after that.
        /// </summary>
        public static string WisdomLogin
        {
            get { return AuditInfo.WisdomLogin; }
            set { AuditInfo.WisdomLogin = value; }
        }
        private static class AuditInfo
        {
            /// <summary>
            /// Runs once per AppDomain, on first use of AuditInfo. If any of these calls throws,
            /// every later use of AuditInfo throws TypeInitializationException, which
            /// TryInsertAudit's catch turns into a FailedResult.
            /// </summary>
            static AuditInfo()
            {
                // Starts empty so that audits written before a login is set record an empty
                // string.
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

        /// <summary>
        /// Gives the upper-case text stored in [ActionText]. It is not always the member name
        /// (LicensingRole gives "LICENSING ROLE ASSIGNMENT"), and any value without a case gives
        /// "UNKNOWN".
        /// </summary>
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

        /// <summary>
        /// Writes an audit trail entry: who did it from where ([Audit].[Log]) and what was done ([Audit].[Entry]).
        /// </summary>
        public static Result TryInsertAudit(IDbClient dbClient, AuditClass auditClass, string objectName, string objectDescription,
            AuditAction auditAction, string actionDescription, string actionObject)
        {
            Result result;
            // One Guid links the two rows: it is the Log row's [Id] and the Entry row's [AuditId].
            Guid auditId = Guid.NewGuid();

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.CommandText =
                "INSERT INTO [Audit].[Log] ([Id], [DateTimeUtc], [ObjectId], [ObjectDescription], [WisdomLogin], [WindowsLogin], " +
                "[ComputerName], [ComputerDomain], [IPAddresses], [MACAddresses]) " +
                "VALUES (@Id, @DateTimeUtc, @ObjectId, @ObjectDescription, @WisdomLogin, @WindowsLogin, " +
                "@ComputerName, @ComputerDomain, @IPAddresses, @MACAddresses)";
            dbCommand.AddParameterWithValue("@Id", auditId);
            dbCommand.AddParameterWithValue("@DateTimeUtc", DateTime.UtcNow);
            // The caller's objectName goes into [ObjectId], the column
            // TryDeleteSnapshotDetectedAuditTrailForAgent matches against an agent id.
            dbCommand.AddParameterWithValue("@ObjectId", objectName ?? string.Empty);
            dbCommand.AddParameterWithValue("@ObjectDescription", objectDescription ?? string.Empty);
            // AuditInfo values can still be null, for example if WisdomLogin was set to null, so
            // each one falls back to an empty string like the caller's arguments.
            dbCommand.AddParameterWithValue("@WisdomLogin", AuditInfo.WisdomLogin ?? string.Empty);
            dbCommand.AddParameterWithValue("@WindowsLogin", AuditInfo.WindowsLogin ?? string.Empty);
            dbCommand.AddParameterWithValue("@ComputerName", AuditInfo.ComputerName ?? string.Empty);
            dbCommand.AddParameterWithValue("@ComputerDomain", AuditInfo.ComputerDomain ?? string.Empty);
            dbCommand.AddParameterWithValue("@IPAddresses", AuditInfo.ComputerIPAddresses ?? string.Empty);
            dbCommand.AddParameterWithValue("@MACAddresses", AuditInfo.ComputerMACAddresses ?? string.Empty);
                    result = dbClient.TryExecute(dbCommand);
                }

                // The Entry is written only after the Log insert succeeds, so there is never an
                // Entry without its Log row. The two commands run separately, so a failed Entry
                // insert leaves the Log row in place.
                if (result)
                {
                    using (IDbCommand dbCommand = dbClient.GetCommand())
                    {
                        dbCommand.CommandType = CommandType.Text;
                        dbCommand.CommandText =
                "INSERT INTO [Audit].[Entry] ([AuditId], [ObjectTypeId], [ActionTypeId], [ActionText], [ActionDescription], [ActionObject]) " +
                "VALUES (@AuditId, @ObjectType, @ActionType, @ActionText, @ActionDescription, @ActionObject)";
            dbCommand.AddParameterWithValue("@AuditId", auditId);
            // The class is stored as its integer value, but the action below is stored as its
            // name.
            dbCommand.AddParameterWithValue("@ObjectType", (int)auditClass);
            // [ActionTypeId] gets the member name: LogonAttemptFailed stores "LogonAttemptFailed",
            // while [ActionText] gets "LOG ON ATTEMPT FAILED".
            dbCommand.AddParameterWithValue("@ActionType", auditAction.ToString());
            dbCommand.AddParameterWithValue("@ActionText", GetAuditActionText(auditAction));
            dbCommand.AddParameterWithValue("@ActionDescription", actionDescription ?? string.Empty);
            dbCommand.AddParameterWithValue("@ActionObject", actionObject ?? string.Empty);
                        result = dbClient.TryExecute(dbCommand, true);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is both reported and returned, so callers only need to check the
                // Result.
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Deletes the Log rows of the snapshot-detected audits for one agent, matching the class,
        /// the action name and the agent id in [ObjectId].
        /// </summary>
        public static Result TryDeleteSnapshotDetectedAuditTrailForAgent(IDbClient dbClient, Guid agentId)
        {
            Result result;

            try
            {
                using (IDbCommand dbCommand = dbClient.GetCommand())
                {
                    dbCommand.CommandType = CommandType.Text;
                                    // The DELETE ... FROM join removes rows only from
                                    // [Audit].[Log]. [Audit].[Entry] serves only to select which
                                    // rows go.
                                    dbCommand.CommandText =
                "DELETE [Audit].[Log] " +
                "FROM   [Audit].[Log], [Audit].[Entry] " +
                "WHERE  [Audit].[Entry].[AuditId] = [Audit].[Log].[Id] " +
                "AND    [Audit].[Entry].[ObjectTypeId] = @ObjectType " +
                "AND    [Audit].[Entry].[ActionTypeId] = @ActionType " +
                "AND    [Audit].[Log].[ObjectId] = @ObjectId";
            dbCommand.AddParameterWithValue("@ObjectType", (int)AuditClass.AgentSnapshotDetected);
            // "Other" is the same member-name form that TryInsertAudit writes to [ActionTypeId],
            // which is why the two match.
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
