/*
 * Checks whether a text carries a detached PKCS #7 signature whose signing certificate has
 * expected issuer and subject names, using the Windows crypt32 message API. IsContentSigned is the
 * public entry point, and it returns false on any exception from the validation routine. The
 * routine opens a decode message, feeds it the Base64-decoded signature and then the content as
 * UTF-16 bytes, and requires exactly one signer. It tries each embedded certificate until one
 * verifies the signature, then matches that certificate's issuer and subject names against fixed
 * text. The message handle and certificate context are released in a finally block on every path.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace GalvoMex.Obsolete.XmlSigning
{
    public static class Cryptography
    {
        /// <summary>
        /// These constants are passed straight to the crypt32 calls, so their values must match the
        /// Windows SDK definitions; the two encoding flags are always OR-ed together.
        /// </summary>
        private const int PKCS_7_ASN_ENCODING = 0x00010000;
        private const int X509_ASN_ENCODING = 0x00000001;
        private const int CMSG_DETACHED_FLAG = 0x00000004;

        /// <summary>
        /// Parameter selectors for CryptMsgGetParam: the signer count, the certificate count, and
        /// one encoded certificate by index.
        /// </summary>
        private const int CMSG_SIGNER_COUNT_PARAM = 5;
        private const int CMSG_CERT_COUNT_PARAM = 11;
        private const int CMSG_CERT_PARAM = 12;

        /// <summary>
        /// Options for CertGetNameString: the RDN type renders a full distinguished name, and the
        /// issuer flag switches from the subject name to the issuer name.
        /// </summary>
        private const int CERT_NAME_RDN_TYPE = 2;
        private const int CERT_NAME_ISSUER_FLAG = 0x1;

        private const int CMSG_CTRL_VERIFY_SIGNATURE = 1;

        #region "Dll Imports"
        /// <summary>
        /// Opens a message handle for decoding, and the handle must later be closed with
        /// CryptMsgClose. With the detached flag, the signed data is supplied separately from the
        /// signature.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CryptMsgOpenToDecode(
           UInt32 dwMsgEncodingType,
           UInt32 dwFlags,
           UInt32 dwMsgType,
           IntPtr hCryptProv,
           IntPtr pRecipientInfo,
           IntPtr pStreamInfo
           );

        /// <summary>
        /// Three overloads of the same export that differ only in how the output buffer is
        /// marshaled. The ref Int32 form reads counts, and the byte array form receives certificate
        /// bytes.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgGetParam(
           IntPtr hCryptMsg,
           UInt32 dwParamType,
           Int32 dwIndex,
           IntPtr pvData,
           ref UInt32 pcbData
           );

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgGetParam(
           IntPtr hCryptMsg,
           UInt32 dwParamType,
           Int32 dwIndex,
           [In, Out]byte[] pvData,
           ref Int32 pcbData
           );

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgGetParam(
           IntPtr hCryptMsg,
           UInt32 dwParamType,
           Int32 dwIndex,
           ref Int32 pvData,
           ref Int32 pcbData
           );

        /// <summary>
        /// Feeds bytes into an open message; here it is called once with the encoded signature and
        /// once with the detached content.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgUpdate(
           IntPtr hCryptMsg,
           [In()]byte[] pbData,
            int cbData,
           bool fFinal
           );

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgClose(IntPtr hCryptMsg);

        /// <summary>
        /// Builds a certificate context from encoded bytes; each non-zero result must be released
        /// with CertFreeCertificateContext.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        unsafe private static extern IntPtr CertCreateCertificateContext(
            Int32 dwCertEncodingType,
            Byte[] pbCertEncoded,
            Int32 cbCertEncoded);

        [DllImport("crypt32.dll")]
        private static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        /// <summary>
        /// With the verify-signature control type, pvCtrlPara points to the CERT_INFO of the
        /// candidate signer certificate.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgControl(
           IntPtr hCryptMsg,
           Int32 dwFlags,
           Int32 dwCtrlType,
           IntPtr pvCtrlPara
           );

        /// <summary>
        /// The IntPtr overload is called with a null buffer to query the needed length; the
        /// StringBuilder overload then receives the name.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint CertGetNameString(
            IntPtr pCertContext,
            uint lType,
            uint lFlags,
            IntPtr pTypeParameter,
            IntPtr pszNameString,
            uint cchNameString);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint CertGetNameString(
            IntPtr pCertContext,
            uint lType,
            uint lFlags,
            IntPtr pTypeParameter,
            StringBuilder pszNameString,
            uint cchNameString);

        #endregion

        /// <summary>
        /// Runs once, before the class is first used, so the category association exists before any
        /// trace call below.
        /// </summary>
        static Cryptography()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(Cryptography), "Cryptography");
        }

        /// <summary>
        /// Returns true only when the validation routine returns true; exceptions are handed to
        /// ExceptionHandler and yield false.
        /// </summary>
        unsafe public static Boolean IsContentSigned(String content, String signature)
        {
            Boolean retVal = false;

            try
            {
                if (IsValidELROVANContent(content, signature) == true)
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return retVal;
        }

        //http://msdn.microsoft.com/en-us/library/windows/desktop/aa382384(v=vs.85).aspx

        private static Boolean IsValidELROVANContent(String content, String signature)
        {
            Boolean t;

            Boolean funcRetVal = false;
            Boolean retVal = false;

            IntPtr hMsg = IntPtr.Zero;
            IntPtr pCertContext = IntPtr.Zero;

            String error = String.Empty;

            Byte[] sigBytes = null;
            Byte[] contentBytes = null;

            // The do/while condition is always false, so the body runs once. Each break jumps
            // through the finally cleanup to return funcRetVal, which stays false unless every
            // check passes.
            do
            {
                try
                {
                    ELROVANDiagnostics.TraceDebug("Entering IsValidELROVANContent(Application Content)", new object[0]);

                    // Message type 0 leaves the type to be read from the data, and the detached
                    // flag expects the content in a later update.
                    hMsg = CryptMsgOpenToDecode(
                        (PKCS_7_ASN_ENCODING | X509_ASN_ENCODING),
                        CMSG_DETACHED_FLAG,
                        0,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero
                        );
                    if ((hMsg == IntPtr.Zero))
                    {
                        funcRetVal = false;
                        break;
                    }
                    else
                    {
                        ELROVANDiagnostics.TraceDebug("Opened Message For Decode", new object[0]);
                    }

                    //Convert Sig & Content
                    sigBytes = Convert.FromBase64String(signature);
                    ELROVANDiagnostics.TraceDebug("Signature Decoded", new object[0]);

                    // The encoded signature must go in first; a malformed Base64 string throws
                    // before this call and is caught below.
                    retVal = CryptMsgUpdate(
                            hMsg,
                            sigBytes,
                            sigBytes.Length,
                            true
                            );
                    if ((retVal == false))
                    {
                        error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
                        funcRetVal = retVal;
                        break;
                    }
                    else
                    {
                        ELROVANDiagnostics.TraceDebug("CryptMsgUpdate Suceeded", new object[0]);
                    }
                    // Content is hashed as UTF-16 little-endian bytes without a byte order mark,
                    // so "ab" becomes 61 00 62 00. The signature only matches if the signer signed
                    // those same bytes.
                    contentBytes = UnicodeEncoding.Unicode.GetBytes(content);
                    ELROVANDiagnostics.TraceDebug("Content Encoded", new object[0]);

                    retVal = CryptMsgUpdate(
                            hMsg,
                            contentBytes,
                            contentBytes.Length,
                            true
                            );

                    if ((retVal == false))
                    {
                        error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
                        funcRetVal = retVal;
                        break;
                    }
                    else
                    {
                        ELROVANDiagnostics.TraceDebug("CryptMsgUpdate Suceeded", new object[0]);
                    }

                    // Get the number of signers in the message.
                    Int32 signerCount = 0;
                    Int32 signerCountLenght = sizeof(Int32);
                    ELROVANDiagnostics.TraceDebug("About To Count Signers", new object[0]);
                    // Reads the signer count into a 4-byte integer. Any count other than exactly
                    // one skips every later check and leaves the result false.
                    retVal = CryptMsgGetParam(
                        hMsg,
                        CMSG_SIGNER_COUNT_PARAM,
                        0,
                        ref signerCount,
                        ref signerCountLenght);

                    if ((retVal == false))
                    {
                        error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
                        funcRetVal = retVal;
                        break;
                    }

                    if (signerCount == 1)
                    {
                        ELROVANDiagnostics.TraceDebug("About To Get Cert Count", new object[0]);

                        // Get the count of all the certificates in the message.
                        //    This includes the certificates used to create the signature, and the chain of certificates
                        Int32 certCount = 0;
                        Int32 certCountLenght = sizeof(Int32);

                        ELROVANDiagnostics.TraceDebug("Attempt Get Cert Parm", new object[0]);
                        // Counts all certificates carried in the message, the signer's and any
                        // chain alike; a count of zero also ends with false.
                        retVal = CryptMsgGetParam(
                           hMsg,
                           CMSG_CERT_COUNT_PARAM,
                           0,
                           ref certCount,
                           ref certCountLenght
                           );

                        if ((retVal == false))
                        {
                            error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
                            funcRetVal = false;
                            break;
                        }
                        ELROVANDiagnostics.TraceDebug("Got Cert Parms", new object[0]);
                        if (certCount > 0)
                        {
                            // iterate over each certificate
                            Boolean retVal2 = false;
                            // Tries each certificate in order as the possible signer. The first
                            // one that verifies stays in pCertContext for the name checks.
                            for (Int32 i = 0; i < certCount; i++)
                            {
                                // A one-byte buffer with a declared length of zero makes the first
                                // call fail and report the real size in certContextParamLength.
                                Byte[] certContentBytes = new Byte[1];


                                Int32 certContextParamLength = 0;

                                ELROVANDiagnostics.TraceDebug("Getting Cert Params", new object[0]);

                                // first call to get the length
                                retVal = CryptMsgGetParam(
                                   hMsg,
                                   CMSG_CERT_PARAM,
                                   i,
                                   certContentBytes,
                                   ref certContextParamLength
                                   );

                                // Only a failed first call with a positive size triggers the
                                // second fetch. If that fetch also fails, or no size was reported,
                                // the method returns false at once, still passing through finally.
                                if ((retVal == false))
                                {
                                    if ((certContextParamLength > 0))
                                    {

                                        certContentBytes = new Byte[certContextParamLength];

                                        // now get the encoded content
                                        retVal = CryptMsgGetParam(
                                           hMsg,
                                           CMSG_CERT_PARAM,    // the parameter to retrieve
                                           i,                  // the index in cert store, 
                                           certContentBytes,
                                           ref certContextParamLength
                                           );

                                    }

                                    if ((retVal == false))
                                    {
                                        error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
                                        funcRetVal = false;
                                        return funcRetVal;
                                    }
                                }

                                ELROVANDiagnostics.TraceDebug("Got Cert Params", new object[0]);

                                ELROVANDiagnostics.TraceDebug("Create Cert Context", new object[0]);
                                // create the context for the certificate
                                pCertContext = CertCreateCertificateContext(
                                   (X509_ASN_ENCODING | PKCS_7_ASN_ENCODING),
                                   certContentBytes,
                                   certContextParamLength
                                   );

                                if (IntPtr.Zero == pCertContext)
                                {
                                    error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
                                    funcRetVal = false;
                                    return funcRetVal;
                                }

                                ELROVANDiagnostics.TraceDebug("Created Cert Context", new object[0]);

                                ELROVANDiagnostics.TraceDebug("Cast to CERT_CONTEXT", new object[0]);

                                // Copies the native CERT_CONTEXT header so its pCertInfo pointer
                                // can be handed to the verify call.
                                CERT_CONTEXT certContext = (CERT_CONTEXT)Marshal.PtrToStructure(
                                   pCertContext,
                                   typeof(CERT_CONTEXT)
                                   );
                                ELROVANDiagnostics.TraceDebug("Verifing Signature", new object[0]);
                                // verify the signature
                                retVal2 = CryptMsgControl(
                                   hMsg,           // the handle of the message
                                   0,
                                   CMSG_CTRL_VERIFY_SIGNATURE, // the control type
                                   certContext.pCertInfo       // the certificate resides behind pCertContext
                                   );

                                // A context that fails verification is freed at once, so the next
                                // iteration can overwrite pCertContext without leaking. A verified
                                // one is left for the finally block to free.
                                if ((retVal2 == false) && (pCertContext != IntPtr.Zero))
                                {
                                    CertFreeCertificateContext(pCertContext);
                                    pCertContext = IntPtr.Zero;
                                }

                                if ((retVal2 == true))
                                    break;
                            }

                            // After the loop, retVal2 reflects only the last attempt, which is the
                            // verified certificate if the loop broke early.
                            retVal = retVal2;

                            if ((retVal == false))
                            {
                                error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message;
                                ELROVANDiagnostics.TraceDebug(string.Format("{0}", error), new object[0]);
                                funcRetVal = false;
                                break;
                            }


                            ELROVANDiagnostics.TraceDebug("Verified Signature", new object[0]);
                            ELROVANDiagnostics.TraceDebug("Checking Issuer", new object[0]);
                            // The first call passes no buffer and returns the required length in
                            // characters, including the terminator; a zero result is treated as
                            // failure.
                            UInt32 length = CertGetNameString(
                               pCertContext,                   // the certificate
                               CERT_NAME_RDN_TYPE,             // name type
                               CERT_NAME_ISSUER_FLAG,          // flags
                               IntPtr.Zero,//No pTypeParameters
                               IntPtr.Zero,
                               0 // cchNameString
                               );

                            if ((length == 0))
                            {
                                funcRetVal = false; break;
                            }

                            // The buffer is sized to the reported length, and its capacity is
                            // passed as the limit so the whole name and terminator fit.
                            StringBuilder issuer = new StringBuilder((int)length);
                            // now we will get the issuer of the string
                            length = CertGetNameString(
                               pCertContext,                   // the certificate
                               CERT_NAME_RDN_TYPE,             // name type
                               CERT_NAME_ISSUER_FLAG,          // flags
                               IntPtr.Zero,//No pTypeParameters
                               issuer,
                               (UInt32)issuer.Capacity // cchNameString
                               );

                            if ((length == 0))
                            {
                                funcRetVal = false; break;
                            }

                            String issuerName = issuer.ToString();

                            ELROVANDiagnostics.TraceDebug(string.Format("The certificate issuer name is {0}", issuerName), new object[0]);

                            // A case-sensitive substring test on the issuer's distinguished name;
                            // an issuer without the expected text fails the check.
                            if ((!issuerName.ToString().Contains("Good citizen")))
                            {
                                funcRetVal = false; break;
                            }

                            ELROVANDiagnostics.TraceDebug("Checking Subject Name", new object[0]);

                            // Flags of zero select the subject name instead of the issuer, with
                            // the same two-call sizing pattern.
                            UInt32 length2 = CertGetNameString(
                               pCertContext,                   // the certificate
                               CERT_NAME_RDN_TYPE,             // name type
                               0,          // flags
                               IntPtr.Zero,//No pTypeParameters
                               IntPtr.Zero,
                               0 // cchNameString
                               );

                            if ((length2 == 0))
                            {
                                funcRetVal = false; break;
                            }

                            StringBuilder subjectName = new StringBuilder((int)length2);
                            // now we will get the subject name
                            length = CertGetNameString(
                               pCertContext,                   // the certificate
                               CERT_NAME_RDN_TYPE,             // name type
                               0,          // flags
                               IntPtr.Zero,//No pTypeParameters
                               subjectName,
                               (UInt32)subjectName.Capacity // cchNameString
                               );

                            if ((length == 0))
                            {
                                funcRetVal = false;
                                break;
                            }

                            ELROVANDiagnostics.TraceDebug(string.Format("The certificate subject name is {0}", subjectName.ToString()), new object[0]);

                            // The subject must contain the expected signature text, and only this
                            // branch sets funcRetVal to true.
                            if ((subjectName.ToString().Contains("ELROVAN ProprietarySignature")) == false)
                            {
                                funcRetVal = false;
                                break;
                            }
                            else { funcRetVal = true; break; }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    // Cleanup runs on every exit, including the early returns inside the loop and
                    // caught exceptions. It closes the message and frees any certificate context
                    // still held.
                    if (hMsg != IntPtr.Zero)
                    {
                        CryptMsgClose(hMsg);
                        hMsg = IntPtr.Zero;
                    }

                    if (pCertContext != IntPtr.Zero)
                    {
                        CertFreeCertificateContext(pCertContext);
                        pCertContext = IntPtr.Zero;
                    }
                }
            }
            while (t = (false != false));

            return funcRetVal;
        }

        /// <summary>
        /// Managed copy of the native certificate context. Field order and types must match the
        /// native layout so PtrToStructure reads pCertInfo at the right offset.
        /// </summary>
        private struct CERT_CONTEXT
        {
            public UInt32 dwCertEncodingType;
            public IntPtr pbCertEncoded;
            public UInt32 cbCertEncoded;
            public IntPtr pCertInfo;
            public IntPtr hCertStore;
        }

    }
}
