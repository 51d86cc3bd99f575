/*
 * Serializable record that pairs an XML image document with the master job, query and agent it
 * belongs to.
 */
using System;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Query
{
    [Serializable]
    public class QueryImageEntity : IEntity
    {
        public Guid MasterJobId { get; set; }

        public Guid QueryId { get; set; }

        public Guid AgentId { get; set; }

        public string AgentName { get; set; }

        public XmlDocument Image { get; set; }
    }
}
