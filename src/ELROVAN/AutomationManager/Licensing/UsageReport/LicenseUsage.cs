/*
 * Static helpers for license usage reporting. The two pool-based operations borrow a database
 * client, either claim the licensing dispatcher role or write an audit entry, and return the
 * client in finally. Their failures come back as a FailedResult and do not propagate.
 * CalculateLicensePoints turns desktop and server counts into a point total.
 */
using System;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.Configuration.Components;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Auditing;

namespace ELROVAN.AutomationManager.Licensing.UsageReport
{
    public class LicenseUsage
    {
        public static Result TrySetAsLicensingRoleServiceProvider(Guid dispatcherId, out bool isSet)
        {
            Result result;
            // isSet starts false, so it stays false when no client is obtained or an exception is
            // thrown.
            isSet = false;

            IDbClient dbClient = null;
            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TrySetAsLicensingRoleServiceProvider(dbClient, dispatcherId, out isSet);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // This runs on every path, including when TryGetClient failed, so a borrowed
                // client is always handed back.
                ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// This overload is for callers that already hold a client. It claims the licensing role
        /// for the dispatcher with the LICENSEREPORTER setting and leaves returning the client to
        /// the caller.
        /// </summary>
        public static Result TrySetAsLicensingRoleServiceProvider(IDbClient dbClient, Guid dispatcherId, out bool isSet)
        {
            return Dispatcher.TrySetAsRoleServiceProvider(dbClient, dispatcherId, DispatcherRoleType.LicensingRole, SettingType.LICENSEREPORTER, SettingType.UNKNOWN, out isSet);
        }

        public static Result CalculateLicensePoints(int desktopCount, int serverCount, out int licensePoints)
        {
            Result result;

            licensePoints = 0;

            try
            {
                // Each desktop counts half a point and each server six, and halves round up. For
                // example, 3 desktops and 1 server give 1.5 + 6 = 7.5, which becomes 8. The sum is
                // computed in float before the conversion to decimal.
                decimal numberOfPoints = Math.Round((decimal)(0.5f * desktopCount + 6f * serverCount), MidpointRounding.AwayFromZero);
                licensePoints = Convert.ToInt32(numberOfPoints);
                result = Result.OKResult;
            }
            catch (Exception ex)
            {
                // A total too large for decimal or int throws during conversion and is returned as
                // a failed result. Unlike the other methods, this one does not pass the exception
                // to the exception handler.
                result = new FailedResult(ex);
            }
            return result;
        }

        public static Result TryAuditRegistrationToLicenseServer(string objectName, string objectDescription, string actionDescription)
        {
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = ELROVAN.DataAccess.Datastore.ClientPool.TryGetClient(out dbClient);
                // Records a Register action under the license audit class, passing an empty string
                // as the last argument.
                if (result)
                    result = Auditor.TryAudit(dbClient, AuditClass.ELROVANLicense, objectName, objectDescription, AuditAction.Register, actionDescription, "");
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                ELROVAN.DataAccess.Datastore.ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }
    }
}
