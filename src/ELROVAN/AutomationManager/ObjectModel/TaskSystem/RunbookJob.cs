/*
 * Wraps one runbook job's XML node and exposes its settings, mostly read from and written to the
 * node's Who child, as properties. It also holds the job's projects or modules as container
 * members. Static loaders build a job from job XML, choosing project or modules loading by the Who
 * type attribute, or from task XML. Members come either from the Tasks node or from database
 * lookups keyed by JobInstanceGuid. TrySplitOfflineJob resolves the job's targets and, when some
 * agents are offline and some online, clones the XML for the offline ones and inserts the clone
 * after this job. Each overload without an IDbClient borrows one from ClientPool and returns it in
 * a finally block.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using GalvoMex;
using GalvoMex.DataAccess;
using GalvoMex.Extensions;
using static ELROVAN.DataAccess.Datastore;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.DataAccess.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Components;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public partial class RunbookJob : AbstractTaskSystemContainer
    {
        #region Data

        /// <summary>
        /// Cached target settings, starting as an empty non-team list; Who returns this when there
        /// is no XML or no Who node.
        /// </summary>
        private WhoSettings _who = new WhoSettings(string.Empty, false);
        /// <summary>
        /// Cache for OriginalWho; its getter resets this to null on every read.
        /// </summary>
        private WhoSettings _originalWho = null;

        /// <summary>
        /// These three fields are overwritten from the XML on each property read, so they only
        /// matter when no Who node exists.
        /// </summary>
        private bool? _offlineAgentsNextBoot;
        private bool  _nextBoot;
        private bool  _resume;
        private string _runbookParamWho;

        /// <summary>
        /// In-memory flag only; it is never written to the XML.
        /// </summary>
        private bool _selectedForScheduling = false;

        #endregion

        #region Properties

        /// <summary>
        /// Null for jobs built with the (Guid, string) constructor, in which case the XML-backed
        /// getters return defaults and their setters do nothing.
        /// </summary>
        private XmlNode Xml { get; set; }

        public Guid? MasterJobGuid
        {
            get
            {
                if (Xml == null)
                    return null;

                // An empty or missing node yields null rather than Guid.Empty, so the setter's
                // remove-on-null round-trips.
                return string.IsNullOrEmpty(XmlOperations.GetNodeValue(Xml, "./MasterJobGuid")) ? (Guid?)null : XmlOperations.GetGuidNodeValue(Xml, "./MasterJobGuid");
            }
            set
            {
                if (Xml == null)
                    return;
                
                if (value.HasValue)
                    XmlOperations.SetGuidNodeValue(Xml, "./MasterJobGuid", value.Value);
                else
                    XmlOperations.RemoveNode(Xml, "./MasterJobGuid");
            }
        }

        public JobStatusType MasterJobStatus
        {
            get
            {
                if (Xml != null && !string.IsNullOrEmpty(XmlOperations.GetNodeValue(Xml, "./MasterJobStatus")))
                    return XmlOperations.GetEnumNodeValue(Xml, "./MasterJobStatus", JobStatusType.Unknown, false);
                else
                    return JobStatusType.Unknown;
            }
            set
            {
                if (Xml == null)
                    return;
                
                // Unknown is stored by removing the node, which the getter maps back to Unknown.
                if (value != JobStatusType.Unknown)
                    XmlOperations.SetEnumNodeValue(Xml, "./MasterJobStatus", value);
                else
                    XmlOperations.RemoveNode(Xml, "./MasterJobStatus");
            }
        }

        public bool SkipRemainingJobs
        {
            get
            {
                return Xml != null && XmlOperations.GetBoolNodeValue(Xml, "./SkipRemainingJobs", false);
            }
            set
            {
                if (Xml != null)
                    XmlOperations.SetBoolNodeValue(Xml, "./SkipRemainingJobs", value);
            }
        }

        // This text holds the status of the processing of this module / project in free style text
        public string StatusText
        {
            get { return Xml != null ? XmlOperations.GetNodeValue(Xml, "./StatusText") : string.Empty; }
            set
            {
                if (Xml != null)
                    XmlOperations.SetNodeValue(Xml, "./StatusText", value);
            }
        }
        
        public WhoSettings Who
        {
            get
            {
                // Refreshes the cache from the XML on each read; without XML or a Who node the
                // last value set or the empty default is returned.
                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                    {
                        var memberListXml = whoXml.SelectSingleNode(Constants.RunbookMemberListNode);
                        var guids = XmlOperations.GetNodeValue(whoXml, Constants.RunbookMemberListNode);
                        // The list counts as a team only when the member list node exists and its
                        // type attribute equals the team value; otherwise it is treated as agents.
                        var isTeam = memberListXml != null && XmlOperations.GetAttributeValue(memberListXml, Constants.MemberListTypeAttribute) == Constants.TeamTypeAttributeValue;

                        _who = new WhoSettings(guids, isTeam);
                    }
                }

                return _who;
            }
            set
            {
                // A null value is replaced with empty, non-team settings, so the getter's fallback
                // is never null.
                _who = value ?? new WhoSettings(string.Empty, false);

                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                    {
                        // Settings without members are written as an empty string rather than
                        // through GetGuids.
                        var guids = _who.HasMembers ? _who.GetGuids() : string.Empty;

                        XmlOperations.SetNodeValue(whoXml, Constants.RunbookMemberListNode, guids);

                        var type = _who.IsTeam ? Constants.TeamTypeAttributeValue : Constants.AgentTypeAttributeValue;

                        // The type attribute is written after the value and set on a fresh lookup
                        // of the member list node.
                        XmlOperations.SetAttributeValue(whoXml.SelectSingleNode(Constants.RunbookMemberListNode), Constants.MemberListTypeAttribute, type);
                    }
                }
            }
        }

        public WhoSettings OriginalWho
        {
            get
            {
                // Unlike Who, there is no cached fallback: without XML or a Who node this returns
                // null.
                _originalWho = null;

                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                    {
                        var memberListXml = whoXml.SelectSingleNode("./MemberListOriginal");
                        var guids = XmlOperations.GetNodeValue(whoXml, "./MemberListOriginal");
                        var isTeam = memberListXml != null && XmlOperations.GetAttributeValue(memberListXml, Constants.MemberListTypeAttribute) == Constants.TeamTypeAttributeValue;

                        _originalWho = new WhoSettings(guids, isTeam);
                    }
                }

                return _originalWho;
            }
            set
            {
                _originalWho = value;

                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                    {
                        // A null value clears the stored original list by removing its node, and
                        // only if the node is present.
                        if (_originalWho != null)
                        {
                            var type = _originalWho.IsTeam ? Constants.TeamTypeAttributeValue : Constants.AgentTypeAttributeValue;

                            XmlOperations.SetNodeValue(whoXml, "./MemberListOriginal", _originalWho.GetGuids());
                            XmlOperations.SetAttributeValue(whoXml.SelectSingleNode("./MemberListOriginal"), Constants.MemberListTypeAttribute, type);
                        }
                        else if (whoXml.SelectSingleNode("./MemberListOriginal") != null)
                        {
                            XmlOperations.RemoveNode(whoXml, "./MemberListOriginal");
                        }
                    }
                }
            }
        }

        public Guid SelectedWho
        {
            get
            {
                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                        return XmlOperations.GetGuidNodeValue(whoXml, "./SelectedWho");
                }

                // Guid.Empty means no XML or no Who node.
                return Guid.Empty;
            }
            set
            {
                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                        XmlOperations.SetGuidNodeValue(whoXml, "./SelectedWho", value);
                }
            }
        }

        public override Guid JobGuid
        {
            // Inside a container the job is identified by the container's foreign key and name,
            // not by its own Key and Name.
            get { return Container != null ? Container.ForeignKey : Key; }
        }

        public override string JobName
        {
            get { return Container != null ? Container.Name : Name; }
        }

        public override Guid RowGuid
        {
            // Always empty for a runbook job.
            get { return Guid.Empty; }
        }

        public override string Description { get; set; }

        public bool Enabled { get; private set; }

        public bool? OfflineAgentsNextBoot 
        {
            get
            {
                // Reads default to false when the XML or Who node is missing.
                _offlineAgentsNextBoot = false;

                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                        _offlineAgentsNextBoot = XmlOperations.GetBoolNodeValue(whoXml, Constants.OfflineAgentsNextBootNode, false);
                }

                return _offlineAgentsNextBoot;
            }
            private set
            {
                _offlineAgentsNextBoot = value;

                if (Xml == null)
                    return;

                var whoXml = Xml.SelectSingleNode("./Who");

                if (whoXml == null)
                    return;

                // Null is stored by removing the node, which reads back as false.
                if (_offlineAgentsNextBoot.HasValue)
                    XmlOperations.SetBoolNodeValue(whoXml, Constants.OfflineAgentsNextBootNode, _offlineAgentsNextBoot.Value);
                else
                    XmlOperations.RemoveNode(whoXml, Constants.OfflineAgentsNextBootNode);
            }
        }

        public bool NextBoot
        {
            get
            {
                // Defaults to false when there is no XML, no Who node or no NextBoot node.
                _nextBoot = false;

                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                        _nextBoot = XmlOperations.GetBoolNodeValue(whoXml, Constants.NextBootNode, false);
                }

                return _nextBoot;
            }
            private set
            {
                _nextBoot = value;

                if (Xml == null)
                    return;

                var whoXml = Xml.SelectSingleNode("./Who");

                if (whoXml != null)
                    XmlOperations.SetBoolNodeValue(whoXml, Constants.NextBootNode, _nextBoot);
            }
        }

        public bool Resume
        {
            get
            {
                // Read-only; false when there is no XML, no Who node or no Resume node.
                _resume = false;

                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                        _resume = XmlOperations.GetBoolNodeValue(whoXml, Constants.ResumeNode, false);
                }

                return _resume;
            }
        }

        public ErrorActionType OnError { get; private set; }

        public bool SelectOneAgent { get; private set; }

        public int Timeout { get; private set; }

        public bool WakeOnLan { get; private set; }

        // For application modules created with the 'who' source of 'runbook parameter'
        public bool UseRunbookParam
        {
            get
            {
                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                        return XmlOperations.GetBoolNodeValue(whoXml, "./UseRunbookParam", false);
                }

                return false;
            }
        }

        public string RunbookParamWho
        {
            // Falls back to the cached value when the XML or Who node is missing, otherwise
            // re-reads and caches the node value.
            get
            {
                if (Xml == null)
                    return _runbookParamWho;
                
                var whoXml = Xml.SelectSingleNode("./Who");

                if (whoXml == null)
                    return _runbookParamWho;
                
                _runbookParamWho = XmlOperations.GetNodeValue(whoXml, "./RunbookParamWho");

                return _runbookParamWho;
            }
        }

        // For application modules created with the 'who' source of 'runbook parameter'
        public RunbookWhoParamType RunbookParamWhoBehaviour
        {
            get
            {
                if (Xml != null)
                {
                    var whoXml = Xml.SelectSingleNode("./Who");

                    if (whoXml != null)
                        return XmlOperations.GetEnumNodeValue<RunbookWhoParamType>(whoXml, "./RunbookParamWhoBehaviour", RunbookWhoParamType.ResolveByNamesOfAgents, false);
                }

                // ResolveByNamesOfAgents is the default both without XML and when the node is
                // absent or unparsable.
                return RunbookWhoParamType.ResolveByNamesOfAgents;
            }
        }
        
        public Project FirstProject
        {
            // Projects is filtered lazily from Members, so this is the first Project member in
            // member order.
            get { return Projects.FirstOrDefault(); }
        }

        public bool IsProject
        {
            get
            {
                // True as soon as any member is a Project, even if modules are also present.
                return FirstProject != null;
            }
        }
        
        public bool SelectedForScheduling
        {
            get { return _selectedForScheduling; }
            set { _selectedForScheduling = value; }
        }

        #endregion

        #region Construction
                
        /// <summary>
        /// Sets the defaults every other constructor starts from: enabled, fail on error, no
        /// single-agent selection, zero timeout, no wake-on-LAN.
        /// </summary>
        private RunbookJob() 
        {
            Xml = null;
            Enabled = true;

            OnError = ErrorActionType.Fail;
            SelectOneAgent = false;
            Timeout = 0;
            WakeOnLan = false;
        }

        /// <summary>
        /// Jobs built here have no XML, so their Who, NextBoot and similar setters change only
        /// in-memory caches.
        /// </summary>
        public RunbookJob(Guid jobGuid, string jobName) : this()
        {
            Key = jobGuid;

            Name = jobName;
        }

        /// <summary>
        /// The node is kept, not copied, so property setters edit the caller's XML in place.
        /// </summary>
        protected RunbookJob(XmlNode xmlJob) : this()
        {
            Xml = xmlJob;

            if (xmlJob != null)
            {
                // The job's Key comes from JobInstanceGuid; TryCloneJob relies on this by writing
                // a fresh guid there before reloading.
                Key  = XmlOperations.GetGuidNodeValue(xmlJob, "./JobInstanceGuid");
                var whoXml = xmlJob.SelectSingleNode("./Who");
                if (whoXml != null)
                {
                    // Enabled is an attribute on the Who node and defaults to true when absent.
                    Enabled = XmlOperations.GetBoolNodeValue(whoXml, "./@Enabled", true);

                    Name = XmlOperations.GetNodeValue(whoXml, "./Name");

                    WakeOnLan = XmlOperations.GetBoolNodeValue(whoXml, "./WakeOnLan", false);

                    SelectOneAgent = XmlOperations.GetBoolNodeValue(whoXml, "./SelectOneAgent", false);
                    OnError = XmlOperations.GetEnumNodeValueFromStringNode(whoXml, "./OnError", ErrorActionType.Fail, false);
                    // The node is spelled TimeOut; a missing node gives a timeout of 0.
                    Timeout = XmlOperations.GetIntNodeValue(whoXml, "./TimeOut", 0);
                }
            }
        }
        
        /// <summary>
        /// Borrows a pooled client, delegates to the IDbClient overload and returns the client in
        /// finally even when loading throws.
        /// </summary>
        public static Result TryLoadFromJob(XmlNode xmlJob, out RunbookJob runbookJob)
        {
            Result result = null;
            runbookJob    = null;

            IDbClient dbClient = null;

            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TryLoadFromJob(dbClient, xmlJob, out runbookJob);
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

        public static Result TryLoadFromJob(IDbClient dbClient, XmlNode xmlJob, out RunbookJob runbookJob)
        {
            runbookJob = null;

            Result result;

            try
            {
                // The Who type attribute is lowercased, so 'Project' and 'project' both select
                // project loading.
                var jobType = XmlOperations.GetAttributeValue(xmlJob.SelectSingleNode("./Who"), "type").ToLower();

                if (jobType == "project")
                {
                    result = TryLoadJobForProject(dbClient, xmlJob, out runbookJob);
                    return result;
                }

                if (jobType == "modules")
                {
                    result = TryLoadJobForModules(dbClient, xmlJob, out runbookJob);
                    return result;
                }

                // Any other type yields no job with a zero-record OK result, so callers checking
                // HasRecordsAffected see that nothing was loaded.
                result = new DataOKResult(0);
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }
        
        /// <summary>
        /// Builds a job with no XML from a tasks node whose first child carries the type, key and
        /// Name; returns null when the node, child or type attribute is missing.
        /// </summary>
        public static RunbookJob LoadFromTasks(XmlNode tasksXml)
        {
            RunbookJob result = null;

            if (tasksXml == null)
                return result;

            var xmlChildNode = tasksXml.FirstChild;

            if (xmlChildNode == null || !XmlOperations.AttributeExist(xmlChildNode, "type"))
                return result;

            // The presence of revisionId on the first child decides whether the tasks hold
            // projects or modules.
            var addRevisionIdattribute = XmlOperations.AttributeExist(xmlChildNode, "revisionId");
            var jobGuid = XmlOperations.GetGuidAttributeValue(xmlChildNode, "key");
            var jobName = XmlOperations.GetNodeValue(xmlChildNode, "./Name");
            
            result = new RunbookJob(jobGuid, jobName);
            if (addRevisionIdattribute)
            {
                var projects = Project.LoadProjectsFromTasks(tasksXml);
                foreach (var project in projects)
                {
                    // Each project gets a fresh row guid, while modules below keep the keys
                    // returned with them as row guids.
                    result.AddProject(project, Guid.NewGuid());
                }
            }
            else
            {
                foreach (var pair in Module.LoadModulesFromTasks(tasksXml))
                {
                    result.AddModule(pair.Value, pair.Key);
                }

            }

            return result;
        }

        // Load the runbook job for the last master job run
        public static Result TryLoadLastCompletedTasks(IDbClient dbClient, Guid masterJobGuid, out RunbookJob runbookJob)
        {
            runbookJob = null;

            // The data-access result is returned unchanged, so a caller may get an OK result with
            // a null job when no records were found.
            var resultDataAccess = JobsDataAccess.TryGetLastCompletedTasks(dbClient, masterJobGuid, out var xmlDataAccess);

            if (resultDataAccess.HasRecordsAffected)
            {
                runbookJob = LoadFromTasks(xmlDataAccess.DocumentElement);
            }

            return resultDataAccess;
        }

        private static Result TryLoadJobForProject(IDbClient dbClient, XmlNode xmlJob, out RunbookJob runbookJob)
        {
            Result result;
            Project project = null;

            runbookJob = null;

            try
            {
                var jobId   = XmlOperations.GetGuidNodeValue(xmlJob, "./JobInstanceGuid");
                var taskXml = xmlJob.SelectSingleNode("./Tasks");

                // When a Tasks node is present, projects are read from it and success is reported
                // as one record without touching the database.
                var check = taskXml != null;
                var projects = new List<Project>();
                if (check)
                {
                    projects.AddRange(Project.LoadProjectsFromTasks(taskXml));
                    result = new DataOKResult(1);
                }
                else
                {
                    // Otherwise a single project is loaded from the database using the job
                    // instance guid as its key.
                    result = Project.TryLoad(dbClient, jobId, out project);
                    projects.Add(project);
                }
                
                // The job is only created when records were found; a failed or empty lookup leaves
                // it null.
                if (result.HasRecordsAffected)
                {
                    runbookJob = new RunbookJob(xmlJob);

                    foreach (var p in projects)
                    {
                        runbookJob.AddProject(p, Guid.NewGuid());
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

        private static Result TryLoadJobForModules(IDbClient dbClient, XmlNode xmlJob, out RunbookJob runbookJob)
        {
            Result result;

            runbookJob = null;

            try
            {
                // The job is created before members are loaded, so later failures must reset it to
                // null.
                runbookJob = new RunbookJob(xmlJob);

                var taskXml = xmlJob.SelectSingleNode("./Tasks");

                if (taskXml != null)
                {
                    foreach (var pair in Module.LoadModulesFromTasks(taskXml))
                    {
                        runbookJob.AddModule(pair.Value, pair.Key);
                    }

                    result = Result.OKResult;
                }
                else
                {
                    result = Result.OKResult;

                    // Without a Tasks node, JobInstanceGuid holds a semicolon-separated list of
                    // module guids; for example "a;b" leads to two module lookups.
                    var modulesGuidsString = XmlOperations.GetNodeValue(xmlJob, "./JobInstanceGuid").Split(';');

                    for(var idx = 0; idx < modulesGuidsString.Length; idx++)
                    {
                        var moduleGuidString = modulesGuidsString[idx];
                        Module module;

                        result = Module.TryLoad(dbClient, moduleGuidString.ToGuid(), out module);

                        // Loading stops at the first failed lookup, and that failure becomes the
                        // method's result.
                        if (!result)
                            break;

                        // A guid that finds no module is skipped without failing the load.
                        if (result.HasRecordsAffected)
                        {
                            runbookJob.AddModule(module, Guid.NewGuid());
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            // Any failure, whether from a lookup or an exception, discards the partly built job.
            if (!result)
            {
                runbookJob = null;
                return result;
            }

            // Success is always reported as one record, even when every module lookup found
            // nothing.
            result = new DataOKResult(1);

            return result;
        }

        #endregion

        #region Logic

        // A runbook job that has both online and offline targets is split: a clone of the job holding
        // the offline targets is inserted after this job and set to run at next boot, while this job
        // keeps the online targets.
        public Result TrySplitOfflineJob()
        {
            Result result;

            IDbClient dbClient = null;

            try
            {
                result = ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TrySplitOfflineJob(dbClient);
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

        public Result TrySplitOfflineJob(IDbClient dbClient)
        {
            Result result;

            try
            {
                // Splitting is only considered when the offline-next-boot flag is set and the job
                // does not pick a single agent; otherwise nothing changes and OK is returned.
                if (OfflineAgentsNextBoot == true && !SelectOneAgent)
                {
                    MemberList resolvedTargets;
                    // Targets are resolved from Who into concrete agents, then partitioned into
                    // online and offline via the database.
                    result = WhoResolver.TryResolve(dbClient, Who, out resolvedTargets);

                    if (result)
                    {
                        AgentMemberList targetList;
                        result = resolvedTargets.TryGetResultingAgents(dbClient, out targetList);

                        if (result)
                        {
                            AgentMemberList online;
                            AgentMemberList offline;
                            result = targetList.TryGetOnlineOffline(dbClient, out online, out offline);

                            // With no offline agents the job is left unchanged and the partition
                            // result is returned.
                            if (result && offline.Any())
                            {
                                if (online.Any())
                                {
                                    RunbookJob newJobInstance;
                                    result = TryCloneJob(dbClient, out newJobInstance);

                                    // If cloning produced no job, this job is left untouched.
                                    if (result.HasRecordsAffected)
                                    {
                                        // The new job instance holds the offline agents and runs at next boot
                                        newJobInstance.Who = new WhoSettings(offline);
                                        newJobInstance.NextBoot = true;
                                        // Clearing the flag on the clone means it no longer passes
                                        // the split check above.
                                        newJobInstance.OfflineAgentsNextBoot = null;
                                        newJobInstance._runbookParamWho = string.Empty;

                                        // The clone's XML goes into the document before this job's
                                        // Who is narrowed, and the clone already carries its own
                                        // Who list.
                                        InsertJob(newJobInstance);

                                        // This job keeps the online agents
                                        OriginalWho = new WhoSettings(resolvedTargets);
                                        Who = new WhoSettings(online);
                                    }
                                }
                                else
                                {
                                    // All selected agents are offline, just set the job to run next boot
                                    NextBoot = true;

                                    // Clearing the flag here keeps this job from being split
                                    // again.
                                    OfflineAgentsNextBoot = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = Result.OKResult;
                }
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        private Result TryCloneJob(IDbClient dbClient, out RunbookJob runbookJob)
        {
            Result result;

            runbookJob = null;

            try
            {
                // A deep clone of the whole job node, Tasks included, reloaded through
                // TryLoadFromJob so the copy gets its own members.
                var xmlJob = Xml.CloneNode(true);

                // The new JobInstanceGuid gives the clone a distinct Key from this job.
                XmlOperations.SetGuidNodeValue(xmlJob, "./JobInstanceGuid", Guid.NewGuid());

                result = TryLoadFromJob(dbClient, xmlJob, out runbookJob);
            }
            catch (Exception exception)
            {
                result = new FailedResult(exception);
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }

        /// <summary>
        /// The clone is placed directly after this job's node, or appended when this job is last;
        /// nothing happens when this node has no owning document or the document has no root
        /// element.
        /// </summary>
        private void InsertJob(RunbookJob newJob)
        {
            var xmlDocument = Xml.OwnerDocument;

            if (xmlDocument != null && xmlDocument.DocumentElement != null)
            {
                // InsertBefore needs its reference node to be a child of the document element, so
                // this job's node must sit directly under the root.
                if (Xml.NextSibling != null)
                    xmlDocument.DocumentElement.InsertBefore(newJob.Xml, Xml.NextSibling);
                else
                    xmlDocument.DocumentElement.AppendChild(newJob.Xml);
            }
        }

        /// <summary>
        /// The index counts every member, not only modules: with members [Project, Module], index 1
        /// returns the module and index 0 returns null.
        /// </summary>
        public Module GetModuleAtIndex(int index)
        {
            int count = -1;

            foreach (var member in Members)
            {
                count++;
                if (!(member is Module))
                    continue;

                if (count == index)
                    return member as Module;
            }

            return null;
        }

        /// <summary>
        /// As with GetModuleAtIndex, the index counts all members and null is returned when the
        /// member there is not a Project.
        /// </summary>
        public Project GetProjectAtIndex(int index)
        {
            int count = -1;

            foreach (var member in Members)
            {
                count++;
                if (!(member is Project))
                    continue;

                if (count == index)
                    return member as Project;
            }

            return null;
        }

        #endregion

        #region container

        public void AddModule(Module m, Guid rowGuid)
        {
            Members.Add(m, rowGuid, UniqueName);
        }

        public void AddProject(Project p, Guid rowGuid)
        {
            Members.Add(p, rowGuid, UniqueName);
        }
        
        /// <summary>
        /// Lazily filters Members on each enumeration, so it reflects members added after the
        /// sequence was obtained.
        /// </summary>
        public IEnumerable<Module> Modules
        {
            get
            {
                foreach (var member in Members)
                {
                    if (!(member is Module))
                        continue;

                    yield return member as Module;
                }
            }
        }

        public IEnumerable<Project> Projects
        {
            get
            {
                foreach (var member in Members)
                {
                    if (!(member is Project))
                        continue;

                    yield return member as Project;
                }
            }
        }

        #endregion

        /// <summary>
        /// Only checks parameters the base has not already marked as used.
        /// </summary>
        public override void VerifyParameterUsage(IParameter parameter)
        {
            base.VerifyParameterUsage(parameter);

            if (parameter.IsUsed)
                return;

            // Only enabled jobs whose targets come from a runbook parameter can mark a parameter
            // as used.
            if (Enabled && UseRunbookParam)
            {
                // The comparison ignores case, so a stored value of "[Param]" matches a reference
                // format of "[param]".
                parameter.IsUsed = RunbookParamWho.ToLowerInvariant() == parameter.ReferenceFormat.ToLowerInvariant();
            }
        }
    }
}
