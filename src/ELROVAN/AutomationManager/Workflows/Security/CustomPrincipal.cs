/*
 * Wraps an identity as a principal whose access info is loaded from SecurityManager on the first
 * TryGetAccessInfo call and then cached on the instance. Loading uses double-checked locking on a
 * private lock object, so once a load succeeds it is never repeated; a failed load leaves the
 * cache empty and a later call retries. Exceptions are passed to ExceptionHandler and returned as
 * a FailedResult.
 */
using System.Security.Principal;
using ELROVAN.AutomationManager.DataAccess.Security;
using ELROVAN.AutomationManager.Entities.Security;
using GalvoMex;

namespace ELROVAN.AutomationManager.Workflows.Security
{
    public class CustomPrincipal : IPrincipal
    {
        private readonly IIdentity _identity;
        private readonly PasswordAge _passwordAge;
        private IAccessInfo _accessInfo;
        private readonly object _loadLock = new object();

        public CustomPrincipal(IIdentity identity, PasswordAge passwordAge)
        {
            _identity = identity;
            _passwordAge = passwordAge;
            _accessInfo = null;
        }

        /// <summary>
        /// Null when the thread's principal is not a CustomPrincipal.
        /// </summary>
        public static CustomPrincipal Current => System.Threading.Thread.CurrentPrincipal as CustomPrincipal;

        public IIdentity Identity => _identity;

        public bool IsInRole(string role)
        {
            // Answers false for every role name.
            return false;
        }

        public Result TryGetAccessInfo(out IAccessInfo accessInfo)
        {
            accessInfo = null;
            Result result;
            try
            {
                result = TryEnsureRoles();
                // accessInfo is set only on success and stays null otherwise.
                if (result)
                    accessInfo = _accessInfo;
            }
            catch (System.Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        private Result TryEnsureRoles()
        {
            bool lockTaken = false;

            // Starts OK so an already cached value returns success without locking.
            Result result = Result.OKResult;

            if (_accessInfo == null)
            {
                try
                {
                    System.Threading.Monitor.Enter(_loadLock, ref lockTaken);

                    // Checked again under the lock because another thread may have finished
                    // loading while this one waited.
                    if (_accessInfo == null)
                    {
                        result = SecurityManager.TryGetAccessInfo(new AuthorizationEntity()
                        {
                            AuthenticationType = AuthorizationEntity.AuthenticationTypes.Wisdom,
                            WisdomUser = _identity.Name
                        }, _passwordAge, out var ai);
                        if (result)
                            _accessInfo = ai;
                    }
                }
                finally
                {
                    // Exit runs only if Enter actually acquired the lock.
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(_loadLock);
                    }
                }
            }
            return result;
        }

    }
}
