/*
 * Defines the read-only team metadata contract and an implementation of it. The implementation
 * passes id and name to MetaData and stores description, enabled flag and folder guid itself, all
 * fixed at construction.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Components
{
    public interface ITeamMetaData : IMetaData
    {
        string Description { get; }
        bool Enabled { get; }
        Guid FolderGuid { get; }
    }

    public class TeamMetaData : MetaData, IMetaData, ITeamMetaData
    {
        public string Description { get; private set; }
        public bool Enabled { get; private set; }
        public Guid FolderGuid { get; private set; }

        public TeamMetaData(Guid teamID, string teamName, string description, bool enabled, Guid folderGuid) 
            : base(teamID, teamName)
        {
            Description = description;
            Enabled = enabled;
            FolderGuid = folderGuid;
        }
    }
}
