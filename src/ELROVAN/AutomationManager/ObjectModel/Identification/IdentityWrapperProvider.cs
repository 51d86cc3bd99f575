using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Enums;

namespace ELROVAN.AutomationManager.ObjectModel.Identification
{
    /// <summary>
    /// Defines an identity provider that saves/retrieves an identity inside a wrapper.
    /// </summary>
    public class IdentityWrapperProvider : IComponentIdentityProvider
    {
        public IdentityInfo Identity { get; set; }

        public IdentityWrapperProvider(IdentityInfo info)
        {
            Identity = info;
        }

        /// <summary>
        /// Retrieves the component's identity.
        /// </summary>
        /// <param name="createIfNotExist">Defines if the identity should be created if it doesnt exist.</param>
        public IdentityInfo GetIdentity(bool createIfNotExist = true)
        {
            return Identity;
        }

        /// <summary>
        /// Retrieves the identification method used for the identity.
        /// </summary>
        public IdentificationMethodType GetPreviousIdentificationMethod()
        {
            return IdentificationMethodType.GUID;
        }

        /// <summary>
        /// Retrieves the unique identification.
        /// </summary>
        /// <param name="idMethod">The identification method to use</param>
        public string GetUniqueIdentification(IdentificationMethodType idMethod)
        {
            return Identity.UniqueId;
        }

        /// <summary>
        /// Retrieves the unique identification as it was before any upgrades
        /// </summary>
        /// <param name="idMethod">The identification method used</param>
        public string GetPreviousUniqueIdentification(IdentificationMethodType idMethod)
        {
            return Identity.PrevUniqueId;
        }

        /// <summary>
        /// Tries to save the component id.
        /// </summary>
        public void SaveIdentity(IdentityInfo componentId)
        {
        }

        /// <summary>
        /// Tries to save the identification method
        /// </summary>
        public void SaveIdentificationMethod(IdentificationMethodType idMethod)
        {
        }
    }
}
