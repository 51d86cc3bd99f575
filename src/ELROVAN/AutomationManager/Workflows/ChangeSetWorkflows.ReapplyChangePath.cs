using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ELROVAN.AutomationManager.Entities.SnapshotIntelligence;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;

namespace ELROVAN.AutomationManager.Workflows
{
	public static partial class ChangeSetWorkflows
	{
		/// <summary>
		/// Collects, oldest first, the tasks of every agent job on the change path that ends with the given change set,
		/// leaving out the tasks the skip type skips.
		/// </summary>
		private static Result TryGetReapplyChangePathXml(IDbClient dbClient, ChangeSetEntity lastChangeSet, SnapshotSkipType skipType, out XmlDocument reapplyChangePathXml)
		{
			reapplyChangePathXml = XmlOperations.CreateDocument("<Tasks />", XmlEncodingType.UTF_16);

			Result result;
			try
			{
				List<ChangeSetInfo> changePath;
				result = TryGetCompletePath(dbClient, lastChangeSet, lastChangeSet.LJSN + 1, 0, out changePath);
				if(result.HasRecordsAffected)
				{
					int taskCount = 0;
					foreach(ChangeSetInfo jobSequence in changePath.OrderBy(c => c.JSN))
					{
						XmlDocument agentJobTasksXml;
						result = TryGetAgentJobTasksXml(dbClient, lastChangeSet.AgentId, jobSequence, skipType, out agentJobTasksXml);
						if(!result)
							return result;

						if(agentJobTasksXml != null && agentJobTasksXml.DocumentElement != null)
						{
							foreach(XmlNode task in agentJobTasksXml.DocumentElement.ChildNodes)
							{
								reapplyChangePathXml.DocumentElement.AppendChild(reapplyChangePathXml.ImportNode(task, true));
								taskCount++;
							}
						}
					}
					result = new DataOKResult(taskCount);
				}
			}
			catch(Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}
	}

	/// <summary>
	/// Diagnostics categories of the workflows.
	/// </summary>
	internal static class Diagnostics
	{
		public const string AMCoreCategory = "AMCore";
	}
}
