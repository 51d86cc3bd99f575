/*
 * Adds or removes a team member, audits the change, keeps an agent's primary team in step, and
 * then walks up through parent teams scheduling each team's configured add or remove job. Public
 * calls come in pairs: one overload borrows a database client from ClientPool and hands it back in
 * a finally block, and the other does the work on a client the caller supplies. Propagation starts
 * at the team that changed and recurses into its parents. A list of team ids already on the
 * current path is carried upward, so no team is processed twice along one path. Team properties
 * are loaded against global properties taken from the shared cache.
 */
using System;
using System.Collections.Generic;

using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Auditing;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using ELROVAN.AutomationManager.Workflows.Schedulers;
using ELROVAN.AutomationManager.Workflows.TransactionHandlers.Core;
using GalvoMex;
using GalvoMex.DataAccess;
using ELROVAN.DataAccess.DbClient;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.AutomationManager.Cache;
namespace ELROVAN.AutomationManager.Workflows
{
    /// <summary>
    /// Stateless static class. Every method threads the same IDbClient through all of its data
    /// access, auditing and job scheduling, so the whole change runs on one connection.
    /// </summary>
    public static class TeamWorkflows
    {
        #region TrySet methods

        /// <summary>
        /// Pooled-client entry point for adding or updating a membership. Any exception thrown by
        /// the worker overload, including its ArgumentNullException, is caught here and becomes a
        /// FailedResult.
        /// </summary>
        public static Result TrySetMember(TeamEntity team, ITeamMember member, bool isExplicitMember, bool setPrimary = false)
        {
            var result = default(Result);
            var dbClient = default(IDbClient);
            try
            {
                // Result converts to a boolean. If no client can be obtained, the acquisition
                // result is returned as it is and no membership work runs.
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TrySetMember(dbClient, team, member, isExplicitMember, setPrimary);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // Runs whether acquisition succeeded or not, so the client goes back to the pool
                // even when an exception was thrown.
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// A null client throws instead of returning a failed result. Unlike the removal overload,
        /// this method has no catch of its own, so exceptions reach the caller.
        /// </summary>
        public static Result TrySetMember(IDbClient dbClient, TeamEntity team, ITeamMember member, bool isExplicitMember, bool setPrimary)
        {
            if (dbClient == null) { throw new ArgumentNullException(nameof(dbClient)); }

            bool membershipIsNew;
            // Everything after this is gated on affected records. If the data layer reports none,
            // its result is returned unchanged, with no audit, no primary-team change and no jobs.
            var result = TeamMembersDataAccess.TrySetTeamMember(dbClient, team.Id, member.MemberID, member.IsTeam, isExplicitMember, out membershipIsNew);
            if (result.HasRecordsAffected)
            {
                if (membershipIsNew)
                {
                    // Only a brand-new membership is audited. Rewriting an existing row, for
                    // example to change the explicit flag, leaves no audit entry.
                    Auditor.TryAudit(dbClient, AuditClass.Team, team.Id, team.Name, AuditAction.EditDetails,
                        string.Format(Messages.TeamMemberAdded, member.Name), member.MemberID.ToELROVANString());
                }
                if (member.IsTeam == false)
                {
                    var agent = member as Agent;
                    if (agent != null)
                    {
                        // && binds tighter than ||, so this reads (AutoSetAsPrimary && new
                        // membership) || setPrimary. For example, setPrimary = true on an existing
                        // membership still sets the primary team. AutoSetAsPrimary only acts on
                        // new memberships.
                        if (team.AutoSetAsPrimary && membershipIsNew || setPrimary)
                        {
                            // The primary-team result replaces the set result. If it fails, the
                            // propagation and normalization steps below are skipped, and that
                            // failure is returned.
                            result = agent.TrySetPrimaryTeam(dbClient, team);
                        }
                    }
                }
                // Jobs are propagated only for new memberships, and only while every earlier step
                // has succeeded.
                if (membershipIsNew && result)
                {
                    ELROVANDiagnostics.Trace(string.Format("ServerTrace: (TrySetMember) {0}", team.Name));
                    result = TryProcessDirectNewMember(dbClient, team, member);
                    ELROVANDiagnostics.Trace(string.Format("ServerTrace: (TrySetMember) {0}", team.Name));
                }
                if (result)
                {
                    // A successful result that reports no affected records is replaced by
                    // DataOKResult(1). For example, if propagation returns DataOKResult(0) because
                    // the team is disabled, the caller still sees one record affected, for the
                    // membership write itself.
                    if (result.HasRecordsAffected == false) { result = new DataOKResult(1); }
                }
            }

            return result;
        }
        #endregion

        #region TryRemove methods
        /// <summary>
        /// Pooled-client entry point for removal. processChanges is passed through and decides
        /// whether remove jobs are scheduled up the hierarchy.
        /// </summary>
        public static Result TryRemoveTeamMember(TeamEntity team, ITeamMember member, bool processChanges)
        {
            var result = default(Result);
            var dbClient = default(IDbClient);
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryRemoveTeamMember(dbClient, team, member, processChanges);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                ClientPool.ReturnClient(ref dbClient);
            }

            return result;
        }

        /// <summary>
        /// Catches its own exceptions, so apart from the ArgumentNullException thrown before the
        /// try block, failures come back as FailedResult.
        /// </summary>
        public static Result TryRemoveTeamMember(IDbClient dbClient, TeamEntity team, ITeamMember member, bool processChanges)
        {
            if (dbClient == null) { throw new ArgumentNullException(nameof(dbClient)); }

            Result result;
            try
            {
                // If no membership row was removed, the data-access result is returned and nothing
                // else happens.
                result = TeamMembersDataAccess.TryRemoveTeamMember(dbClient, team.Id, member.MemberID);
                if (result.HasRecordsAffected)
                {
                    // Every removal that affected records is audited, whatever processChanges is.
                    Auditor.TryAudit(dbClient, AuditClass.Team, team.Id, team.Name, AuditAction.EditDetails,
                        string.Format(Messages.TeamMemberRemoved, member.Name), member.MemberID.ToELROVANString());
                    if (member.IsTeam == false)
                    {
                        var agent = member as Agent;
                        if (agent != null)
                        {
                            // Called for each removed member that is an Agent. Its result replaces
                            // the removal result and gates everything after it.
                            result = agent.TryClearPrimaryTeam(dbClient, team);
                        }
                    }

                    if (result)
                    {
                        // With processChanges false, the row is removed, audited and the primary
                        // team handled, but no remove jobs are scheduled.
                        if (processChanges)
                        {
                            ELROVANDiagnostics.Trace(string.Format("ServerTrace: (TryRemoveTeamMember) {0}", team.Name));
                            result = TryProcessDirectRemovedMember(dbClient, team, member);
                            ELROVANDiagnostics.Trace(string.Format("ServerTrace: (TryRemoveTeamMember) {0}", team.Name));
                        }
                    }

                    if (result)
                    {
                        // Same normalization as in TrySetMember: a success with no affected
                        // records becomes DataOKResult(1).
                        if (result.HasRecordsAffected == false) { result = new DataOKResult(1); }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }
        #endregion

        #region TryProcessNewMember
        // We have added a member to this team, so we need to iterarte over
        // all of our parent teams and determine if this team membership will
        // affect any of them
        static Result TryProcessDirectNewMember(IDbClient dbClient, TeamEntity team, ITeamMember newMember)
        {
            var excludeTeams = default(List<Guid>);
            var parentTeams = default(List<TeamEntity>);
            var result = default(Result);
            try
            {
                bool membershipIsNew;
                // Propagation continues only when this check succeeds and sets its out flag to
                // false. When the flag is true, the check's own result is returned and no job is
                // scheduled anywhere.
                result = TeamMembership.TryIsMemberOfChildTeams(dbClient, team.Id, newMember.MemberID, out membershipIsNew);
                if (result && membershipIsNew == false)
                {
                    // The job runs for the team that changed before any parent is looked at. If
                    // scheduling fails, parents are never visited.
                    result = TryScheduleAddMemberJob(dbClient, team, newMember);
                    if (result)
                    {
                        result = TeamDataAccess.TryGetParentTeams(dbClient, team.Id, out parentTeams);
                        // Here the parent lookup is gated on the result being true, while the
                        // indirect and removal paths test HasRecordsAffected.
                        if (result && parentTeams.Count > 0)
                        {
                            // Seeded with the changed team, so the recursion never comes back into
                            // it through a parent.
                            excludeTeams = new List<Guid> { team.Id };
                            foreach (var parentTeam in parentTeams)
                            {
                                result = TryProcessInDirectNewMember(dbClient, parentTeam, newMember, excludeTeams);
                                // The first failing parent stops the loop. Parents not yet visited
                                // are skipped, and the failure is returned.
                                if (result == false) { break; }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        // One our parent teams', parent teams, (or great grandparent teams)
        // has had a new member added.
        static Result TryProcessInDirectNewMember(IDbClient dbClient, TeamEntity team, ITeamMember newMember, List<Guid> excludeTeams)
        {
            // A team already on the current path returns success at once. Because of this, a cycle
            // in the team hierarchy ends here instead of recursing without limit.
            if (excludeTeams.Contains(team.Id))
            {
                return Result.OKResult;
            }

            var parentTeams = default(List<TeamEntity>);
            var result = default(Result);
            try
            {
                bool membershipIsNew;
                // The exclusion list of teams already walked is passed to the membership check
                // along with the team and member ids.
                result = TeamMembership.TryIsMemberOfTeam(dbClient, team.Id, newMember.MemberID, excludeTeams, out membershipIsNew);
                // A failed check returns straight away, without scheduling or climbing further.
                if (result == false) return result;

                if (membershipIsNew == false)
                {
                    result = TryScheduleAddMemberJob(dbClient, team, newMember);
                    if (result)
                    {
                        result = TeamDataAccess.TryGetParentTeams(dbClient, team.Id, out parentTeams);
                        // Climbing stops when the lookup succeeds but reports no records, or
                        // returns an empty list.
                        if (result.HasRecordsAffected && parentTeams.Count > 0)
                        {
                            // A fresh copy is made for each level, so sibling branches never see
                            // each other's additions. For example, with T whose parents B and C
                            // both have parent D, D is reached once with {T, B} and again with {T,
                            // C}. Its check and job can therefore run twice.
                            excludeTeams = new List<Guid>(excludeTeams) { team.Id };
                            foreach (var parentTeam in parentTeams)
                            {
                                result = TryProcessInDirectNewMember(dbClient, parentTeam, newMember, excludeTeams);
                                if (result == false) { break; }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// Builds and submits a one-member job from the team's add-job settings. A disabled team,
        /// an invalid AddJobGuid or a null member returns DataOKResult(0) without scheduling
        /// anything.
        /// </summary>
        static Result TryScheduleAddMemberJob(IDbClient dbClient, TeamEntity team, ITeamMember member)
        {
            try
            {
                if (team.Enabled == false) return new DataOKResult(0);
                if (!team.Properties.AddJobGuid.IsValid()) return new DataOKResult(0);
                if (member == null) return new DataOKResult(0);

                MemberList members = null;
                var result = default(Result);
                ELROVANDiagnostics.Trace(string.Format("ClientTrace: Adding member {0} for Add Job.", member.MemberID));
                members = new MemberList();
                members.Add(member);

                WhatSettings what;
                // AddJobIsProject decides whether AddJobGuid is loaded as a project or as a
                // module. Both cases end in the same WhatSettings variable.
                if (team.Properties.AddJobIsProject)
                {
                    WhatProject project;
                    result = WhatProject.TryLoad(dbClient, team.Properties.AddJobGuid, null, out project);
                    what = project;
                }
                else
                {
                    WhatModule module;
                    result = WhatModule.TryLoad(dbClient, team.Properties.AddJobGuid, null, out module);
                    what = module;
                }
                // If the project or module load affected no records, its result is returned and no
                // template is built.
                if (result.HasRecordsAffected == false) return result;

                WhenSettings when = new WhenImmediate(false);
                WhoSettings who = new WhoSettings(members);
                MasterJobFlags flags = MasterJobFlags.NoFlags;
                // The invoker records the team id as the source of the job. The who-settings name
                // only the single member that was added.
                JobInvoker invoker = new JobInvoker(JobInvokerType.InvokeTeam, team.Id);
                JobTemplate template = new JobTemplate(what.WhatName, invoker, what, when, who, flags, false);
                JobScheduler scheduler;
                result = SchedulerFactory.TryCreateScheduler(dbClient, template, out scheduler);
                // Scheduling runs only if creating the scheduler affected records. Otherwise the
                // creation result is returned.
                if (result.HasRecordsAffected)
                {
                    Guid masterId;
                    // The master job id comes back through the out parameter but is not used.
                    result = scheduler.TryScheduleOrQueueNextJob(dbClient, out masterId, TransactionProcessor.ProcessOrQueueStrategy);
                }
                return result;
            }
            catch (Exception exception)
            {
                // Exceptions become a FailedResult and are also passed to ExceptionHandler.
                var result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
                return result;
            }
        }
        #endregion

        #region TryProcessRemovedMember
        // We have removed a member from this team, so we need to iterarte over
        // all of our parent teams and determine if this team membership change will
        // affect any of them
        static Result TryProcessDirectRemovedMember(IDbClient dbClient, TeamEntity team, ITeamMember removedMember)
        {
            var excludeTeams = default(List<Guid>);
            var parentTeams = default(List<TeamEntity>);
            var result = default(Result);
            try
            {
                bool membershipIsNew;
                // Same gate as the add path: the recursion runs only when the check succeeds and
                // its out flag is false.
                result = TeamMembership.TryIsMemberOfChildTeams(dbClient, team.Id, removedMember.MemberID, out membershipIsNew);
                if (result && membershipIsNew == false)
                {
                    result = TryScheduleRemoveMemberJob(dbClient, team, removedMember);
                    if (result)
                    {
                        result = TeamDataAccess.TryGetParentTeams(dbClient, team.Id, out parentTeams);
                        // Unlike the add path, this tests HasRecordsAffected before walking the
                        // parents.
                        if (result.HasRecordsAffected && parentTeams.Count > 0)
                        {
                            // The exclusion list starts with the team the member was removed from.
                            excludeTeams = new List<Guid> { team.Id };
                            foreach (var parentTeam in parentTeams)
                            {
                                result = TryProcessInDirectRemovedMember(dbClient, parentTeam, removedMember, excludeTeams);
                                if (result == false) { break; }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }


        // One our parent teams', parent teams, (or great grandparent teams)
        // has had a member removed
        static Result TryProcessInDirectRemovedMember(IDbClient dbClient, TeamEntity team, ITeamMember removedMember, List<Guid> excludeTeams)
        {
            // Returns success for a team already on the current path. This also stops recursion
            // around a cycle.
            if (excludeTeams.Contains(team.Id))
            {
                return Result.OKResult;
            }

            var parentTeams = default(List<TeamEntity>);
            var result = default(Result);
            try
            {
                bool membershipIsNew;
                // A failed membership check returns at once.
                result = TeamMembership.TryIsMemberOfTeam(dbClient, team.Id, removedMember.MemberID, excludeTeams, out membershipIsNew);
                if (result == false) return result;

                if (membershipIsNew == false)
                {
                    result = TryScheduleRemoveMemberJob(dbClient, team, removedMember);
                    if (result)
                    {
                        result = TeamDataAccess.TryGetParentTeams(dbClient, team.Id, out parentTeams);
                        if (result.HasRecordsAffected && parentTeams.Count > 0)
                        {
                            // A copied list, as in the add path. A team reachable through several
                            // parents can be processed once per path.
                            excludeTeams = new List<Guid>(excludeTeams) { team.Id };
                            foreach (var parentTeam in parentTeams)
                            {
                                result = TryProcessInDirectRemovedMember(dbClient, parentTeam, removedMember, excludeTeams);
                                // The first failure stops the remaining parents at this level.
                                if (!result) { break; }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// Mirrors TryScheduleAddMemberJob but reads RemoveJobGuid and RemoveJobIsProject. The same
        /// three early exits return DataOKResult(0).
        /// </summary>
        static Result TryScheduleRemoveMemberJob(IDbClient dbClient, TeamEntity team, ITeamMember member)
        {
            try
            {
                if (team.Enabled == false) { return new DataOKResult(0); }
                if (!team.Properties.RemoveJobGuid.IsValid()) { return new DataOKResult(0); }
                if (member == null) { return new DataOKResult(0); }

                MemberList members = null;
                Result result;
                ELROVANDiagnostics.Trace(string.Format("ClientTrace: Removing member {0} from Remove Job.", member.MemberID));
                members = new MemberList();
                members.Add(member);

                WhatSettings what;
                if (team.Properties.RemoveJobIsProject)
                {
                    WhatProject project;
                    result = WhatProject.TryLoad(dbClient, team.Properties.RemoveJobGuid, null, out project);
                    what = project;
                }
                else
                {
                    WhatModule module;
                    result = WhatModule.TryLoad(dbClient, team.Properties.RemoveJobGuid, null, out module);
                    what = module;
                }
                // A project or module load with no affected records ends scheduling and returns
                // that load result.
                if (result.HasRecordsAffected == false) { return result; }

                WhenSettings when = new WhenImmediate(false);
                WhoSettings who = new WhoSettings(members);
                MasterJobFlags flags = MasterJobFlags.NoFlags;
                JobInvoker invoker = new JobInvoker(JobInvokerType.InvokeTeam, team.Id);
                JobTemplate template = new JobTemplate(what.WhatName, invoker, what, when, who, flags, false);
                JobScheduler scheduler;
                result = SchedulerFactory.TryCreateScheduler(dbClient, template, out scheduler);
                // The job is submitted only after the scheduler has been created with records
                // affected.
                if (result.HasRecordsAffected)
                {
                    Guid masterId;
                    result = scheduler.TryScheduleOrQueueNextJob(dbClient, out masterId, TransactionProcessor.ProcessOrQueueStrategy);
                }
                return result;
            }
            catch (Exception exception)
            {
                var result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
                return result;
            }
        }
        #endregion

        #region TryGetTeamProperties
        /// <summary>
        /// teamProperties is set to null first, so it is assigned on every path, including failed
        /// client acquisition and exceptions.
        /// </summary>
        public static Result TryGetProperties(Guid teamId, out TeamProperties teamProperties)
        {
            teamProperties = null;
            var result = default(Result);
            var dbClient = default(IDbClient);
            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                {
                    result = TryGetProperties(dbClient, teamId, out teamProperties);
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // The client is returned even if loading threw.
                ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }
        public static Result TryGetProperties(IDbClient dbClient, Guid teamId, out TeamProperties teamProperties)
        {
            teamProperties = null;
            var result = default(Result);
            try
            {
                GlobalProperties globalProperties;
                // Global properties come from the shared cache singleton. If fetching them fails,
                // TeamProperties.TryLoad is never called and teamProperties stays null.
                result = CachedDataProvider.Instance.GlobalProperties.TryGet(dbClient, out globalProperties);
                if (result)
                {
                    // Team properties are loaded against the cached global properties, so both
                    // come from the same client.
                    result = TeamProperties.TryLoad(dbClient, teamId, globalProperties, out teamProperties);
                }
            }
            catch (Exception exception)
            {
                // Any exception becomes a FailedResult. teamProperties keeps whatever value it
                // held when the exception was thrown.
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }
        #endregion
    }
}
