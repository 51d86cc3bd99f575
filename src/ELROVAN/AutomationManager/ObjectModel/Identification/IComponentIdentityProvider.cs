/*
 * Two identity contracts: a local provider that gets or creates, saves and looks up component
 * identity and identification method, and a global check of an identity against the database.
 */
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Identification
{
    public interface IComponentIdentityProvider
    {
        /// <summary>
        /// By default a missing identity is created.
        /// </summary>
        IdentityInfo GetIdentity(bool createIfNotExist = true);
        IdentificationMethodType GetPreviousIdentificationMethod();
        string GetUniqueIdentification(IdentificationMethodType idMethod);
        string GetPreviousUniqueIdentification(IdentificationMethodType idMethod);
        void SaveIdentity(IdentityInfo componentId);
        void SaveIdentificationMethod(IdentificationMethodType idMethod);
    }

    public interface IGlobalIdentityProvider
    {
        Result TryVerifyIdentity(IDbClient dbClient, IdentityInfo currentID);
    }
}
