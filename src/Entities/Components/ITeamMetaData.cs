/*
 * Team metadata adding description, enabled flag and folder to id and name.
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
}
