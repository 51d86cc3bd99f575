namespace ELROVAN.AutomationManager.ObjectModel.Components
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Xml;
	using GalvoMex;
	using GalvoMex.DataAccess;
	using ELROVAN.DataAccess;
	using ELROVAN.DataAccess.DbClient;
	using ELROVAN.AutomationManager.DataAccess.Components;
	using ELROVAN.AutomationManager.DataAccess.Common;
	using ELROVAN.AutomationManager.DataAccess.Jobs;
	using ELROVAN.AutomationManager.Entities.Components;
	using ELROVAN.AutomationManager.Entities.Identification;
	using ELROVAN.AutomationManager.Enums;
	using ELROVAN.AutomationManager.ObjectModel.Auditing;
	using ELROVAN.AutomationManager.ObjectModel.Identification;

	public class Agent : AutomationComponent, IAgentMetaData, IMetaData, ITeamMember
	{
		#region Properties

		public Guid Id
		{
			get { return this.AgentId; }
		}

		public Guid AgentId
		{
			get { return this.ID.ComponentID; }
		}

		public AgentBaseEntity Entity { get; private set; }

		protected override ComponentType ComponentType
		{
			get { return ComponentType.Agent; }
		}

		public string AgentBoundary { get; private set; }
		
		public Guid MemberID
		{
			get { return this.AgentId; }
		}

		public string Name => this.Entity.Name;

		public string Description => string.Empty;

		public bool IsTeam => false;

		public bool IsLicensed => this.Entity.IsLicensed;

		#endregion

		#region Member

		public Core.Result TryGetMembers(out MemberList members)
		{
			members = new MemberList();
			return new DataOKResult(members.Count);
		}

		public Core.Result TryGetMembers(IDbClient dbClient, out MemberList members)
		{
			members = new MemberList();
			return new DataOKResult(members.Count);
		}

		public Core.Result TryGetResultingAgents(out MemberList members)
		{
			members = new MemberList();
			return new DataOKResult(members.Count);
		}

		#endregion

		#region Constructors

		public Agent(Guid agentId, string agentName, bool isLicensed, int wtcOffSet, int status)
		{
			this.Entity = new AgentBaseEntity(agentId, agentName, isLicensed, wtcOffSet, status);
			var identityWrapper = new IdentityWrapperProvider(new IdentityInfo { ComponentId = agentId });
			var databaseProvider = new DatabaseIdentityProvider(this.Name, this.AgentBoundary, this.Entity.ComponentType.ToString());
			this.ID = new ComponentIdentity(identityWrapper, databaseProvider);
			this.AgentBoundary = string.Empty;
		}

		public Agent(IdentityInfo agentIdentity, string agentName, bool isLicensed, int wtcOffSet, int status)
		{
			this.Entity = new AgentBaseEntity(agentIdentity, agentName, isLicensed, wtcOffSet, status);
			var identityWrapper = new IdentityWrapperProvider(agentIdentity);
			var databaseProvider = new DatabaseIdentityProvider(this.Name, this.AgentBoundary, this.Entity.ComponentType.ToString());
			this.ID = new ComponentIdentity(identityWrapper, databaseProvider);
			this.AgentBoundary = string.Empty;
		}

		/// <summary>
		/// Create agent object from an agent entity
		/// </summary>
		/// <param name="agentEntity">Agent entity</param>
		public Agent(AgentBaseEntity agentEntity)
			: this(agentEntity.IdentityInfo, agentEntity.Name, agentEntity.IsLicensed, agentEntity.WTCOffset,
				agentEntity.Status)
		{
		}

		#endregion

		#region Overriden members

		public override string ToString()
		{
			return $"Agent(Name=\"{this.Name}\", ID={this.AgentId.ToELROVANString()})";
		}

		#endregion

		#region General static methods

		/// <summary>
		/// Tries to retrieve particular agent
		/// </summary>
		/// <param name="agentId">ID of the agent to retrieve</param>
		/// <param name="agent">agent if successfully retrieved</param>
		/// <returns>Result object</returns>
		public static Core.Result TryLoad(Guid agentId, out Agent agent)
		{
			agent = null;
			IDbClient dbClient = null;
			try
			{
				var result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = Agent.TryLoad(dbClient, agentId, out agent);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Tries to retrieve particular agent
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="agentId">ID of the agent to retrieve</param>
		/// <param name="agent">agent if successfully retrieved</param>
		/// <returns>Result object</returns>
		public static Core.Result TryLoad(IDbClient dbClient, Guid agentId, out Agent agent)
		{
			agent = null;
			AgentBaseEntity agentEntity;
			var result = AgentDataAccess.TryGetData(dbClient, agentId, out agentEntity);
			if (result.HasRecordsAffected && agentEntity != null)
			{
				agent = new Agent(agentEntity);
			}

			return result;
		}

		/// <summary>
		/// Returns all agents present in system.
		/// </summary>
		/// <param name="agents">Agent list</param>
		/// <returns>Result object</returns>
		public static Core.Result TryLoadAll(out AgentMemberList agents)
		{
			return Agent.TryLoadByNameFilter(string.Empty, out agents);
		}

		/// <summary>
		/// Returns all agents present in system.
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations </param>
		/// <param name="agents">Agent list</param>
		/// <returns>Result object</returns>
		public static Core.Result TryLoadAll(IDbClient dbClient, out AgentMemberList agents)
		{
			return Agent.TryLoadByNameFilter(dbClient, string.Empty, out agents);
		}

		/// <summary>
		/// Returns list of agents present in system filtered by name.
		/// </summary>
		/// <param name="nameFilter">Name filter for agents</param>
		/// <param name="agents">Agent list</param>
		/// <returns>Result object</returns>
		public static Core.Result TryLoadByNameFilter(string nameFilter, out AgentMemberList agents)
		{
			agents = null;
			IDbClient dbClient = null;
			try
			{
				var result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = Agent.TryLoadByNameFilter(dbClient, nameFilter, out agents);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Returns list of agents present in system filtered by name.
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="nameFilter">Name filter for agents</param>
		/// <param name="agents">Agent list</param>
		/// <returns>Result object</returns>
		public static Core.Result TryLoadByNameFilter(IDbClient dbClient, string nameFilter, out AgentMemberList agents)
		{
			agents = null;
			IEnumerable<AgentBaseEntity> entityList;
			var result = AgentDataAccess.TryGetListByNameFilter(dbClient, nameFilter, out entityList);
			if (result)
			{
				agents = new AgentMemberList();
				foreach (var item in entityList)
				{
					var agent = new Agent(item.IdentityInfo.ComponentId, item.Name, item.IsLicensed, item.WTCOffset,
						item.Status);
					agents.Add(agent);
				}
			}

			return result;
		}

		#endregion

		#region Info methods

		/// <summary>
		/// Tries to check whether agent is online.
		/// </summary>
		/// <param name="isOnline">Information concerning agent is online</param>
		/// <returns>Result object</returns>
		public Core.Result TryCheckIsOnline(out bool isOnline)
		{
			isOnline = false;
			IDbClient dbClient = null;
			try
			{
				var result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = this.TryCheckIsOnline(dbClient, out isOnline);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Tries to check whether agent is online.
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="isOnline">Information concerning agent is online</param>
		/// <returns>Result object</returns>
		public Core.Result TryCheckIsOnline(IDbClient dbClient, out bool isOnline)
		{
			isOnline = false;
			try
			{
				AgentBaseEntity agentEntity;
				var result = AgentDataAccess.TryGetData(dbClient, this.AgentId, out agentEntity);
				if (result.HasRecordsAffected)
				{
					this.Entity.Name = agentEntity.Name;
					this.Entity.WTCOffset = agentEntity.WTCOffset;
					isOnline = (agentEntity.Status > 0);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
		}

		/// <summary>
		/// Tries to get state of the agent.
		/// </summary>
		/// <param name="state">Information concerning state of the agent</param>
		/// <returns>Result object</returns>
		public Core.Result TryGetState(out ClientStateType state)
		{
			state = ClientStateType.Offline;
			IDbClient dbClient = null;
			try
			{
				var result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = this.TryGetState(dbClient, out state);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Tries to get state of the agent.
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="state">Information concerning state of the agent</param>
		/// <returns>Result object</returns>
		public Core.Result TryGetState(IDbClient dbClient, out ClientStateType state)
		{
			state = ClientStateType.Offline;
			Result result;
			try
			{
				bool isOnline;
				result = this.TryCheckIsOnline(dbClient, out isOnline);
				if (result.HasRecordsAffected && isOnline)
				{
					int numActiveJobs;
					result = JobsDataAccess.TryCountActiveJobs(dbClient, this.AgentId, out numActiveJobs);
					if (result)
					{
						state = (numActiveJobs > 0 ? ClientStateType.Busy : ClientStateType.Online);
						result = new DataOKResult(1);
					}
				}
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		/// <summary>
		/// Tries to get availability state of the agent including also agents with status of
		/// busy with scheduled success jobs without time delay.
		/// </summary>
		/// <param name="state">Information concerning state of the agent</param>
		/// <returns>Result object</returns>
		public Core.Result TryGetAvailabilityState(IDbClient dbClient, out ClientStateType state)
		{
			state = ClientStateType.Offline;
			Result result;
			try
			{
				bool isOnline;
				result = this.TryCheckIsOnline(dbClient, out isOnline);
				if (result.HasRecordsAffected && isOnline)
				{
					int numActiveJobs;
					result = JobsDataAccess.TryCountActiveJobsInclScheduledNow(dbClient, this.AgentId, out numActiveJobs);
					if (result)
					{
						state = (numActiveJobs > 0 ? ClientStateType.Busy : ClientStateType.Online);
						result = new DataOKResult(1);
					}
				}
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		/// <summary>
		/// Tries to get agent's boundary
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <returns>Result object</returns>
		public Core.Result TryGetBoundary(IDbClient dbClient)
		{
			this.AgentBoundary = string.Empty;

			try
			{
				string boundary;
				var result = AgentDataAccess.TryGetBoundary(dbClient, this.AgentId, out boundary);
				if (result.HasRecordsAffected)
				{
					this.AgentBoundary = boundary;
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
		}

		#endregion

		#region IAuditable members

		public override Core.Result TryAudit(IDbClient dbClient, AuditAction auditAction, string actionDescription,
			string actionObject)
		{
			return Auditor.TryAudit(dbClient, AuditClass.AgentComponent, this.AgentId.ToELROVANString(), this.Name,
				auditAction, actionDescription, actionObject);
		}

		#endregion

		#region Logov methods

		/// <summary>
		/// Tries to log off the agent.
		/// </summary>
		/// <param name="agentId">ID of the agent to be logged out</param>
		/// <param name="agentName">Name of the agent to be logged out</param>
		/// <param name="dispatcherId">ID of the dispatcher</param>
		/// <returns>Result object</returns>
		public static Core.Result TryLogOff(Guid agentId, string agentName, Guid dispatcherId)
		{
			IDbClient dbClient = null;
			try
			{
				Core.Result result;
				if (agentId.IsValid())
				{
					result = Datastore.ClientPool.TryGetClient(out dbClient);
					if (result)
					{
						result = Agent.TryLogOff(dbClient, agentId, agentName, dispatcherId);
					}
				}
				else
				{
					result = new DataOKResult(0);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Tries to log off the agent.
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="agentId">ID of the agent to be logged out</param>
		/// <param name="agentName">Name of the agent to be logged out</param>
		/// <param name="dispatcherId">ID of the dispatcher</param>
		/// <returns>Result object</returns>
		public static Core.Result TryLogOff(IDbClient dbClient, Guid agentId, string agentName, Guid dispatcherId)
		{
			Core.Result result;
			try
			{
				if (agentId.IsValid())
				{
					result = AgentDataAccess.TryLogOff(dbClient, agentId);
					if (result.HasRecordsAffected)
					{
						Auditor.TryAudit(dbClient, AuditClass.AgentComponent, agentId.ToELROVANString(), agentName,
							AuditAction.Logoff, string.Empty, dispatcherId.ToELROVANString());
					}
				}
				else
				{
					result = new DataOKResult(0);
				}
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		#endregion

		#region Team relations

		/// <summary>
		/// Returns teams that contains particular agent.
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="agentId">ID of the agent</param>
		/// <param name="teams">Teams containing the agent</param>
		/// <returns>Result object</returns>
		public static Core.Result TryGetTeams(IDbClient dbClient, Guid agentId, out List<Team> teams)
		{
			teams = null;
			try
			{
				List<TeamEntity> entities;
				var result = AgentDataAccess.TryGetTeams(dbClient, agentId, out entities);
				if (result)
				{
					teams = entities.Select(
						(TeamEntity teamEntity) => {
							return new Team(teamEntity);
						}).ToList();

					result = new DataOKResult(teams.Count);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
		}

		/// <summary>
		/// Returns the primary team the agent belongs to
		/// </summary>
		/// <param name="primaryTeam">The primary team</param>
		/// <returns>Result object</returns>
		public Core.Result TryGetPrimaryTeam(out Team primaryTeam)
		{
			return Agent.TryGetPrimaryTeam(this.AgentId, out primaryTeam);
		}

		/// <summary>
		/// Returns the primary team the agent belongs to
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="primaryTeam">The primary team</param>
		/// <returns>Result object</returns>
		public Core.Result TryGetPrimaryTeam(IDbClient dbClient, out Team primaryTeam)
		{
			return Agent.TryGetPrimaryTeam(dbClient, this.AgentId, out primaryTeam);
		}

		/// <summary>
		/// Returns the primary team the agent belongs with particular ID.
		/// </summary>
		/// <param name="agentId">ID of the agent</param>
		/// <param name="primaryTeam">The primary team</param>
		/// <returns>Result object</returns>
		public static Core.Result TryGetPrimaryTeam(Guid agentId, out Team primaryTeam)
		{
			primaryTeam = null;
			IDbClient dbClient = null;
			try
			{
				var result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = Agent.TryGetPrimaryTeam(dbClient, agentId, out primaryTeam);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Returns the primary team the agent belongs with particular ID.
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="agentId">ID of the agent</param>
		/// <param name="team">The primary team</param>
		/// <returns>Result object</returns>
		public static Core.Result TryGetPrimaryTeam(IDbClient dbClient, Guid agentId, out Team team)
		{
			if (dbClient == null)
			{
				throw new ArgumentNullException(nameof(dbClient));
			}

			team = null;

			Core.Result result;
			var teamDataReader = default(IDataReader);
			try
			{
				Guid primaryTeameGuid;
				result = AgentDataAccess.TryGetPrimaryTeamId(dbClient, agentId, out primaryTeameGuid);
				if (result.HasRecordsAffected)
				{
					if (primaryTeameGuid.IsValid())
					{
						result = Team.TryLoad(dbClient, primaryTeameGuid, out team);
					}
					else
					{
						result = new DataOKResult(0);
					}
				}
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}
			finally
			{
				dbClient.CloseReader(ref teamDataReader);
			}

			return result;
		}

		/// <summary>
        /// Tries to sets primary team of agent
		/// </summary>
        /// <param name="newTeam">Primary team of agent</param>
		/// <returns>Result object</returns>
		public Core.Result TrySetPrimaryTeam(ITeamMetaData newTeam)
		{
			if (newTeam == null)
			{
				throw new ArgumentNullException(nameof(newTeam));
			}

			IDbClient dbClient = null;
			try
			{
				var result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = this.TrySetPrimaryTeam(dbClient, newTeam);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Tries to sets primary teams of agent
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="team">Primary team of agent</param>
		/// <returns>Result object</returns>
		public Core.Result TrySetPrimaryTeam(IDbClient dbClient, ITeamMetaData team)
		{
			if (dbClient == null)
			{
				throw new ArgumentNullException(nameof(dbClient));
			}

			try
			{
				if (this.AgentId.IsValid() && team.Id.IsValid())
				{
					// Get current primary team to be able to update and audit it properly
					Team currentPrimaryTeam;
					var result = TryGetPrimaryTeam(dbClient, this.AgentId, out currentPrimaryTeam);
					if (!result)
					{
						return result;
					}

					if (currentPrimaryTeam == null || !currentPrimaryTeam.TeamId.Equals(team.Id))
					{

						result = AgentDataAccess.TrySetPrimaryTeam(dbClient, this.AgentId, team.Id);
						if (!result.HasRecordsAffected)
						{
							return result;
						}

						// Update trigger
						SettingDataAccess.TryUpdateTrigger(dbClient, SettingType.AGENTPRIMARYTEAMCHANGEGUID);
						if (string.IsNullOrEmpty(this.Name))
						{
							IAgentMetaData agent;
							if (AgentDataAccess.TryGetMetaData(dbClient, this.AgentId, out agent).HasRecordsAffected)
							{
								this.Entity.Name = agent.Name;
							}
						}

						// Audit for previous primary team and for the new one
						if (currentPrimaryTeam != null)
						{
							if (currentPrimaryTeam.TeamId.IsValid())
							{
								Auditor.TryAudit(dbClient, AuditClass.Team, currentPrimaryTeam.TeamId,
									currentPrimaryTeam.Name, AuditAction.PrimaryTeamChanged,
									$"Removed primary team relationship with \"{this.Name}\"", this.AgentId.ToELROVANString());
							}
						}
						Auditor.TryAudit(dbClient, AuditClass.Team, team.Id, team.Name, AuditAction.PrimaryTeamChanged,
							$"Added primary team relationship with \"{this.Name}\"", this.AgentId.ToELROVANString());
						// Audit agent
						this.TryAudit(dbClient, AuditAction.PrimaryTeamChanged,
							$"Added primary team relationship with \"{team.Name}\"", team.Id.ToELROVANString());
						return result;
					}
					else
					{
						return new DataOKResult(0);
					}
				}
				else
				{
					return new DataOKResult(0);
				}
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
		}

		/// <summary>
		/// Tries to clear primary team of agent
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="currentPrimaryTeam">Current primary team of agent</param>
		/// <returns>Result object</returns>
		public Core.Result TryClearPrimaryTeam(IDbClient dbClient, ITeamMetaData currentPrimaryTeam)
		{
			if (dbClient == null)
			{
				throw new ArgumentNullException(nameof(dbClient));
			}

			if (currentPrimaryTeam == null)
			{
				throw new ArgumentNullException(nameof(currentPrimaryTeam));
			}

			try
			{
				if (this.AgentId.IsValid() && currentPrimaryTeam.Id.IsValid())
				{
					var result = AgentDataAccess.TryClearPrimaryTeam(dbClient, this.AgentId, currentPrimaryTeam.Id);
					if (result.HasRecordsAffected)
					{
						// Update trigger
						SettingDataAccess.TryUpdateTrigger(dbClient, SettingType.AGENTPRIMARYTEAMCHANGEGUID);
						if (string.IsNullOrEmpty(this.Name))
						{
							IAgentMetaData agent;
							if (AgentDataAccess.TryGetMetaData(dbClient, this.AgentId, out agent).HasRecordsAffected)
							{
								this.Entity.Name = agent.Name;
							}
						}

						// Audit for previous primary team
						Auditor.TryAudit(dbClient, AuditClass.Team, currentPrimaryTeam.Id, currentPrimaryTeam.Name,
							AuditAction.PrimaryTeamChanged, $"Removed primary team relationship with \"{this.Name}\"",
							this.AgentId.ToELROVANString());
						// Audit agent
						this.TryAudit(dbClient, AuditAction.PrimaryTeamChanged,
							$"Removed primary team relationship with \"{currentPrimaryTeam.Name}\"",
							currentPrimaryTeam.Id.ToELROVANString());
					}

					return result;
				}
				else
				{
					return new DataOKResult(0);
				}
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
		}

		#endregion

		#region Tunneling

		/// <summary>
		/// Tries to start the Remote Control tunnel between the server and the agent.
		/// </summary>
		/// <param name="agentId">ID of the agent whose machine is to be remote controlled </param>
		/// <param name="tunnelInfo">Tunnel configuration string</param>
		/// <returns>Result object</returns>
		public Core.Result TryStartTunnel(Guid agentId, out string tunnelInfo)
		{
			tunnelInfo = "0:0";

			IDbClient dbClient = null;
			try
			{
				var result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = SettingDataAccess.TryStartTunnelForAgent(dbClient, agentId, out tunnelInfo);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		#endregion

		#region Logging agents' users

		/// <summary>
		/// Set information about logged on user to this agent asynchronously
		/// </summary>
		/// <param name="isLoggedOn">True if user is logged on; False if user is logged out</param>
		/// <param name="utcDateTime">Date in UTC format when the message was received</param>
		/// <returns>Result object</returns>
		public Core.Result TrySetLoggedOnUser(bool isLoggedOn, DateTime utcDateTime)
		{
			return Agent.TrySetLoggedOnUser(this.AgentId, isLoggedOn, string.Empty, utcDateTime);
		}

		/// <summary>
		/// Set information about logged on user to this agent synchronously
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="isLoggedOn">True if user is logged on; False if user is logged out</param>
		/// <param name="utcDateTime">Date in UTC format when the message was received</param>
		/// <returns>Result object</returns>
		public Core.Result TrySetLoggedOnUser(IDbClient dbClient, bool isLoggedOn, DateTime utcDateTime)
		{
			return Agent.TrySetLoggedOnUser(dbClient, this.AgentId, isLoggedOn, string.Empty, utcDateTime);
		}

		/// <summary>
		/// Set information about logged on user to this agent asynchronously
		/// </summary>
		/// <param name="isLoggedOn">True if user is logged on; False if user is logged out</param>
		/// <param name="userName">Name of the logged on user</param>
		/// <param name="utcDateTime">Date in UTC format when the message was received</param>
		/// <returns>Result object</returns>
		public static Core.Result TrySetLoggedOnUser(Guid agentId, bool isLoggedOn, string userName,
			DateTime utcDateTime)
		{
			IDbClient dbClient = null;
			try
			{
				var result = Datastore.ClientPool.TryGetClient(out dbClient);
				if (result)
				{
					result = Agent.TrySetLoggedOnUser(dbClient, agentId, isLoggedOn, userName, utcDateTime);
				}

				return result;
			}
			catch (Exception ex)
			{
				var result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
				return result;
			}
			finally
			{
				Datastore.ClientPool.ReturnClient(ref dbClient);
			}
		}

		/// <summary>
		/// Set information about the logged on user
		/// </summary>
		/// <param name="dbClient">Instance of Db client used for database operations</param>
		/// <param name="isLoggedOn">True if user is logged on; False if user is logged out</param>
		/// <param name="userName">Name of the logged on user</param>
		/// <param name="utcDateTime">Date in UTC format when the message was received</param>
		/// <returns>Result object</returns>
		public static Core.Result TrySetLoggedOnUser(IDbClient dbClient, Guid agentId, bool isLoggedOn, string userName,
			DateTime utcDateTime)
		{
			Core.Result result;
			try
			{
				AutomationManager.Entities.Setting setting;
				result = SettingDataAccess.TryGetSetting(dbClient, SettingType.AGENTLASTKNOWNCONSOLEUSER, agentId, true,
					out setting);
				if (result)
				{
					XmlDocument doc = null;
					if (result.HasRecordsAffected)
					{
						if (string.IsNullOrEmpty(userName))
						{
							userName = setting.Value;
							userName = userName.Length > 2 ? userName.Substring(2) : "";
						}

						doc = XmlOperations.CreateDocument(setting.Data1, XmlEncodingType.UTF_16);
					}

					if (doc == null)
					{
						doc = XmlOperations.CreateDocument("<ExecutionInfo></ExecutionInfo>", XmlEncodingType.UTF_16);
					}

					XmlOperations.SetDateTimeNodeValue(doc.DocumentElement, "ExecutionDateUTC", utcDateTime);

					var value = string.Format("{0}:{1}", (isLoggedOn ? "1" : "0"), userName);
					result = SettingDataAccess.TrySaveSetting(dbClient, SettingType.AGENTLASTKNOWNCONSOLEUSER, value, doc,
						agentId);
				}
			}
			catch (Exception ex)
			{
				result = new FailedResult(ex);
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		#endregion
	}
}
