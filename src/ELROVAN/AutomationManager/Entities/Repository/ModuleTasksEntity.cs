/*
 * Defines plain records for repository items: links between task types and modules, plus modules,
 * projects and runbooks that share an abstract base with an id, a name, an enabled flag and a
 * folder. Constructors here only set defaults; no method reads or writes storage.
 */
using System;
using GalvoMex;
using System.Xml;

namespace ELROVAN.AutomationManager.Entities.Repository
{
    public class ModuleTasksModuleEntity
    {
        public Guid TaskTypeId { get; set; }
        public Guid ModuleGuid { get; set; }
    }

    /// <summary>
    /// Configuration associated with tasks/modules
    /// </summary>
    public class ModuleTasksEntity : ModuleTasksModuleEntity
    {
        public Guid RowGuid { get; set; }
    }

    /// <summary>
    /// Module entity
    /// </summary>
    public class ModuleData : ModuleMetaData
    {
        public string Description { get; set; }
        public XmlDocument Tasks { get; set; }

        public ModuleData()
        {
            this.Description = string.Empty;
            // Each new module starts with its own tasks document, built by XmlOperations from the
            // name tasks in UTF-16, while projects and runbooks leave Properties null.
            this.Tasks = XmlOperations.CreateDocument("tasks", XmlEncodingType.UTF_16);
        }
    }


    public class ModuleMetaData : RepositoryMetaData
    {
    }

    /// <summary>
    /// Project entity
    /// </summary>
    public class ProjectData : ProjectMetaData
    {
        public string Description { get; set; }
        public XmlDocument Properties { get; set; }
        
        public ProjectData()
        {
            this.Description = string.Empty;
        }
    }


    public class ProjectMetaData : RepositoryMetaData
    {
    }

    /// <summary>
    /// Runbook entity
    /// </summary>
    public class RunbookData : RepositoryMetaData
    {
        public string Description { get; set; }
        public XmlDocument Properties { get; set; }
        /// <summary>
        /// RunbookData derives straight from RepositoryMetaData, so it is not a RunbookMetaData
        /// even though both exist.
        /// </summary>
        public bool ScheduleInParallel { get; set; }

        public RunbookData()
        {
            this.Description = string.Empty;
        }
    }


    public class RunbookMetaData : RepositoryMetaData
    {
    }

    public abstract class RepositoryMetaData : IEntity
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public Guid FolderGuid { get; set; }

        /// <summary>
        /// A new item starts disabled, with Guid.Empty for its id and folder and an empty name,
        /// until the caller fills these in.
        /// </summary>
        protected RepositoryMetaData()
        {
            this.Guid = Guid.Empty;
            this.Name = string.Empty;
            this.Enabled = false;
            this.FolderGuid = Guid.Empty;
        }
    }
}
