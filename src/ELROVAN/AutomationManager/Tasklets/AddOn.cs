using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using GalvoMex;
using ELROVAN.AutomationManager.Entities.Tasklets;
using System.Xml;
using System.Security.Cryptography.X509Certificates;


namespace ELROVAN.AutomationManager.Tasklets
{
	/// <summary>
	/// Full-fledged representation of an add-on. Requires the parent model entity of an add-on.
	/// </summary>
	public partial class AddOn
	{
		#region Properties
		public AddOnEntity Entity { get; private set; }
		public HelpFile HelpFile { get; private set; }
		public List<Tasklet> Tasklets { get; private set; }
		/// <summary>
		/// Base folder with supplementary tasklet/help files, including help files or DLL assemblies which tasklets require.
		/// </summary>
		public string FilesBaseFolder { get; private set; }
		#endregion


		#region Constructors
		public AddOn()
		{
			this.Entity = null;
			this.HelpFile = null;
			this.Tasklets = null;
			this.FilesBaseFolder = String.Empty;
		}

		/// <summary>
		/// Converts the given entity into a class representation and imports the files belonging to the add-on.
		/// </summary>
		/// <remarks>Constructor overload.</remarks>
		/// <param name="entity">Tasklet add-on entity to construct this object from and to save in the reference field.</param>
		/// <param name="filesBaseFolder">In this folder all the imported files related to the add-on will be created. E.g.: "..\TaskletFiles"</param>
		public static AddOn FromEntity(AddOnEntity entity, string filesBaseFolder)
		{
			if (entity == null)
				return null;

			HelpFile helpfile;
			if (entity.HelpFileEntity != null)
				helpfile = HelpFile.FromEntity(entity.HelpFileEntity, filesBaseFolder);
			else
				helpfile = null;

			List<Tasklet> tasklets;
			if (entity.TaskletsConfigXml != null)
				tasklets = TaskletsFromConfigXML(filesBaseFolder, entity);
			else
				tasklets = new List<Tasklet>();

			if ((tasklets != null))
				return new AddOn(entity, helpfile, tasklets, filesBaseFolder);			
			return null;
		}

		private AddOn(AddOnEntity entity, HelpFile helpfile, List<Tasklet> tasklets, string filesBaseFolder)
		{
			this.Entity = entity;
			this.HelpFile = helpfile;
			this.Tasklets = tasklets;
			this.FilesBaseFolder = filesBaseFolder;
		}


		private static List<Tasklet> TaskletsFromConfigXML(string filesBaseFolder, AddOnEntity addonEntity)
		{
			if (addonEntity == null)
				return null;

			XmlNode config = addonEntity.TaskletsConfigXml;
			if (config == null)
				return null;

			List<Tasklet> result = new List<Tasklet>();

			if (config.ChildNodes.Count > 0)
			{
				foreach (XmlNode it in config.ChildNodes)
				{
					string path = it.InnerText;

					XmlDocument assemblyConfigXml;
					if (path != String.Empty)
					{
						path = Path.Combine(filesBaseFolder, path);

						if (!XmlOperations.TryLoadFromFile(path, out assemblyConfigXml).IsOk)
							continue;
					}
					else
					{
						continue;
					}

					Tasklet newtasklet = Tasklet.FromTskFileXml(assemblyConfigXml, addonEntity.AddOnGUID);
					if (newtasklet == null)
						continue;

					Guid helpguid = XmlOperations.GetGuidAttributeValue(it, "HelpFileGUID");
					if (helpguid != Guid.Empty)
					{
						HelpFileEntity helpentity = HelpFileEntity.FromConfigXml(addonEntity.EmbeddedHelpFilesConfigXml, helpguid);
						if (helpentity != null)
						{
							//  local HelpFileGUID has precedence
							newtasklet.HelpFile = HelpFile.FromEntity(helpentity, filesBaseFolder);
						}
					}
					if (newtasklet.HelpFile == null)
					{
						if (addonEntity.HelpFileEntity != null)
						{
							newtasklet.HelpFile = HelpFile.FromEntity(addonEntity.HelpFileEntity, filesBaseFolder);
						}
					}

					// We make the tasklet entity aware of its HelpFile property, if its available.
					if (newtasklet.HelpFile != null)
					{

						long helpFileContextId = XmlOperations.GetLongAttributeValue(it, "HelpFileContextId");
						if (helpFileContextId > 0)
							newtasklet.Entity.HelpFileContextId = helpFileContextId;

					}

					result.Add(newtasklet);
				}
			}

			return result;
		}

		/// <summary>
		/// Import an add-on from its addon.xml, where
		/// the config file tsctasklets.xml including assemblies by their relative path to the importbase.
		/// </summary>
		/// <param name="addonNode">Document root of the addon.xml.</param>
		/// <param name="filesBaseFolder">Relative base location of specified files in the addon.xml.</param>
		public static AddOn FromConfigXml(XmlNode addonNode, string filesBaseFolder)
        {
			string versionNumber = string.Empty;
			string buildVersionNumber = string.Empty;
			return FromConfigXml(filesBaseFolder, addonNode, versionNumber, buildVersionNumber);
        }

		/// <summary>
		/// Import an add-on from its addon.xml, where
		/// the config file tsctasklets.xml including assemblies by their relative path to the importbase.
		/// </summary>
		/// <param name="addonNode">Document root of the addon.xml.</param>
		/// <param name="filesBaseFolder">Relative base location of specified files in the addon.xml.</param>
		/// <param name="packName">Pack name.</param>
		/// <param name="buildVersion">Build version.</param>
		public static AddOn FromConfigXml(XmlNode addonNode, string filesBaseFolder, string packName, string buildVersion)
		{
			return FromConfigXml(filesBaseFolder, addonNode, packName, buildVersion);
		}

		/// <summary>
		/// Imports an add-on from an embedded package. Also imports and assigns embedded context HelpFileGUID containing tasklets.
		/// </summary>
		/// <param name="addonNode">Document root.</param>
		/// <param name="taskletsNode">Embedded configuration.</param>
		public static AddOn FromEmbeddedPackageXml(XmlNode addonNode, XmlNode taskletsNode, bool markAsELROVANTasklets)
		{
			return FromEmbeddedPackageXml(addonNode, taskletsNode, markAsELROVANTasklets, false);
		}

		/// <summary>
		/// Imports an add-on from an embedded package. Also imports and assigns embedded context HelpFileGUID containing tasklets.
		/// </summary>
		/// <param name="addonNode">Document root.</param>
		/// <param name="taskletsNode">Embedded configuration.</param>
		public static AddOn FromEmbeddedPackageXml(XmlNode addonNode, XmlNode taskletsNode,
			bool markAsELROVANTasklets, bool skipTaskletAddOnGUIDCheck)
		{
			return FromEmbeddedPackageXml(addonNode, taskletsNode, /* helpfilesnode: */ null, 
				markAsELROVANTasklets, skipTaskletAddOnGUIDCheck);
		}

		/// <summary>
		/// Imports an add-on from an embedded package. Also imports and assigns embedded context HelpFileGUID containing tasklets.
		/// </summary>
		/// <param name="addonNode">Document root.</param>
		/// <param name="taskletsNode">Embedded tasklets config.</param>
		/// <param name="helpfilesNode">Embedded help files config.</param>
		public static AddOn FromEmbeddedPackageXml(XmlNode addonNode, XmlNode taskletsNode, XmlNode helpfilesNode,
			bool markAsELROVANTasklets)
		{
			return FromEmbeddedPackageXml(addonNode, taskletsNode, helpfilesNode, markAsELROVANTasklets, false);
		}


		/// <summary>
		/// Imports an add-on from an embedded package with the tasklets of <paramref name="taskletsNode"/> that belong to it.
		/// </summary>
		/// <param name="skipTaskletAddOnGUIDCheck">Take all tasklets and make them members of this add-on (old packages whose tasklets name no add-on).</param>
		public static AddOn FromEmbeddedPackageXml(XmlNode addonNode, XmlNode taskletsNode, XmlNode helpfilesNode,
			bool markAsELROVANTasklets, bool skipTaskletAddOnGUIDCheck)
		{
			AddOnEntity entity = AddOnEntity.FromEmbeddedPackageXml(addonNode);
			if (entity == null)
				return null;

			AddOn addon = new AddOn(entity, null, new List<Tasklet>(), String.Empty);
			addon.LoadHelpFileFromEmbeddedPackageXml(helpfilesNode);

			if (taskletsNode != null)
			{
				foreach (XmlNode taskletNode in taskletsNode.ChildNodes)
				{
					Tasklet tasklet = Tasklet.FromEmbeddedPackageXml(taskletNode, helpfilesNode, markAsELROVANTasklets,
						skipTaskletAddOnGUIDCheck ? entity.AddOnGUID : Guid.Empty);
					if (tasklet == null)
						continue;
					if (!skipTaskletAddOnGUIDCheck && tasklet.AddOnGUID != entity.AddOnGUID)
						continue;
					addon.Tasklets.Add(tasklet);
				}
			}

			return addon;
		}

		private static AddOn FromConfigXml(string filesBaseFolder, XmlNode addonNode, string packName, string buildVersion)
		{
			AddOnEntity entity = AddOnEntity.FromConfigXml(addonNode);
			if (entity == null)
				return null;

			if (!String.IsNullOrEmpty(packName))
				entity.PackName = packName;
			if (!String.IsNullOrEmpty(buildVersion))
				entity.BuildVersion = buildVersion;
			if (entity.EmbeddedHelpFilesConfigXml != null)
				entity.HelpFileEntity = HelpFileEntity.FromConfigXml(entity.EmbeddedHelpFilesConfigXml, true);

			return FromEntity(entity, filesBaseFolder);
		}

		private void LoadHelpFileFromEmbeddedPackageXml(XmlNode helpfilesNode)
		{
			if (Entity.HelpFileEntity == null)
				return;

			Guid helpfileguid = Entity.HelpFileEntity.HelpFileGUID;
			if (!helpfileguid.IsValid())
				return;

			if (helpfilesNode == null)
			{
				Entity.HelpFileEntity = null;
				return;
			}

			HelpFileEntity newHelpFileEntity = null;
			this.HelpFile = HelpFile.FromEmbeddedPackageXml(helpfilesNode, helpfileguid, out newHelpFileEntity);
			Entity.HelpFileEntity = newHelpFileEntity;
		}
		#endregion
	}
}
