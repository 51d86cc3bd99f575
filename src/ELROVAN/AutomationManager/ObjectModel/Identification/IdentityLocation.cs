using System;
using System.Linq;
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.ObjectModel.Identification
{
    /// <summary>
    /// Defines an identity location describing where the identity is stored.
    /// </summary>
    public class IdentityLocation
    {
        /// <summary>
        /// The location to read local identity from and to save to.
        /// </summary>
        public IComponentIdentityProvider ComponentLocation
        {
            get; set;
        }

        /// <summary>
        /// The location to read global identity from and to save to.
        /// </summary>
        public IGlobalIdentityProvider GlobalLocation
        {
            get; set;
        }

        /// <summary>
        /// Creates a new identity provider.
        /// </summary>
        public IdentityLocation(IComponentIdentityProvider componentIdentityProvider, IGlobalIdentityProvider globalIdentityProvider)
        {
            ComponentLocation = componentIdentityProvider;
            GlobalLocation = globalIdentityProvider;
        }

        /// <summary>
        /// Reads an identity from the local component location.
        /// </summary>
        /// <param name="createIfNotExist">Wether to create if the identity doesnt exist.</param>
        public IdentityInfo ReadIdentity(bool createIfNotExist)
        {
            return ComponentLocation.GetIdentity(createIfNotExist);
        }

        /// <summary>
        /// Retrieves the unique identification.
        /// </summary>
        /// <param name="idMethod">The identification method to use</param>
        public String GetUniqueIdentification(IdentificationMethodType idMethod)
        {
            return ComponentLocation.GetUniqueIdentification(idMethod);
        }

        /// <summary>
        /// Retrieves the unique identification as it was before any upgrades
        /// </summary>
        /// <param name="idMethod">The identification method used</param>
        public String GetPreviousUniqueIdentification(IdentificationMethodType idMethod)
        {
            return ComponentLocation.GetPreviousUniqueIdentification(idMethod);
        }

        /// <summary>
        /// Gets the identification method used for the identity.
        /// </summary>
        public IdentificationMethodType GetPreviousIdentificationMethod()
        {
            return ComponentLocation.GetPreviousIdentificationMethod();
        }

        /// <summary>
        /// Verifies that a specific identity is correct or replaces it if needed.
        /// </summary>
        /// <param name="dbClient">The database used during identity verification.</param>
        /// <param name="identity">The identity to verify.</param>
        public Core.Result TryVerifyIdentity(IDbClient dbClient, IdentityInfo identity)
        {
            return GlobalLocation.TryVerifyIdentity(dbClient, identity);
        }

        /// <summary>
        /// Saves an identity to the local component location.
        /// </summary>
        /// <param name="identity">The identity to save.</param>
        public void SaveIdentity(IdentityInfo identity)
        {
            ComponentLocation.SaveIdentity(identity);
        }

        /// <summary>
        /// Tries to save the identification method
        /// </summary>
        public void SaveIdentificationMethod(IdentificationMethodType idMethod)
        {
            ComponentLocation.SaveIdentificationMethod(idMethod);
        }
    }
}
