/*
 * Searches the CurrentUser and then the LocalMachine personal certificate stores for a certificate
 * that has a private key. A match is by thumbprint when one is given, and otherwise by subject
 * simple name or friendly name. A store that cannot be opened is traced and skipped. Any other
 * failure is handed to ExceptionHandler and ends the search with false, as does finding no match.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace GalvoMex.Security
{
    /// <summary>
    /// Looks up certificates in the personal ("My") stores of the current user and the local machine.
    /// </summary>
    public class X509CertificateHelper
    {
        /// <summary>
        /// One shared instance for the whole process; the class keeps no state.
        /// </summary>
        private static readonly X509CertificateHelper _Instance = new X509CertificateHelper();

        public static X509CertificateHelper Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// A signature and the certificate information of its signer.
        /// </summary>
        public class CertificateSignature
        {
            public byte[] SignatureData { get; set; }

            public KeyInfoX509Data SignerInfo { get; set; }
        }

        /// <summary>
        /// Finds a certificate with a private key by thumbprint (or, without thumbprint, by subject or friendly name <paramref name="certificateName"/>).
        /// </summary>
        public bool TryGetCertificateWithPrivateKey(string certificateName, string thumbprint, out X509Certificate2 certificate)
        {
            // Stays null whenever false is returned.
            certificate = null;
            try
            {
                // The user store is searched first, so a match there wins over one in the machine
                // store.
                foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
                {
                    var store = new X509Store(StoreName.My, location);
                    try
                    {
                        // OpenExistingOnly makes a missing store throw CryptographicException
                        // instead of creating the store; the catch below then moves on to the next
                        // location.
                        store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                        foreach (var candidate in store.Certificates)
                        {
                            if (candidate.HasPrivateKey && Matches(candidate, certificateName, thumbprint))
                            {
                                certificate = candidate;
                                // The finally block still closes the store on this return.
                                return true;
                            }
                        }
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        ELROVANDiagnostics.TraceDebug("Certificate store {0}\\My not available: {1}", location, ex.Message);
                    }
                    finally
                    {
                        store.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions other than store-open failures end the search early, and the method
                // falls through to return false.
                ExceptionHandler.HandleException(ex, "Failed to look up certificate '{0}' ({1})", certificateName, thumbprint);
            }

            ELROVANDiagnostics.TraceInfo("No certificate with private key found for '{0}' ({1}).", certificateName, thumbprint);
            return false;
        }

        private static bool Matches(X509Certificate2 candidate, string certificateName, string thumbprint)
        {
            if (!string.IsNullOrWhiteSpace(thumbprint))
                return string.Equals(candidate.Thumbprint, thumbprint.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase);

            // Without a thumbprint, a null or empty name matches nothing.
            return !string.IsNullOrEmpty(certificateName) &&
                   (string.Equals(candidate.GetNameInfo(X509NameType.SimpleName, false), certificateName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(candidate.FriendlyName, certificateName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
