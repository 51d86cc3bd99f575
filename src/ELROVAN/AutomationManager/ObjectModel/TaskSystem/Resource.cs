/*
 * Pairs a resource's Guid with the Guid of its folder; callers can read both but not change them.
 */
using System;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public class Resource
    {
        public Guid Guid { get; private set; }
        public Guid FolderGuid { get; private set; }

        public Resource(Guid guid, Guid folderGuid)
        {
            FolderGuid = folderGuid;
            Guid = guid;
        }
    }
}
