/*
 * Keeps an in-memory map from agent id to change info and tracks which agents have changed, so
 * that changes can be handed out to connected push agents. TryReload reads change info from the
 * datastore. About once an hour it replaces the whole map; otherwise it merges in only the rows
 * changed since the last check, and each merged entry is flagged by comparing it with the entry it
 * supersedes. Local updates also set the changed flag: the prepare-for-image and tunneling lists,
 * and communication data. GetAndResetChangedConnectedAgents collects the flagged connected agents
 * and clears their flags, all under one lock.
 */
using System;
using System.Collections.Generic;
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Time;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.Common.Security;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.DataAccess;

namespace ELROVAN.AutomationManager.ObjectModel.Components
{
    [Serializable]
    public class AgentChangeInfoList
    {
        /// <summary>
        /// Unknown ids give AgentChangeInfo.Empty instead of null or an exception, so callers can
        /// read fields without a lookup check.
        /// </summary>
        public AgentChangeInfo this[Guid agentId]
        {
            get
            {
                AgentChangeInfo aci;
                lock (_agentChangeInfoListLock)
                    if (!_agentChangeInfoList.TryGetValue(agentId, out aci))
                        aci = AgentChangeInfo.Empty;
                return aci;
            }
        }

        /// <summary>
        /// The pooled client is handed back in the finally block, even when fetching the client or
        /// reloading fails.
        /// </summary>
        public Result TryReload(CryptoType dbCryptoType)
        {
            Result result;
            IDbClient dbClient = null;
            try
            {
                result = Datastore.ClientPool.TryGetClient(out dbClient);
                if (result)
                    result = TryReload(dbClient, dbCryptoType);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                result = new FailedResult(e);
            }
            finally
            {
                Datastore.ClientPool.ReturnClient(ref dbClient);
            }
            return result;
        }

        /// <summary>
        /// A null timestamp asks the data layer for every row; otherwise only rows changed since
        /// that time are returned.
        /// </summary>
        public Result TryReload(IDbClient dbClient, CryptoType dbCryptoType)
        {
            Result result;
            try
            {
                DateTime? lastSqlCheckTime = _lastCheckChangeInfo;
                DateTime centralCheckTime;
                // If central time is unavailable, the previous check time stands in, so the window
                // does not advance. Before any successful check that is DateTime.MinValue, which
                // never passes the one-hour test and forces a merge.
                if (!TimeManager.TryGetCentralUtcDateTime(out centralCheckTime))
                    centralCheckTime = lastSqlCheckTime.Value;
                // Example: last full update at 10:00, central time 11:30. Since 11:30 > 11:00,
                // this becomes a full reload with no time filter.
                bool fullUpdate = centralCheckTime > _lastFullUpdate.AddHours(1);
                if (fullUpdate)
                    lastSqlCheckTime = null;
                Dictionary<Guid, AgentChangeInfo> agentChangeInfoList;
                result = AgentDataAccess.TryGetChangeInfoList(dbClient, dbCryptoType, lastSqlCheckTime, out agentChangeInfoList);
                if (result)
                {
                    ELROVANDiagnostics.Trace(string.Format("AgentsChangeInfo fullUpdate: {0} count: {1}", fullUpdate, agentChangeInfoList.Count));
                    if (fullUpdate)
                    {
                        result = ReplaceEntriesWithAgentChangeInfoList(agentChangeInfoList);
                        // The timestamps advance only after a successful replace or merge, so a
                        // failed pass is retried over the same window next time.
                        if (result)
                            _lastFullUpdate = centralCheckTime;
                    }
                    else
                        result = MergeEntriesWithAgentChangeInfoList(agentChangeInfoList);
                    
                    if (result)
                        _lastCheckChangeInfo = centralCheckTime;
                }
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            return result;
        }


        /// <summary>
        /// Each incoming entry replaces the stored object for its key, and nothing is removed. An
        /// entry is flagged changed when it differs from the old one by Equals, or when its key is
        /// new.
        /// </summary>
        private Result MergeEntriesWithAgentChangeInfoList(Dictionary<Guid, AgentChangeInfo> newAgentChangeInfoList)
        {
            Result result;
            try
            {
                lock (_agentChangeInfoListLock)
                {
                    foreach (KeyValuePair<Guid, AgentChangeInfo> kvp in newAgentChangeInfoList)
                    {
                        Guid key;
                        AgentChangeInfo value;

                        key = kvp.Key;
                        value = kvp.Value;
                        if (_agentChangeInfoList.ContainsKey(key))
                        {
                            value.IsChanged = !(value.Equals(_agentChangeInfoList[key]));
                            if (value.IsChanged)
                                ELROVANDiagnostics.TraceInfo("Agent changes detected - Old: {0} New: {1}", _agentChangeInfoList[key], value);
                            _agentChangeInfoList[key] = kvp.Value;
                        }
                        else
                        {
                            _agentChangeInfoList.Add(key, value);
                            value.IsChanged = true;
                            if (value.IsChanged)
                                ELROVANDiagnostics.TraceInfo("New agent change info detected {0}", value);
                        }
                    }
                }
                result = Result.OKResult;
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        /// <summary>
        /// Flags work as in a merge, but the incoming dictionary then becomes the map itself.
        /// Agents missing from the full result are dropped, and the caller's dictionary is kept by
        /// reference.
        /// </summary>
        private Result ReplaceEntriesWithAgentChangeInfoList(Dictionary<Guid, AgentChangeInfo> newAgentChangeInfoList)
        {
            Result result;
            try
            {
                lock (_agentChangeInfoListLock)
                {
                    foreach (KeyValuePair<Guid, AgentChangeInfo> kvp in newAgentChangeInfoList)
                        if (_agentChangeInfoList.ContainsKey(kvp.Key))
                        {
                            kvp.Value.IsChanged = !(kvp.Value.Equals(_agentChangeInfoList[kvp.Key]));
                            if (kvp.Value.IsChanged)
                                ELROVANDiagnostics.TraceInfo("Agent changes detected - Old: {0} New: {1}", _agentChangeInfoList[kvp.Key], kvp.Value);
                        }
                        else
                        {
                            kvp.Value.IsChanged = true;
                            ELROVANDiagnostics.TraceInfo("New agent change info detected {0}", kvp.Value);
                        }
                    _agentChangeInfoList = newAgentChangeInfoList;
                }
                result = Result.OKResult;
            }
            catch (Exception e)
            {
                result = new FailedResult(e);
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        /// <summary>
        /// Makes each stored entry's Prepare4Image match whether its id is in the list, setting it
        /// or clearing it. Ids in the list with no entry are ignored. Only entries whose flag
        /// actually flips are marked changed.
        /// </summary>
        public void UpdatePrepared4ImageAgents(List<Guid> prepared4ImageAgents)
        {
            lock (_agentChangeInfoListLock)
            {
                bool prepare4Image;
                foreach (KeyValuePair<Guid, AgentChangeInfo> kvp in _agentChangeInfoList)
                    if (kvp.Value.Prepare4Image != (prepare4Image = prepared4ImageAgents.Contains(kvp.Key)))
                    {
                        kvp.Value.IsChanged = true;
                        kvp.Value.Prepare4Image = prepare4Image;
                        ELROVANDiagnostics.TraceInfo("The agent was changed to be prepared for image capturing {0}", kvp.Value);
                    }
            }
        }
        /// <summary>
        /// Works like UpdatePrepared4ImageAgents, but for the Tunnel flag.
        /// </summary>
        public void UpdateTunnelingAgents(List<Guid> tunnelingAgents)
        {
            lock (_agentChangeInfoListLock)
            {
                bool tunneling;
                foreach (KeyValuePair<Guid, AgentChangeInfo> kvp in _agentChangeInfoList)
                    if (kvp.Value.Tunnel != (tunneling = tunnelingAgents.Contains(kvp.Key)))
                    {
                        kvp.Value.IsChanged = true;
                        kvp.Value.Tunnel = tunneling;
                        ELROVANDiagnostics.TraceInfo("The agent tunneling flag was changed {0}", kvp.Value);
                    }
            }
        }

        /// <summary>
        /// Only agents that are both flagged and in the connected list are returned and reset.
        /// Changed agents that are not connected keep their flag for a later call.
        /// </summary>
        public List<Guid> GetAndResetChangedConnectedAgents(List<Guid> connectedPushAgents)
        {
            lock (_agentChangeInfoListLock)
            {
                List<Guid> changedAgentList = new List<Guid>();
                foreach (KeyValuePair<Guid, AgentChangeInfo> kvp in _agentChangeInfoList)
                {
                    if (!kvp.Value.IsChanged)
                        continue;
                    if (!connectedPushAgents.Contains(kvp.Key))
                        continue;
                    kvp.Value.IsChanged = false;
                    changedAgentList.Add(kvp.Key);
                }
                return changedAgentList;
            }
        }

        /// <summary>
        /// Ids with no entry are ignored. Otherwise the entry is updated in place and flagged so
        /// the next GetAndResetChangedConnectedAgents call picks it up.
        /// </summary>
        public void UpdateAgentCommunicationInfo(Guid agentGuid, Guid communicationGUID, CryptoType cryptoType, Version version)
        {
            AgentChangeInfo aci;
            lock (_agentChangeInfoListLock)
                if (_agentChangeInfoList.TryGetValue(agentGuid, out aci))
                {
                    aci.UpdateCommunicationGuid(communicationGUID);
                    aci.UpdateCryptoType(cryptoType);
                    aci.UpdateAgentVersion(version);
                    aci.IsChanged = true;
                }
        }

        private string GetAgentCommunicationValidation(Guid communicationGUID, CryptoType cryptoType)
        {
            // A new CryptoManager is created on each call; no instance is kept in a field.
            CryptoManager cryptoManager = new CryptoManager();
            return cryptoManager.CalcCommunicationValidation(communicationGUID, cryptoType);
        }

        /// <summary>
        /// Guards every read and write of the map, including the reference swap in
        /// ReplaceEntriesWithAgentChangeInfoList.
        /// </summary>
        private readonly object _agentChangeInfoListLock = new object();
        private Dictionary<Guid, AgentChangeInfo> _agentChangeInfoList = new Dictionary<Guid, AgentChangeInfo>();
        /// <summary>
        /// Time of the last successful reload, used as the lower bound for incremental queries.
        /// </summary>
        private DateTime _lastCheckChangeInfo = DateTime.MinValue;
        /// <summary>
        /// Time of the last successful full replace. The one-hour interval is measured from this.
        /// </summary>
        private DateTime _lastFullUpdate = DateTime.MinValue;
    }
}
