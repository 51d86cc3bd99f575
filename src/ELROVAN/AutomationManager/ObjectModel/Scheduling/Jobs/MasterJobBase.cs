/*
 * Shared base for master-job views. It stores the MasterJobEntity, uses its MasterJobGuid as the
 * Job identity, and exposes common fields read-only. Who is built once in the constructor from the
 * entity's WhoGuids and IsTeam.
 */
using System;
using System.Xml;
using ELROVAN.AutomationManager.Entities.Jobs;
using ELROVAN.AutomationManager.Enums;
using ELROVAN.AutomationManager.ObjectModel.Scheduling.Templates;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Jobs
{
    public abstract class MasterJobBase : Job
    {
        /// <summary>
        /// Protected so subclasses can expose more entity fields; set only in the constructor.
        /// </summary>
        protected MasterJobEntity Entity
        {
            get;
            private set;
        }

        public string Description => Entity.Description;

        public JobStatusType Status => Entity.Status;

        public DateTime? StartDateTime => Entity.StartDateTime;

        public DateTime? StopDateTime => Entity.StopDateTime;

        public XmlDocument Tasks => Entity.Tasks;

        public bool IsRunbook => Entity.IsRunBook;

        public WhoSettings Who
        {
            get;
            private set;
        }

        protected MasterJobBase(MasterJobEntity masterJobEntity)
            : base(masterJobEntity.MasterJobGuid)
        {
            Entity = masterJobEntity;
            // Must follow the Entity assignment, because it reads WhoGuids and IsTeam from Entity.
            Who = new WhoSettings(Entity.WhoGuids, Entity.IsTeam);
        }
    }
}
