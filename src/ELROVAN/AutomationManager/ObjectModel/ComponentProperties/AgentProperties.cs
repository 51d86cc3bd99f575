/*
 * Holds agent-level settings kept in an XML properties document, tagging values read here with the
 * agent origin. The TryLoad overloads fetch the agent's stored properties entity through
 * AgentDataAccess. They build an instance only when records came back, with no parent, a team
 * parent or a global parent. Callers always get the data access Result and must check the out
 * value for null.
 */
using ELROVAN.AutomationManager.DataAccess.Components;
using ELROVAN.AutomationManager.DataAccess.Operations;
using ELROVAN.AutomationManager.Entities.Components;
using ELROVAN.AutomationManager.Enums;
using GalvoMex;
using ELROVAN.DataAccess.DbClient;
using Elrovan.Resource;
using System;
using System.Collections.Generic;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    /// <summary>
    /// Class containing properties related to the AM Agent.
    /// </summary>
    public class AgentProperties : ClientProperties
    {
        #region Properties

        /// <summary>
        /// Copied from the entity's OwnerID by the data constructor; the parent-only constructor
        /// leaves it as Guid.Empty.
        /// </summary>
        private Guid AgentID { get; set; }

        /// <summary>
        /// Get the property origin.
        /// </summary>
        public override PropertyOriginType SettingOrigin
        {
            get
            {
                // Values this class returns as a PropertyValue are tagged AGENT_SETTING. The
                // inherited-setting walk in ReadStrategyBase also uses this origin when the agent
                // level supplies the value.
                return PropertyOriginType.AGENT_SETTING;
            }
        }

        public PropertyValue<ProtocolEncryptionDispatcherType> ProtocolEncryptionDispatcher
        {
            get
            {
                // Falls back to DISPATCHER when the document gives no value, and wraps the result
                // with the agent origin instead of returning the bare enum.
                return new PropertyValue<ProtocolEncryptionDispatcherType>(ReadXmlValue(Resource.Elrovan_common_0574, ProtocolEncryptionDispatcherType.DISPATCHER), SettingOrigin);
            }
            set
            {
                WriteValue<ProtocolEncryptionDispatcherType>(Resource.Elrovan_common_0574, value);

            }
        }

        public string ResourceCacheFolder
        {
            get
            {
                // Returns a plain string, empty when unset, with no origin attached.
                return ReadXmlValue(Resource.Elrovan_common_0577, string.Empty);
            }
            set
            {
                WriteXmlValue(Resource.Elrovan_common_0577, value);
            }
        }

        /// <summary>
        /// Held in memory only; nothing here reads or stores it.
        /// </summary>
        public KeyValuePair<Guid, string> AddToTeam { get; set; }


        #endregion Properties

        #region Constructor

        public AgentProperties(ObjectProperties parentProperties) : base(parentProperties) { }

        public AgentProperties(ObjectProperties parentProperties, PropertiesEntity data)
            : base(parentProperties)
        {
            // AgentID is assigned before Load runs, so it is already set while the entity data is
            // applied.
            AgentID = data.OwnerID;

            Load(data);
        }

        #endregion Constructor

        #region TryLoad methods

        /// <summary>
        /// Passes null as the parent, unlike the team and global overloads.
        /// </summary>
        public static Result TryLoad(IDbClient dbClient, Guid agentID, out AgentProperties agentProperties)
        {
            if (dbClient == null)
                throw new ArgumentNullException("dbClient");

            agentProperties = null;

            Result result = AgentDataAccess.TryGetAgentProperties(dbClient, agentID, out PropertiesEntity propertiesEntity);
            // A Result without affected records leaves the out value null even if the call itself
            // succeeded, for example when the agentID is unknown.
            if (result.HasRecordsAffected)
                agentProperties = new AgentProperties(null, propertiesEntity);

            return result;
        }

        /// <summary>
        /// Same lookup, but the team properties become the parent of the new agent properties.
        /// </summary>
        public static Result TryLoad(IDbClient dbClient, Guid agentID, TeamProperties teamProperties, out AgentProperties agentProperties)
        {
            if (dbClient == null)
                throw new ArgumentNullException("dbClient");

            if (teamProperties == null)
                throw new ArgumentNullException("teamProperties");

            agentProperties = null;

            Result result = AgentDataAccess.TryGetAgentProperties(dbClient, agentID, out PropertiesEntity propertiesEntity);
            if (result.HasRecordsAffected)
                agentProperties = new AgentProperties(teamProperties, propertiesEntity);

            return result;
        }

        public static Result TryLoad(IDbClient dbClient, Guid agentID, GlobalProperties globalProperties, out AgentProperties agentProperties)
        {
            if (dbClient == null)
                throw new ArgumentNullException("dbClient");

            if (globalProperties == null)
                throw new ArgumentNullException("globalProperties");

            agentProperties = null;

            Result result = AgentDataAccess.TryGetAgentProperties(dbClient, agentID, out PropertiesEntity propertiesEntity);
            if (result.HasRecordsAffected)
                agentProperties = new AgentProperties(globalProperties, propertiesEntity);

            return result;
        }

        #endregion TryLoad methods

        #region Operators

        /// <summary>
        /// Compares 2 AgentProperties objects for overlaps.
        /// </summary>
        public bool Equals(AgentProperties agentProperties)
        {
            bool hasOverlaps = false;

            try
            {
                // Gives true only when both DispatcherRecovery and RetrieveCompleteDispatcherList
                // match, and false for a null argument. As an overload taking AgentProperties, it
                // is chosen only for arguments typed that way; calls through object use the
                // inherited Equals.
                if (agentProperties != null)
                    if ((DispatcherRecovery.Equals(agentProperties.DispatcherRecovery)) &&
                        (RetrieveCompleteDispatcherList.Equals(agentProperties.RetrieveCompleteDispatcherList)))
                        hasOverlaps = true;
            }
            catch (Exception ex)
            {
                // An exception from either comparison goes to the handler and the method returns
                // false instead of throwing.
                ExceptionHandler.HandleException(ex);
            }

            return hasOverlaps;
        }

        #endregion Operators
    }
}
