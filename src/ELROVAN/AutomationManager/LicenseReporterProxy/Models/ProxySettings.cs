/*
 * Holds proxy connection settings whose validity rests only on a non-empty server address. Without
 * one, the port and credentials are discarded.
 */
using System;
using System.CodeDom;
using System.Security;

namespace ELROVAN.AutomationManager.LicenseReporterProxy.Models
{
    internal class ProxySettings
    {
        public String ServerAddress { get; set; }
        public String ServerPort { get; set; }
        public String Username { get; set; }
        public SecureString Password { get; set; }

        /// <summary>
        /// Same test as IsValid, so a proxy is used exactly when ServerAddress is non-empty.
        /// </summary>
        public Boolean UseProxy => IsValid();
        /// <summary>
        /// True only when a username survived construction or was set later. An invalid address
        /// empties it.
        /// </summary>
        public Boolean UseCredentials => !String.IsNullOrEmpty(Username);

        public ProxySettings(
            String serverAddress,
            String serverPort,
            String username,
            SecureString password)
        {
            // ServerAddress must be assigned before IsValid runs, since IsValid reads only this
            // property. For example, an empty address with port 8080 keeps no port.
            ServerAddress = serverAddress;
            if (IsValid())
            {
                ServerPort = serverPort;
                Username = username;
                Password = password;
            }
            else
            {
                ServerPort = String.Empty;
                Username = String.Empty;
                Password = null;
            }
        }

        private bool IsValid()
        {
            return
                !String.IsNullOrEmpty(ServerAddress);
        }
    }
}
