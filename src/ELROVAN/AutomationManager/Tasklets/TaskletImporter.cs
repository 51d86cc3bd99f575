/*
 * Turns a tasklet package into Tasklet objects, and upgrades matching task entries in module task
 * XML. Import reads the file or bytes and lets TaskletDecoder.DecodeContent unpack them and report
 * the signer's KeyInfo. It then parses the result and builds one Tasklet from each child of the
 * Tasks element. The ELROVAN variants follow the same path but flag each tasklet as
 * ELROVANTasklet. UpgradeTaskletInModuleTasks walks task nodes and has AutoUpgradeTask rewrite
 * those whose Identifier matches the tasklet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GalvoMex.ExtensionMethods;
using GalvoMex;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Tasklets;
using System.Security.Cryptography.Xml;

namespace ELROVAN.AutomationManager.Tasklets
{
	public static partial class TaskletImporter
	{
		public static Result Import(string filePath, out List<Tasklet> tasklets, out KeyInfoX509Data certificateInfo)
		{
			return Import(File.ReadAllBytes(filePath), out tasklets, out certificateInfo);
		}

		public static Result ImportELROVANTasklets(string filePath, out List<Tasklet> tasklets, out KeyInfoX509Data certificateInfo)
		{
			return ImportELROVANTasklets(File.ReadAllBytes(filePath), out tasklets, out certificateInfo);
		}

		public static Result Import(byte[] importBytes, out List<Tasklet> tasklets, out KeyInfoX509Data certificateInfo)
		{
			return Import(importBytes, false, out tasklets, out certificateInfo);
		}

		public static Result ImportELROVANTasklets(byte[] importBytes, out List<Tasklet> tasklets, out KeyInfoX509Data certificateInfo)
		{
			return Import(importBytes, true, out tasklets, out certificateInfo);
		}

		/// <summary>
		/// Returns true if at least one node was rewritten. Nodes whose NonUpgradable attribute is
		/// true are skipped, and a missing attribute counts as false. Using |= means every
		/// remaining node is still visited after the first hit.
		/// </summary>
		public static bool UpgradeTaskletInModuleTasks(Tasklet tasklet, XmlNode moduleTasksXmlNode)
		{
			bool hasBeenUpgraded = false;

			foreach (XmlNode taskNode in moduleTasksXmlNode.ChildNodes)
			{
				if (XmlOperations.GetBoolAttributeValue(taskNode, "NonUpgradable", false))
					continue;

				hasBeenUpgraded |= AutoUpgradeTask(tasklet, taskNode);
			}

			return hasBeenUpgraded;
		}

		private static bool AutoUpgradeTask(Tasklet tasklet, XmlNode taskNode)
		{
			bool hasBeenUpdated = false;

			// Every path through the body ends in break, so this loop runs at most once and acts
			// as an identifier check.
			while (XmlOperations.GetGuidAttributeValue(taskNode, "Identifier") == tasklet.Entity.Identifier)
			{
				int taskVersion = XmlOperations.GetIntAttributeValue(taskNode, "Version");
				int minimumAutoUpgradeVersion = XmlOperations.GetIntAttributeValue(taskNode, "MinimumAutoUpgradableVersion");

				// Check if the task version is within the supported range
				bool isAutoUpgradable = false;
				// Equal versions leave isAutoUpgradable false, so nothing is rewritten. An upgrade
				// needs the task's version to be at least the tasklet's minimum: a tasklet at 5
				// with minimum 3 accepts a task at 4 but not one at 2. A downgrade needs the
				// task's own minimum to be at most the tasklet's version: a task at 6 with minimum
				// 4 accepts a tasklet at 5.
				if (tasklet.Entity.Version.Version > taskVersion)
					isAutoUpgradable = tasklet.Entity.Version.MinimumAutoUpgradableVersion <= taskVersion;
				else if (tasklet.Entity.Version.Version < taskVersion)
					isAutoUpgradable = minimumAutoUpgradeVersion <= tasklet.Entity.Version.Version;

				if (!isAutoUpgradable)
					break;

				// Update Task Version
				XmlOperations.SetIntAttributeValue(taskNode, "Version", tasklet.Entity.Version.Version);
				XmlOperations.SetIntAttributeValue(taskNode, "MinimumAutoUpgradableVersion", tasklet.Entity.Version.MinimumAutoUpgradableVersion);

				// Update Task Details
				XmlNode taskletContentXmlNode = taskNode.SelectSingleNode("TaskDetails");
				// TaskDetails is created when it is missing, so the Flags value always has a
				// parent node.
				taskletContentXmlNode = taskletContentXmlNode != null ? taskletContentXmlNode : XmlOperations.CreateNode(taskNode, "TaskDetails");
				XmlOperations.SetEnumNodeValue<TaskFlags>(taskletContentXmlNode, "Flags", tasklet.Entity.Flags);

				// Save task content for later merge operation
				XmlDocument newSettings = XmlOperations.CreateDocument(tasklet.Entity.Settings.OuterXml);

				// Merge task settings
				XmlNode taskParametersNode = taskNode.SelectSingleNode("TaskParameters");
				XmlNode newTaskletContentNode = newSettings.DocumentElement.SelectSingleNode("TaskSettings");
				MergeParameters(taskParametersNode, newTaskletContentNode);

				// The old TaskletContent child is removed before the new settings root is
				// appended, so the old content is not kept alongside it.
				XmlOperations.RemoveNode(taskNode, "TaskletContent");

				// Update Task Settings
				XmlNode taskSettingsNode = XmlOperations.CreateNode(taskNode.AppendChild(taskNode.OwnerDocument.ImportNode(newSettings.DocumentElement, true)), "TaskSettings");
				// The tasklet's encoded task data goes in as base64 CDATA under the new
				// TaskSettings node.
				XmlCDataSection taskDetailCData = taskNode.OwnerDocument.CreateCDataSection(Convert.ToBase64String(tasklet.TaskletContent.EncodedTaskData));
				taskSettingsNode.AppendChild(taskDetailCData);

				hasBeenUpdated = true;
				break;
			}

			return hasBeenUpdated;
		}

		/// <summary>
		/// tasklets is set to an empty list before decoding. A failed decode therefore returns a
		/// FailedResult with an empty list, and a missing Tasks element returns OK with an empty
		/// list. Only an exception leaves tasklets null.
		/// </summary>
		private static Result Import(byte[] importBytes, bool markAsELROVANTasklet, out List<Tasklet> tasklets, out KeyInfoX509Data certificateInfo)
		{
			Result result = Result.OKResult;
			certificateInfo = null;

			try
			{
				tasklets = new List<Tasklet>();

				byte[] decodedTaskData;
				if (TaskletDecoder.DecodeContent(importBytes, out decodedTaskData, out certificateInfo))
				{
					string xmlText;
					// UTF-8 is only the fallback here; a byte order mark in the decoded data
					// selects its own encoding.
					using (StreamReader xmlReader = new StreamReader(new MemoryStream(decodedTaskData), Encoding.UTF8, true))
						xmlText = xmlReader.ReadToEnd();
					XmlNode tasksNode = XmlOperations.CreateDocument(xmlText).DocumentElement.SelectSingleNode("Tasks");
					if (tasksNode != null)
					{
						foreach (XmlNode taskNode in tasksNode.ChildNodes)
						{
							// The first child of each task must be a CDATA section. Otherwise the
							// cast yields null, the Data access throws, and the whole import fails
							// through the catch below.
							byte[] decodedTaskContent = Convert.FromBase64String((taskNode.FirstChild as XmlCDataSection).Data);

							// Unlike the outer XML, the inner task content is read as UTF-16
							// (Encoding.Unicode).
							Tasklet tasklet = Tasklet.FromXml(XmlOperations.CreateDocument(Encoding.Unicode.GetString(decodedTaskContent)));
							// Tasks that Tasklet.FromXml cannot build are skipped without changing
							// the result.
							if (tasklet == null)
								continue;

							if (markAsELROVANTasklet)
								tasklet.Entity.Flags |= TaskFlags.ELROVANTasklet;

							tasklets.Add(tasklet);
						}
					}
				}
				else
				{
					result = new FailedResult("Failed to Import Tasklet File!");
				}
			}
			catch (Exception ex)
			{
				tasklets = null;
				result = new FailedResult(ex);
			}

			return result;
		}

		private enum enuTaskletParameterExposure
		{
			Unknown,
			InternalParameter,
			InputParameter,
			OutputParameter,
			InputOutputParameter,
		}
	}
}
