/*
 * Resolves usable connection settings. Settings that are already supplied and valid are kept;
 * otherwise each registry location is read in turn until one yields valid settings.
 */
namespace ELROVAN.AutomationManager.DataAccess {
   using System.Collections.Generic;

   using ELROVAN.AutomationManager.Common.Security.Encrypto;
   using GalvoMex;
   using ELROVAN.DataAccess;
   using ELROVAN.DataAccess.DbClient;

   public static class DbClientFactory {
      #region Public Methods and Operators

      /// <summary>
      /// Returns true as soon as valid settings are held, trying the primary location before the
      /// alternatives in the order given. If no location yields valid settings, false is returned
      /// and the ref keeps whatever the last read produced, which may be null or invalid. An
      /// exception also yields false after it is handled.
      /// </summary>
      public static bool TryGetValidConnectionSettings(ref ConnectionSettings          connectionSettings,
                                                       RegistryLocation                registryLocation, 
                                                       IEncryptionKeyProvider          encryptionKeyProvider, 
                                                       params RegistryLocation[]       alternativeRegistryLocations) {
         var result = false;
         try {
            if ((connectionSettings == null) || !connectionSettings.IsValid) {
               var registryLocations = new List<RegistryLocation> { registryLocation };
               registryLocations.AddRange(alternativeRegistryLocations);

               foreach (var location in registryLocations) {
                  connectionSettings = ConnectionSettings.FromRegistry(location, encryptionKeyProvider);
                  if ((connectionSettings == null) || !connectionSettings.IsValid) {
                     continue;
                  }

                  result = true;
                  break;
               }
            }
            else {
               result = true;
            }
         }
         catch (System.Exception exception) {
            ExceptionHandler.HandleException(exception);
         }
         return result;
      }

      #endregion
   }
}
