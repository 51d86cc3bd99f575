/*
 * Packs already-encoded task bytes into a TaskletContent XML envelope, with the bytes stored as
 * base64 in a TaskData CDATA section. When a certificate is given, it also adds a Signature
 * element holding an RSA/SHA1 signature and the signer's KeyInfo. The XML is then turned into
 * ASCII bytes and passed through Compress and then EncryptAes. Both short overloads forward to the
 * four-argument one, and the certificate-less one passes null so signing is skipped.
 */
using ELROVAN.AutomationManager.Entities.Tasklets;
using GalvoMex;
using GalvoMex.Security;
using System;
using System.Text;
using System.Xml;
using GalvoMex.ExtensionMethods;
using ELROVAN.ZLib;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

namespace ELROVAN.AutomationManager.Tasklets
{
	public static class TaskletEncoder
	{
		public static bool EncodeContent(byte[] encodedTaskData, X509Certificate2 certificate, out byte[] encodedContent)
		{
			KeyInfoX509Data signerData;
			return EncodeContent(encodedTaskData, certificate, out encodedContent, out signerData);
		}

		public static bool EncodeContent(byte[] encodedTaskData, out byte[] encodedContent)
		{
			KeyInfoX509Data signerData;
			return EncodeContent(encodedTaskData, null, out encodedContent, out signerData);
		}

		public static bool EncodeContent(byte[] encodedTaskData, X509Certificate2 certificate, out byte[] encodedContent, out KeyInfoX509Data signerData)
		{
			bool success = false;
			encodedContent = null;
			signerData = null;

			try
			{
				string taskData = Convert.ToBase64String(encodedTaskData);
				XmlDocument doc = XmlOperations.CreateDocument("<TaskletContent/>", XmlEncodingType.UTF_8);

				XmlNode taskNode = XmlOperations.CreateNode(doc.DocumentElement, "TaskData");
				XmlCDataSection taskCData = doc.CreateCDataSection(taskData);
				taskNode.AppendChild(taskCData);

				if (certificate != null)
				{
					// The signature covers the ASCII bytes of the base64 text stored in TaskData,
					// not the raw input bytes, so a verifier must hash that same text.
					X509CertificateHelper.CertificateSignature signature = SignData(Encoding.ASCII.GetBytes(taskData), certificate);
					XmlNode signatureNode = XmlOperations.CreateNode(doc.DocumentElement, "Signature");
					XmlOperations.CreateNode(signatureNode, "Value", Convert.ToBase64String(signature.SignatureData));
					XmlOperations.CreateNode(signatureNode, "KeyInfo").AppendChild(doc.ImportNode(signature.SignerInfo.GetXml(), true));

					signerData = signature.SignerInfo;
				}

				// Compression happens before encryption, so reading the result back has to decrypt
				// first and decompress second.
				byte[] encryptedData = Encoding.ASCII.GetBytes(doc.OuterXml).Compress().EncryptAes();

				encodedContent = encryptedData;
				success = true;
			}
			catch (Exception ex)
			{
				// On an exception the method returns false and encodedContent stays null, but
				// signerData may already be set if the failure came after signing.
				ExceptionHandler.HandleException(ex);
			}

			return success;
		}

		/// <summary>
		/// The private key is cast to RSACryptoServiceProvider; a certificate without one throws
		/// here, and EncodeContent catches it.
		/// </summary>
		private static X509CertificateHelper.CertificateSignature SignData(byte[] dataToBeSigned, X509Certificate2 certificate)
		{
			return new X509CertificateHelper.CertificateSignature
			{
				SignatureData = ((System.Security.Cryptography.RSACryptoServiceProvider)certificate.PrivateKey).SignData
					(dataToBeSigned, new System.Security.Cryptography.SHA1CryptoServiceProvider()),

				SignerInfo = new KeyInfoX509Data(certificate)
			};
		}
	}
}
