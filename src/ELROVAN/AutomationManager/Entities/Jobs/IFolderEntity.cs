/*
 * Folder node linked to its parent through ParentFolderID, forming a tree.
 */
using System;

namespace ELROVAN.AutomationManager.Entities.Jobs
{
    public interface IFolderEntity : IEntity
    {
        Guid FolderID { get; }
        Guid ParentFolderID { get; }
        string Name { get; }
    }
}
