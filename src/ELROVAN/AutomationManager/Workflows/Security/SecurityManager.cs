using System;
using System.Collections.Generic;

using ELROVAN.AutomationManager.Common.OperatingSystem;
using ELROVAN.AutomationManager.DataAccess.Security;
using ELROVAN.AutomationManager.Entities.Security;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using GalvoMex;
using GalvoMex.DataAccess;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.OperatingSystem.Utils;

namespace ELROVAN.AutomationManager.Workflows.Security
{
    public static partial class SecurityManager
    {
        public const char TAB = '\t';

        #region Public Methods

        /// <summary>
        /// Gets the information of the authenticated entity of the current process.
        /// </summary>
        /// <returns>An entity containing the access information for the wisdom entity executing the specified process.</returns>
        public static AuthenticationEntity GetCurrentUserAuthenticationEntity()
        {
            string domainName = OSManager.GetUserDomainName();
            List<WindowsAccount> windowsGroups = new List<WindowsAccount>();

            // Get user's domain groups membership
            foreach (string groupname in OSManager.GetDomainGroupMemberShip(domainName, Environment.UserName))
            {
                windowsGroups.Add(new WindowsAccount(string.Format("{0}{1}{2}", domainName, TAB, groupname), WindowsAccountType.Domain));
            }

            // Get user's local groups membership
            string computername = OSManager.GetComputerName();
            foreach (string groupname in OSManager.GetLocalGroupMemberShip(domainName, Environment.UserName))
            {
                windowsGroups.Add(new WindowsAccount(string.Format("{0}{1}{2}", computername, TAB, groupname), WindowsAccountType.Local));
            }

            AuthenticationEntity entity = new AuthenticationEntity
            {
                AuthenticationType = AuthorizationEntity.AuthenticationTypes.Windows,
                WindowsUser = new WindowsAccount(OSManager.GetWindowsUserName(), GetCurrentUserAccountType())
            };
            entity.WindowsGroups.AddRange(windowsGroups);

            return entity;
        }

        /// <summary>
        /// Gets the information of the current user account.
        /// </summary>
        /// <param name="passwordAge">The password age.</param>
        /// <param name="accessInfo">The access information of the current user account.</param>
        /// <remarks>
        /// This function requires an authenticated user with read privileges on the "Logins" and "Security Roles" tables.
        /// </remarks>
        public static Result TryGetAccessInfo(PasswordAge passwordAge, out AccessInfo accessInfo)
        {
            AuthenticationEntity authenticationRequest = GetCurrentUserAuthenticationEntity();

            return TryGetAccessInfo(authenticationRequest, passwordAge, out accessInfo);
        }

        /// <summary>
        /// Gets the information of the current user account.
        /// </summary>
        /// <param name="dbClient">The dbclient.</param>
        /// <param name="passwordAge">The password age.</param>
        /// <param name="accessInfo">The access information of the current user account.</param>
        /// <remarks>
        /// This function requires an authenticated user with read privileges on the "Logins" and "Security Roles" tables.
        /// </remarks>
        public static Result TryGetAccessInfo(IDbClient dbClient, PasswordAge passwordAge, out AccessInfo accessInfo)
        {
            AuthenticationEntity authenticationRequest = GetCurrentUserAuthenticationEntity();

            return TryGetAccessInfo(dbClient, authenticationRequest, passwordAge, out accessInfo); ;
        }

        /// <summary>
        /// Gets the access information of the specified authentication entity.
        /// </summary>
        /// <param name="authenticationRequest">The authentication entity.</param>
        /// <param name="passwordAge">The policy that governs user passwords.</param>
        /// <param name="accessInfo">The access information of the specified authenticated entity.</param>
        /// <remarks>
        /// This function requires an authenticated user with read privileges on the "Logins" and "Security Roles" tables.
        /// </remarks>
        public static Result TryGetAccessInfo(AuthenticationEntity authenticationRequest, PasswordAge passwordAge, out AccessInfo accessInfo)
        {
            accessInfo = null;
            IDbClient dbClient = null;
            Result result;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryGetAccessInfo(dbClient, authenticationRequest, passwordAge, out accessInfo);
                }

            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Gets the access information of the specified authentication entity.
        /// </summary>
        /// <param name="dbClient">The dbclient.</param>
        /// <param name="authenticationRequest">The authentication entity.</param>
        /// <param name="passwordAge">The policy that governs user passwords.</param>
        /// <param name="accessInfo">The access information of the specified authenticated entity.</param>
        /// <remarks>
        /// This function requires an authenticated user with read privileges on the "Logins" and "Security Roles" tables.
        /// </remarks>
        public static Result TryGetAccessInfo(IDbClient dbClient, AuthenticationEntity authenticationRequest, PasswordAge passwordAge, out AccessInfo accessInfo)
        {
            accessInfo = null;

            Result result;
            if (passwordAge == null)
            {
                result = TryGetPasswordAge(dbClient, out passwordAge);
            }
            else
            {
                result = new DataOKResult(0);
            }

            if (result)
            {
                bool authenticateOK;
                List<string> authorizatedIds;
                result = TryAuthenticate(dbClient, authenticationRequest, passwordAge, out authenticateOK, out authorizatedIds);
                if (result)
                {
                    if (authenticateOK)
                    {
                        result = TryGetAccessInfo(dbClient, authorizatedIds, out accessInfo);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Authenticates a valid user of the wisdom system with privileges to perform restructured operations.
        /// </summary>
        /// <param name="authenticationRequest">The authentication entity.</param>
        /// <param name="passwordAge">The policy that governs user passwords.</param>
        /// <param name="isAuthenticated">If the user is authenticated, it will be set to true; otherwise, it will be set to false.</param>
        /// <returns>If the action succeeded, a OkResult will be returned; otherwise a FailedResult will be returned.</returns>
        public static Result TryAuthenticate(AuthenticationEntity authenticationRequest, PasswordAge passwordAge,  out bool isAuthenticated)
        {
            isAuthenticated = false;
            IDbClient dbClient = null;
            Result result;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryAuthenticate(dbClient, authenticationRequest, passwordAge, out isAuthenticated);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Authenticates a valid user of the wisdom system with privileges to perform restructured operations.
        /// </summary>
        /// <param name="dbClient">The dbclient.</param>
        /// <param name="authenticationRequest">The authentication entity.</param>
        /// <param name="passwordAge">The policy that governs user passwords.</param>
        /// <param name="isAuthenticated">If the user is authenticated, it will be set to true; otherwise, it will be set to false.</param>
        /// <returns>If the action succeeded, a OkResult will be returned; otherwise a FailedResult will be returned.</returns>
        public static Result TryAuthenticate(IDbClient dbClient, AuthenticationEntity authenticationRequest, PasswordAge passwordAge, out bool isAuthenticated)
        {
            List<string> authenticatedIds;
            return TryAuthenticate(dbClient, authenticationRequest, passwordAge, out isAuthenticated, out authenticatedIds);
        }

        /// <summary>
        /// Gets the access information of the specified authorization entity.
        /// </summary>
        /// <param name="authorizationRequest">The authorization entity.</param>
        /// <param name="passwordAge">The policy that governs user passwords.</param>
        /// <param name="accessInfo">The access information of the specified authorized entity.</param>
        public static Result TryGetAccessInfo(AuthorizationEntity authorizationRequest, PasswordAge passwordAge, out AccessInfo accessInfo)
        {
            accessInfo = null;
            IDbClient dbClient = null;
            Result result;
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryGetAccessInfo(dbClient, authorizationRequest, passwordAge, out accessInfo);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Gets the access information of the specified authorization entity.
        /// </summary>
        /// <param name="dbClient">The dbclient.</param>
        /// <param name="authorizationRequest">The authorization entity.</param>
        /// <param name="passwordAge">The policy that governs user passwords.</param>
        /// <param name="accessInfo">The access information of the specified authorized entity.</param>
        public static Result TryGetAccessInfo(IDbClient dbClient, AuthorizationEntity authorizationRequest, PasswordAge passwordAge, out AccessInfo accessInfo)
        {
            accessInfo = null;

            bool authorizeOK;
            List<string> authorizatedIds;
            Result result = TryAuthorize(dbClient, authorizationRequest, passwordAge, out authorizeOK, out authorizatedIds);
            if (result)
            {
                if (authorizeOK)
                {
                    result = TryGetAccessInfo(dbClient, authorizatedIds, out accessInfo);
                }
            }

            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the authentication type of the current user account.
        /// </summary>
        private static WindowsAccountType GetCurrentUserAccountType()
        {
            WindowsAccountType type = WindowsAccountType.Unknown;

            SIDInfo userSID = MachineInfoHelper.GetUserSID();
            if (userSID != null)
            {
                SIDInfo machineSID = MachineInfoHelper.GetMachineSID();
                if (machineSID != null)
                {
                    if ((userSID.SID.StartsWith(machineSID.SID, StringComparison.InvariantCultureIgnoreCase))
                        && !MachineInfoHelper.IsDomainController())
                    {
                        type = WindowsAccountType.Local;
                    }
                    else
                    {
                        type = WindowsAccountType.Domain;
                    }
                }
            }

            return type;
        }

        /// <summary>
        /// Authorizes a valid user of the wisdom system.
        /// </summary>
        /// <param name="dbClient">The dbclient.</param>
        /// <param name="authorizationRequest">The authorization entity.</param>
        /// <param name="passwordAge">The policy that governs user passwords.</param>
        /// <param name="isAuthorized">If the user is authorized, it will be set to true; otherwise, it will be set to false.</param>
        /// <param name="authorizatedIds">The ids of the logins that authorized the user.</param>
        private static Result TryAuthorize(IDbClient dbClient, AuthorizationEntity authorizationRequest, PasswordAge passwordAge, out bool isAuthorized, out List<string> authorizatedIds)
        {
            isAuthorized = false;
            authorizatedIds = new List<string>();
            Result result;
            try
            {
                bool atLeastOneLoginExists;
                result = LoginsDataAccess.TryCheckHasEnabledLogins(dbClient, out atLeastOneLoginExists);

                if (result)
                {
                    if (atLeastOneLoginExists)
                    {
                        switch (authorizationRequest.AuthenticationType)
                        {
                            case AuthorizationEntity.AuthenticationTypes.Wisdom:
                                result = TryAuthorizeWisdomUser(dbClient, authorizationRequest, passwordAge, out authorizatedIds);
                                break;
                            case AuthorizationEntity.AuthenticationTypes.Windows:
                                result = TryAuthorizeWindowsUser(dbClient, authorizationRequest, passwordAge, out authorizatedIds);
                                break;
                            default:
                                result = Result.OKResult;
                                break;
                        }

                        if (result)
                        {
                            isAuthorized = authorizatedIds.Count > 0;
                            result = new DataOKResult(authorizatedIds.Count);
                        }
                    }
                    else
                    {
                        isAuthorized = true;
                        result = Result.OKResult;
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Authenticates a valid user of the wisdom system with privileges to perform restructured operations.
        /// </summary>
        /// <param name="dbClient">The dbclient.</param>
        /// <param name="authenticationRequest">The authentication entity.</param>
        /// <param name="passwordAge">The policy that governs user passwords.</param>
        /// <param name="isAuthenticated">If the user is authenticated, it will be set to true; otherwise, it will be set to false.</param>
        /// <param name="authenticatedIds">For wisdom user logins will be set to a list containing the wisdom user id (only entry);
        /// For windows users logins, this function will return the list of logins that can be used to see if the user may or may not
        /// have permission to configurations, jobs, worfklow and components that are related to domains groups.</param>
        private static Result TryAuthenticate(IDbClient dbClient, AuthenticationEntity authenticationRequest, PasswordAge passwordAge, out bool isAuthenticated, out List<string> authenticatedIds)
        {
            // assume no logins are available.
            isAuthenticated = false;
            authenticatedIds = new List<string>();
            Result result;
            try
            {
                if(AutomationManager.Common.ProductEdition.EditionRequiresPublicAccessLogin())
                {
                    // Prospective edition, 'Public' user replaces 'Administrator'
                    LoginsDataAccess.TryValidatePublicAccount(dbClient, authenticationRequest, out isAuthenticated);
                    result = Result.OKResult;
                }
                else
                {
                    bool atLeastOneLoginExists;
                    result = LoginsDataAccess.TryCheckHasEnabledLogins(dbClient, out atLeastOneLoginExists);

                    if (result)
                    {
                        if (atLeastOneLoginExists)
                        {
                            switch (authenticationRequest.AuthenticationType)
                            {
                                case AuthorizationEntity.AuthenticationTypes.Wisdom:
                                    result = TryAuthenticateWisdomUser(dbClient, authenticationRequest, passwordAge, out authenticatedIds);
                                    break;
                                case AuthorizationEntity.AuthenticationTypes.Windows:
                                    result = TryAuthenticateWindowsUser(dbClient, authenticationRequest, passwordAge, out authenticatedIds);
                                    break;
                                default:
                                    result = Result.OKResult;
                                    break;
                            }

                            if (result)
                            {
                                // because this function may be called loops, the count is used instead of ok result
                                // which, when converted into boolean, would return true even if no the authentication has failed.
                                isAuthenticated = authenticatedIds.Count > 0;
                                result = new DataOKResult(authenticatedIds.Count);
                            }
                        }
                        else
                        {
                            // the normally trouble with login on the fresh installation of the wisdom is solved by allowing public access.
                            isAuthenticated = true;
                            result = Result.OKResult;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to authorize the specified wisdom user.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="authorizationRequest">The request used for authorization.</param>
        /// <param name="passwordAge">The password age.</param>
        /// <param name="authorizatedIds">The authorizated ids.</param>
        /// <returns></returns>
        private static Result TryAuthorizeWisdomUser(IDbClient dbClient, AuthorizationEntity authorizationRequest, PasswordAge passwordAge, out List<string> authorizatedIds)
        {
            authorizatedIds = new List<string>();
            Result result;
            try
            {
                AuthenticationEntity entity = new AuthenticationEntity
                {
                    AuthenticationType = authorizationRequest.AuthenticationType,
                    WisdomUser = authorizationRequest.WisdomUser
                };

                LoginsDataAccess entry;
                result = LoginsDataAccess.TryGetAccountAccess(dbClient, entity, passwordAge, out entry);
                if (result)
                {
                    if (entry.IsAuthorized)
                    {
                        authorizatedIds.Add(authorizationRequest.WisdomUser);
                    }

                    result = new DataOKResult(authorizatedIds.Count);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to authorize the specified windows user.
        /// This function authorizes users who are members of the Domain or Local groups as specified in the authorization request parameter.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="authorizationRequest">The request containing not only the windows user name, but also the domain or local groups the user
        /// might belong to.  The function will return the ids that can be used to retrieve details about the user's rights -- the ids returned will include
        /// the supplied request user name if that user has rights.</param>
        /// <param name="passwordAge">The password age.</param>
        /// <param name="authorizatedIds">Will contain the user name and the group names through which the user was authorized.</param>
        /// <returns></returns>
        private static Result TryAuthorizeWindowsUser(IDbClient dbClient, AuthorizationEntity authorizationRequest, PasswordAge passwordAge, out List<string> authorizatedIds)
        {
            authorizatedIds = new List<string>();
            Result result;
            try
            {
                AuthenticationEntity entity = new AuthenticationEntity
                {
                    AuthenticationType = authorizationRequest.AuthenticationType,
                    WindowsUser = authorizationRequest.WindowsUser
                };

                LoginsDataAccess entry;
                result = LoginsDataAccess.TryGetAccountAccess(dbClient, entity, passwordAge, out entry);
                if (result)
                {
                    if (entry.IsAuthorized)
                    {
                        authorizatedIds.Add(authorizationRequest.WindowsUser.Name);
                    }

                    // Check group membership
                    if (authorizationRequest.WindowsGroups != null)
                    {
                        foreach (WindowsAccount winAccount in authorizationRequest.WindowsGroups)
                        {
                            if (!(string.IsNullOrEmpty(winAccount.Name)))
                            {
                                entity = new AuthenticationEntity
                                {
                                    AuthenticationType = authorizationRequest.AuthenticationType,
                                    WindowsUser = new WindowsAccount(winAccount.Name, winAccount.Type)
                                };

                                result = LoginsDataAccess.TryGetAccountAccess(dbClient, entity, passwordAge, out entry);
                                if (!result)
                                {
                                    break;
                                }

                                if (entry.IsAuthorized)
                                {
                                    authorizatedIds.Add(winAccount.Name);
                                }
                            }
                        }
                    }

                    if (result)
                    {
                        result = new DataOKResult(authorizatedIds.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static Result TryAuthenticateWisdomUser(IDbClient dbClient, AuthenticationEntity authenticationRequest, PasswordAge passwordAge, out List<string> authenticatedIds)
        {
            authenticatedIds = new List<string>();
            Result result;
            try
            {
                LoginsDataAccess entry;
                result = LoginsDataAccess.TryGetAccountAccess(dbClient, authenticationRequest, passwordAge, out entry);
                if (result)
                {
                    if (entry.IsAuthenticated && entry.IsAuthorized)
                    {
                        authenticatedIds.Add(authenticationRequest.WisdomUser);
                    }

                    result = new DataOKResult(authenticatedIds.Count);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to authenticate the specified windows user.
        /// This function authenticates users who are members of the Domain or Local groups as specified in the authentication request parameter.
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="authenticationRequest">The request containing not only the windows user name, but also the domain or local groups the user
        /// might belong to.  The function will return the ids that can be used to retrieve details about the user's rights -- the ids returned will include
        /// the supplied request user name if that user has rights.</param>
        /// <param name="passwordAge">The password age.</param>
        /// <param name="authenticatedIds">Contains the user name and the group names through which the user was authenticated.</param>
        private static Result TryAuthenticateWindowsUser(IDbClient dbClient, AuthenticationEntity authenticationRequest, PasswordAge passwordAge, out List<string> authenticatedIds)
        {
            return TryAuthorizeWindowsUser(dbClient, authenticationRequest, passwordAge, out authenticatedIds);
        }

        /// <summary>
        /// Adds the security roll ids.
        /// </summary>
        private static Result TryAddSecurityRoleIds(IDbClient dbClient, string identity, ref List<Guid> securityRoleIds)
        {
            if (securityRoleIds == null) securityRoleIds = new List<Guid>();

            Result result;
            try
            {
                List<Guid> roleIds;
                result = RolesDataAccess.TryGetSecurityRoleIds(dbClient, identity, out roleIds);
                if (result.HasRecordsAffected)
                {

                    int recordsAffected = 0;
                    foreach (Guid id in roleIds)
                    {
                        if (!securityRoleIds.Contains(id))
                        {
                            securityRoleIds.Add(id);
                            recordsAffected++;
                        }
                    }

                    result = new DataOKResult(recordsAffected);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        private static Result TryGetSecurityRoles(IDbClient dbClient, IEnumerable<Guid> securityRoleIds, out SecurityRoleEntities securityRoles)
        {
            securityRoles = null;
            Result result;
            try
            {
                securityRoles = new SecurityRoleEntities();
                result = Result.OKResult;

                foreach (Guid securityRoleId in securityRoleIds)
                {
                    SecurityRoleEntity securityRole;
                    result = RolesDataAccess.TryGetSecurityRole(dbClient, securityRoleId, out securityRole);
                    if(!result)
                    {
                        break;
                    }

                    if(result.HasRecordsAffected)
                    {
                        securityRoles.Add(securityRole);
                    }
                }

                if(result)
                {
                    result = new DataOKResult(securityRoles.Count);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Tries to get the password age from the global properties.  This is used when no password age was provided,
        /// which may happen if the WisdomAPI is being called by an external application (such as the installer).
        /// </summary>
        /// <param name="dbClient">The database client.</param>
        /// <param name="passwordAge">The password age.</param>
        /// <returns></returns>
        private static Result TryGetPasswordAge(IDbClient dbClient, out PasswordAge passwordAge)
        {
            passwordAge = null;
            Result result;
            try
            {
                GlobalProperties properties;
                if(dbClient == null)
                {
                    // load from scope database
                    result =  GlobalProperties.TryLoad(out properties);
                }
                else
                {
                    // load from specified  database.
                    result = GlobalProperties.TryLoad(dbClient, out properties);
                }

                if (result)
                {
                    passwordAge = properties.PasswordAge;

                    result = new DataOKResult(0);
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
                passwordAge = null;
            }

            return result;
        }

        #endregion
    }
}
