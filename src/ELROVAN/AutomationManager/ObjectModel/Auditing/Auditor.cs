using System;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Components.Tables;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Auditing
{
    public static class Auditor
    {
        /// <summary>
        ///     Audit an action with objectname of type guid.
        /// </summary>
        /// <param name="dbClient">DbClient</param>
        /// <param name="auditClass">rows / columns in Audit Trail window</param>
        /// <param name="objectGuid">objectname</param>
        /// <param name="objectDescription">description of object</param>
        /// <param name="auditAction">information</param>
        /// <param name="actionDescription">description</param>
        /// <param name="actionObject">logged in user</param>
        public static Result TryAudit(IDbClient dbClient, AuditClass auditClass, Guid objectGuid, string objectDescription,
            AuditAction auditAction, string actionDescription, string actionObject)
        {
            return TryAudit(dbClient, auditClass, objectGuid.ToELROVANString(), objectDescription, auditAction, actionDescription,
                actionObject);
        }

        /// <summary>
        ///     Audit an action with objectname of type string.
        /// </summary>
        /// <param name="dbClient">DbClient</param>
        /// <param name="auditClass">rows / columns in Audit Trail window</param>
        /// <param name="objectName">objectname</param>
        /// <param name="objectDescription">description of object</param>
        /// <param name="auditAction">information</param>
        /// <param name="actionDescription">description</param>
        /// <param name="actionObject">logged in user</param>
        public static Result TryAudit(IDbClient dbClient, AuditClass auditClass, string objectName, string objectDescription,
            AuditAction auditAction, string actionDescription, string actionObject)
        {
            return AuditsDataAccess.TryInsertAudit(dbClient, auditClass, objectName, objectDescription, auditAction,
                actionDescription, actionObject);
        }
    }
}
