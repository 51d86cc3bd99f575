/*
 * Holds the identity of the local component and keeps it in step with the identification method
 * configured globally in the database. The constructor builds an IdentityLocation from the local
 * and global providers and loads the stored identity. TryVerify then resolves the method from the
 * global setting, verifies the identity against the database and saves it if it changed.
 * SaveIdentificationMethod persists the resolved method only after a method switch left a previous
 * unique id behind.
 */
using System;

using ELROVAN.AutomationManager.DataAccess.Common;
using ELROVAN.AutomationManager.Entities;
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Identification
{
    public class ComponentIdentity
    {
        public Guid ComponentID { get {return Identity.ComponentId; } }

        /// <summary>
        /// Gets the unique identification.
        /// </summary>
        /// <value>The unique identification.</value>
        public string UniqueID { get { return Identity.UniqueId; } }

        private IdentityInfo Identity { get; set; }

        public IdentificationMethodType IDMethod { get; set; }

        private IdentityLocation IdentityLocation { get; set; }
        
        public bool IsValid { get { return Identity.IsValid(); } }
        
        public ComponentIdentity(IComponentIdentityProvider localProvider, IGlobalIdentityProvider globalProvider)
        {
            this.IdentityLocation = new IdentityLocation(localProvider, globalProvider);
            // Starts as GUID so the property has a value before TryVerify resolves the configured
            // method.
            IDMethod = IdentificationMethodType.GUID;
            Identity = IdentityLocation.ComponentLocation.GetIdentity(true);
        }

        /// <summary>
        /// Each step runs only when the previous Result succeeded, so a failed setting lookup skips
        /// verification and a failed verification skips saving. The returned Result is the first
        /// failure or else the verification result.
        /// </summary>
        public Result TryVerify(IDbClient dbClient)
        {
            Result result = TryResolveIdentificationMethod(dbClient);
            if (result)
            {
                result = IdentityLocation.TryVerifyIdentity(dbClient, Identity);
            }
            if (result)
            {
                // An unchanged identity is not saved, so repeating a verification with the same
                // values writes nothing.
                if (Identity.IsChanged())
                {
                    IdentityLocation.SaveIdentity(Identity);
                }
            }
            return result;
        }

        public void SaveIdentificationMethod()
        {
            // PrevUniqueId is set from a lookup only when TryResolveIdentificationMethod found a
            // stored previous method different from the resolved one, and is otherwise reset to
            // empty, so an unchanged method is not written again.
            if (!string.IsNullOrEmpty(Identity.PrevUniqueId))
            {
                IdentityLocation.SaveIdentificationMethod(IDMethod);
            }
        }

        private Result TryResolveIdentificationMethod(IDbClient dbClient)
        {
            Result result;
            try
            {
                IdentificationMethodType type = IdentificationMethodType.GUID;
                Setting setting;
                result = SettingDataAccess.TryGetGlobalSetting(dbClient, SettingType.IDENTIFICATIONMETHOD, out setting);
                if (!result)
                {
                    return result;
                }
                // With no stored setting the type stays GUID; with one, its text is converted to
                // the method type.
                if (result.HasRecordsAffected)
                {
                    type = setting.Value.ToEnum<IdentificationMethodType>(true, IdentificationMethodType.GUID, false);
                }
                string uniqueIdentification = this.IdentityLocation.GetUniqueIdentification(type);
                IdentificationMethodType prevType = this.IdentityLocation.GetPreviousIdentificationMethod();
                string preUniqueId = string.Empty;
                // Example: a stored previous method that differs from the configured one makes the
                // unique id under the old method be fetched and kept as PrevUniqueId. With the
                // same method, PrevUniqueId stays empty.
                if (!prevType.Equals(type))
                {
                    preUniqueId = this.IdentityLocation.GetPreviousUniqueIdentification(prevType);
                }
                this.Identity.UniqueId = uniqueIdentification;
                this.IDMethod = type;
                this.Identity.PrevUniqueId = preUniqueId;
                // Success is reported as one affected record whatever changed.
                result = new DataOKResult(1);
            }
            catch (Exception exception)
            {
                // Exceptions become a FailedResult and go to the handler instead of propagating to
                // TryVerify.
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }
    }
}
