using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using GalvoMex;
using ELROVAN.AutomationManager.Entities.Tasklets;
using System.Security.Cryptography.Xml;

namespace ELROVAN.AutomationManager.Tasklets
{
	/// <summary>
	/// Imports add-ons, both from a legacy and from a current xml configuration.
	/// </summary>
	public static class AddOnImporter
	{
		/// <summary>
		/// Imports an add-on package. Does not mark tasklets as ELROVAN tasklets after the import.
		/// </summary>
		public static Result Import(string filePath, out List<AddOn> addons, out KeyInfoX509Data certificateInfo,
			bool importOldTaskletsAsDefaultAddOn = false)
		{
			return Import(File.ReadAllBytes(filePath), out addons, out certificateInfo, importOldTaskletsAsDefaultAddOn);
		}

		/// <summary>
		/// Imports an add-on package. Does not mark tasklets as ELROVAN tasklets after the import.
		/// </summary>
		public static Result Import(string filePath, out List<AddOn> addons, out KeyInfoX509Data certificateInfo,
			out bool isOldTaskletEmbeddedData, bool importOldTaskletsAsDefaultAddOn = false)
		{
			return Import(File.ReadAllBytes(filePath), out addons, out certificateInfo, out isOldTaskletEmbeddedData,
				importOldTaskletsAsDefaultAddOn);
		}

		/// <summary>
		/// Imports an add-on package. Does not mark tasklets as ELROVAN tasklets after the import.
		/// </summary>
		public static Result Import(byte[] importBytes, out List<AddOn> addons, out KeyInfoX509Data certificateInfo,
			bool importOldTaskletsAsDefaultAddOn = false)
		{
			bool isOldTaskletEmbeddedData;
			return Import(importBytes, false, out addons, out certificateInfo, out isOldTaskletEmbeddedData, importOldTaskletsAsDefaultAddOn);
		}

		/// <remarks>Overloaded method.</remarks>
		/// <param name="isOldTaskletEmbeddedData">Whether the addon is an old (pre v1.1) embedded tasklet which contains embedded tasklet information.</param>
		public static Result Import(byte[] importBytes, out List<AddOn> addons, out KeyInfoX509Data certificateInfo, 
			out bool isOldTaskletEmbeddedData, bool importOldTaskletsAsDefaultAddOn = false)
		{
			return Import(importBytes, false, out addons, out certificateInfo, out isOldTaskletEmbeddedData, importOldTaskletsAsDefaultAddOn);
		}

		/// <summary>
		/// Imports an add-on package and also marks tasklets as ELROVAN tasklets.
		/// </summary>
		public static Result ImportELROVANAddOns(string filePath, out List<AddOn> addons, out KeyInfoX509Data certificateInfo,
			bool importOldTaskletsAsDefaultAddOn = false)
		{
			return ImportELROVANAddOns(File.ReadAllBytes(filePath), out addons, out certificateInfo, importOldTaskletsAsDefaultAddOn);
		}

		/// <summary>
		/// Imports an add-on package and also marks tasklets as ELROVAN tasklets.
		/// </summary>
		public static Result ImportELROVANAddOns(string filePath, out List<AddOn> addons, out KeyInfoX509Data certificateInfo, 
			out bool isOldTaskletEmbeddedData, bool importOldTaskletsAsDefaultAddOn = false)
		{
			return ImportELROVANAddOns(File.ReadAllBytes(filePath), out addons, out certificateInfo, out isOldTaskletEmbeddedData,
				importOldTaskletsAsDefaultAddOn);
		}

		/// <summary>
		/// Imports an add-on package and also marks tasklets as ELROVAN tasklets.
		/// </summary>
		/// <param name="addons">If the 1.1 XML format was used, it'll be a list of one tasklet add-on - otherwise a list of all ELROVAN tasklets.</param>
		public static Result ImportELROVANAddOns(byte[] importBytes, out List<AddOn> addons, out KeyInfoX509Data certificateInfo, 
			bool importOldTaskletsAsDefaultAddOn = false)
		{
			bool isOldTaskletEmbeddedData;
			return ImportELROVANAddOns(importBytes, out addons, out certificateInfo, out isOldTaskletEmbeddedData, importOldTaskletsAsDefaultAddOn);
		}

		public static Result ImportELROVANAddOns(byte[] importBytes, out List<AddOn> addons, out KeyInfoX509Data certificateInfo, 
			out bool isOldTaskletEmbeddedData, bool importOldTaskletsAsDefaultAddOn = false)
		{
			return Import(importBytes, true, out addons, out certificateInfo, out isOldTaskletEmbeddedData, importOldTaskletsAsDefaultAddOn);
		}

		/// <summary>
		/// Imports an tasklet pack XML config.
		/// </summary>
		private static Result Import(byte[] importBytes, bool markAsELROVANTasklets, out List<AddOn> addons,
			out KeyInfoX509Data certificateInfo, out bool isOldTaskletEmbeddedData, bool importOldTaskletsAsDefaultAddOn)
		{
			Result result = Result.OKResult;

			addons = null;
			certificateInfo = null;
			isOldTaskletEmbeddedData = false;

            try
            {
                byte[] rawXMLBytes;

                certificateInfo = null;
				if (TaskletDecoder.DecodeContent(importBytes, out rawXMLBytes, out certificateInfo))
                {
                    string xmlText;
                    using (StreamReader xmlReader = new StreamReader(new MemoryStream(rawXMLBytes), Encoding.UTF8, true))
                        xmlText = xmlReader.ReadToEnd();
                    XmlDocument packageXML = XmlOperations.CreateDocument(xmlText);

					//	legacy addon.xml is just a <tasklet> node
					//	< 1.1 has the structure <addons> + <addon> + <tasklets>, it may contain embedded help
					//	that's what we call an embedded tasklet package, it includes tasklets and embedded helpfiles in itself
					XmlNode addonsNode = packageXML.DocumentElement.SelectSingleNode("addons");
					if (addonsNode != null)
					{
						if (addonsNode.ChildNodes.Count == 0)
							return new FailedResult("Wrong XML file structure for AddOnImporter. Neither <tasklet> nor <addons> exists. File might be corrupt.");
					}
					else
					{
						//	legacy - just embedded tasklets, it could be a single one
						isOldTaskletEmbeddedData = true;
						//Adding <addon> for OLD tasklet distribution files.
						if (importOldTaskletsAsDefaultAddOn)
						{
							addonsNode = XmlOperations.CreateNode(packageXML.DocumentElement, "addons");
							XmlOperations.SetGuidNodeValue(XmlOperations.CreateNode(addonsNode, "addon"), "guid", AddOnEntity.DEFAULT_ADDON_GUID);
						}
						else
						{
							return new FailedResult("Wrong XML file structure for AddOnImporter. <addons> does not exists. File might be corrupt. If you want to upgrade an old 1.0 package file it must have an <addon> element.");
						}
					}

                    addons = new List<AddOn>();

					XmlNode taskletsNode = packageXML.DocumentElement.SelectSingleNode("tasklets");
					XmlNode helpfilesNode = packageXML.DocumentElement.SelectSingleNode("helpfiles");

					foreach (XmlNode itAddon in addonsNode.ChildNodes)
					{
						AddOn newitem;
						if (isOldTaskletEmbeddedData && importOldTaskletsAsDefaultAddOn)
						{
							//In case of embedded data, we skip check if addonGUID is valid.
							//Because it is valid in this case.
							newitem = AddOn.FromEmbeddedPackageXml(itAddon, taskletsNode, helpfilesNode, markAsELROVANTasklets, true);
						}
						else
						{
							newitem = AddOn.FromEmbeddedPackageXml(itAddon, taskletsNode, helpfilesNode, markAsELROVANTasklets);
						}

						if (newitem != null)
							addons.Add(newitem);
					}
                }
				else
					result = new FailedResult("Cannot import tasklet addon(s) because data was either expired or invalid. Either provide an activation key to read subscription/active tasklet data, or provide valid data that is non-expired.");
			}
			catch (Exception ex)
			{
				addons = null;
				result = new FailedResult(ex);
			}

			return result;
		}
	}
}
