/*
 * Snapshot skip choices matching SnapshotSkip's values 0 to 3, where 3 equals SHUTDOWN |
 * PROVISIONING; GLOBAL is 4.
 */
using Newtonsoft.Json;

using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.DataAccess;
using ELROVAN.AutomationManager.DataAccess.Tables;
using ELROVAN.AutomationManager.ObjectModel;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public enum SnapshotSkipType
    {
        NONE,
        SHUTDOWN,
        PROVISIONING,
        SHUTDOWN_PROVISIONING,
        GLOBAL
    }
}
