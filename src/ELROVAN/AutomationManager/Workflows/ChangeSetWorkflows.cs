using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.Common;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.SnapshotIntelligence;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.ObjectModel.SnapshotIntelligence;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;

namespace ELROVAN.AutomationManager.Workflows
{
	public static partial class ChangeSetWorkflows
	{
		private static readonly object _ProcessLock = new object();

		static ChangeSetWorkflows()
		{
			ELROVANDiagnostics.AddCategoryAssociation(typeof(ChangeSetWorkflows), Diagnostics.AMCoreCategory);
		}

		#region	Workflows

		#region	Agent status
		public static Result TryCreateNewChangeSet(IDbClient dbClient, Guid agentId, int parentCSN, int parentLJSN, bool processSI, out ChangeSetEntity changeSetEntity)
		{
			changeSetEntity = null;

			int agentCSN = 0;
			ChangeSetEntity lastChangeSet;
			Result result = ChangeSetsDataAccess.TryGetActiveChangeSet(dbClient, agentId, out lastChangeSet);
			if(!result)
				return result;

			if(result.HasRecordsAffected)
			{
				ELROVANDiagnostics.TraceInfo("Deactivating last change set {0} with sequence {1}", lastChangeSet.RowId, lastChangeSet.CSN);
				agentCSN = lastChangeSet.LJSN;
				result = ChangeSetsDataAccess.TryCloseChangeSet(dbClient, lastChangeSet.RowId);
			}
			else
				ELROVANDiagnostics.TraceInfo("lastChangeSet returned no rows, skipping RowId or \"Deactivating last change set\" messages.");

			if(result)
				result = TryCreateChangeSet(dbClient, agentId, parentCSN, parentLJSN, agentCSN, processSI, out changeSetEntity);

			return result;
		}

		public static Result TryUpdateChangeSet(IDbClient dbClient, Guid agentId, int agentLJSN, Guid agentLastJobId, bool processSI)
		{
			Result result;
			try
			{
				ChangeSetEntity changeSet;
				result = ChangeSetsDataAccess.TryGetActiveChangeSet(dbClient, agentId, out changeSet);

				if(result && !result.HasRecordsAffected)
				{
					//No active change set. Agent is out of state. Start a new change set.
					result = TryCreateNewChangeSet(dbClient, agentId, 0, 0, processSI, out changeSet);
				}

				if(result.HasRecordsAffected)
				{
					var info = new AgentJobChangeSetInfo(agentLastJobId, changeSet.CSN, agentLJSN);
					ELROVANDiagnostics.Trace("Agent {0} is updating its active change sequence to {1}.", agentId, info.ToString());
					result = JobsDataAccess.TryUpdateChangeSet(dbClient, info);
					if (result)
					{
						result = AgentDataAccess.TryUpdateChangeSet(dbClient, agentId, info);
						if (result)
						{
							result = ChangeSetsDataAccess.TryUpdateChangeSet(dbClient, changeSet.RowId, info);
							if(result)
								ELROVANDiagnostics.Trace("Agent {0} updated its active change sequence to {1}.", agentId, info.ToString());
							else
								ELROVANDiagnostics.TraceError("TryUpdateChangeSet failed. ResultError: {0}", result.Error);
						}
						else
							ELROVANDiagnostics.TraceError("AgentDataAccess.TryUpdateChangeSet() failed: {0}", result.Error);
					}
					else
						ELROVANDiagnostics.TraceError("JobsDataAccess.TryUpdateChangeSet() failed: {0}", result.Error);
				}
				else
					ELROVANDiagnostics.TraceError("ChangeSet.TryGetActiveChangeSet() failed: {0}", result.Error);
			}
			catch(Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}
		#endregion

		#region	Workitem streaming
		public static Result TryCheckChangeSets(Guid currentProcessGuid)
		{
			return TryCheckChangeSets(currentProcessGuid, Guid.Empty);
		}

		/// <summary>
		/// Review all of the asynchronous requests that need to process change set information.
		/// </summary>
		public static Result TryCheckChangeSets(Guid currentProcessGuid, Guid agentId)
		{
			List<ChangeSetEntity> endPoints;
			Result result;

			lock (_ProcessLock)
			{
				IDbClient dbClient = null;

				try
				{
					result = ClientPool.TryGetClient(out dbClient);

					if (result)
					{
						result = ChangeSetsDataAccess.TryResetProcessGuid(dbClient, currentProcessGuid);
					}

					if (result)
					{
						result = ChangeSetsDataAccess.TryGetUnprocessedChangeSets(dbClient, agentId, out endPoints);

						if (result.HasRecordsAffected)
						{
							foreach (ChangeSetEntity cp in endPoints)
							{
								result = TryProcessChangeSet(dbClient, currentProcessGuid, cp);

								if (!result)
								{
									break;
								}

							} //closing foreach loop.

						} //closing if statement.      
					} //closing if statement.
				} //closing try statement.
				catch (Exception ex)
				{
					result = new FailedResult(ex);
					ExceptionHandler.HandleException(ex);
				} //closing catch statement.
				finally
				{
					ClientPool.ReturnClient(ref dbClient);
				} //closing finally statement.
			} //closing lock statement.

			return result;
		}

		private static Result TryProcessChangeSet(IDbClient dbClient, Guid currentProcessGuid, ChangeSetEntity changeSet)
		{

			Result result;
			Guid status = Guid.Empty;

			try
			{
				Guid currentChangeSet;
				result = ChangeSetsDataAccess.TryGetLastChangeSet(dbClient, changeSet.AgentId, out currentChangeSet);
				if(result.HasRecordsAffected && currentChangeSet.Equals(changeSet.RowId))
				{
					result = ChangeSetsDataAccess.TrySetCurrentProcessGuid(dbClient, changeSet.RowId, currentProcessGuid);
					if(result.HasRecordsAffected)
					{
						status = Constants.AAAGuid;
						result = TryShowCorrectHistory(dbClient, changeSet);
						if(result)
							result = TryReapplyLastChangePath(dbClient, changeSet);
						if(result)
							status = Constants.FFFGuid;
					}

					if(status.IsValid())
						result = ChangeSetsDataAccess.TrySetFinalProcessGuid(dbClient, changeSet.RowId, currentProcessGuid, status);
				}
			}
			catch(Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		} //closing function.
		#endregion

		#endregion

		#region	Operations
		private static Result TryCreateChangeSet(IDbClient dbClient, Guid agentId, int parentCSN, int parentLJSN, int currentLJSN, bool processSI, out ChangeSetEntity changeSet)
		{
			changeSet = null;
			Result result;
			try
			{
				ELROVANDiagnostics.TraceInfo("Preparing new change set for agent.");

				//Determine the new changeId for it's newest branch
				int newCSN;
				result = ChangeSetsDataAccess.TryGetNewCSN(dbClient, agentId, out newCSN);
				if(result.HasRecordsAffected)
				{
					ELROVANDiagnostics.TraceInfo("CSN: {0}, ParentCSN: {1}, ParentLJSN: {2}.", newCSN, parentCSN, parentLJSN);

					if(newCSN == 1)	//there are no change sets so this is the first.
					{
						parentCSN = 0;
						parentLJSN = 0;
					}
					if(parentCSN >= newCSN)	//The agent was recreated but this server knows this agent so the last parentCSN that it received was ahead of the last change set that this server knows.  Set to zero to restart the agent's change sets from the beginning.
					{
						parentCSN = 0;
						parentLJSN = 0;
					}

					Guid processGuid = Guid.Empty;
					if((newCSN == 1 && parentCSN == 0) || !processSI)
						processGuid = Constants.FFFGuid;

					int goodParentCSN = parentCSN;

					var newChangeSet = new ChangeSetEntity
						            {
							            RowId = Guid.NewGuid(),
							            CSN = newCSN,
							            FJSN = currentLJSN,
							            LJSN = currentLJSN,
							            ParentCSN = goodParentCSN,
							            ParentLJSN = parentLJSN,
							            IsActive = true,
							            AgentId = agentId,
							            ProcessGuid = processGuid
						            };

					result = ChangeSetsDataAccess.TryInsertChangeSet(dbClient, agentId, newChangeSet);
					if(result.HasRecordsAffected)
						changeSet = newChangeSet;
				}
			}
			catch(Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}
		#endregion

		#region	Utilities
		private static Result TryShowCorrectHistory(IDbClient dbClient, ChangeSetEntity changeSet)
		{
			List<JobObsoleteInfo> masterJobs = null;
			List<JobObsoleteInfo> rbMasterJobs = null;

			ELROVANDiagnostics.Trace("Agent {0} is writing change set history with ParentCSN = {1} and ParentLJSN = {2}.", changeSet.AgentId, changeSet.ParentCSN, changeSet.ParentLJSN);
			Result result;
			try
			{
				/**
				 * Building a list of Guids because an AgentJob and its corresponding MasterJob and its
				 * corresponding RunbookMasterJob have the same Guid. So, there is no need to use the
				 * MasterJob_S102, RunbookMasterJob_S102 tables or the related data access classes below.
				 */
				var jobGuids = new List<Guid>();

				if (changeSet.ParentCSN == 0 && changeSet.ParentLJSN == 0)
				{
					ELROVANDiagnostics.Trace("Change set has no parent sequence, collecting all change set jobs of the agent.");
					List<AgentJobChangeSetInfo> agentJobs;
					result = JobsDataAccess.TryGetChangeSetJobs(dbClient, changeSet.AgentId, out agentJobs);
					if (result.HasRecordsAffected)
					{
						foreach (AgentJobChangeSetInfo jobInfo in agentJobs)
						{
							ELROVANDiagnostics.Trace("Path agent job: {0}", jobInfo.ToString());
							jobGuids.Add(jobInfo.AgentJobId);
						}
					}
				}
				else
				{
					/**
					 * An AgentJob's ChangeSet is the ChangeSet of the Agent of which the Job is a member at
					 * the time that the Job is submitted.
					 * To know all of the AgentJobs that are ancestors of <changeSet.CSN, changeSet.ParentLJSN>.
					 * Or, readable, the Guids of the AgentJobs that are ancestors of the Job that is submitted
					 * at the ChangeSet <changeSet.CSN, changeSet.ParentLJSN + 1>.
					 */
					ChangeSetInfo sequence = new ChangeSetInfo(changeSet.ParentCSN, changeSet.ParentLJSN + 1);
					do
					{
						List<AgentJobChangeSetInfo> ancestorJobs;
						result = JobsDataAccess.TryGetChangeSetJobs(dbClient, changeSet.AgentId, sequence, out ancestorJobs);
						if (result.HasRecordsAffected)
						{
							foreach (AgentJobChangeSetInfo jobInfo in ancestorJobs)
							{
								ELROVANDiagnostics.Trace("Path agent job: {0}", jobInfo.ToString());
								jobGuids.Add(jobInfo.AgentJobId);
							}
						}

						/**
						 * Check to see if this change sequence is a branch of another change sequence. If so,
						 * then get the change sequence of which the current change sequence is a branch so
						 * that we collect the next set of root AgentJobs, AgentJobs, MasterJobs and
						 * RunbookMasterJobs.
						 */
						ChangeSetInfo parentSequence;
						result = ChangeSetsDataAccess.TryGetParentSequence(dbClient, changeSet.AgentId, sequence.CSN, out parentSequence);
						if (result)
						{
							ELROVANDiagnostics.Trace("Parent sequence: {0}.", parentSequence.ToString());
							if (sequence.CSN == parentSequence.CSN)
							{
								break;
							}
							sequence = new ChangeSetInfo(parentSequence.CSN, parentSequence.JSN);
						}
						else
						{
							break;
						}
					} while (sequence.CSN != 0);
				}


				/**
				 * A ws_jobs_job's ChangeSet is the ChangeSet associated with the Agent at the time
				 * that the Agent's Job that initiated the Master Job or Runbook Master Job changed the
				 * the state of the Master Job.
				 * To know all of the Jobs that are children of <changeSet.CSN, changeSet.ParentJSN>.
				 * Or, human readable, the Jobs generated by the newly activated change sequence.
				 */
				ELROVANDiagnostics.Trace("Obtaining Agent Job Guids for ChangeSet {0}", changeSet.CSN);
				List<AgentJobChangeSetInfo> newSequences;
				result = JobsDataAccess.TryGetChangeSetJobs(dbClient, changeSet.AgentId, changeSet.CSN, out newSequences);
				if (result.HasRecordsAffected)
				{
					foreach (AgentJobChangeSetInfo job in newSequences)
					{
						ELROVANDiagnostics.Trace("New sequence agent job: {0}", job.ToString());
						jobGuids.Add(job.AgentJobId);
					}
				}
				ELROVANDiagnostics.Trace("Obtained {0} Agent Job Guids.", jobGuids.Count);

				List<ChangeSetJobHistoryInfo> jobHistory;
				result = JobsDataAccess.TryGetChangeSetJobHistory(dbClient, changeSet.AgentId, out jobHistory);
				if (!result.HasRecordsAffected)
				{
					//There are no Jobs associated with this Agent.  There was probably a new Agent created in this scheduling tree that also got pushed in this change set so this change set has an Agent but no Jobs for that Agent.  Jobs will be assigned the correct ChangeSet (and obsolete status) when the Agent phones home for the first time.
					result = Result.OKResult;
				}
				else
				{
					var amJobs = new List<JobObsoleteInfo>();
					masterJobs = new List<JobObsoleteInfo>();
					rbMasterJobs = new List<JobObsoleteInfo>();
					foreach(ChangeSetJobHistoryInfo job in jobHistory)	//Doing this to avoid n+1 problem of hitting the datastore multiple times.  Looping here is preferred because this process generally walks across all Jobs for an Agent so usually all Jobs will be updated.
					{
						if(jobGuids.Exists(jg => jg.Equals(job.AgentJobId)))	//If the Job is on the change path of the new ChangeSet...
						{
							//... but it is flagged as obsolete, fix that.
							if(job.IsObsolete)
							{
								amJobs.Add(new JobObsoleteInfo(job.AgentJobId, false));
								if(!masterJobs.Exists(mj => mj.JobID.Equals(job.MasterJobId)))
								{
									masterJobs.Add(new JobObsoleteInfo(job.MasterJobId, false));
									if(job.RunbookMasterJobId != null)
									if(!rbMasterJobs.Exists(rbj => rbj.JobID == job.RunbookMasterJobId.Value))
											rbMasterJobs.Add(new JobObsoleteInfo(job.RunbookMasterJobId.Value, false));
								}
							}
						}
						else if(!job.IsObsolete)	//The Job is not on the change path and is not yet flagged as obsolete.
						{
							if(job.CSN != changeSet.CSN)
							{
								amJobs.Add(new JobObsoleteInfo(job.AgentJobId, true));
								if(!masterJobs.Exists(mj => mj.JobID.Equals(job.MasterJobId)))
								{
									masterJobs.Add(new JobObsoleteInfo(job.MasterJobId, true));
									if(job.RunbookMasterJobId != null)
									if(!rbMasterJobs.Exists(rbj => rbj.JobID == job.RunbookMasterJobId.Value))
											rbMasterJobs.Add(new JobObsoleteInfo(job.RunbookMasterJobId.Value, true));
								}
							}
						}
					}
					foreach(JobObsoleteInfo obsoleteJob in amJobs)
					{
						result = JobsDataAccess.TryUpdateObsolete(dbClient, obsoleteJob.JobID, obsoleteJob.IsObsolete);
						//Even if TryUpdateObsolete fails, we still need to continue processing the change set.
					}
					foreach(JobObsoleteInfo obsoleteMasterJob in masterJobs)
					{
						result = MasterJobDataAccess.TryUpdateObsolete(dbClient, obsoleteMasterJob.JobID, obsoleteMasterJob.IsObsolete);
						//Even if TryUpdateObsolete fails, we still need to continue processing the change set.
					}
					foreach(JobObsoleteInfo obsoleteRunbookMasterJob in rbMasterJobs)
					{
						result = MasterJobSchemaDataAccess.TryUpdateObsolete(dbClient, obsoleteRunbookMasterJob.JobID, obsoleteRunbookMasterJob.IsObsolete);
						//Even if TryUpdateObsolete fails, we still need to continue processing the change set.
					}
					result = Result.OKResult;
				}
			}
			catch(Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		private static Result TryReapplyLastChangePath(IDbClient dbClient, ChangeSetEntity changeSet)
		{
			try
			{
				AgentProperties agentProperties;
				Result result = AgentWorkflows.TryGetProperties(dbClient, changeSet.AgentId, out agentProperties);
				if(result.HasRecordsAffected)
				{
					SnapshotActionType snapshotAction = agentProperties.SnapshotAction.Value;
					ELROVANDiagnostics.Trace("Agent's snapshot action is {0}.", snapshotAction);
					if(snapshotAction == SnapshotActionType.REAPPLYLCP)
					{
						ELROVANDiagnostics.Trace("Reapplying the last change path.");
						ChangeSetEntity lastChangeSetEntity;
						result = ChangeSetsDataAccess.TryGetActiveChangeSet(dbClient, changeSet.AgentId, out lastChangeSetEntity);
						if(result.HasRecordsAffected)
						{
							SnapshotSkipType skipType = agentProperties.SnapshotSkip.Value;
							ELROVANDiagnostics.Trace("Skip action: {0}.", skipType);
							ELROVANDiagnostics.Trace("Obtaining the tasks of the last change path.");

							XmlDocument reapplyChangePathXml;
							result = TryGetReapplyChangePathXml(dbClient, lastChangeSetEntity, skipType, out reapplyChangePathXml);//Get XML representing the tasks to do.

							if(result)
							{
								if(reapplyChangePathXml.DocumentElement != null && reapplyChangePathXml.DocumentElement.HasChildNodes)
								{
									IAgentMetaData agentMetaData;
									result = AgentDataAccess.TryGetMetaData(dbClient, changeSet.AgentId, out agentMetaData);
									if(result.HasRecordsAffected)
									{
										string jobName = string.Format("Reapply last change path for agent {0}", agentMetaData.Name);
										var invoker = new JobInvoker(JobInvokerType.InvokeSnapshot);
										WhatSettings what = new WhatReapplyTasks(reapplyChangePathXml, jobName);
										WhenSettings when = new WhenImmediate(false);
										WhoSettings who = new WhoSettings(agentMetaData.Id, agentMetaData.Name, false);
										var template = new JobTemplate(jobName, invoker, what, when, who, MasterJobFlags.NoFlags, false);
										JobScheduler scheduler;
										result = Schedulers.SchedulerFactory.TryCreateScheduler(dbClient, template, out scheduler);
										if(result.HasRecordsAffected)
										{
											Guid jobId;
											result = scheduler.TryScheduleOrQueueNextJob(dbClient, out jobId, TransactionProcessor.ProcessOrQueueStrategy);
										}
									}
								}
								else
									result = Result.OKResult;
							}
						}
					}
					else
						result = Result.OKResult;
				}

				return result;
			}
			catch(Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
		}

		private static Result TryGetAgentJobTasksXml(IDbClient dbClient, Guid agentID, ChangeSetInfo jobSequence, SnapshotSkipType snapshotSkipType, out XmlDocument agentJobTasksXml)
		{
			agentJobTasksXml = null;

			Result result;
			try
			{
				XmlDocument agentJobTasksXmlTemp;
				result = JobsDataAccess.TryGetTasksForChangeSet(dbClient, agentID, jobSequence, out agentJobTasksXmlTemp);
				if(result.HasRecordsAffected)
				{
					agentJobTasksXml = FormatTasks(agentJobTasksXmlTemp, snapshotSkipType);
				}
			}
			catch(Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		private static XmlDocument FormatTasks(XmlDocument tasksXml, SnapshotSkipType snapshotSkipType)
		{
			XmlDocument taskTemplate = XmlOperations.CreateDocument("<Tasks />", XmlEncodingType.UTF_16);

			if(tasksXml.DocumentElement != null)
			{
				var skipSettings = new SnapshotSkipSettings(snapshotSkipType);

				XmlDocument newTasks = null;
				foreach(XmlNode node in tasksXml.DocumentElement.ChildNodes)
				{
					bool skipTask = false;
					if(!skipSettings.SkipNothing)
					{
						if(XmlOperations.GetBoolAttributeValue(node, "IsStrategy", false))
						{
							newTasks = XmlOperations.CreateDocument(node.OuterXml, XmlEncodingType.UTF_16);
							skipTask = true;
						}
						else
						{
							XmlNode taskSettingsNode = node.SelectSingleNode("TaskSettings");
							if(taskSettingsNode != null)
							{
								string taskSetting = XmlOperations.GetNodeValue(taskSettingsNode, "SnapshotIntelligence/@Reference");
								skipTask = skipSettings.VerifyTask(taskSetting);
							}
						}
					}
					if(skipTask)
					{
						XmlOperations.RemoveNode(node, "/SnapshotIntelligence");//Don't want to apply this during the re-apply.
						XmlOperations.RemoveAttribute(node, "@Status");
						XmlNode snapshotSkipConfigNode = node.SelectSingleNode("SnapshotSkipConfig");
						if(snapshotSkipConfigNode != null)
						{
							XmlNode tasksNode = node.SelectSingleNode(".//Tasks");
							if(tasksNode != null)
							{
								node.RemoveChild(snapshotSkipConfigNode);
							}
						}
						if(taskTemplate.DocumentElement != null)
						{
							if(newTasks?.DocumentElement != null)
							{
								taskTemplate.DocumentElement.AppendChild(taskTemplate.ImportNode(newTasks.DocumentElement, true));
								newTasks = null;
							}
							taskTemplate.DocumentElement.AppendChild(taskTemplate.ImportNode(node, true));
						}
					}
				}
			}
			return taskTemplate;
		}

		private static Result TryGetCompletePath(IDbClient dbClient, ChangeSetEntity changeSet, int previousJSN, int agentJSN, out List<ChangeSetInfo> changePath)
		{
			changePath = new List<ChangeSetInfo>();
			if(changeSet.LJSN <= agentJSN)
				return new DataOKResult(0);

			bool pathComplete = false;
			int firstJSN = changeSet.FJSN;
			if(firstJSN <= agentJSN)
			{
				firstJSN = agentJSN + 1;
				pathComplete = true;
			}
			else if(firstJSN == agentJSN + 1)
				pathComplete = true;

			for(int x = firstJSN; x < previousJSN; x++)
			{
				var agentJob = new ChangeSetInfo(changeSet.CSN, x);
				changePath.Add(agentJob);
			}

			Result result;
			if(pathComplete)
				result = Result.OKResult;
			else
			{
				ChangeSetEntity parentChangeSet;
				result = ChangeSetsDataAccess.TryGetChangeSet(dbClient, changeSet.AgentId, changeSet.ParentCSN, out parentChangeSet);
				if(result.HasRecordsAffected)
				{
					List<ChangeSetInfo> tempJobs;
					result = TryGetCompletePath(dbClient, parentChangeSet, changeSet.FJSN, agentJSN, out tempJobs);
					if(result.HasRecordsAffected)
						changePath.AddRange(tempJobs);
				}
			}

			if(result)
				result = new DataOKResult(changePath.Count);
			return result;
		}

		/// <summary>
		/// Find the endPoint within endPoints that represents the current ChangeSet that the Agent is using.
		/// </summary>
		/// <param name="endPoints">List of changeSets which represent the paths ending at the change sets that the agent knows of.</param>
		/// <param name="getActive">True to return the active end point; false to return the most recently stopped inactive end point.</param>
		/// <returns>Target ChangeSetEntity or null.</returns>
		private static ChangeSetEntity GetLastEndPoint(List<ChangeSetEntity> endPoints, bool getActive)
		{
			ChangeSetEntity targetEndPoint = null;

			if(endPoints.Count > 0)
				targetEndPoint = endPoints[0];	//In case none are markedActive due to open transactions or for breaking ties due to both being in "active" change sets.
			else
				return null;

			foreach(var endPoint in endPoints)
			{
				if(getActive)
				{
					if(endPoint.IsActive)
						targetEndPoint = endPoint;
				}
				else
				{
					if(!endPoint.IsActive)
					{
						DateTime? stopTime = endPoint.StopDateTime;
						DateTime? lastStopTime = targetEndPoint.StopDateTime;
						if(stopTime != null && lastStopTime != null && stopTime > lastStopTime)
							targetEndPoint = endPoint;
					}
				}
			}

			return targetEndPoint;
		}


		private static Result TryGetAgentEndPoints(IDbClient dbClient, Guid agentId, ChangeSetInfo sequence, out List<ChangeSetEntity> endPoints)
		{
			endPoints = new List<ChangeSetEntity>();

			if(sequence.CSN == -1 || sequence.JSN == -1)
				return new DataOKResult(0);

			Result result;
			try
			{
				ChangeSetEntity tplEndPoint;
				result = ChangeSetsDataAccess.TryGetChangeSet(dbClient, agentId, sequence.CSN, out tplEndPoint);
				if (result.HasRecordsAffected)
				{
					endPoints.Add(tplEndPoint);

					if(tplEndPoint.CSN != tplEndPoint.ParentCSN)//Not the last set
					{
						List<int> childChangeSets;
						result = ChangeSetsDataAccess.TryGetChildChangeSets(dbClient, agentId, sequence, out childChangeSets);

						if (result.HasRecordsAffected)
						{
							foreach (int currentChildChangeSet in childChangeSets)
							{
								var sequence1 = new ChangeSetInfo(currentChildChangeSet, sequence.JSN);
								List<ChangeSetEntity> tempEndPoints;
								result = TryGetAgentEndPoints(dbClient, agentId, sequence1, out tempEndPoints);
								if (!result)
									break;

								if (result.HasRecordsAffected)
									endPoints.AddRange(tempEndPoints);
							}
						}
					}
				}
				else
				{
					ELROVANDiagnostics.Trace(string.Format("ChangeSet {0} could not be found for Agent {1}.", sequence.CSN, agentId));
				}

				if (result)
					result = new DataOKResult(endPoints.Count);
			} //Closing try statement.
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			} //Closing catch statement.

			return result;
		}
		#endregion
	}
}
