using System;
using Microsoft.Win32;
using ELROVAN.AutomationManager.Entities.Identification;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Identification
{
    /// <summary>
    /// Defines an Identity Provider that saves/retrieves an identity inside the machine registry.
    /// </summary>
    public class LocalMachineIdentityProvider : IComponentIdentityProvider
    {

        public const string REG_VALUENAME_COMPONENT_ID = "WUID";
        public const string REG_VALUENAME_IDENTIFICATION_METHOD = "IdentificationMethod";
        public const string REG_AM_IDLOCATION = @"SOFTWARE\ELROVAN\AutomationManager\Preferences";
        public const string REG_SYSTEM_IDLOCATION = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WUID";

        private string RegistryKeyName
        {
            get; set;
        }

        /// <summary>
        /// Creates a new LocalMachineIdentityProvider.
        /// </summary>
        /// <param name="registryKeyName">The registry location to get identity from</param>
        public LocalMachineIdentityProvider(String registryKeyName)
        {
            RegistryKeyName = registryKeyName;
        }

        /// <summary>
        /// Retrieves the component's identity.
        /// </summary>
        /// <param name="createIfNotExist">Defines if the identity should be created if it doesnt exist. If retrieved from a different location, the found identity is saved.</param>
        public IdentityInfo GetIdentity(bool createIfNotExist = true)
        {
            Guid compId = GetRegString(REG_VALUENAME_COMPONENT_ID).ToGuid();

            if (!compId.IsValid())
            {
                compId = RegistryOperations.GetString(RegistryHive.LocalMachine, REG_SYSTEM_IDLOCATION, REG_VALUENAME_COMPONENT_ID, "").ToGuid();

                if (!compId.IsValid() && Environment.Is64BitProcess)
                {
                    compId = RegistryOperations.GetString(RegistryHive.LocalMachine, RegistryView.Registry32, REG_SYSTEM_IDLOCATION, REG_VALUENAME_COMPONENT_ID, "").ToGuid();
                    if (compId.IsValid())
                    {
                        RegistryOperations.SetString(RegistryHive.LocalMachine, RegistryView.Registry64, REG_SYSTEM_IDLOCATION, REG_VALUENAME_COMPONENT_ID, compId.ToELROVANString());
                    }
                }

                if (compId.IsValid() == false)
                {
                    compId = RegistryOperations.GetString(RegistryHive.LocalMachine, RegistryView.Registry32, ObjectModel.IdentityHelper.REG_IDLOCATION, "", "").ToGuid();

                    //this will only run if we dont exist
                    if (compId.IsValid() == false)
                    {
                        compId = Guid.NewGuid();
                        if (createIfNotExist)
                            RegistryOperations.SetString(RegistryHive.LocalMachine, RegistryView.Registry32, ObjectModel.IdentityHelper.REG_IDLOCATION, "", compId.ToELROVANString());
                    }

                    if (createIfNotExist)
                        RegistryOperations.SetString(RegistryHive.LocalMachine, REG_SYSTEM_IDLOCATION, REG_VALUENAME_COMPONENT_ID, compId.ToELROVANString());
                }
            }
            return new IdentityInfo(compId);
        }

        /// <summary>
        /// Retrieves the component's identity in 32 bit mode.
        /// </summary>
        public IdentityInfo GetIdentityRegistry32()
        {
            Guid compId = GetRegString(REG_VALUENAME_COMPONENT_ID).ToGuid();

            if (!compId.IsValid())
            {
                compId = RegistryOperations.GetString(RegistryHive.LocalMachine, RegistryView.Registry32, REG_SYSTEM_IDLOCATION, REG_VALUENAME_COMPONENT_ID, "").ToGuid();

                if (!compId.IsValid())
                    compId = RegistryOperations.GetString(RegistryHive.LocalMachine, RegistryView.Registry32, ObjectModel.IdentityHelper.REG_IDLOCATION, "", "").ToGuid();
            }
            return new IdentityInfo(compId);
        }

        /// <summary>
        /// Retrieves the identification method used for the identity.
        /// </summary>
        public IdentificationMethodType GetPreviousIdentificationMethod()
        {
            String value = GetRegString(REG_VALUENAME_IDENTIFICATION_METHOD);
            return string.IsNullOrEmpty(value) ? IdentificationMethodType.GUID : value.ToEnum<IdentificationMethodType>(true, IdentificationMethodType.GUID, false);
        }

        /// <summary>
        /// Retrieves the unique identification.
        /// </summary>
        /// <param name="idMethod">The identification method to use</param>
        public String GetUniqueIdentification(IdentificationMethodType idMethod)
        {
            switch (idMethod)
            {
                case IdentificationMethodType.MACADDRESS:
                    return ELROVAN.OperatingSystem.Networking.NetworkInterfaceDetector.GetFirstAdapter().MACAddress.ToString();
                case IdentificationMethodType.NETBIOSNAME:
                    return string.Format(@"{0}\{1}", ELROVAN.AutomationManager.Common.OperatingSystem.OSManager.GetComputerDomainName(), ELROVAN.AutomationManager.Common.OperatingSystem.OSManager.GetComputerName());
                default:
                    return GetIdentity().ToString();
            }
        }

        /// <summary>
        /// Retrieves the unique identification as it was before any upgrades
        /// </summary>
        /// <param name="idMethod">The identification method used</param>
        public String GetPreviousUniqueIdentification(IdentificationMethodType idMethod)
        {
            return GetUniqueIdentification(idMethod);
        }

        /// <summary>
        /// Tries to save the component id to the registry.
        /// </summary>
        public void SaveIdentity(IdentityInfo componentId)
        {
            if (componentId.IsValid())
            {
                RegistryOperations.SetString(RegistryHive.LocalMachine, RegistryKeyName, REG_VALUENAME_COMPONENT_ID, componentId.ToString());
            }
        }

        /// <summary>
        /// Tries to save the identification method
        /// </summary>
        public void SaveIdentificationMethod(IdentificationMethodType idMethod)
        {
            if (idMethod.Equals(IdentificationMethodType.GUID))
            {
                RegistryOperations.DeleteValue(RegistryHive.LocalMachine, RegistryKeyName, REG_VALUENAME_IDENTIFICATION_METHOD);
            }
            else
            {
                RegistryOperations.SetString(RegistryHive.LocalMachine, RegistryKeyName, REG_VALUENAME_IDENTIFICATION_METHOD, idMethod.ToString());
            }
        }

        /// <summary>
        /// Retrieves a value from the provided location.
        /// </summary>
        /// <param name="valueName">The name of the value</param>
        private String GetRegString(String valueName)
        {
            String result = RegistryOperations.GetString(RegistryHive.LocalMachine, RegistryKeyName, valueName, String.Empty);
            if (String.IsNullOrWhiteSpace(result) && Environment.Is64BitProcess)
            {
                result = RegistryOperations.GetString(RegistryHive.LocalMachine, RegistryView.Registry32, RegistryKeyName, valueName, String.Empty);
            }
            return result;
        }
    }
}
