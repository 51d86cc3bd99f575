/*
 * Protocol encryption setting plus its change handler. Ordinals differ from
 * GenericProperties.ProtocolEncryption, where Dispatcher is 0 but here DISPATCHER is 4, so convert
 * by name, not integer cast.
 */
using Newtonsoft.Json;

using ELROVAN.AutomationManager.Common.Security.Encrypto;
using ELROVAN.AutomationManager.DataAccess;
using ELROVAN.AutomationManager.DataAccess.Tables;
using ELROVAN.DataAccess.DbClient;
using ELROVAN.AutomationManager.ObjectModel;

namespace ELROVAN.AutomationManager.ObjectModel.ComponentProperties
{
    public delegate void ProtocolEncryptionChangedEventHandler(object sender, ProtocolEncryptionDispatcherType newValue);

    public enum ProtocolEncryptionDispatcherType
    {
        ENABLED,
        DISABLED,
        GLOBAL,
        FORCE,
        DISPATCHER
    }
}
