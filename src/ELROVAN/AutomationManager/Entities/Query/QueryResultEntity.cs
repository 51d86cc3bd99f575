/*
 * Serializable record of one variable and value pair that an agent reported for a query, tagged
 * with the master job, query, agent and a timestamp.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Query
{
    [Serializable]
    public class QueryResultEntity : IEntity
    {
        public Guid MasterJobID { get; set; }

        public Guid QueryID { get; set; }

        public Guid AgentID { get; set; }

        public string AgentName { get; set; }

        public DateTime DateTime { get; set; }

        public string Var { get; set; }

        public string Val { get; set; }
    }
}
