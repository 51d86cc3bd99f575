using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.Entities.Security;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows.Security
{
    public static partial class SecurityManager
    {
        /// <summary>
        /// Gets the access information given by the security roles of the authorized logins (user and groups).
        /// No logins (no login is defined in the datastore) gives full access.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="authorizatedIds">The ids of the logins that authorized the user.</param>
        /// <param name="accessInfo">The access information.</param>
        private static Result TryGetAccessInfo(IDbClient dbClient, List<string> authorizatedIds, out AccessInfo accessInfo)
        {
            accessInfo = null;
            Result result;
            try
            {
                if (authorizatedIds == null || authorizatedIds.Count == 0)
                {
                    accessInfo = new AccessInfo();
                    return Result.OKResult;
                }

                var securityRoleIds = new List<Guid>();
                result = Result.OKResult;
                foreach (string identity in authorizatedIds)
                {
                    result = TryAddSecurityRoleIds(dbClient, identity, ref securityRoleIds);
                    if (!result)
                    {
                        return result;
                    }
                }

                SecurityRoleEntities securityRoles;
                result = TryGetSecurityRoles(dbClient, securityRoleIds, out securityRoles);
                if (result)
                {
                    accessInfo = new AccessInfo(securityRoles);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }
    }
}
