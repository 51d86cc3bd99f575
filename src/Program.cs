/*
 * Windows Forms entry point for the installer. It records the current Windows login for auditing,
 * connects the datastore from registry settings, shows the uploader form, and cleans up any loaded
 * package once the form closes. The console identity GUID is placed on the shared encryption key
 * provider before the registry settings are read.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using ELROVAN.AutomationManager.Updater.Uploader;

namespace AddOnImporter
{
    internal static class Program
    {
        /// <summary>
        /// Uses the part of the product version after the first '-'. For example, "1.4.0-27" gives
        /// "v27"; a version with no '-' yields null, and the title ends in "v".
        /// </summary>
        public static string Title = string.Format("Quamenia Marketplace Solution Installer - v{0}", Application.ProductVersion.Split('-').ElementAtOrDefault(1));

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ELROVAN.AutomationManager.DataAccess.Components.AuditsDataAccess.WisdomLogin = string.Format(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);
            InitializeDataStore();
            Application.Run(new UploaderForm());
            // CleanUp runs only after Application.Run returns, and only if a package was loaded
            // while the form was open.
            if (PackageResource.Package != null)
                PackageResource.Package.CleanUp();
        }

        private static void InitializeDataStore()
        {
            ELROVAN.AutomationManager.Common.Security.Encrypto.EncryptionKeyProvider keyProvider = GalvoMex.Singleton<ELROVAN.AutomationManager.Common.Security.Encrypto.EncryptionKeyProvider>.Instance;
            System.Guid componentId = GetConsoleKey();
            keyProvider.LocalGuidCryptoKey = componentId;
            ELROVAN.AutomationManager.DataAccess.ConnectionSettings settings = ELROVAN.AutomationManager.DataAccess.ConnectionSettings.FromRegistry(Config.ConsoleRegistryKey, ELROVAN.AutomationManager.Updater.DataAccess.DataAccessHelper.ConsoleEncryptionKeyProvider);
            // Missing or invalid registry settings skip initialization without any message, and
            // the form still opens.
            if ((settings != null) && settings.IsValid)
            {
                ELROVAN.DataAccess.Datastore.Initialize(settings, new ELROVAN.AutomationManager.DataAccess.TableNameProvider());
            }
        }

        /// <summary>
        /// Returns the ComponentId of the identity that GetIdentityRegistry32 reads for a fixed
        /// identifier string.
        /// </summary>
        private static System.Guid GetConsoleKey()
        {
            ELROVAN.AutomationManager.ObjectModel.Identification.LocalMachineIdentityProvider identityProvider = new ELROVAN.AutomationManager.ObjectModel.Identification.LocalMachineIdentityProvider("CONSOLE_KEY_PLACEHOLDER");
            var consoleIdentity = identityProvider.GetIdentityRegistry32();
            return consoleIdentity.ComponentId;
        }
    }
}
