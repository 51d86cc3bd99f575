using System;
using System.Collections.Generic;
using System.Xml;
using ELROVAN.AutomationManager.DataAccess.Repository;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Entities.Repository;
using ELROVAN.AutomationManager.Entities.Security;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Conditions;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess;
using ELROVAN.DataAccess.DbClient;
using XmlOperations = GalvoMex.XmlOperations;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
	/// <summary>
	/// This is one of the main classes in the Automation Manager Object model.
	/// Runbooks represent workflows in Automation Manager.
	/// Runbooks consist of Runbook Jobs.
	/// </summary>
	public class Runbook : AbstractTaskSystemContainer
	{
		/// <summary>
		/// Gets the runbook entity.
		/// </summary>
		/// <value> The runbook entity.</value>
		private RunbookData Entity { get; set; }

		/// <summary>
		/// Indicates if this runbook is scheduled in parallel.
		/// </summary>
		public bool ScheduleInParallel { get; set; }
		
		/// <summary>
		/// Gets the xml jobs serialized.
		/// </summary>
		/// <value>The xml jobs.</value>
		internal XmlDocument XmlJobs
		{
			get
			{
				XmlNode xmlJobs = Entity?.Properties?.DocumentElement?.SelectSingleNode("jobs");
				return XmlOperations.CreateDocument(xmlJobs != null ? xmlJobs.OuterXml : "<jobs/>", XmlEncodingType.UTF_16);
			}
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public override string Description { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the count of running jobs to invoke are limited.
		/// </summary>
		/// <value> Indicates if the number of running instances of a runbook for a specifik set of variable values are limited </value>
		public bool LimitInvoke{ get; set; }

		/// <summary>
		/// Gets the job count.
		/// </summary>
		/// <value>The job count.</value>
		public int JobCount
		{
			get
			{
				int count = 0;
				foreach (RunbookJob job in this.Jobs)
				{
					count++;
				}
				return count;
			}
		}

		/// <summary>
		/// Gets the job input parameter list.
		/// </summary>
		/// <value>The input parameters.</value>
		private JobInputParameterList InputParameters { get; set; }

		/// <summary>
		/// Gets or sets the scheduler info.
		/// </summary>
		/// <value> The scheduler info.</value>
		private AuthorizationEntity SchedulerInfo { get; set; }

		/// <summary>
		/// Initializes a new instance of the Runbook class.
		/// </summary>
		public Runbook() : this(true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the Runbook class.
		/// </summary>
		/// <param name="loadDefaultEntity">Load the default entity.</param>
		private Runbook(bool loadDefaultEntity)
		{
			this.InputParameters = new JobInputParameterList();
			if (loadDefaultEntity)
			{
				this.TryLoadEntity(null, new RunbookData());
			}
		}

		/// <summary>
		/// Initializes a new instance of the Runbook class.
		/// </summary>
		/// <param name="key">The GUID of the runbook</param>
		/// <param name="name">The name of the runbook</param>
		public Runbook(Guid key, string name) : this()
		{
			this.Key = key;
			this.Name = name;
		}

		/// <summary>
		/// Try to create a new instance of the Runbook class.
		/// </summary>
		/// <param name="runbookEntity">Input variable <see cref="RunbookData" />.</param>
		/// <param name="runbook">The new Runbook object instance.</param>
		/// <returns>The result of the call.</returns>
		public static Result TryCreate(RunbookData runbookEntity, out Runbook runbook)
		{
			runbook = null;
			IDbClient dbClient = null;
			try
			{
				Result result;
				result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = TryCreate(dbClient, runbookEntity, out runbook);
				}
				return result;
			}
			catch(Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Try to create a new instance of the Runbook class.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="runbookEntity">Input variable <see cref="RunbookData" />.</param>
		/// <param name="runbook">The new Runbook object instance.</param>
		/// <returns>The result of the call.</returns>
		public static Result TryCreate(IDbClient dbClient, RunbookData runbookEntity, out Runbook runbook)
		{
			runbook = null;
			try
			{
				runbook = new Runbook(false);


				return runbook.TryLoadEntity(dbClient, runbookEntity);
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
		}

		/// <summary>
		/// Try to create a Runbook object from a given master job schema.
		/// </summary>
		/// <param name="masterJobSchema">Input variable <see cref="MasterJobSchema" />.</param>
		/// <param name="runbook">The Runbook object.</param>
		/// <returns>The result of the call.</returns>
		public static Result TryCreate(MasterJobSchema masterJobSchema, out Runbook runbook)
		{
			runbook = null;
			IDbClient dbClient = null;
			try
			{
				Result result;
				result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = TryCreate(dbClient, masterJobSchema, out runbook);
				}
				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Try to create a Runbook object from a given master job schema.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="masterJobSchema">Input variable <see cref="MasterJobSchema" />.</param>
		/// <param name="runbook">The Runbook object.</param>
		/// <returns>The result of the call.</returns>
		public static Result TryCreate(IDbClient dbClient, MasterJobSchema masterJobSchema, out Runbook runbook)
		{
			runbook = null;
			try
			{
				runbook = new Runbook(false);
				Result result;
				if ((result = runbook.TryLoadSchema(dbClient, masterJobSchema)))
				{
					result = new DataOKResult(1);
				}
				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
		}

		/// <summary>
		/// Loads a runbook object instance with the requested GUID.
		/// </summary>
		/// <param name="runbookID">The GUID of the runbook to load.</param>
		/// <param name="runbook">The runbook object instance to return.</param>
		/// <returns>The result of the call.</returns>
		public static Result TryLoad(Guid runbookID, out Runbook runbook)
		{
			runbook = null;
			IDbClient dbClient = null;
			try
			{
				Result result;
				result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = TryLoad(dbClient, runbookID, out runbook);
				}
				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Loads a runbook object instance with the requested GUID.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="runbookID">The GUID of the runbook to load.</param>
		/// <param name="runbook">The runbook object instance to return.</param>
		/// <returns>The result of the call.</returns>
		public static Result TryLoad(IDbClient dbClient, Guid runbookID, out Runbook runbook)
		{
			runbook = null;
			Result result;
			RunbookData runbookData;
			if ((result = RunbookDataAccess.TryGetData(dbClient, runbookID, out runbookData)).HasRecordsAffected)
			{
				result = TryCreate(dbClient, runbookData, out runbook);
			}
			return result;
		}

		/// <summary>
		/// Creates a Runbook instance from Master Job ID.
		/// </summary>
		/// <param name="masterJobID">The Master Job ID.</param>
		/// <param name="runbook">The runbook.</param>
		/// <returns>The Runbook instance.</returns>
		public static Result TryLoadFromSchema(Guid masterJobID, out Runbook runbook)
		{
			runbook = null;
			try
			{
				return TryLoadFromSchema(masterJobID, false, out runbook);
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
		}

		/// <summary>
		/// Creates a Runbook instance from Master Job ID.
		/// </summary>
		/// <param name="masterJobID">The Master Job ID.</param>
		/// <param name="history">If true, job will be fetched from joblogs.</param>
		/// <param name="runbook">The runbook.</param>
		/// <returns>The Runbook instance.</returns>
		public static Result TryLoadFromSchema(Guid masterJobID, bool history, out Runbook runbook)
		{
			runbook = null;
			IDbClient dbClient = null;
			try
			{
				Result result;
				result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = TryLoadFromSchema(dbClient, masterJobID, history, out runbook);
				}
				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Creates a Runbook instance from Master Job ID.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="runbookMasterJobId">The Master Job ID.</param>
		/// <param name="runbook">The runbook.</param>
		/// <returns>The Runbook instance.</returns>
		public static Result TryLoadFromSchema(IDbClient dbClient, Guid runbookMasterJobId, out Runbook runbook)
		{
			runbook = null;
			try
			{
				return TryLoadFromSchema(dbClient, runbookMasterJobId, false, out runbook);
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
		}

		/// <summary>
		/// Creates a Runbook instance from Master Job ID.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="runbookMasterJobId">The Master Job ID.</param>
		/// <param name="history">If true, job will be fetched from joblogs.</param>
		/// <param name="runbook">The runbook.</param>
		/// <returns>The Runbook instance.</returns>
		public static Result TryLoadFromSchema(IDbClient dbClient, Guid runbookMasterJobId, bool history, out Runbook runbook)
		{
			runbook = null;
			try
			{
				Result result;
				MasterJobSchema masterJobSchema;

				if (history)
				{
					result = MasterJobSchema.TryLoadFromHistory(dbClient, runbookMasterJobId, out masterJobSchema);
				}
				else
				{
					result = MasterJobSchema.TryLoad(dbClient, runbookMasterJobId, out masterJobSchema);
				}

				if (result.HasRecordsAffected)
				{
					if (masterJobSchema.IsRunbook)
					{
						result = TryCreate(dbClient, masterJobSchema, out runbook);
					}
					else
					{
						result = new FailedResult(string.Format(Language.ModuleNotFoundUsingMasterJobID, runbookMasterJobId.ToELROVANString()));
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
		}

		/// <summary>
		/// Creates a Runbook instance from a Master Job schema object.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="masterJobSchema">The MasterJobSchema object.</param>
		/// <param name="runbook">The runbook.</param>
		/// <returns>The runbook instance.</returns>
		public static Result TryLoadFromSchema(IDbClient dbClient, MasterJobSchema masterJobSchema, out Runbook runbook)
		{
			runbook = null;
			try
			{
				Result result;
				if (masterJobSchema != null && masterJobSchema.IsRunbook)
				{
					result = TryCreate(masterJobSchema, out runbook);
				}
				else
				{
					result = new DataOKResult(0); // return with no recordaffected
				}
				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
		}
		
		/// <summary>
		/// Loads a runbook instance with the definition contained in a runbook entity instance.
		/// </summary>
		/// <param name="runBookData">the RunbookData object instance to load the runbook instance from.</param>
		/// <returns>The result of the call.</returns>
		private Result TryLoadEntity(RunbookData runBookData)
		{
			IDbClient dbClient = null;
			try
			{
				Result result;
				result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = this.TryLoadEntity(dbClient, runBookData);
				}
				return result;
			}
			catch(Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Loads a runbook instance with the definition contained in a runbook entity instance.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="runBookData">the RunbookData object instance to load the runbook instance from.</param>
		/// <returns>The result of the call.</returns>
		private Result TryLoadEntity(IDbClient dbClient, RunbookData runBookData)
		{
			try
			{
				this.Entity = runBookData;
				if (runBookData != null)
				{
					this.Key = runBookData.Guid;
					this.Name = runBookData.Name;
					this.Description = runBookData.Description;

					if (runBookData.Properties?.DocumentElement != null)
					{
						XmlNode parameters = runBookData.Properties.DocumentElement.SelectSingleNode("rbparameters");
						if (parameters != null)
						{
							foreach (XmlNode parameter in parameters.ChildNodes)
							{
								this.AddParameter(parameter);
							}
						}

						XmlNode xmlJobs = runBookData.Properties.DocumentElement.SelectSingleNode("jobs");
						if (xmlJobs != null)
						{
							foreach (XmlNode xmlJob in xmlJobs.ChildNodes)
							{
								if (XmlOperations.GetBoolNodeValue(xmlJob, "deleted"))
								{
									continue;
								}

								Guid jobGuid = XmlOperations.GetGuidNodeValue(xmlJob, "guid");

								RunbookJob runbookJob;
								Result result = RunbookJob.TryLoadFromJob(dbClient, xmlJob, out runbookJob);
								if (!result)
								{
									return result;
								}
								else if (result.HasRecordsAffected)
								{
									// Load condition
									XmlNode xmlConditions = xmlJob.SelectSingleNode("conditions");
									Condition condition = null;
									if (xmlConditions != null)
									{
										foreach (XmlNode xmlCondition in xmlConditions.ChildNodes)
										{
											Guid conditionJobGuid = XmlOperations.GetGuidAttributeValue(xmlCondition, "guid");
											if (conditionJobGuid.Equals(jobGuid))
											{
												condition = new Condition(xmlCondition);
											}
										}
									}

									this.AddJob(runbookJob, condition);
								}								
							}
						}						
						this.LimitInvoke = XmlOperations.GetBoolNodeValue(runBookData.Properties.DocumentElement, "limitinvoke");
					}
					TaskEcosystem taskEcosystem = new TaskEcosystem();
					taskEcosystem.AddMember(this, ResolveOption.None);
				}
				return new DataOKResult(1);
			}
			catch(Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
		}

		/// <summary>
		/// Loads a runbook instance with the definition contained in a MasterJobSchema instance.
		/// </summary>
		/// <param name="masterJobSchema">The MasterJobSchema object instance to load the runbook instance from.</param>
		/// <returns>The result of the call.</returns>
		private Result TryLoadSchema(MasterJobSchema masterJobSchema)
		{
			IDbClient dbClient = null;
			try
			{
				Result result;
				result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = this.TryLoadSchema(dbClient, masterJobSchema);
				}
				return result;
			}
			catch(Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Loads a runbook instance with the definition contained in a MasterJobSchema instance.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="masterJobSchema">The MasterJobSchema object instance to load the runbook instance from.</param>
		/// <returns>The result of the call.</returns>
		private Result TryLoadSchema(IDbClient dbClient, MasterJobSchema masterJobSchema)
		{
			try
			{

				this.Entity = new RunbookData { Guid = masterJobSchema.ModuleId, Name = masterJobSchema.ModuleName, Description = masterJobSchema.Description, Enabled = masterJobSchema.Enabled, FolderGuid = Guid.Empty };
				this.Key = masterJobSchema.ModuleId;
				this.Name = masterJobSchema.ModuleName;
				this.Description = masterJobSchema.Description;
				this.ScheduleInParallel = masterJobSchema.ScheduleInParallel;

				if (masterJobSchema.Tasks != null && masterJobSchema.Tasks.DocumentElement != null)
				{
					XmlNode tasks = masterJobSchema.Tasks.DocumentElement;
					if (XmlOperations.AttributeExist(tasks, Language.Scheduler4RunbookAuthenticationTypeRoleName))
					{
						this.SchedulerInfo = new AuthorizationEntity();
						this.SchedulerInfo.AuthenticationType = XmlOperations.GetEnumAttributeValue(tasks, Language.Scheduler4RunbookAuthenticationTypeRoleName, AuthorizationEntity.AuthenticationTypes.None);
						var authType = this.SchedulerInfo.AuthenticationType;
						switch (authType)
						{
							case AuthorizationEntity.AuthenticationTypes.Windows:
							{
								this.SchedulerInfo.WindowsUser = new WindowsAccount(XmlOperations.GetAttributeValue(tasks, Language.Scheduler4RunbookWindowsUserRoleName), WindowsAccountType.Unknown);
								break;
							}
							case AuthorizationEntity.AuthenticationTypes.Wisdom:
							{
								this.SchedulerInfo.WisdomUser = XmlOperations.GetAttributeValue(tasks, Language.Scheduler4RunbookWisdomUserRoleName);
								break;
							}
							default:
							{
								break;
							}
						}
					}
					
					this.InputParameters = new JobInputParameterList();

					foreach (XmlNode parameter in tasks.ChildNodes)
					{
						if (!XmlOperations.GetBoolNodeValue(parameter, "deleted"))
						{
							XmlNodeList childParameter = parameter.SelectNodes("jobcontainer");
							if (childParameter != null)
							{
								foreach (XmlNode param in childParameter)
								{
									if (XmlOperations.GetAttributeValue(param, "type").Equals("RunbookParameterInput"))
									{
										this.AddParameter(param);
									}
									else
									{
										this.InputParameters.Add(CreateInputParameter(param));
									}
								}
							}
						}

						if (XmlOperations.GetBoolNodeValue(parameter, "deleted"))
						{
							continue;
						}

						Guid jobGuid = XmlOperations.GetGuidNodeValue(parameter, "guid");

						RunbookJob runbookJob;
						Result result = RunbookJob.TryLoadFromJob(dbClient, parameter, out runbookJob);
						if (!result)
						{
							return result;
						}
						else if (result.HasRecordsAffected)
						{
							// Load condition
							XmlNode xmlConditions = parameter.SelectSingleNode("conditions");
							Condition condition = null;
							if (xmlConditions != null)
							{
								foreach (XmlNode xmlCondition in xmlConditions.ChildNodes)
								{
									Guid conditionJobGuid = XmlOperations.GetGuidAttributeValue(xmlCondition, "guid");
									if (conditionJobGuid.Equals(jobGuid))
									{
										condition = new Condition(xmlCondition);
									}
								}
							}

							this.AddJob(runbookJob, condition);
						}
					}
					if (this.InputParameters.Count > 0)
					{
						TaskEcosystem taskEcosystem = new TaskEcosystem();
						taskEcosystem.AddMember(this, ResolveOption.None);
						taskEcosystem.ProcessInputParameters(this.InputParameters);
					}
				}

				return new DataOKResult(1);
			}
			catch(Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex); return result;
			}

		}

		/// <summary>
		/// Create Jobinput parameters.
		/// </summary>
		/// <param name="xmlParameter"> The xml parameter object instance to load the Runbook instance from.</param>
		/// <returns>The created JobInputParameter instance.</returns>
		private static JobInputParameter CreateInputParameter(XmlNode xmlParameter)
		{
			var inputParameter = new JobInputParameter
			{
				Identifier = Guid.NewGuid(), // Create new guid
				TaskContainerGuid = XmlOperations.GetGuidAttributeValue(xmlParameter, "guid"),
				Type = XmlOperations.GetAttributeValue(xmlParameter, "type").ToLower(),
				JobGuid = XmlOperations.GetGuidAttributeValue(xmlParameter, "jobguid"),
				JobName = XmlOperations.GetNodeValue(xmlParameter, "jobname")
			};
			var jobParameter = new JobParameter
			{
				Name = XmlOperations.GetNodeValue(xmlParameter, "name"),
				Type = XmlOperations.GetIntNodeValue(xmlParameter, "type"),
				Value1 = XmlOperations.GetNodeValue(xmlParameter, "value1"),
				Value2 = XmlOperations.GetNodeValue(xmlParameter, "value2"),
				Value3 = XmlOperations.GetNodeValue(xmlParameter, "value3"),
				TaskContainerGuid = XmlOperations.GetGuidNodeValue(xmlParameter, "jobcontainerguid").ToELROVANString(),
				TaskContainerType = XmlOperations.GetNodeValue(xmlParameter, "jobcontainertype")
			};
			if (jobParameter.Type == 5)
			{
				XmlAttribute secureAttribute = xmlParameter.SelectSingleNode("value1") == null ? null : xmlParameter.SelectSingleNode("value1").Attributes[XMLStandardAttributes.Secure];
				jobParameter.Value1Encrypted = secureAttribute == null || !secureAttribute.Value.Equals(XMLValues.LowerCaseTrue, StringComparison.OrdinalIgnoreCase);
			}

			inputParameter.JobParameters.Add(jobParameter);
			return inputParameter;
		}

		/// <summary>
		/// Try to get all runbook folders.
		/// </summary>
		/// <param name="folders">A list of all runbook folders</param>
		/// <returns>The result of the call.</returns>
		public new static Result TryGetFolders(out List<FolderEntity> folders)
		{
			return AbstractTaskSystemContainer.TryGetFolders(FolderType.Runbooks, out folders);
		}

		/// <summary>
		/// Try to get all runbook folders.
		/// </summary>
		/// <param name="dbClient">Input variable <see cref="IDbClient" />.</param>
		/// <param name="folders">A list of all runbook folders</param>
		/// <returns>The result of the call.</returns>
		public new static Result TryGetFolders(IDbClient dbClient, out List<FolderEntity> folders)
		{
			return AbstractTaskSystemContainer.TryGetFolders(dbClient, FolderType.Runbooks, out folders);
		}

		/// <summary>
		/// Add a child runbook job instance to this runbook.
		/// </summary>
		/// <param name="job">The child runbook job instance.</param>
		/// <param name="condition">The condition that determines whether the job should be executed or not.</param>
		public void AddJob(RunbookJob job, Condition condition)
		{
			this.Members.Add(job, job.JobGuid, job.JobName, condition);
		}

		/// <summary>
		/// Gets a job instance at a specific sequence order position in the job collection of this runbook.
		/// </summary>
		/// <param name="jobIndex">The sequence order position in the collection to get the job instance from.</param>
		/// <returns>The job that was requested.</returns>
		public RunbookJob GetJobAtIndex(int jobIndex)
		{
			var count = -1;
			foreach (RunbookJob job in this.Jobs)
			{
				if (++count == jobIndex)
				{
					return job;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the runbook jobs.
		/// </summary>
		/// <value>The runbook jobs.</value>
		public IEnumerable<RunbookJob> Jobs
		{
			get
			{
				foreach (ITaskSystemMember taskSystemMember in this.Members)
				{
					RunbookJob runbookJob = taskSystemMember as RunbookJob;

					if (runbookJob == null) continue;
					
					yield return runbookJob;
				}
			}
		}

		/// <summary>
		/// Gets the runbook guid.
		/// </summary>
		/// <value>The runbook guid.</value>
		public override Guid JobGuid
		{
			get
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Gets the runbook name.
		/// </summary>
		/// <value>The runbook name.</value>
		public override string JobName
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the runbook guid.
		/// </summary>
		/// <value>The runbook guid.</value>
		public override Guid RowGuid
		{
			get
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Gets scheduler info from current runbook settings.
		/// </summary>
		public bool GetSchedulerInfo(out AuthorizationEntity.AuthenticationTypes authenticationType, out string username, out bool canEnforceEnhancedSecurity)
		{
			// Initial
			authenticationType = AuthorizationEntity.AuthenticationTypes.Local;
			username = string.Empty;
			canEnforceEnhancedSecurity = false;

			if (this.SchedulerInfo == null)
			{
				return true; // No need to enforce if no username and password
			}
			canEnforceEnhancedSecurity = true;
			authenticationType = this.SchedulerInfo.AuthenticationType;

			switch (authenticationType)
			{
				case AuthorizationEntity.AuthenticationTypes.Windows:
				{
					username = this.SchedulerInfo.WindowsUser.Name;
					break;
				}
				case AuthorizationEntity.AuthenticationTypes.Wisdom:
				{
					username = this.SchedulerInfo.WisdomUser;
					break;
				}
				default:
				{
					break;
				}
			}
			return true; // we are done here
		}
	}
}
