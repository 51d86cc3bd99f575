/*
 * Supplies the keys TreeCreator uses to link folder entities: each folder's own FolderID, its
 * parent's ID from ParentFolderID, and Guid.Empty as the root key.
 */
using System;
using ELROVAN.AutomationManager.Entities.Jobs;
using GalvoMex.Collections;

namespace ELROVAN.AutomationManager.ObjectModel.Containers
{
    internal class FolderKeyProvider : IRelationalKeyProvider<IFolderEntity, Guid>
    {
        public Guid GetParentKeyValueFor(IFolderEntity child)
        {
            return child.ParentFolderID;
        }

        public Guid GetKeyValueFor(IFolderEntity item)
        {
            return item.FolderID;
        }

        public Guid GetRootKey()
        {
            return Guid.Empty;
        }
    }
}
