/*
 * Wraps a help-file entity and moves its file content into and out of XML. A HelpFile is built
 * either from an entity plus a base folder, which resolves SourceFile on disk, or from a package
 * node that carries encoded content. ToExportXML reads SourceFile, hashes it with CRC32,
 * compresses it and writes it Base64-encoded into a CDATA section. The embedded-package path goes
 * the other way: it Base64-decodes, AES-decrypts and uncompresses the content before passing the
 * XML to HelpFileEntity.
 */
using System;
using System.IO;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Tasklets;
using GalvoMex;
using GalvoMex.ExtensionMethods;
using GalvoMex.Security;
using ELROVAN.ZLib;

namespace ELROVAN.AutomationManager.Tasklets
{
	public class HelpFile
	{
		private const string HELPFILE_NODENAME = "helpfile";

		private const string HELPFILEGUID_ATTRIBUTENAME = "helpfileguid";

		public HelpFileEntity Entity { get; private set; }

		/// <summary>
		/// Returns Guid.Empty when no entity is attached, as after the public parameterless
		/// constructor.
		/// </summary>
		public Guid HelpFileGUID
		{
			get
			{
				if (Entity == null)
				{
					return Guid.Empty;
				}
				return Entity.HelpFileGUID;
			}
		}

		/// <summary>
		/// Returns an empty string rather than null when either the entity or its FileInfo is
		/// missing.
		/// </summary>
		public string FileName
		{
			get
			{
				if (Entity == null || !(Entity.FileInfo != null))
				{
					return string.Empty;
				}
				return Entity.FileInfo.FileName;
			}
		}

		/// <summary>
		/// Full disk path of the help file content: empty after the public constructor, and null
		/// when the private constructor does not resolve a path.
		/// </summary>
		public string SourceFile { get; private set; }

		public HelpFile()
		{
			Entity = null;
			SourceFile = string.Empty;
		}

		public static HelpFile FromEntity(HelpFileEntity entity)
		{
			return FromEntity(entity, string.Empty);
		}

		/// <summary>
		/// Returns null for a null entity. Path.Combine with an empty base folder returns the
		/// relative path unchanged, so the one-argument overload keeps SourceFile relative.
		/// </summary>
		public static HelpFile FromEntity(HelpFileEntity entity, string fileBaseFolder)
		{
			if (entity == null)
			{
				return null;
			}
			HelpFile result = null;
			if (entity != null)
			{
				result = new HelpFile(entity, fileBaseFolder);
			}
			return result;
		}

		private HelpFile(HelpFileEntity entity, string fileBaseFolder)
		{
			Entity = entity;
			// Only file-backed entities with a relative path get a SourceFile. Embedded ones keep
			// it null, so ToExportXML returns null for them.
			if (!entity.FromEmbeddedXML && entity.RelativeSourceFile != string.Empty)
			{
				SourceFile = Path.Combine(fileBaseFolder, entity.RelativeSourceFile);
			}
		}

		/// <summary>
		/// Returns null if the source file cannot be read or the template document cannot be
		/// created. Otherwise it sets the GUID, name, CRC32 and size on the root element and adds
		/// the content node.
		/// </summary>
		public XmlDocument ToExportXML(string helpfileNameForSave)
		{
			XmlDocument result = null;
			string fileName = SourceFile;
			if (TryGetHelpFileData(fileName, out var helpfileinfo, out var helpfileBytes, out var crcHash))
			{
				XmlDocument xmlDocument = (result = XmlOperations.CreateDocument(Resources.HELPFILE_EXPORT, XmlEncodingType.UTF_16));
				if (xmlDocument == null)
				{
					return result;
				}
				// For example, the name "guide" with source "C:\help\manual.chm" becomes
				// "guide.chm", while an empty name uses "manual.chm" as it is.
				string fileName2 = helpfileNameForSave;
				if (fileName2 == string.Empty)
				{
					fileName2 = Path.GetFileName(fileName);
				}
				else
				{
					string extension = Path.GetExtension(fileName);
					if (!string.IsNullOrEmpty(extension) && !fileName2.EndsWith(extension))
					{
						fileName2 += extension;
					}
				}
				XmlElement documentElement = xmlDocument.DocumentElement;
				documentElement.SetNodeValue(Resources.HELPFILEGUID_ATTRIBUTENAME, HelpFileGUID.ToString());
				documentElement.SetNodeValue(Resources.FILENAME_ATTRIBUTENAME, fileName2);
				documentElement.SetNodeValue(Resources.CRC32_ATTRIBUTENAME, crcHash);
				// The size written is the uncompressed length from FileInfo, while the content
				// stored below is compressed.
				documentElement.SetLongNodeValue(Resources.FILESIZE_ATTRIBUTENAME, helpfileinfo.Length);
				helpfileBytes = helpfileBytes.Compress();
				string nodeValue = Convert.ToBase64String(helpfileBytes);
				XmlNode xmlNode = documentElement.CreateNode(Resources.FILECONTENT_NODENAME);
				XmlCDataSection newChild = documentElement.OwnerDocument.CreateCDataSection(nodeValue);
				xmlNode.AppendChild(newChild);
			}
			return result;
		}

		/// <summary>
		/// Returns false, with null info and bytes and an empty hash, when the path is empty, the
		/// file is missing or the file cannot be opened. On success the bytes hold the whole file
		/// and the hash is computed over them.
		/// </summary>
		private static bool TryGetHelpFileData(string helpfilePath, out FileInfo helpFileInfo, out byte[] helpBytes, out string crc32Hash)
		{
			bool result = false;
			helpFileInfo = null;
			helpBytes = null;
			crc32Hash = string.Empty;
			if (string.IsNullOrEmpty(helpfilePath))
			{
				return result;
			}
			if (!FileOperations.FileExists(helpfilePath))
			{
				return result;
			}
			try
			{
				helpFileInfo = new FileInfo(helpfilePath);
				long length = helpFileInfo.Length;
				// helpFileInfo is replaced by the instance from TryGetFileInfo, and the stream is
				// opened only if that lookup succeeds.
				if (FileOperations.TryGetFileInfo(helpfilePath, out helpFileInfo) && TryGetHelpFileStream(helpfilePath, out var fileStream))
				{
					using (fileStream)
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							fileStream.CopyTo(memoryStream);
							helpBytes = memoryStream.ToArray();
							memoryStream.Close();
							memoryStream.TryDispose(false);
						}
						fileStream.Close();
						fileStream.TryDispose(false);
					}
					crc32Hash = TryGetCRC32FromBytes(helpBytes);
					result = true;
				}
				// Clears the info on failure so that callers never receive file info without
				// bytes.
				if (!result)
				{
					helpFileInfo = null;
				}
				return result;
			}
			catch (Exception ex)
			{
				// On an exception, the return value comes from FailedResult's conversion to bool.
				result = (bool)new FailedResult(ex);
				return result;
			}
		}

		/// <summary>
		/// Opens the file read-only. Any exception goes to ExceptionHandler and is reported as
		/// false with a null stream. The caller owns the returned stream and must dispose it.
		/// </summary>
		private static bool TryGetHelpFileStream(string filePath, out FileStream fileStream)
		{
			bool result = false;
			fileStream = null;
			try
			{
				fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				if (fileStream != null)
				{
					result = true;
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
			}
			return result;
		}

		/// <summary>
		/// The format "X8" gives eight uppercase hex digits padded with zeros, so a CRC of 0x1A2B
		/// yields "00001A2B".
		/// </summary>
		private static string TryGetCRC32FromBytes(byte[] fileBytes)
		{
			CRC32 cRC = new CRC32();
			cRC.TransformFinalBlock(fileBytes, 0, fileBytes.Length);
			return cRC.CRCValue.ToString("X8");
		}

		/// <summary>
		/// Finds the helpfile element by GUID and rebuilds the XML document it carries. Returns
		/// null for a null node, an invalid GUID, no match, empty content or any exception.
		/// </summary>
		public static XmlDocument TryGetEmbeddedHelpFileXml(XmlNode helpfilesNode, Guid helpfileGUID)
		{
			string nodeValue = null;
			XmlDocument result = null;
			if (helpfilesNode == null)
			{
				return result;
			}
			if (!helpfileGUID.IsValid())
			{
				return result;
			}
			try
			{
				XmlNode xmlNode = helpfilesNode.SelectSingleNode(string.Format(Resources.HELPFILE_QUERY, Resources.HELPFILE_NODENAME, Resources.HELPFILEGUID_ATTRIBUTENAME, helpfileGUID.ToELROVANString()));
				if (xmlNode != null)
				{
					// The element's first child must be a CDATA section holding Base64 text, which
					// is decoded and then AES-decrypted.
					byte[] array = Convert.FromBase64String((xmlNode.FirstChild as XmlCDataSection).Data).DecryptAes();
					array = TryUncompressBytes(array);
					// The decrypted bytes are read as UTF-16 text via Encoding.Unicode.
					nodeValue = System.Text.Encoding.Unicode.GetString(array);
					if (nodeValue != string.Empty)
					{
						result = XmlOperations.CreateDocument(nodeValue);
					}
				}
				return result;
			}
			catch
			{
				result = null;
				return result;
			}
		}

		/// <summary>
		/// Data that fails to uncompress is returned unchanged, so both compressed and uncompressed
		/// payloads are accepted.
		/// </summary>
		private static byte[] TryUncompressBytes(byte[] compressedData)
		{
			try
			{
				return compressedData.Uncompress();
			}
			catch
			{
				return compressedData;
			}
		}

		/// <summary>
		/// Works like the two-argument overload but also returns the parsed entity through the out
		/// parameter, or null when nothing was found.
		/// </summary>
		public static HelpFile FromEmbeddedPackageXml(XmlNode helpfilesNode, Guid helpfileGUID, out HelpFileEntity entity)
		{
			entity = null;
			HelpFile helpFile = TryGetHelpFileFromEmbeddedPackageXml(helpfilesNode, helpfileGUID);
			if (helpFile != null)
			{
				entity = helpFile.Entity;
			}
			return helpFile;
		}

		public static HelpFile FromEmbeddedPackageXml(XmlNode helpfilesNode, Guid helpfileGUID)
		{
			return TryGetHelpFileFromEmbeddedPackageXml(helpfilesNode, helpfileGUID);
		}

		/// <summary>
		/// Returns null for missing input, when no embedded XML or entity can be produced, or on
		/// any exception. The result comes from FromEntity without a base folder.
		/// </summary>
		private static HelpFile TryGetHelpFileFromEmbeddedPackageXml(XmlNode helpfilesNode, Guid helpfileGUID)
		{
			HelpFile result = null;
			if (helpfilesNode == null)
			{
				return result;
			}
			if (!helpfileGUID.IsValid())
			{
				return result;
			}
			try
			{
				HelpFileEntity entity = null;
				XmlDocument xmlDocument = TryGetEmbeddedHelpFileXml(helpfilesNode, helpfileGUID);
				if (xmlDocument != null)
				{
					entity = HelpFileEntity.FromEmbeddedPackageXml(xmlDocument.DocumentElement);
					if (entity != null)
					{
						result = FromEntity(entity);
					}
				}
				return result;
			}
			catch
			{
				result = null;
				return result;
			}
		}
	}
}
